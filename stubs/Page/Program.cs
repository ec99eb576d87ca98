using System;
using System.Threading;

namespace Page
{
    /// <summary>
    /// Sends each line of standard input as a message and prints every message received, until
    /// standard input closes and the given seconds have passed. Arguments: url, seconds.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            using (PageClient page = new PageClient(args[0]))
            {
                new Thread(() =>
                {
                    foreach (string message in page.Messages.GetConsumingEnumerable())
                    {
                        Console.WriteLine("< " + message);
                    }
                }) { IsBackground = true }.Start();

                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    Console.WriteLine("> " + line);
                    page.Send(line);
                }
                Thread.Sleep(1000 * int.Parse(args[1]));
            }
        }
    }
}
