/*
 * Parses the command line with MyArgs, starts the installer log in the chosen folder and traces
 * the rebuilt command line. It then prints every known switch as name=value, with an empty value
 * for absent ones, followed by each positional value.
 */
using System;
using System.IO;
using SurveyToGo.Installer;

namespace Stub
{
    class Program
    {
        public static void Main(string[] args)
        {
            MyArgs myArgs = new MyArgs(args);

            // The log is STGLog.txt in the /CurrDir folder, or in the current folder without it.
            string currDir = myArgs.GetValueString(MyArgs.eParams.CurrDir, Directory.GetCurrentDirectory());
            InstLogger.SetLoggerPath(Path.Combine(currDir, "STGLog.txt"), false);
            InstLogger.AddTrace("Stub started: {0}", myArgs.ReconstructArgs());

            foreach (MyArgs.eParams param in Enum.GetValues(typeof(MyArgs.eParams)))
            {
                Console.WriteLine("{0}={1}", param, myArgs[param]);
            }
            // An int index reads positional values, and the first null ends the loop.
            for (int i = 0; myArgs[i] != null; i++)
            {
                Console.WriteLine(myArgs[i]);
            }
        }
    }
}
