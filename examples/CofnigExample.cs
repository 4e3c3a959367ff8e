/*
 * Fills a zeroed byte image by hand at fixed offsets, writes it to a temporary file and reads it
 * back through CofnigLoader. It prints the header info, each expander with its sensors, the
 * routers, the named partitions, the node tree and the saved XML. All helpers write into the one
 * static Image, so Run finishes filling it before the file is written, and the file is deleted
 * only after the loader is disposed.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Core.DeviceTypes;
using Streletc;
using WirelExCofnigLoader;

namespace Examples
{
    /// <summary>
    /// 007: образ конфигурации РРОП-И с двумя расширителями, датчиками, маршрутизатором и разделами
    /// записывается в файл, загружается и разбирается.
    /// </summary>
    internal static class CofnigExample
    {
        private static readonly byte[] Image = new byte[492120];

        private static void PutInt(int offset, int value)
        {
            // Writes the four bytes of value in BitConverter's machine byte order, overwriting
            // whatever was already at offset.
            BitConverter.GetBytes(value).CopyTo(Image, offset);
        }

        private static void PutName(int offset, string name)
        {
            // Encodes with code page 1251 and copies only the encoded bytes, with no terminator or
            // padding, so the rest of the slot keeps its previous bytes.
            Encoding.GetEncoding(1251).GetBytes(name).CopyTo(Image, offset);
        }

        private static void PutSensor(int exp, int sens, int type, int subType, int partition, string name)
        {
            // The offset steps 2508 bytes per expander and 16 bytes per sensor, starting at entry
            // sens + 6. The value ORs 0x40, the sensor number, type shifted left by 9 and
            // partition minus 1 shifted left by 14. For expander 0, sensor 5, type 7 and partition
            // 16, the offset is (5 + 6) * 16 = 176 and the value is 0x40 | 5 | 0xE00 | 0x3C000 =
            // 0x3CE45.
            PutInt(exp * 2508 + (sens + 6) * 16, 0x40 | sens | type << 9 | (partition - 1) << 14);
            Image[74336 + exp * 64 + sens] = (byte)subType;
            // Names take 32-byte slots indexed by exp * 64 + sens, so sensor 1 of expander 0 lands
            // at 41190 + 32 = 41222.
            PutName(41190 + (exp * 64 + sens) * 32, name);
        }

        public static void Run()
        {
            PutInt(4, 9 << 2);
            Image[76] = 0x34;
            Image[77] = 0x12;
            // Расширитель 0 (тип 64) с тремя датчиками, расширитель 1 (тип 65) без имени.
            PutInt(2584, 0x400);
            // Uses the same name slot PutSensor would compute for expander 0, sensor 0.
            PutName(41190, "Склад");
            Image[74320] = 3;
            PutSensor(0, 1, 1, 0, 1, "Окно");
            PutSensor(0, 2, 2, 1, 2, "Дверь");
            PutSensor(0, 5, 7, 0, 16, "Сирена");
            // Uses the offset of the earlier PutInt moved by one 2508-byte expander block, and
            // also sets bit 19.
            PutInt(2508 + 2584, 0x400 | 1 << 19);
            PutInt(359328, 0x2000);
            PutName(360536, "Маршрутизатор этажа");
            PutName(76816, "Вход");
            PutName(76816 + 16, "Склад");
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, Image);
            using (var loader = new CofnigLoader(path, new DevicesCollection()))
            {
                Console.WriteLine("Файл {0}: корректен = {1}", path, loader.IsCorrect());
                ConfigInfo info = loader.GetInfo();
                Console.WriteLine("Код системы 0x{0:X4}, канал {1}, {2}", info.SystemCode, info.ChanelNumber, info.FrequencyRange);
                Console.WriteLine("Расширители:");
                foreach (BaseStreletcInfo expander in loader.GetExpanders())
                {
                    Console.WriteLine("  {0} {1} «{2}» прошивка {3}", expander.Number, expander.Type, expander.Name, expander.FirmwareVersion);
                    foreach (BaseStreletcInfo sensor in loader.GetSensors(expander.Id))
                    {
                        Console.WriteLine("    датчик {0} «{1}» ({2}) раздел {3}, параметры РРОП {4}", sensor.SensNum, sensor.Name, sensor.TypeName, sensor.LocalPartition, BitConverter.ToString(sensor.RropParams));
                    }
                }
                Console.WriteLine("Маршрутизаторы:");
                foreach (BaseStreletcInfo router in loader.GetRouters())
                {
                    Console.WriteLine("  {0} «{1}»", router.Number, router.Name);
                }
                Console.WriteLine("Разделы с именами:");
                foreach (StreletcPartition.Info partition in loader.GetPartitions())
                {
                    if (partition.Name.Length != 0)
                    {
                        Console.WriteLine("  прибор {0}, раздел {1} «{2}»", partition.DeviceNumber, partition.Number, partition.Name);
                    }
                }
                Console.WriteLine("Дерево:");
                PrintNode(loader.GetNode(), 1);
                Console.WriteLine("Сохранённый XML:");
                Console.WriteLine(loader.Save());
            }
            File.Delete(path);
        }

        private static void PrintNode(TreeNode node, int level)
        {
            // Indents by two spaces per level, so the root, printed at level 1, gets two spaces.
            Console.WriteLine("{0}{1}", new string(' ', level * 2), node.Text);
            foreach (TreeNode child in node.Nodes)
            {
                PrintNode(child, level + 1);
            }
        }
    }
}
