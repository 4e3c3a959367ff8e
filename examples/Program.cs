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
                case "lon": LonExample.Run(); return 0;
                case "commonserver": CommonServerExample.Run(); return 0;
                case "cofnig": CofnigExample.Run(); return 0;
                case "hubs": HubsExample.Run(); return 0;
                default:
                    Console.WriteLine("Подкоманды: automapper, transport, commonserver, lon, cofnig, hubs");
                    return 1;
            }
        }
    }
}
