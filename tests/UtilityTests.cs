/*
 * Tests for shared helpers, each using only public calls. One group checks collection and command
 * behaviour. Another drives a WorkerService subclass through start, stop, failure and restart. The
 * rest cover a directory copy into a temp folder, a cookie round trip against a local
 * HttpListener, and saving and deleting credentials. FreePort and Reply serve the HTTP test, and
 * CountingWorker records each run so the timing tests can count them.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Common;
using Common.Extensions;
using Xunit;

namespace IxreVex.Tests
{
    public class UtilityTests
    {
        [Fact]
        public void BlockingListWorksAsAList()
        {
            var list = new BlockingList<string> { "a", "c" };
            list.Insert(1, "b");
            // After the insert the list is a, b, c, so the indexer replaces c with d.
            list[2] = "d";

            Assert.Equal(new[] { "a", "b", "d" }, list.ToArray());
            Assert.Equal(1, list.IndexOf("b"));
            Assert.True(list.Remove("a"));
            Assert.DoesNotContain("a", list);
            list.RemoveAt(0);
            Assert.Equal(new[] { "d" }, list.ToArray());
        }

        [Fact]
        public void DelegateCommandAsksItsPredicateAndRaisesChanges()
        {
            object executed = null;
            var allowed = false;
            var raised = 0;
            var command = new DelegateCommand(p => executed = p, p => allowed);
            command.CanExecuteChanged += (s, e) => raised++;

            Assert.False(command.CanExecute(null));
            allowed = true;
            command.RaiseCanExecuteChanged();
            Assert.True(command.CanExecute(null));
            command.Execute("go");

            // Only the explicit raise is counted, so Execute must not raise CanExecuteChanged.
            Assert.Equal(1, raised);
            Assert.Equal("go", executed);
            // A command built from a parameterless action with no predicate reports that it can
            // execute.
            Assert.True(new DelegateCommand(() => { }).CanExecute(null));
        }

        [Fact]
        public void AWorkerRepeatsItsWorkUntilStopped()
        {
            var worker = new CountingWorker();

            worker.Start(TimeSpan.FromMilliseconds(10));
            // Waits up to ten seconds for three runs at a 10 ms interval, rather than sleeping for
            // a fixed time.
            Assert.True(SpinWait.SpinUntil(() => worker.Runs >= 3, TimeSpan.FromSeconds(10)));
            worker.Stop();
            // The first sleep lets any run still in progress finish. The second shows that the
            // count no longer grows after Stop.
            Thread.Sleep(200);
            var runs = worker.Runs;
            Thread.Sleep(200);

            Assert.False(worker.IsRunning);
            Assert.Equal(runs, worker.Runs);
        }

        [Fact]
        public void AFailingOrRestartedWorkerStillRunsOnceAnInterval()
        {
            var failing = new CountingWorker { Fails = true };
            // With a ten-minute interval only the first run fits in 200 ms, so a count of 1 shows
            // the exception caused no immediate retry.
            failing.Start(TimeSpan.FromMinutes(10));
            Thread.Sleep(200);
            failing.Stop();
            Assert.Equal(1, failing.Runs);

            // Stopped and started again while its first run is still working: that run ends there.
            var worker = new CountingWorker();
            // Closing the gate makes the first run block inside DoServiceWork.
            worker.Gate.Reset();
            // The AsyncLocal value set before Start flows into that start's runs, marking them as
            // start 1.
            CountingWorker.StartedAs.Value = 1;
            worker.Start(TimeSpan.FromMilliseconds(10));
            Assert.True(SpinWait.SpinUntil(() => worker.Runs == 1, TimeSpan.FromSeconds(10)));
            worker.Stop();
            CountingWorker.StartedAs.Value = 2;
            worker.Start(TimeSpan.FromMilliseconds(10));
            // Releases the run from the first start that is still blocked.
            worker.Gate.Set();
            // Five runs from the second start while the first still has one show that the stopped
            // loop did not resume after its blocked run returned.
            Assert.True(SpinWait.SpinUntil(() => worker.RunsByStart[2] >= 5, TimeSpan.FromSeconds(10)));
            worker.Stop();

            Assert.Equal(1, worker.RunsByStart[1]);
        }

        [Fact]
        public void DirectoryCopyCopiesSubfolders()
        {
            using (var folder = new TempFolder())
            {
                var source = Directory.CreateDirectory(folder.File("source")).FullName;
                Directory.CreateDirectory(Path.Combine(source, "sub"));
                File.WriteAllText(Path.Combine(source, "a.txt"), "a");
                File.WriteAllText(Path.Combine(source, "sub", "b.txt"), "b");
                var target = folder.File("target");

                // Reading sub/b.txt afterwards checks that nested folders are copied along with
                // the flag passed as true.
                FileHelper.DirectoryCopy(source, target, true);

                Assert.Equal("a", File.ReadAllText(Path.Combine(target, "a.txt")));
                Assert.Equal("b", File.ReadAllText(Path.Combine(target, "sub", "b.txt")));
            }
        }

        [Fact]
        public async Task AdvancedWebClientSendsBackTheCookieTheServerSet()
        {
            var port = FreePort();
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add($"http://127.0.0.1:{port}/");
                listener.Start();
                string cookieSentBack = null;
                // The server handles exactly two requests. The first sets a session cookie. The
                // second records the Cookie header it receives and answers 401.
                var server = Task.Run(() =>
                {
                    var first = listener.GetContext();
                    first.Response.AppendCookie(new Cookie("session", "abc", "/"));
                    Reply(first, 200);
                    var second = listener.GetContext();
                    cookieSentBack = second.Request.Headers["Cookie"];
                    Reply(second, 401);
                });

                using (var client = new AdvancedWebClient { Timeout = 10 })
                {
                    Assert.Equal("ok", client.DownloadString($"http://127.0.0.1:{port}/login"));
                    // The 401 surfaces as a WebException that the extension recognises, while an
                    // unrelated exception type gives false.
                    var denied = Assert.Throws<WebException>(() => client.DownloadString($"http://127.0.0.1:{port}/files"));

                    Assert.True(denied.IsUnauthorizedStatusCode());
                    Assert.False(new InvalidOperationException().IsUnauthorizedStatusCode());
                }

                // Assert.Same fails if the delay wins, so a server that hangs fails the test
                // instead of blocking it.
                Assert.Same(server, await Task.WhenAny(server, Task.Delay(TimeSpan.FromSeconds(10))));
                // The cookie from the first response comes back on the second request, so the
                // client keeps cookies between calls.
                Assert.Contains("session=abc", cookieSentBack);
            }
        }

        [Fact]
        public void CredentialsAreSavedReadAndDeleted()
        {
            var manager = new WindowsCredentialManagerHelper();

            manager.SaveCredentials("ann@example.com", "secret", "IxreVexTest");
            var saved = manager.GetCredentials("IxreVexTest");
            manager.DeleteCredentials("IxreVexTest");

            Assert.Equal("ann@example.com", saved.UserName);
            Assert.Equal("secret", saved.Password);
            // After deletion a lookup by the same target name returns null.
            Assert.Null(manager.GetCredentials("IxreVexTest"));
        }

        /// <summary>
        /// Binding to port 0 lets the OS pick a free loopback port. The probe is stopped so
        /// HttpListener can take the port.
        /// </summary>
        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>
        /// The status and the "ok" body are sent when the response is closed.
        /// </summary>
        private static void Reply(HttpListenerContext context, int status)
        {
            var body = System.Text.Encoding.UTF8.GetBytes("ok");
            context.Response.StatusCode = status;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        /// <summary>
        /// Counts every run, in total and per start, and can block or throw on demand.
        /// </summary>
        private class CountingWorker : WorkerService
        {
            /// <summary>
            /// Which Start a run came from: the value set before that Start flows into its runs.
            /// </summary>
            public static readonly AsyncLocal<int> StartedAs = new AsyncLocal<int>();

            /// <summary>
            /// Changed with Interlocked because DoServiceWork runs off the test thread.
            /// </summary>
            private int _runs;

            public int Runs => _runs;
            /// <summary>
            /// Indexed by StartedAs, from 0 to 2. Index 0 counts runs from tests that never set it.
            /// </summary>
            public int[] RunsByStart { get; } = new int[3];
            public bool Fails { get; set; }
            /// <summary>
            /// Starts set, so Wait returns at once unless a test resets the gate.
            /// </summary>
            public ManualResetEventSlim Gate { get; } = new ManualResetEventSlim(true);

            protected override void DoServiceWork()
            {
                Interlocked.Increment(ref _runs);
                // Counted before Gate.Wait, so a run that is blocked is already visible, which the
                // restart test depends on.
                Interlocked.Increment(ref RunsByStart[StartedAs.Value]);
                Gate.Wait();
                if (Fails)
                    throw new InvalidOperationException("failed");
            }
        }
    }
}
