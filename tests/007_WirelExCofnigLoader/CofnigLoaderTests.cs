/*
 * Tests the loader for configuration images, with ConfigImage building an image byte by byte at
 * fixed offsets. Each test loads an image and disposes the loader, then checks the info block,
 * expanders, routers, sensors, partitions, the node tree or the XML from Save. Presence flags are
 * tested by leaving them out of some records, which must then not show up.
 */
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Core.DeviceTypes;
using Core.tree;
using Streletc;
using Xunit;

namespace Tests.WirelExCofnigLoaderTests
{
    public class CofnigLoaderTests
    {
        /// <summary>
        /// Presence bit for expander records; the expander type is placed from bit 19 up.
        /// </summary>
        private const int Present = 0x400;
        /// <summary>
        /// Presence bit for sensor records.
        /// </summary>
        private const int SensorPresent = 0x40;

        [Fact]
        public void Load_WholeImage_IsCorrect()
        {
            var image = new ConfigImage();
            image.Expander(0, Present);
            using (var loader = image.Load())
            {
                Assert.True(loader.IsCorrect());
                Assert.Single(loader.GetExpanders());
            }
        }

        [Fact]
        public void Load_FileOfWrongSize_IsNotCorrectAndHoldsNothing()
        {
            // The explicit length 492119 gives an image of the wrong size, so none of the content
            // written below may be read.
            var image = new ConfigImage(492119);
            image.Expander(0, Present, "Склад");
            image.Int(359328, 0x2000);
            using (var loader = image.Load())
            {
                Assert.False(loader.IsCorrect());
                Assert.Empty(loader.GetExpanders());
                Assert.Empty(loader.GetRouters());
            }
        }

        [Theory]
        [InlineData(9, "2", "868 МГц")]
        [InlineData(7, "7", "434 МГц")]
        public void GetInfo_ChannelAbove7_Is868BandNumberedFrom1(int channel, string number, string band)
        {
            var image = new ConfigImage();
            // The channel goes in from bit 2. Channel 9 must give number 2 in the 868 band, so
            // channels above 7 count again from 1, while 7 stays 7 in the 434 band.
            image.Int(4, channel << 2 | 0x3 | 0x80);
            // The system code is stored low byte first, so 34 then 12 reads as 0x1234.
            image.Bytes[76] = 0x34;
            image.Bytes[77] = 0x12;
            using (var loader = image.Load())
            {
                var info = loader.GetInfo();
                Assert.Equal(0x1234, info.SystemCode);
                Assert.Equal(number, info.ChanelNumber);
                Assert.Equal(band, info.FrequencyRange);
            }
        }

        [Fact]
        public void GetExpanders_ReportsPresentTypes0And1As64And65_EmptyNameKeepsFactoryName()
        {
            var image = new ConfigImage();
            image.Expander(0, Present, "Склад");
            // Firmware version 3 is expected for expander 0 from this byte.
            image.Bytes[74320] = 0x23;
            // Type 1 with no name, so it keeps the factory name for type 65.
            image.Expander(2, Present | 1 << 19);
            // Type 2 is present but must not be reported.
            image.Expander(3, Present | 2 << 19, "Тип 2");
            // All low bits are set but 0x400 is missing, so this record is not present.
            image.Expander(4, 0x3FF | 1 << 19, "Нет бита");
            using (var loader = image.Load())
            {
                var expanders = loader.GetExpanders().Cast<BaseStreletcInfo>().ToList();
                Assert.Equal(new[] { 0, 2 }, expanders.Select(e => e.Number));
                Assert.Equal(new byte[] { 64, 65 }, expanders.Select(e => e.Type));
                Assert.Equal(new[] { "Склад", "Расширитель с реле" }, expanders.Select(e => e.Name));
                Assert.Equal(3, expanders[0].FirmwareVersion);
                Assert.Equal(2, expanders[1].Id);
                // Param is XML that carries the expander number.
                Assert.Contains("<Field Name=\"expNum\" Value=\"2\" />", expanders[1].Param);
            }
        }

