/*
 * Chooses how the program runs. Command-line flags select an interactive console mode. Otherwise,
 * on Unix it runs in the foreground, guarded by a named event, and on other platforms it runs as a
 * Windows service.
 */
namespace Ixlevik.Licensing
{
    using System;
    using System.ServiceProcess;
    using System.Threading;

    static class App
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            // Start up as a console or service application, depending on the arguments.
            bool traceNativeCalls = false;
            // Because && binds tighter than ||, this accepts exactly "-console" or "-console
            // -logfnp", in any letter case. The assignment inside the second form evaluates to
            // true and sets the flag only when that form matches.
            if (args.Length == 1 && args[0].ToLower() == "-console"
                || args.Length == 2 && args[0].ToLower() == "-console" && args[1].ToLower() == "-logfnp" && (traceNativeCalls = true))
            {
                ConsoleApp.TraceNativeCalls = traceNativeCalls;
                ConsoleApp.Start(true);

                // This loop never ends. The lines "dump" and "perpetual", in any case, run
                // diagnostics; other lines and end of input are ignored.
                while (true)
                {
                    string line = Console.ReadLine();
                    if (line != null)
                    {
                        if (line.ToLower() == "dump")
                        {
                            ConsoleApp.DumpCounted();
                        }

                        if (line.ToLower() == "perpetual")
                        {
                            ConsoleApp.LoadPerpetual();
                        }
                    }
                }
            }
            else
            {
                if (Environment.OSVersion.Platform == PlatformID.Unix)
                {
                    // IntPtr.Size is 8 only in a 64-bit process.
                    if (IntPtr.Size == 8)
                    {
                        // we dont support 64 bit
                        Environment.Exit(0);
                    }
                    bool createdNew = false;

                    // The named event serves as both an instance guard and a stop signal. A second
                    // process sees createdNew as false and exits. When the event is set, WaitOne
                    // below returns, and this process stops the server and exits.
                    EventWaitHandle singleInstance = new EventWaitHandle(
                                            false,
                                            EventResetMode.AutoReset,
                                            ConsoleApp.EV_NAME,
                                            out createdNew);

                    if (!createdNew)
                    {
                        // another intance is running, exit
                        Console.WriteLine("Another instance of nodedV2 is running!\nProcess will shut down!");
                        Environment.Exit(0);
                    }

                    // start with no window
                    ConsoleApp.Start(true);

                    // block until event
                    singleInstance.WaitOne();
                    // lets go
                    ConsoleApp.Stop();
                    Environment.Exit(0);
                }
                else
                {
                    // On other platforms the process runs through ServiceBase.Run using the
                    // Service class.
                    ServiceBase[] ServicesToRun = new ServiceBase[] { new Service() };
                    ServiceBase.Run(ServicesToRun);
                }
            }
        }
    }
}
