// Stand-in for the licence server (not available): a tiny HTTP server on 127.0.0.1 that answers every request of
// the program's HttpHelper (verify, register, can_add_company, disable_add_company, ...) with "0;..." = refused.
// Usage: LicenceServer [port]   (default 8765, the port of config.ini [licence] server)
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace LicenceServer
{
    public class Program
    {
        public const string REPLY = "0;The licence server refused the request.";

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8765;
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("Licence server stand-in on 127.0.0.1:" + port + ", refusing every request.");
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Answer(client)) { IsBackground = true }.Start();
            }
        }

        private static void Answer(TcpClient client)
        {
            try
            {
                using (client)
                using (NetworkStream stream = client.GetStream())
                {
                    stream.ReadTimeout = 2000;
                    StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                    string line = reader.ReadLine();
                    Console.WriteLine(line);
                    int length = 0;
                    while (!string.IsNullOrEmpty(line))
                    {
                        if (line.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
                        {
                            length = int.Parse(line.Substring(15).Trim());
                        }
                        line = reader.ReadLine();
                    }
                    byte[] body = Encoding.UTF8.GetBytes(REPLY);
                    byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: text/plain; charset=utf-8\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
                    stream.Write(head, 0, head.Length);
                    stream.Write(body, 0, body.Length);
                    // The form body is not needed for a refusal; it is read (when sent) only so that closing does not reset the link.
                    reader.ReadBlock(new char[length], 0, length);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
    }
}
