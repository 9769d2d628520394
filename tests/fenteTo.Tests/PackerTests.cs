/*
 * End-to-end tests that run the built packer as a child process, with arguments P1 S1, inside a
 * temporary copy of stubs/demo. The StubServers fixture starts the node servers for Pub/Sub and
 * the exchange once for the test class and kills them afterwards. Run captures each process's
 * output, so a test can wait for a log line or assert on the whole text.
 */
using Google.Api.Gax;
using Google.Cloud.PubSub.V1;
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace fenteTo.Tests
{
    /// <summary>
    /// A process whose output is kept, so a test can wait for a line of it.
    /// </summary>
    public class Run
    {
        public Process Process;
        StringBuilder output = new StringBuilder();

        public Run(string file, string args, string dir)
        {
            Process = new Process { StartInfo = new ProcessStartInfo(file, args) { WorkingDirectory = dir, RedirectStandardOutput = true } };
            // Lines arrive on another thread while the test reads Output, so both sides lock the
            // builder.
            Process.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
            Process.Start();
            Process.BeginOutputReadLine();
        }

        public string Output { get { lock (output) return output.ToString(); } }

        // A process that is still running after 30 s is killed, so a broken job fails the test
        // instead of hanging it.
        public void WaitFor(string text)
        {
            for (var end = DateTime.Now.AddSeconds(30); Output.Contains(text) == false; Thread.Sleep(100))
            {
                if (DateTime.Now < end) continue;
                Process.Kill();
                Assert.Fail($"No \"{text}\" in:\n{Output}");
            }
        }

        public void Exit()
        {
            if (Process.WaitForExit(30000) == false) Process.Kill();
            // The untimed wait also lets the asynchronous output handlers finish, so Output is
            // complete when Exit returns.
            Process.WaitForExit();
        }
    }

    /// <summary>
    /// The stand-ins of Pub/Sub and of the exchange from stubs/, started for the tests and stopped
    /// after them.
    /// </summary>
    public class StubServers : IDisposable
    {
        /// <summary>
        /// From bin/&lt;configuration&gt;/&lt;framework&gt;/ under tests/fenteTo.Tests, five levels
        /// up is the folder that holds tests, so this path points at its stubs folder.
        /// </summary>
        public static readonly string Stubs = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../stubs"));
        Run[] servers;

        public StubServers()
        {
            // This is set before any client or child process is made. Processes started from here
            // inherit it, so the packer also talks to the local Pub/Sub server.
            Environment.SetEnvironmentVariable("PUBSUB_EMULATOR_HOST", "127.0.0.1:8085");
            servers = new[] { "pubsub.js", "okx.js" }.Select(js => new Run("node", js, Stubs)).ToArray();
            foreach (var server in servers) server.WaitFor("listening");
        }

        public void Dispose()
        {
            foreach (var server in servers) server.Process.Kill();
        }
    }

    public class PackerTests : IClassFixture<StubServers>
    {
        /// <summary>
        /// Process.Kill cannot send an interrupt on Unix, so the test calls libc's kill with signal
        /// 2 (SIGINT), as Ctrl+C would.
        /// </summary>
        [DllImport("libc")]
        static extern int kill(int pid, int sig);

        static readonly EmulatorDetection emulator = EmulatorDetection.EmulatorOrProduction;

        // A copy of stubs/demo, with one text of its documents replaced.
        static Run StartPacker(string text = null, string replacement = null)
        {
            var demo = Path.Combine(StubServers.Stubs, "demo");
            var dir = Directory.CreateTempSubdirectory().FullName;
            foreach (var file in Directory.GetFiles(demo, "*", SearchOption.AllDirectories))
            {
                var target = Path.Combine(dir, Path.GetRelativePath(demo, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                var json = File.ReadAllText(file);
                // Every file is copied with every occurrence of text replaced, so one replacement
                // can change a value in several documents.
                File.WriteAllText(target, text == null ? json : json.Replace(text, replacement));
            }
            return new Run("dotnet", $"\"{Path.Combine(AppContext.BaseDirectory, "fenteTo.dll")}\" P1 S1", dir);
        }

        [Fact]
        public async Task PackerListensThenSendsAStopForEachStrategyAtCtrlC()
        {
            var api = await new SubscriberServiceApiClientBuilder { EmulatorDetection = emulator }.BuildAsync();
            var serverQ = SubscriptionName.FromProjectSubscription("galroza-server", "serverQ-test");
            // The subscription is created before the packer starts, because Pub/Sub keeps only
            // messages published after a subscription exists. Its project and topic must match the
            // ones the packer sends to.
            await api.CreateSubscriptionAsync(serverQ, TopicName.FromProjectTopic("galroza-server", "serverQ"), pushConfig: null, ackDeadlineSeconds: 60);

            var packer = StartPacker();
            // Waiting for the Listen line makes sure the packer's subscription exists before the
            // publish.
            packer.WaitFor("Listen clientQ-P1");
            var publisher = await new PublisherClientBuilder { TopicName = TopicName.FromProjectTopic("galroza-server", "clientQ"), EmulatorDetection = emulator }.BuildAsync();
            await publisher.PublishAsync("hello packer");
            packer.WaitFor("Receive hello packer");

            kill(packer.Process.Id, 2);
            packer.Exit();
            Assert.Contains("Logout", packer.Output);
            Assert.Contains("Stop Packer.", packer.Output);
            var stops = api.Pull(serverQ, 10).ReceivedMessages.Select(m => JObject.Parse(m.Message.Data.ToStringUtf8())).ToList();
            // The stops must name exactly the two demo strategies, each once. They are sorted
            // because the pull order is not fixed.
            Assert.Equal(new[] { "grid", "hedge" }, stops.Select(stop => (string)stop["stg"]).OrderBy(stg => stg));
            Assert.All(stops, stop =>
            {
                Assert.Equal(("P1", "S1", "notify", "stop"), ((string)stop["packerId"], (string)stop["serverId"], (string)stop["type"], (string)stop["status"]));
                Assert.Matches(@"^\d{4}/\d\d/\d\d \d\d:\d\d:\d\d$", (string)stop["啟動時間"]);
            });
        }

        [Fact]
        public void StartEndsOnARefusedLoginOrAnUnknownCoin()
        {
            // Changing the secret in the copied documents makes the signature fail to match, so
            // DoLogin throws.
            var refused = StartPacker("demo-secret", "wrong-secret");
            refused.Exit();
            Assert.Contains("Exception: Login failed", refused.Output);

            var unknown = StartPacker("\"BTC\"", "\"XYZ\"");
            unknown.Exit();
            Assert.Contains("Unknown token XYZ", unknown.Output);
            // Both a successful and a failed login log text containing Login. Its absence shows
            // the coin check ends the run before any login is tried.
            Assert.DoesNotContain("Login", unknown.Output);
            Assert.NotEqual(0, unknown.Process.ExitCode);
        }
    }
}
