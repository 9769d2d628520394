/*
 * Publishes strategy status to the server topic and ends the process at the daily restart time.
 * loopForever marks the system ready, checks the clock each second until the restart moment, then
 * calls Program.ProgramExit(0).
 */
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;

namespace fenteTo
{
    public class ClsMonitor
    {
        internal Task SendStatus(string stg, string type, string status)
        {
            // Member names become the JSON keys, so the reader gets packerId, serverId, stg, type,
            // status and 啟動時間.
            var msg = new { Global.auth.packerId, Global.auth.serverId, stg, type, status, Global.workGroup.啟動時間 };
            return Global.channel.Send(JsonConvert.SerializeObject(msg));
        }

        internal async Task loopForever()
        {
            Global.systemReady = true;
            // The next restart is today's restart time, or tomorrow's if it has already passed.
            var restart = DateTime.Today + Global.restartTime;
            // With a restart time of 04:00 and the clock at 10:00, today's 04:00 has passed, so
            // the loop waits for 04:00 tomorrow.
            if (restart <= DateTime.Now) restart = restart.AddDays(1);
            while (DateTime.Now < restart) await Task.Delay(1000);

            Global.AddInfo("Restart time is reached.");
            Program.ProgramExit(0);
        }
    }
}
