/*
 * Runs AppCustomAction's Install from the console with an empty state table. It returns 0 on
 * success, or prints the message and returns 1 when Install throws.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using DorreNor;

namespace DorreNorExample
{
    /// <summary>
    /// Does InstallUtil's part: hands the /name=value parameters to the custom action and installs.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            var context = new InstallContext();
            // '/dir=C:\App' gives key "dir" and value "C:\App"; a later duplicate key overwrites
            // the earlier one, and an argument without '=' throws before the try is reached.
            foreach (string arg in args)
                context.Parameters[arg.Substring(1, arg.IndexOf('=') - 1)] = arg.Substring(arg.IndexOf('=') + 1);

            try
            {
                new AppCustomAction { Context = context }.Install(new Hashtable());
                Console.WriteLine("Installed.");
                return 0;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return 1;
            }
        }
    }
}
