/*
 * Checks Lorvara's logging paths: Log filtering into a System.Diagnostics trace listener, syslog
 * datagrams from SysLogTraceListener and from the static SysLog, and MqttTraceListener publishing
 * to an in-process MQTTnet broker. Each network test first binds a loopback receiver on a free
 * port and then points the sender at it, so the datagram or message that arrives can be checked.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Lorvara.Logging;
using MQTTnet.Server;
using Xunit;

namespace Lorvara.Tests
{
    public class LoggingTests
    {
        /// <summary>
        /// Captures what Lorvara's TraceListener base passes to its Trace hook, so the test can see
        /// the level and final text of each message.
        /// </summary>
        private class Collector : Lorvara.Logging.TraceListener
        {
            public readonly ConcurrentQueue<(TraceEventType, string)> Messages = new ConcurrentQueue<(TraceEventType, string)>();

            protected override void Trace(TraceEventType eventType, string message)
                => Messages.Enqueue((eventType, message));
        }

        private static string Receive(UdpClient udp)
        {
            // UdpClient.Receive throws once five seconds pass, so a missing datagram fails the
            // test instead of blocking it.
            udp.Client.ReceiveTimeout = 5000;
            IPEndPoint from = null;
            return Encoding.UTF8.GetString(udp.Receive(ref from));
        }

        [Fact]
        public void Log_PassesLevelledMessagesToTheListenerAsOne()
        {
            var collector = new Collector();
            // Trace.Listeners is shared by the whole process, so the collector is removed in
            // finally to keep it out of other tests.
            System.Diagnostics.Trace.Listeners.Add(collector);
            try
            {
                // With the level set to Warning, the Information call below is dropped and only
                // the Warning call reaches the listener.
                Log.Init("TestApp", TraceLevel.Warning);
                Log.Information("hidden {0}", 1);
                Log.Warning("shown {0}", 2);
                Assert.Single(collector.Messages);
                Assert.True(collector.Messages.TryDequeue(out var m));
                Assert.Equal(TraceEventType.Warning, m.Item1);
                // The text carries the application name given to Init, a separator, and the
                // message with its argument filled in.
                Assert.Contains("TestApp | shown 2", m.Item2);
            }
            finally
            {
                System.Diagnostics.Trace.Listeners.Remove(collector);
            }
        }

        [Fact]
        public void SysLogTraceListener_SendsOneDatagramAtTheEventsLevel()
        {
            using var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            var listener = new SysLogTraceListener(IPAddress.Loopback, ((IPEndPoint)udp.Client.LocalEndPoint).Port);
            // An Error event is expected to carry the syslog priority prefix <3>; the format
            // string and its argument arrive as one formatted text ending in a line break.
            listener.TraceEvent(new TraceEventCache(), "tests", TraceEventType.Error, 1, "disk {0}", "full");
            var text = Receive(udp);
            Assert.StartsWith("<3> ", text);
            Assert.EndsWith("disk full" + Environment.NewLine, text);
        }

        [Fact]
        public void SysLog_SendsOnlyWhatPassesTheFilter()
        {
            using var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            // SetEndPoint and Severity are set on the static SysLog, so their values outlast this
            // test.
            SysLog.SetEndPoint(IPAddress.Loopback, ((IPEndPoint)udp.Client.LocalEndPoint).Port);
            // Severity works as a flag mask; Debug is not in it, so the first call sends nothing
            // and the only datagram is the warning, which carries the prefix <4>.
            SysLog.Severity = Severity.Error | Severity.Warning;
            SysLog.Log(Severity.Debug, "not {0}", "sent");
            SysLog.Log(Severity.Warning, "low {0}", "space");
            var text = Receive(udp);
            Assert.StartsWith("<4> ", text);
            Assert.EndsWith(" low space", text);
        }

        [Fact]
        public async Task MqttTraceListener_PublishesToTheBroker()
        {
            // Binding to port 0 and reading back the assigned port finds a free port, which is
            // released again for the broker.
            var port = new TcpListener(IPAddress.Loopback, 0).Cast(l => { l.Start(); var p = ((IPEndPoint)l.LocalEndpoint).Port; l.Stop(); return p; });
            var factory = new MqttServerFactory();
            var options = factory.CreateServerOptionsBuilder().WithDefaultEndpoint().WithDefaultEndpointBoundIPAddress(IPAddress.Loopback).WithDefaultEndpointPort(port).Build();
            using var server = factory.CreateMqttServer(options);
            var received = new TaskCompletionSource<(string, string)>();
            // The interceptor sees every publish; TrySetResult keeps the first one and ignores any
            // later one.
            server.InterceptingPublishAsync += e =>
            {
                received.TrySetResult((e.ApplicationMessage.Topic, Encoding.UTF8.GetString(e.ApplicationMessage.Payload)));
                return Task.CompletedTask;
            };
            await server.StartAsync();

            var listener = new MqttTraceListener("127.0.0.1:" + port, "printing/trace");
            listener.TraceEvent(new TraceEventCache(), "tests", TraceEventType.Information, 1, "job uploaded");
            // The ten-second delay bounds the wait; if the delay finishes first, the Same
            // assertion fails.
            var done = await Task.WhenAny(received.Task, Task.Delay(10000));
            Assert.Same(received.Task, done);
            Assert.Equal("printing/trace", received.Task.Result.Item1);
            Assert.Contains("job uploaded", received.Task.Result.Item2);
            listener.Broker = "";
            await server.StopAsync();
        }
    }
}
