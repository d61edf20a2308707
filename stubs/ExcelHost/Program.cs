// Stand-in for Excel with Excel-DNA loaded: the start of the add-in on this machine (see README).
namespace ExcelHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            return 0;
        }
    }
}
