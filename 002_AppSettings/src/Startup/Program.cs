/*
 * Runs the Worker interactively in a console when one particular argument is present, and
 * otherwise hands control to the service host.
 */
using Workers;
using ServiceHost;
using System;
using System.Linq;
using System.IO;
using System.ServiceProcess;

namespace Startup
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            if (args.Contains(StringLookup.ResourceStrings.GetString2(270)))
            {
                Console.WriteLine(StringLookup.ResourceStrings.GetString2(290));
                Worker worker = new Worker();
                worker.Start();
                ConsoleKeyInfo key;
                // Blocks on keystrokes until a lowercase q arrives, then stops the worker.
                do
                {
                    key = Console.ReadKey();
                } while (key.KeyChar != 'q');

                worker.Stop();
            }
            else
            {
                // Makes the executable's own folder the working directory, so relative paths
                // resolve there under service control.
                Directory.SetCurrentDirectory(Path.GetDirectoryName(Environment.GetCommandLineArgs()[0]));
                ServiceBase.Run(new ProcessMonitorService());
            }
        }
    }
}
