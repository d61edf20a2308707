// Stand-in for Excel with Excel-DNA loaded: the start of the add-in on this machine (see README).
// Usage: ExcelHost.exe [FormulaMath.dll] [commands.txt]   (commands are read from standard input without a file)
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace ExcelHost
{
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            string addIn = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FormulaMath.dll");
            TextReader input = args.Length > 1 ? new StreamReader(args[1]) : Console.In;
            Host host = new Host(Console.Out);
            host.Load(Assembly.LoadFrom(addIn));
            Thread reader = new Thread(() => ReadCommands(host, input)) { IsBackground = true };
            reader.Start();
            Application.Run(host.MainWindow);
            return 0;
        }

        /// <summary>
        /// Each command runs on Excel's main thread. The next one is sent when the command is done, or when
        /// the main thread waits for the user inside a dialog the command opened.
        /// </summary>
        private static void ReadCommands(Host host, TextReader input)
        {
            string line;
            while ((line = input.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;
                if (line.StartsWith("wait "))
                {
                    Thread.Sleep(TimeSpan.FromSeconds(double.Parse(line.Substring(5), System.Globalization.CultureInfo.InvariantCulture)));
                    continue;
                }
                host.Run(line);
                if (line == "quit")
                    return;
            }
            host.Run("quit");
        }
    }
}
