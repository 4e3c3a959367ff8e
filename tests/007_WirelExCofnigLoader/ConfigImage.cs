/*
 * Builds a zero-filled byte buffer, lets a test write 32-bit integers and code page 1251 names at
 * fixed offsets for expanders and their sensors, then saves it to a temporary file and passes that
 * path to a CofnigLoader. The offsets are computed from the expander and sensor numbers.
 */
using System;
using System.IO;
using System.Text;
using Core.DeviceTypes;
using WirelExCofnigLoader;

namespace Tests.WirelExCofnigLoaderTests
{
    /// <summary>
    /// Образ конфигурации РРОП-И, записываемый по смещениям, которые читает загрузчик.
    /// </summary>
    internal sealed class ConfigImage
    {
        public readonly byte[] Bytes;

        public ConfigImage(int size = 492120)
        {
            Bytes = new byte[size];
        }

        public void Int(int offset, int value)
        {
            // GetBytes follows the machine's byte order and gives four bytes that overwrite
            // whatever an earlier call put there.
            BitConverter.GetBytes(value).CopyTo(Bytes, offset);
        }

        public void Name(int offset, string name)
        {
            Encoding.GetEncoding(1251).GetBytes(name).CopyTo(Bytes, offset);
        }

        public void Expander(int exp, int flags, string name = "")
        {
            Int(2584 + exp * 2508, flags);
            Name(41190 + exp * 2048, name);
        }

        public void Sensor(int exp, int sens, int flags, int subType = 0, string name = "")
        {
            // With exp 1 and sens 2 the flags go to 2508 + 8 * 16 = 2636.
            Int(exp * 2508 + (sens + 6) * 16, flags);
            Bytes[74336 + exp * 64 + sens] = (byte)subType;
            Name(41190 + (exp * 64 + sens) * 32, name);
        }

        public CofnigLoader Load()
        {
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, Bytes);
            var loader = new CofnigLoader(path, new DevicesCollection());
            // The file is deleted as soon as the constructor returns, so tests see only what the
            // loader read while it was being constructed.
            File.Delete(path);
            return loader;
        }
    }
}