        [Fact]
        public void GetRouters_ReportsSlotsWithBit13()
        {
            var image = new ConfigImage();
            // Router slots are 20 bytes apart from 359328, and slot 0 has bit 13 set.
            image.Int(359328, 0x2000);
            image.Name(360536, "Этаж 1");
            // Slot 1 has every lower bit but not bit 13, so it is skipped; slot 3 at +60 is
            // reported.
            image.Int(359328 + 20, 0x1FFF);
            image.Int(359328 + 60, 0x2000);
            using (var loader = image.Load())
            {
                var routers = loader.GetRouters().Cast<BaseStreletcInfo>().ToList();
                Assert.Equal(new[] { 0, 3 }, routers.Select(r => r.Number));
                // Slot 3 has no name and gets the default router name.
                Assert.Equal(new[] { "Этаж 1", "Маршрутизатор" }, routers.Select(r => r.Name));
                Assert.All(routers, r => Assert.Equal(1, r.LogickType));
            }
        }

        [Fact]
        public void GetSensors_ReadsPresentRecordsAndTheirBitFields()
        {
            var image = new ConfigImage();
            // Record 1 of expander 1 has address 5, bit 8, the value 2 from bit 9, local partition
            // argument 1 and a name.
            image.Sensor(1, 1, SensorPresent | 5 | 1 << 8 | 2 << 9, 1, "Дверь");
            // No present bit, so this record is skipped.
            image.Sensor(1, 2, 3 << 9, 0, "Нет бита");
            image.Sensor(1, 47, SensorPresent | 1 << 9 | 15 << 14 | 1 << 20);
            // Present, but the expected list stops at 47.
            image.Sensor(1, 48, SensorPresent | 1 << 9);
            using (var loader = image.Load())
            {
                var sensors = loader.GetSensors(1).Cast<BaseStreletcInfo>().ToList();
                Assert.Equal(new[] { 1, 47 }, sensors.Select(s => s.SensNum));
                var door = sensors[0];
                Assert.Equal("Дверь", door.Name);
                Assert.Equal(1, door.ExpNum);
                Assert.Equal(5, door.SensAddr);
                Assert.Equal(1, door.NeedRadioProgramming);
                Assert.Equal(1, door.LocalPartition);
                // Parameter byte 0 holds 2 with bit 5 set.
                Assert.Equal(2 | 1 << 5, door.RropParams[0]);
                Assert.Contains("<Field Name=\"subType\" Value=\"1\" />", door.Param);
                // Sensor 47, built from 15 << 14 | 1 << 20, must give local partition 16 and
                // parameter byte 0x8F.
                Assert.Equal(16, sensors[1].LocalPartition);
                Assert.Equal(0x8F, sensors[1].RropParams[1]);
                Assert.Null(sensors[1].AdditionalStreletcParams);
            }
        }

        [Fact]
        public void GetSensors_TypeWithAdditionalParams_ReadsTheIndexedBlock()
        {
            var image = new ConfigImage();
            // Type 7 from bit 9 selects a type with an extra 32-byte block.
            image.Sensor(0, 3, SensorPresent | 7 << 9);
            // The value written at 3 * 16 + 104 must come back as parameter byte 3.
            image.Int(3 * 16 + 104, 0x43);
            // The first and last bytes of the block at 1528 + 3 * 32 show that all 32 bytes are
            // read.
            image.Bytes[1528 + 3 * 32] = 0x11;
            image.Bytes[1528 + 3 * 32 + 31] = 0x22;
            using (var loader = image.Load())
            {
                var siren = (BaseStreletcInfo)loader.GetSensors(0).Single();
                Assert.Equal(0x43, siren.RropParams[3]);
                Assert.Equal(32, siren.AdditionalStreletcParams.Length);
                Assert.Equal(0x11, siren.AdditionalStreletcParams[0]);
                Assert.Equal(0x22, siren.AdditionalStreletcParams[31]);
            }
        }

