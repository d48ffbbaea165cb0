namespace Caltavex.Tests
{
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Runtime.InteropServices;
    using Xunit;

    public class MessageProtocolTests
    {
        /// <summary>Answers each request as a plug-in server does, from the connect/message callbacks.</summary>
        private sealed class ReplyingServer : MessageServer
        {
            public ReplyingServer(string name) : base(name)
            {
            }

            protected override void OnConnect_(IntPtr client)
            {
            }

            protected override void OnMessage_(IntPtr client, IMessage message)
            {
                using (var reply = new MessageHandle(MessageType.Response))
                {
                    reply.Message.SetInt("Result", message.GetInt("Param") + 1);
                    reply.Message.SetString("Method", message.GetString("Method").ToUpperInvariant());
                    reply.Message.SetByteArray("Data", message.GetByteArray("Data").Reverse().ToArray());
                    SendToClient(client, reply.Message);
                }
            }
        }

        /// <summary>A client as a native hook uses it: 015's registration and connection, then the
        /// library's client calls for sending and reading.</summary>
        private sealed class HookClient : MessageClient
        {
            public HookClient(string name) : base(name)
            {
            }

            public void Send(IMessage message)
            {
                if (!SendToServer(handle, message.Handle))
                {
                    throw new Win32Exception();
                }
            }

            public void Receive(IMessage message)
            {
                if (!ReceiveFromServer(handle, message.Handle, 10000))
                {
                    throw new Win32Exception();
                }
            }

            [DllImport("MessageProtocol.dll", SetLastError = true)]
            private static extern bool SendToServer(IntPtr client, IntPtr message);

            [DllImport("MessageProtocol.dll", SetLastError = true)]
            private static extern bool ReceiveFromServer(IntPtr client, IntPtr message, int timeoutMs);
        }

        private static string NewName()
        {
            return "MessageProtocolTest" + Guid.NewGuid().ToString("N");
        }

        [Fact]
        public void ClientRequestIsAnsweredByServer()
        {
            string name = NewName();
            using (var server = new ReplyingServer(name))
            using (var client = new HookClient(name))
            using (var request = new MessageHandle(MessageType.Request))
            using (var reply = new MessageHandle(MessageType.Test))
            {
                server.Start();
                client.Connect();
                request.Message.SetInt("Param", 41);
                request.Message.SetString("Method", "grüezi");
                request.Message.SetByteArray("Data", new byte[] { 1, 2, 3 });
                client.Send(request.Message);
                client.Receive(reply.Message);

                Assert.Equal(MessageType.Response, reply.Message.Type);
                Assert.Equal(42, reply.Message.GetInt("Result"));
                Assert.Equal("GRÜEZI", reply.Message.GetString("Method"));
                Assert.Equal(new byte[] { 3, 2, 1 }, reply.Message.GetByteArray("Data"));
                Assert.Equal("Response {Result=42, Method=\"GRÜEZI\", Data=[030201]}", reply.Message.Text);
                client.Disconnect();
                server.Stop();
            }
        }

        [Fact]
        public void ServerNameIsHeldByOneLiveServer()
        {
            string name = NewName();
            using (var client = new HookClient(name))
            {
                Assert.Throws<Win32Exception>(() => client.Connect());
                using (new ReplyingServer(name))
                {
                    Assert.Throws<Win32Exception>(() => new ReplyingServer(name));
                    client.Connect();
                }

                Assert.Throws<Win32Exception>(() => client.Connect());
            }
        }

        [Fact]
        public void ValueIsReadOnlyUnderItsType()
        {
            using (var handle = new MessageHandle(MessageType.Request))
            {
                var message = handle.Message;
                message.SetInt("Param", 7);
                Assert.Equal("Invalid type of: Param", Assert.Throws<Exception>(() => message.GetString("Param")).Message);
                Assert.Equal("Invalid type of: Param", Assert.Throws<Exception>(() => message.SetString("Param", "x")).Message);
                Assert.False(message.Exists("Plugin"));
                Assert.Throws<Win32Exception>(() => message.GetString("Plugin"));
            }
        }
    }
}
