using Xunit;

namespace FormulaMath.Tests
{
    public class StartupTests
    {
        [Fact]
        public void AddInAssemblyLoads()
        {
            Assert.Equal("FormulaMath", typeof(FormulaMath.Ribbon.RibbonImageService).Assembly.GetName().Name);
        }
    }
}