        [Fact]
        public void GetPartitions_NumbersFrom1AndReadsDelaysAndFlagsPerDevice()
        {
            var image = new ConfigImage();
            image.Name(76816 + 18 * 16, "Склад");
            image.Int(2508 + 1124 + 2 * 8, 0x53);
            // Bit 2 of byte 2 is bitmap bit 2 * 8 + 2 = 18, so AutoArmEnable turns on for list
            // index 18 only.
            image.Bytes[74022 + 2] = 1 << 2;
            // Bit 1 of this byte turns AutomaticCheck on for all 16 partitions of device 1,
            // indexes 16 to 31.
            image.Bytes[74310] = 1 << 1;
            image.Bytes[74054 + 16 + 2] = 4;
            image.Bytes[360152 + 16 + 2] = 6;
            using (var loader = image.Load())
            {
                var partitions = loader.GetPartitions().Cast<StreletcPartition.Info>().ToList();
                // All 256 partitions are listed, not only the ones written here.
                Assert.Equal(256, partitions.Count);
                // List index 18 is device 1, number 3: 16 partitions per device, numbered from 1.
                var store = partitions[18];
                Assert.Equal("Склад", store.Name);
                Assert.Equal(1, store.DeviceNumber);
                Assert.Equal(3, store.Number);
                // 0x53 splits into OffDelay 3 from the low nibble and OnDelay 5 from the high
                // nibble.
                Assert.Equal(3, store.OffDelay);
                Assert.Equal(5, store.OnDelay);
                Assert.Equal(4, store.AutoOn);
                Assert.Equal(6, store.AutoReset);
                Assert.True(store.AutoArmEnable);
                Assert.False(partitions[17].AutoArmEnable);
                Assert.All(partitions.Skip(16).Take(16), p => Assert.True(p.AutomaticCheck));
                Assert.False(partitions[2].AutomaticCheck);
            }
        }

        /// <summary>
        /// Expander 0 of type 64 gets a typed and an untyped sensor; expander 1 of type 65 gets one
        /// typed sensor.
        /// </summary>
        private static ConfigImage TwoExpandersWithSensors()
        {
            var image = new ConfigImage();
            image.Expander(0, Present, "Склад");
            image.Sensor(0, 1, SensorPresent | 1 << 9, 0, "Окно");
            image.Sensor(0, 2, SensorPresent, 0, "Без типа");
            image.Expander(1, Present | 1 << 19);
            image.Sensor(1, 1, SensorPresent | 1 << 9);
            return image;
        }

        /// <summary>
        /// Only the type-64 expander gets child nodes, and the untyped sensor shows with the
        /// fallback text.
        /// </summary>
        [Fact]
        public void GetNode_NestsSensorsUnderType64Expanders()
        {
            using (var loader = TwoExpandersWithSensors().Load())
            {
                TreeNode root = loader.GetNode();
                Assert.Equal("РРОП-И", root.Text);
                Assert.Equal(2, root.Nodes.Count);
                var expander = Assert.IsType<StreletcExpanderTreeNode>(root.Nodes[0]);
                Assert.Equal(new[] { "Извещатель охранный оптико-электронный", "Неопознанный датчик" },
                    expander.Nodes.Cast<TreeNode>().Select(n => n.Text));
                var sensor = Assert.IsType<StreletcSensorTreeNode>(expander.Nodes[0]);
                // The sensor node keeps its loaded data as XML that includes its number.
                Assert.Contains("<Field Name=\"sensNum\" Value=\"1\" />", sensor.LoadedData);
                // The type-65 expander has no child nodes, even though a sensor was written for
                // it.
                Assert.Empty(root.Nodes[1].Nodes);
            }
        }

        [Fact]
        public void Save_WritesType64ExpanderItemsWithSensorsAndAResourceForEach()
        {
            var xml = new XmlDocument();
            using (var loader = TwoExpandersWithSensors().Load())
            {
                // The loader is disposed once the XML string is taken; the checks run on the
                // parsed document.
                xml.LoadXml(loader.Save());
            }
            var expander = (XmlElement)xml.SelectSingleNode("/Root/Items/Item");
            // Only the type-64 expander becomes an item.
            Assert.Single(xml.SelectNodes("/Root/Items/Item"));
            Assert.Equal("Склад", expander.GetAttribute("name"));
            Assert.Equal("0", expander.GetAttribute("addres"));
            var sensors = expander.SelectNodes("Item").Cast<XmlElement>().ToList();
            Assert.Equal(new[] { "Окно", "Без типа" }, sensors.Select(s => s.GetAttribute("name")));
            // The untyped sensor gets the error image key.
            Assert.Equal(new[] { "StreletcSensor", "StreletcSensorError" }, sensors.Select(s => s.GetAttribute("imageKey")));
            var resources = xml.SelectNodes("/Root/Resources/Resource").Cast<XmlElement>().ToList();
            // Four resources: the first carries the expander's id, and the second is sensor 1's.
            Assert.Equal(4, resources.Count);
            Assert.Equal(expander.GetAttribute("id"), resources[0].GetAttribute("id"));
            Assert.Equal("1", resources[1].SelectSingleNode("Info/Fields/Field[@Name='sensNum']/@Value").Value);
        }
    }
}
