/*
 * Tests run the plug-in's EntryPoint against a TerminalStandIn whose terminal log is written to a
 * StringWriter, so each check reads that text. They cover the start warning and Sentry event, the
 * terminal-log sink's level mapping, failures at start and at dispose, and closed orders posted to
 * a local HttpListener that plays the CRM.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reactive.Disposables;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Plugin.Extensions;
using Resto.Front.Api;
using Sentry;
using Serilog;
using Xunit;

// The plug-in, the terminal's PluginContext and the Sentry SDK are static, so no two tests run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Plugin.Tests
{
    public class PluginTests
    {
        private readonly StringWriter log = new();
        private readonly TerminalStandIn terminal;

        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets an empty log, and the
        /// constructor resets the PluginContext members that earlier tests replaced.
        /// </summary>
        public PluginTests() => terminal = new TerminalStandIn(log, "Front 1", "Main Street", "42");

        [Fact]
        public void StartWarnsThroughSentryAndTheTerminalLogAndDisposeStops()
        {
            var plugin = new EntryPoint();

            Assert.Contains("WARN  Start project:\"iiko-sailplay\", version:\"10.11.20\", env:\"dev\"", log.ToString());
            // The start warning must have raised a Sentry event; the Information entry after it is
            // expected to leave only a breadcrumb, so the last event id must not change.
            var startEvent = SentrySdk.LastEventId;
            Assert.NotEqual(SentryId.Empty, startEvent);
            Log.Information("Only a breadcrumb");
            Assert.Equal(startEvent, SentrySdk.LastEventId);

            plugin.Dispose();
            Assert.EndsWith("INFO  Plugin stopped." + Environment.NewLine, log.ToString());
        }

        [Fact]
        public void FailedStartIsLoggedAndNotThrown()
        {
            // With no operation service the start fails; the constructor must not throw, and the
            // error is expected as the first log line.
            PluginContext.Operations = null;

            new EntryPoint();

            Assert.StartsWith("ERROR ", log.ToString());
        }

        [Fact]
        public void TerminalLogSinkMapsLevels()
        {
            var logger = new LoggerConfiguration().MinimumLevel.Debug().WriteTo.IikoSink().CreateLogger();

            logger.Debug("debug");
            logger.Fatal(new InvalidOperationException("down"), "fatal");
            logger.Information("info");
            logger.Error("error");
            logger.Error(new InvalidOperationException("boom"), "failed");

            var n = Environment.NewLine;
            // Debug is expected as WARN, Fatal and Error as ERROR with the exception after a
            // space, and Information as INFO.
            Assert.Equal($"WARN  debug{n}ERROR fatal System.InvalidOperationException: down{n}INFO  info{n}ERROR error{n}ERROR failed System.InvalidOperationException: boom{n}", log.ToString());
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void DisposeGoesOnWhenASubscriptionThrows(bool comObjectReleased)
        {
            Exception error = comObjectReleased ? new InvalidComObjectException("released") : new InvalidOperationException("broken");
            PluginContext.Notifications = new ThrowingSubscription(error);
            var plugin = new EntryPoint();

            plugin.Dispose();

            // A released COM object is expected to pass without an error line, any other exception
            // to be logged, and the plug-in must still reach its stop message.
            Assert.Equal(!comObjectReleased, log.ToString().Contains("ERROR broken System.InvalidOperationException"));
            Assert.EndsWith("INFO  Plugin stopped." + Environment.NewLine, log.ToString());
        }

        [Fact]
        public async Task ClosedOrderIsPostedToTheCrmAndARefusalOrNoAnswerIsLogged()
        {
            // Port 0 lets the system pick a free port; the probe is stopped so that the
            // HttpListener can take that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
            probe.Stop();
            using var crm = new HttpListener();
            crm.Prefixes.Add(url);
            crm.Start();
            // Set before EntryPoint starts, because PluginContext.Initialize reads SAILPLAY_URL
            // when it creates the client.
            Environment.SetEnvironmentVariable("SAILPLAY_URL", url);
            var plugin = new EntryPoint();
            // Started before CloseOrder, because SendPurchase blocks until the post gets an
            // answer.
            Task<(string, string, string)> Answer(HttpStatusCode status) => Task.Run(() =>
            {
                var context = crm.GetContext();
                var body = new StreamReader(context.Request.InputStream).ReadToEnd();
                context.Response.StatusCode = (int)status;
                context.Response.Close();
                return (context.Request.Url.AbsolutePath, context.Request.UserAgent, body);
            });

            var request = Answer(HttpStatusCode.OK);
            terminal.CloseOrder(7, 12.5m);
            Assert.Equal(("/api/v2/purchases/new/", "iiko-sailplay/10.11.20 (dev)", "order_num=7&price=12.5"), await request);
            Assert.Contains("INFO  Order 7 sent to SailPlay", log.ToString());

            var refused = Answer(HttpStatusCode.BadRequest);
            terminal.CloseOrder(8, 1m);
            await refused;
            Assert.Contains("ERROR Order 8 was not sent to SailPlay", log.ToString());

            // With the listener stopped, order 9 finds no server, and its failure is logged while
            // CloseOrder returns normally.
            crm.Stop();
            terminal.CloseOrder(9, 1m);
            Assert.Contains("ERROR Order 9 was not sent to SailPlay", log.ToString());
            plugin.Dispose();
        }

        private sealed class ThrowingSubscription(Exception error) : INotificationService, IObservable<Order>
        {
            public IObservable<Order> OrderClosed => this;

            /// <summary>
            /// Disposing the subscription throws the given error, so EntryPoint's Dispose meets it.
            /// </summary>
            public IDisposable Subscribe(IObserver<Order> observer) => Disposable.Create(() => throw error);
        }
    }
}
