/*
 * Entry point: takes a packer id and a server id, builds the global services, authenticates, loads
 * the packer's data from Firestore, starts the strategy group, logs in and prepares data. It then
 * listens on the channel and runs the monitor loop, awaiting each step before the next.
 * ProgramExit is the shared shutdown path, used by Ctrl-C and by Global.Error.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

namespace fenteTo
{
    public class Program
    {
        /// <summary>
        /// Exits before Initialize has run, so it does not go through ProgramExit.
        /// </summary>
        static void Usage() {
            Console.WriteLine("Usage:");
            Console.WriteLine("  " + Global.ExeName + ".exe packerId serverId");
            Environment.Exit(-1);
        }

        public static async Task Main(string[] args)
        {
            try
            {
                Console.CancelKeyPress += Console_CancelKeyPress;
                if (args.Length != 2) Usage();

                Global.Initialize();

                Global.GetProjectId();
                Global.auth.GoogleCredential();
                // The ids must be set before LoadPackerData, which is passed them.
                Global.auth.SetIds(args[0], args[1]);

                Global.firestore.Initialize();
                await Global.firestore.LoadPackerData(Global.auth.packerId, Global.auth.serverId);

                Global.workGroup.Set啟動時間(DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"));
                Global.workGroup.Start();

                Global.AddInfo("####################################");

                await Global.agent.DoLogin(Global.account);
                await Global.workGroup.PreData();
                await Global.channel.Listen();
                await Global.monitor.loopForever();
            }
            catch (Exception ex)
            {
                // Any exception from setup or the loops is only printed, after which Main returns.
                Console.WriteLine("Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// e.Cancel is left unset, but ProgramExit ends the process itself through
        /// Environment.Exit.
        /// </summary>
        static void Console_CancelKeyPress(object sender, ConsoleCancelEventArgs e)
        {
            Global.AddInfo("Ctrl-C is pressed.");
            ProgramExit(0);
        }
        public static void ProgramExit(int code)
        {
            // Logs out first, then sends a notify/stop status for every strategy in the group
            // concurrently and blocks until all are done.
            Global.agent.DoLogout().Wait();
            Task.WaitAll(Global.workGroup.Select(stg => Global.monitor.SendStatus(stg, "notify", "stop")).ToArray());

            Global.AddInfo("Stop Packer.");
            // Waited on, so the caller does not go on; the one-second delay lets pending log and
            // console output finish before Environment.Exit.
            DelayExit(code).Wait();
        }

        public static async Task DelayExit(int code)
        {
            await Task.Delay(1000);
            Environment.Exit(code);
        }
    }
}
