// Stand-in for Excel-DNA's ribbon support (ExcelDna.Integration.CustomUI): the host reads GetCustomUI and calls the callbacks.
namespace ExcelDna.Integration.CustomUI
{
    public interface IRibbonControl
    {
        string Id { get; }
        string Tag { get; }
    }

    public interface IRibbonUI
    {
        void Invalidate();
    }

    public class ExcelRibbon : ExcelComAddIn
    {
        public virtual string GetCustomUI(string RibbonID) => null;
    }
}
