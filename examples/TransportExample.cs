using System;
using System.Reflection;
using BaseAdapterTransport.Core.Transport.Impl;
using Localization.Attributes;

namespace Examples
{
    /// <summary>
    /// 006: ключ локализации каждой ошибки облачного клиента.
    /// </summary>
    internal static class TransportExample
    {
        public static void Run()
        {
            foreach (CloudClientErrors error in Enum.GetValues(typeof(CloudClientErrors)))
            {
                var attribute = typeof(CloudClientErrors).GetField(error.ToString()).GetCustomAttribute<DescriptionLocAttribute>();
                Console.WriteLine("{0,2} {1,-20} {2}", (int)error, error, attribute.Key);
            }
        }
    }
}
