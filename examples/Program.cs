using System;

namespace Examples
{
    /// <summary>
    /// Примеры частей программы: по одной подкоманде на библиотеку.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            var command = args.Length > 0 ? args[0] : string.Empty;
            switch (command)
            {
                case "automapper": AutoMapperExample.Run(); return 0;
                case "transport": TransportExample.Run(); return 0;
                default:
                    Console.WriteLine("Подкоманды: automapper, transport");
                    return 1;
            }
        }
    }
}
