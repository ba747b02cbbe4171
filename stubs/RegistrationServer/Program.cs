// Stand-in for the product registration server that 021_ProductRegistration posts to
// (through 009 KeyValidator.RegisterProduct and xEngine.Framework.WebHelper). It listens on
// 127.0.0.1 only, is reached through http_proxy, and refuses every registration: each request
// gets HTTP 200 with a body that does not start with "0^", so no key is ever handed out.
//
//   mono bin/RegistrationServer.exe [port]     (port 0 or none: any free port)
//
// It prints the port it listens on, then one line per request (method, target, form body).
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace RegistrationServer
{
    class Program
    {
        const string Refusal = "Registration refused: this server registers no product.";

        static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 0;
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("Listening on 127.0.0.1:{0}", ((IPEndPoint)listener.LocalEndpoint).Port);
            Console.Out.Flush();

            while (true)
            {
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    try
                    {
                        Answer(client.GetStream());
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("Error: {0}", ex.Message);
                    }
                    Console.Out.Flush();
                }
            }
        }

        static void Answer(NetworkStream stream_)
        {
            StreamReader reader = new StreamReader(stream_, Encoding.ASCII);
            string requestLine = reader.ReadLine();
            if (requestLine == null)
            {
                return;
            }

            int length = 0;
            bool expectContinue = false;
            string line;
            while (!string.IsNullOrEmpty(line = reader.ReadLine()))
            {
                int colon = line.IndexOf(':');
                if (colon < 0)
                {
                    continue;
                }
                string name = line.Substring(0, colon).Trim();
                string value = line.Substring(colon + 1).Trim();
                if (string.Equals(name, "Content-Length", StringComparison.OrdinalIgnoreCase))
                {
                    length = int.Parse(value);
                }
                else if (string.Equals(name, "Expect", StringComparison.OrdinalIgnoreCase) && value.StartsWith("100"))
                {
                    expectContinue = true;
                }
            }

            if (expectContinue)
            {
                Write(stream_, "HTTP/1.1 100 Continue\r\n\r\n");
            }

            char[] body = new char[length];
            int read = 0;
            while (read < length)
            {
                int n = reader.Read(body, read, length - read);
                if (n <= 0)
                {
                    break;
                }
                read += n;
            }

            Console.WriteLine("{0} {1}", requestLine, new string(body, 0, read));

            Write(stream_, string.Format("HTTP/1.1 200 OK\r\nContent-Type: text/plain\r\nContent-Length: {0}\r\nConnection: close\r\n\r\n{1}",
                Encoding.ASCII.GetByteCount(Refusal), Refusal));
        }

        static void Write(NetworkStream stream_, string text_)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text_);
            stream_.Write(bytes, 0, bytes.Length);
            stream_.Flush();
        }
    }
}
