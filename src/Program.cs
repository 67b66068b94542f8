/*
 * Reads IP_Details.json into an IP_details, pings the address and, only on a successful reply,
 * sends the configured bytes over one TCP connection and then a fixed start command over a second
 * connection. Main stores the address and port in the static fields before it calls SendTCP,
 * because SendTCP's finally block reads those fields to send the start command. Each send prints
 * the first reply read back, decoded as ASCII.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.NetworkInformation; // Importing namespace for pinging
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json;

namespace DATA_Sender
{
    class Program
    {
        /// <summary>
        /// Set in Main and read by SendTCP's finally block, so they must be assigned before SendTCP
        /// runs.
        /// </summary>
        public static string ip;
        public static int port;

        static void Main(string[] args)
        {
            StreamReader r = new StreamReader("IP_Details.json");
            string json = r.ReadToEnd();
            r.Close();
            IP_details details = JsonConvert.DeserializeObject<IP_details>(json);

            Ping pingSender = new Ping();

            // Check if the IP address is connectable
            PingReply reply = pingSender.Send(details.IPAddress, details.Port);

            ip = details.IPAddress;
            port = details.Port;

            string status = reply.Status.ToString();

            // The status is compared by its enum name, so any other IPStatus value skips both
            // sends.
            if (status == "Success")
            {
                SendTCP(details.IPAddress, port, details.Byte_data);
            }
            else
            {
                Console.WriteLine("IP Address Not pinging");
            }
        }

        public static void SendTCP(String IPA, int PortN, String data_b)
        {
            // Tokens are split on single spaces with empty entries dropped, so "1  2 255" yields
            // 1, 2 and 255.
            var byteStrings = data_b.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);

            NetworkStream stream = null;

            // Convert byteStrings in to byte []
            List<byte> byteStringvar = new List<byte>();
            foreach (var byteString in byteStrings)
            {
                // Each token is parsed as a decimal value from 0 to 255. This runs outside the
                // try, so a bad token throws out of SendTCP and the start command is not sent.
                byteStringvar.Add(Convert.ToByte(byteString));
            }
            byte[] byteString_array = byteStringvar.ToArray();

            Console.WriteLine("FInal Byte Array is: " + string.Join(" ", byteString_array));

            Console.WriteLine("IP Address" + IPA + "Port" + PortN.ToString());

            TcpClient tcpclnt = null;
            try
            {
                tcpclnt = new TcpClient(IPA, PortN);
                stream = tcpclnt.GetStream();

                Console.WriteLine("Sent");
                stream.Write(byteString_array, 0, byteString_array.Length);
                Console.WriteLine("Complite");

                // Response
                Byte[] responseBytes1 = new Byte[256];
                String responseData1 = String.Empty;

                // Read the content until  at 256 bytes length
                Int32 bytes1 = stream.Read(responseBytes1, 0, responseBytes1.Length);

                responseData1 = System.Text.Encoding.ASCII.GetString(responseBytes1, 0, bytes1);
                Console.WriteLine("Response Data is {0}:", responseData1);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            finally
            {
                // Close the TcpClient
                stream?.Close();
                tcpclnt?.Close();

                // Start command
                SendTCPstartcommand(ip, port);
            }

        }

        public static void SendTCPstartcommand(String IPA, int PortN)
        {
            var byteArray = new byte[] { 0xAA, 0x99, 0x00, 0x05, 0x47, 0xFF, 0x83, 0xFF, 0xFF, 0x97, 0x60 };

            Console.WriteLine("Strat Array is: " + string.Join(" ", byteArray));

            TcpClient tcpclnt = null;
            NetworkStream stream = null;
            try
            {
                // This opens a new connection, separate from the one used for the data bytes.
                // Errors are printed, not rethrown.
                tcpclnt = new TcpClient(IPA, PortN);
                stream = tcpclnt.GetStream();

                stream.Write(byteArray, 0, byteArray.Length);

                // Response
                Byte[] responseBytes = new Byte[256];
                String responseData = String.Empty;

                // Read the content until  at 256 bytes length
                Int32 bytes = stream.Read(responseBytes, 0, responseBytes.Length);
                responseData = System.Text.Encoding.ASCII.GetString(responseBytes, 0, bytes);
                Console.WriteLine("Response Data is {0}:", responseData);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            finally
            {
                // Close the TcpClient
                stream?.Close();
                tcpclnt?.Close();
            }
        }
    }
}
