/*
 * Tests MessagePort against the dispatch-server stub. MessageDispatcherClass.Send plays the
 * target, and the handler on MessageReceived records each batch. The tests check that a port gets
 * only its own address's messages, one batch per Send and none after unregistering, and that
 * register and unregister must alternate.
 */
using System;
using System.Collections.Generic;
using System.Net;
using torneTec.Common.CmnDSMessageDispatchServer2;
using torneTec.DMAPort.Interfaces;
using Xunit;

namespace torneTec.DMAPort.Tests
{
    public class MessagePortTests
    {
        private static readonly IPAddress Target = IPAddress.Parse("127.0.0.3");

        [Fact]
        public void DeliversTheTargetsMessagesUntilUnregistered()
        {
            var received = new List<List<string>>();
            using (var port = new MessagePort(Target.ToString()))
            {
                port.RegisterMessageCallback();
                // Send delivers synchronously, so the batch is recorded before the assertion
                // below.
                port.MessageReceived += (sender, e) => received.Add(e.Messages);

                MessageDispatcherClass.Send(Target, "first", "second");
                // A different address, which must not reach this port.
                MessageDispatcherClass.Send(IPAddress.Parse("127.0.0.4"), "other target");
                Assert.Equal(new[] { "first", "second" }, Assert.Single(received));

                port.UnregisterMessageCallback();
                MessageDispatcherClass.Send(Target, "late");
                Assert.Single(received);
            }
        }

        [Fact]
        public void RegisterAndUnregisterMustAlternate()
        {
            using (var port = new MessagePort(Target))
            {
                port.RegisterMessageCallback();
                Assert.Equal(Properties.Resources.ALREADY_REGISTERED,
                             Assert.Throws<Exception>(() => port.RegisterMessageCallback()).Message);

                port.UnregisterMessageCallback();
                Assert.Equal(Properties.Resources.NOT_REGISTERED,
                             Assert.Throws<Exception>(() => port.UnregisterMessageCallback()).Message);
            }
        }
    }
}
