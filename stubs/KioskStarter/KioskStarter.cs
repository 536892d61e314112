// Stand-in for the product's kiosk starter, which is not part of this repository: prints the
// arguments it was started with.
using System;

namespace KioskStarter
{
    class Program
    {
        private static void Main(string[] args)
        {
            Console.WriteLine(string.Join(" ", args));
        }
    }
}
