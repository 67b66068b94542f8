/*
 * Target address, port and space-separated decimal byte text read from JSON.
 */
namespace DATA_Sender
{
    class IP_details
    {
        public string IPAddress { get; set; }
        public int Port { get; set; }
        public string Byte_data { get; set; }
    }
}
