/*
 * Process-wide state: fixed constants, one instance each of the account, agent, auth, channel,
 * Firestore, monitor, setting and strategy-group objects, values derived from the group and
 * account, and logging and fatal-error helpers. Initialize must run before anything here is read,
 * because the derived properties and AddInfo dereference these instances. Error, and through it
 * Assert and AssertToken, does not return normally: it runs Program.ProgramExit, which logs out,
 * reports a stop for each strategy and ends the process.
 */
using log4net;
using System;
using System.IO;
using System.Text.Json;

[assembly: log4net.Config.XmlConfigurator(ConfigFile = "log4net.config")]

namespace fenteTo
{
    public class Global
    {
        public const bool KEEP_CHANNEL = false; // keep alive when channel closed
        
        public const string agentId = "srUqzcKq";
        public const string topicServer = "serverQ";
        public const string topicClient = "clientQ";
        public static string ExeName { get => System.Reflection.Assembly.GetExecutingAssembly().GetName().Name; }
        public const string manualQuote = "MANUAL_QUOTE";
        public static string[] quoteSymbols;
        /// <summary>
        /// Setters are private, so only Initialize assigns these instances.
        /// </summary>
        public static ClsAccount account { get; private set; }
        public static ClsAgent agent { get; private set; }
        public static ClsAuth auth { get; private set; }
        public static ClsChannel channel { get; private set; }
        public static ClsFirestore firestore { get; private set; }
        public static ClsMonitor monitor { get; private set; }
        public static ClsSetting setting { get; private set; }
        public static StgGroup workGroup { get; private set; }
        public static bool systemReady = false;
        public static TimeSpan restartTime = new TimeSpan(23, 35, 10);

        /// <summary>
        /// Creates the logger first so later messages reach the log, then builds each service once
        /// in this order with a console trace; calling it again replaces every instance.
        /// </summary>
        internal static void Initialize()
        {
            Log = LogManager.GetLogger(typeof(Program));
            Console.WriteLine("Initialize account");
            account = new ClsAccount();
            Console.WriteLine("Initialize agent");
            agent = new ClsAgent();
            Console.WriteLine("Initialize auth");
            auth = new ClsAuth();
            Console.WriteLine("Initialize channel");
            channel = new ClsChannel();
            Console.WriteLine("Initialize firestore");
            firestore = new ClsFirestore();
            Console.WriteLine("Initialize monitor");
            monitor = new ClsMonitor();
            Console.WriteLine("Initialize setting");
            setting = new ClsSetting();
            Console.WriteLine("Initialize workGroup");
            workGroup = new StgGroup();
            Console.WriteLine("Initialize done");
        }

        /// <summary>
        /// Default project id, replaced by GetProjectId when the credentials file names one.
        /// </summary>
        public static string projectId = "galroza-server";
        public static string subscriptionId = "";

        /// <summary>
        /// Reads the JSON file from the working directory; a missing file or invalid JSON throws,
        /// while a file without project_id keeps the current value.
        /// </summary>
        static public void GetProjectId()
        {
            var filePath = "galroza-server.json";
            var jsonString = File.ReadAllText(filePath);
            using (JsonDocument document = JsonDocument.Parse(jsonString))
            {
                JsonElement root = document.RootElement;
                if (root.TryGetProperty("project_id", out JsonElement projectIdElement))
                {
                    projectId = projectIdElement.GetString();
                    Global.AddInfo("Project ID: " + projectId);
                }
                else
                {
                    Global.AddInfo("Project ID not found.");
                }
            }
        }

        /// <summary>
        /// Contract size for the traded coin, so ETH gives 0.1 and DOGE gives 1000. It covers the
        /// same seven coins AssertToken accepts; any other coin goes through Error, which ends the
        /// process.
        /// </summary>
        static public decimal okxUnitSize
        {
            get
            {
                switch (tradeCoin)
                {
                    case "BTC": return 0.01M;
                    case "ETH": return 0.1M;
                    case "BNB": return 0.01M;
                    case "XRP": return 100M;
                    case "ADA": return 100M;
                    case "SOL": return 1M;
                    case "DOGE": return 1000M;
                    default:
                        Global.Error($"Unsupported token {tradeCoin} in {nameof(okxUnitSize)}.");
                        return 1.0M;
                }
            }
        }
        /// <summary>
        /// Read from the strategy group on every access, so it follows whatever workGroup currently
        /// holds.
        /// </summary>
        static public string tradeCoin { get => workGroup.交易貨幣; }

        static public string tradeCoin2 { get => workGroup.第二貨幣; }

        
        /// <summary>
        /// Falls back to USDT only when BaseCoin is null; an empty string is returned as is.
        /// </summary>
        static public string baseCoin { get => account.BaseCoin != null ? account.BaseCoin : "USDT"; }
        
        static public bool premiumIndex { get => workGroup.PremiumIndex; }

        public static log4net.ILog Log = null;

        /// <summary>
        /// Treats the build number as days after the start of 2000, formatted as two-digit year,
        /// month and day, and pads the revision to five digits, so 42 prints as 00042.
        /// </summary>
        internal static string GetVersion()
        {
            var version = typeof(Program).Assembly.GetName().Version;
            var utc = new DateTime(2000, 1, 1).Add(new TimeSpan(TimeSpan.TicksPerDay * version.Build));
            return string.Format("v{0:yy.MM.dd}.{1:00000}", utc, version.Revision);
        }

        /// <summary>
        /// Prints the packer id padded to three characters and the local time, then logs when a
        /// logger exists; it reads auth.packerId, so it needs Initialize to have run.
        /// </summary>
        public static void AddInfo(string msg)
        {
            Console.WriteLine("[packer-{0,3}] {1:HH:mm:ss} {2}", auth.packerId, DateTime.Now, msg);
            if (Log != null) Log.Info(msg);
        }
        /// <summary>
        /// Prints and logs the formatted message, then exits with code -1 through ProgramExit, so
        /// statements after a call to Error are not reached.
        /// </summary>
        public static void Error(string fmt, params object[] args)
        {
            var msg = string.Format(fmt, args);
            Console.WriteLine("Error: " + msg);
            if (Log != null)
                Log.Info(msg);

            Program.ProgramExit(-1);
        }
        internal static void Assert(bool flag, string msg)
        {
            if (flag == false) Error(msg);
        }
        /// <summary>
        /// Accepts exactly the seven coins okxUnitSize knows, compared case-sensitively.
        /// </summary>
        internal static void AssertToken(string token)
        {
            Assert(token == "BTC" || token == "ETH" || token == "BNB" || token == "XRP" || token == "ADA" || token == "SOL" || token == "DOGE", "Unknown token " + token);
        }
    }
}
