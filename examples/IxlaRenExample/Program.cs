using System;

namespace IxlaRenExample
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            Console.WriteLine("IxlaRen example");
            return 0;
        }
    }
}
