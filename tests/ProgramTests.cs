/*
 * Runs the program's entry point end to end against a local listener and checks what it sends and
 * prints. Run writes the config, switches working folder and console, invokes Main synchronously,
 * then restores both. Listen and Answer play the device on a background task, so Main's
 * connections find a peer while the test thread waits in Run.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace DATA_Sender.Tests
{
    // Runs the program's Main in a temporary working folder with its own IP_Details.json.
    // Working folder and console are shared by the process, so these tests stay in one class.
    public class ProgramTests
    {
        static string Run(int port, string byteData)
        {
            string folder = Directory.CreateTempSubdirectory().FullName;
            File.WriteAllText(Path.Combine(folder, "IP_Details.json"),
                $$"""{"IPAddress": "127.0.0.1", "Port": {{port}}, "Byte_data": "{{byteData}}"}""");
            string before = Directory.GetCurrentDirectory();
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Directory.SetCurrentDirectory(folder);
            Console.SetOut(output);
            try
            {
                // DoNotWrapExceptions lets an exception from Main arrive as itself rather than
                // inside TargetInvocationException, so a test can assert OverflowException
                // directly.
                Assembly.Load("DATA_Sender").EntryPoint.Invoke(null, BindingFlags.DoNotWrapExceptions, null, new object[] { new string[0] }, null);
            }
            finally
            {
                Console.SetOut(console);
                Directory.SetCurrentDirectory(before);
            }
            return output.ToString();
        }

        // A listener on a free port of 127.0.0.1, standing in for the device.
        static TcpListener Listen(out int port)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // Port 0 asks the system for any free port; the port actually bound is read back for
            // the config.
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            return listener;
        }

        // Reads what one connection sends, answers with a reply, and closes.
        static byte[] Answer(TcpListener listener, int count, string reply)
        {
            using (TcpClient client = listener.AcceptTcpClient())
            {
                NetworkStream stream = client.GetStream();
                byte[] data = new byte[count];
                int read = 0;
                // One Read may return fewer bytes than were sent, so reading repeats until exactly
                // count bytes arrive.
                while (read < count)
                {
                    read += stream.Read(data, read, count - read);
                }
                stream.Write(Encoding.ASCII.GetBytes(reply));
                return data;
            }
        }

        [Fact]
        public async Task SendsByteDataThenStartCommand()
        {
            TcpListener listener = Listen(out int port);
            // Both accepts run in order on one background task because Run blocks the test thread
            // until Main returns.
            Task<byte[][]> device = Task.Run(() => new[] { Answer(listener, 4, "first reply"), Answer(listener, 11, "second reply") });

            string output = Run(port, "170 153  0 5");
            byte[][] received = await device;

            // The double space yields no byte, so four bytes arrive; the second message starts
            // with the same values in hex (0xAA is 170, 0x99 is 153) and adds seven more.
            Assert.Equal(new byte[] { 170, 153, 0, 5 }, received[0]);
            Assert.Equal(new byte[] { 0xAA, 0x99, 0x00, 0x05, 0x47, 0xFF, 0x83, 0xFF, 0xFF, 0x97, 0x60 }, received[1]);
            Assert.Contains("Response Data is first reply", output);
            Assert.Contains("Response Data is second reply", output);
            listener.Stop();
        }

        [Fact]
        public void SendsNothingWhenPingTimesOut()
        {
            // Port 0 is also the ping's timeout, so the ping cannot answer in time
            string output = Run(0, "1 2");

            Assert.Contains("IP Address Not pinging", output);
            Assert.DoesNotContain("Strat Array is", output);
        }

        [Fact]
        public void TokenThatIsNotAByteFailsBeforeConnecting()
        {
            TcpListener listener = Listen(out int port);

            // 256 is one past the largest byte, so parsing throws, and no pending connection shows
            // this happened before any connect.
            Assert.Throws<OverflowException>(() => Run(port, "1 256"));
            Assert.False(listener.Pending());
            listener.Stop();
        }

        [Fact]
        public void RefusedConnectionStillTriesStartCommand()
        {
            TcpListener listener = Listen(out int port);
            // Stopping at once frees the port, so connecting to it is refused.
            listener.Stop();

            string output = Run(port, "1 2");

            // Splitting yields one more piece than there are matches, so this expects the refusal
            // printed exactly twice.
            Assert.Equal(2, output.Split("Connection refused").Length - 1);
            Assert.Contains("Strat Array is", output);
        }
    }
}
