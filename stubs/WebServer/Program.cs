using System;

namespace WebServer
{
    /// <summary>
    /// Runs the stand-in of the product's web server until standard input closes.
    /// Arguments: port, certificate version, documents folder, access token.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            ProductWebServer server = new ProductWebServer(int.Parse(args[0]), int.Parse(args[1]), args[2], args[3]);
            server.Start();
            Console.WriteLine("Web server stand-in on http://127.0.0.1:" + args[0] + "/; close standard input to stop.");
            while (Console.ReadLine() != null)
            {
            }
            server.Stop();
        }
    }
}
