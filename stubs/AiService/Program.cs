// Stand-in for the LANVELIO AI web service: the command that runs it on this machine.
// Usage: mono AiService.exe <port>  serves http://127.0.0.1:<port>/api/mcblpaid/ until the process ends.
using System;
using System.Threading;

namespace AiService
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length != 1 || !int.TryParse(args[0], out int port) || port < 1 || port > 65535)
            {
                Console.Error.WriteLine("Usage: AiService.exe <port>");
                return 2;
            }
            var host = new AiServiceHost();
            host.Start(port);
            Console.WriteLine("AI service stand-in listening on " + host.BaseUrl);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
