using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Utils;
using Xunit;

namespace CyberCafeMonitorClient.Tests
{
    public class TcpIpTests
    {
        private static async Task<string> SendOverLoopback(string message, int headerType)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                using (TcpClient sender = new TcpClient())
                {
                    await sender.ConnectAsync(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
                    using (TcpClient receiver = await listener.AcceptTcpClientAsync())
                    {
                        await TcpIp.WriteAsync(sender.GetStream(), message, headerType);
                        return await TcpIp.ReadAsync(receiver.GetStream(), headerType);
                    }
                }
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public async Task FramedMessageLongerThanTheBufferArrivesWhole()
        {
            string message = new string('网', 2000) + "end";

            Assert.Equal(message, await SendOverLoopback(message, 1));
        }

        [Fact]
        public async Task BackToBackFramedMessagesAreReadOneAtATime()
        {
            MemoryStream stream = new MemoryStream();
            await TcpIp.WriteAsync(stream, "first", 1);
            await TcpIp.WriteAsync(stream, "第二条", 1);
            stream.Position = 0;

            Assert.Equal("first", await TcpIp.ReadAsync(stream, 1));
            Assert.Equal("第二条", await TcpIp.ReadAsync(stream, 1));
        }

        [Fact]
        public async Task UnframedMessageArrivesAsSent()
        {
            Assert.Equal("status:ok", await SendOverLoopback("status:ok", 0));
        }

        [Fact]
        public async Task StreamClosedInsideTheHeaderGivesEmpty()
        {
            Assert.Equal("", await TcpIp.ReadAsync(new MemoryStream(new byte[] { 5 }), 1));
        }
    }
}
