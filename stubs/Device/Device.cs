// Stand-in for the device that DATA_Sender talks to, so the program can be run without one.
// It is not the device: it reads once from each connection, prints the bytes it got in decimal,
// answers with how many bytes came, and closes.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json;

namespace DATA_Sender
{
    class Device
    {
        static void Main(string[] args)
        {
            // Port from the command line, else the one in IP_Details.json
            int port = args.Length > 0 ? int.Parse(args[0])
                : JsonConvert.DeserializeObject<IP_details>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "IP_Details.json"))).Port;

            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("Device stand-in listening on 127.0.0.1:" + port);

            while (true)
            {
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    NetworkStream stream = client.GetStream();

                    Byte[] data = new Byte[256];
                    Int32 bytes = stream.Read(data, 0, data.Length);
                    Console.WriteLine("Got: " + string.Join(" ", data.Take(bytes)));

                    Byte[] answer = Encoding.ASCII.GetBytes("Got " + bytes + " bytes");
                    stream.Write(answer, 0, answer.Length);
                }
            }
        }
    }
}
