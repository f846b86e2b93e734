/*
 * Entry point of the server host: it parses command-line options, applies logging settings, then
 * loads plug-in assemblies and starts the server. The options are static fields, so they register
 * with ArgParser before Main runs. A parse error prints the message and the usage text and sets
 * exit code 1, and -help prints the usage text and sets exit code 2. Errors after startup begins
 * are only logged.
 */
namespace Ixlevik.RpFramework.Server.Service
{
    using System;
    using System.Reflection;
    using Ixlevik.RpFramework.Logging;
    using Ixlevik.RpFramework.Server.Core;
    using Log = Ixlevik.RpFramework.Logging.Log;

    internal class StartUp
    {
        public StartUp()
        {
            Assembly asm = Assembly.GetExecutingAssembly();
            AssemblyTitleAttribute titleAttr = (AssemblyTitleAttribute)Attribute.GetCustomAttribute(asm, typeof(AssemblyTitleAttribute));
        }

        private static Argument ms_argHelp = new Argument("help", "Show usage help", typeof(bool), null);
        private static Argument ms_argDebug = new Argument("debug", "Run in debug console mode", typeof(bool), null);
        /// <summary>
        /// Has no default, so Value stays null unless -load is given, and Main then splits it on
        /// semicolons into ms_plugins.
        /// </summary>
        private static Argument ms_argLoad = new Argument("load", "Load plug-in(s): -load plugin_1.dll[;plugin_n.dll]", typeof(string), null);
        /// <summary>
        /// The default is the int 2, which keeps the (int) cast in Main valid. Given "-level 4",
        /// ChangeType produces the int 4.
        /// </summary>
        private static Argument ms_argLogLevel = new Argument("level", "Tracing level (0-none,1-error,2-warning,3-info,4-trace)", typeof(int), 2);
        private static Argument ms_argTraceTags = new Argument("trace", "Enable trace tags: -trace tag1;tag2;...", typeof(string), "none");
        /// <summary>
        /// Stays empty unless -load was given, in which case run loads nothing.
        /// </summary>
        private static string[] ms_plugins = new string[] {};

        private static void printUsage()
        {
            Console.WriteLine("Usage: ");
            Console.WriteLine("PelmeFen.exe [options]");
            Console.WriteLine();
            Console.WriteLine("Options:");
            ArgParser.PrintOptions();
        }

        private static void run()
        {
            foreach (string pluginPath in ms_plugins)
            {
                Assembly asm = null;

                try
                {
                    // Each path is tried on its own. A load or registration failure is logged, and
                    // the loop moves on to the next plug-in.
                    asm = Assembly.LoadFrom(pluginPath);
                    PackageManager.AddPlugin(asm);
                }
                catch (Exception e)
                {
                    Log.Error("{0}", e.Message);
                }
            }

            // The server starts only after every listed plug-in has been offered to
            // PackageManager.
            XPServer.Instance.Start();

            Log.Info("Ready on port : {0}", XPServer.Instance.Port);
        }

        [STAThread()]
        static void Main(string[] args)
        {
            XPServer  obj = XPServer.Instance;

            try
            {
                ArgParser.Parse(args);

                // Logging settings are applied before the help check and before plug-ins load, so
                // later log output uses the chosen level and tags.
                if (ms_argLogLevel.Specified)
                {
                    Log.Instance.SetLogLevel((int)ms_argLogLevel.Value);
                }

                if (ms_argTraceTags.Specified)
                {
                    Log.Instance.TraceTags((string)ms_argTraceTags.Value);
                }

                if (ms_argDebug.Specified)
                {
                    Log.Instance.UseConsole = true;
                }

                Log.Trace("TEST", "KUKU");

                // Help is checked only after the whole line parses, so a bad switch next to -help
                // exits with code 1 instead of 2.
                if (ms_argHelp.Specified)
                {
                    printUsage();
                    System.Environment.ExitCode = 2;
                    return;
                }
                if (ms_argLoad.Value != null)
                {
                    // "a.dll;b.dll" gives two paths. A trailing semicolon adds an empty path,
                    // whose load error run only logs.
                    ms_plugins = ((string)ms_argLoad.Value).Split(";".ToCharArray());
                }
            }
            catch (Exception ex)
            {
                // Parse and conversion failures end up here, such as an unknown switch, a missing
                // value or an unconvertible number.
                Console.Error.WriteLine(ex.Message);
                printUsage();
                System.Environment.ExitCode = 1;
                return;
            }

            try
            {
                // Failures while loading or starting are logged, and the exit code is left at its
                // default.
                run();
            }
            catch (Exception e)
            {
                Log.Error(e);
            }
        } // Main
    } // StartUp
} // namespace
