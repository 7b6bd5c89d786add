using System;

namespace Client
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
        }
    }
}
