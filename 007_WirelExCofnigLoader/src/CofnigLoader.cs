/*
 * Loads a fixed-size binary configuration image from a file into unmanaged memory and decodes it
 * into partition, expander, router and sensor info objects, a WinForms tree and an XML export.
 * Every decoding method reads fields straight from PropsInMem by byte offset and bit mask.
 * Expander records are 2508 bytes apart, and sensor records sit 16 bytes apart inside them.
 * GetNode and Save both start from GetExpanders and pass each expander's Id to GetSensors. Save
 * fills the two string builders, and CompileTree wraps them into one document. Dispose frees the
 * native image through Free, so it has to come after every read.
 */
using System;
using System.Collections.Generic;
using Core;
using Core.tree;
using System.IO;
using System.Text;
using System.Xml;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Core.DeviceTypes;

namespace WirelExCofnigLoader {
    public class CofnigLoader : IDisposable {

        private string fileName;

        private byte[] ByteArray;

        private bool Compressed;

        /// <summary>
        /// Native copy of the file image that all getters decode by offset. It is allocated in the
        /// constructor and released only by Free.
        /// </summary>
        private unsafe NetStruct* PropsInMem;

        private unsafe TRanrotBGenerator* RandGen;

        private unsafe GlobPartStruct* Global_GlobPart;

        private unsafe ExpStateStruct*[] Global_ExpState;

        /// <summary>
        /// Table of 16 four-byte pointer slots. Free releases each slot and then the table itself.
        /// </summary>
        private unsafe byte** PowerLevels;

        /// <summary>
        /// Same 16-slot layout as PowerLevels, but Free skips zero slots here.
        /// </summary>
        private unsafe byte** ChildExpanderPowerLevels;

        private unsafe SettingsStruct* SettInMem;

        /// <summary>
        /// Holds the concatenated Item elements that Save appends and CompileTree places under
        /// Items.
        /// </summary>
        private StringBuilder itemBuilder;

        /// <summary>
        /// Holds the Resource elements, one per exported device, that CompileTree places under
        /// Resources.
        /// </summary>
        private StringBuilder resBuilder;

        /// <summary>
        /// Supplies DeviceDescription lookups by type and sub-type, giving the names written into
        /// Param and the icons written by Save.
        /// </summary>
        private DevicesCollection devicesCollection;

        /// <summary>
        /// Set once by the constructor from the file length and only read by IsCorrect.
        /// </summary>
        private bool isCorrect;

        /// <summary>
        /// Reads the file into a new NetStruct image. The file is correct when it holds exactly
        /// one image; any other size leaves the image zeroed.
        /// </summary>
        public unsafe CofnigLoader(string fileName, DevicesCollection devicesCollection)
        {
            this.fileName = fileName;
            this.devicesCollection = devicesCollection;
            itemBuilder = new StringBuilder();
            resBuilder = new StringBuilder();
            ByteArray = File.ReadAllBytes(fileName);
            isCorrect = ByteArray.Length == sizeof(NetStruct);
            byte[] image = isCorrect ? ByteArray : new byte[sizeof(NetStruct)];
            // The native block is always sizeof(NetStruct) bytes, whichever array is copied. Later
            // offset reads therefore stay within the block even for a wrong-sized file.
            PropsInMem = (NetStruct*)NativeHeap.@new((uint)image.Length);
            // After this copy, all decoding goes through PropsInMem and none of it uses ByteArray.
            Marshal.Copy(image, 0, (IntPtr)PropsInMem, image.Length);
        }

        private unsafe void Free()
        {
            // Offsets 0 to 60 in steps of 4 visit 16 slots. Only non-zero slots are passed to
            // NativeHeap.Free before the table itself is freed.
            if (ChildExpanderPowerLevels != null)
            {
                int offset = 0;
                do
                {
                    uint level = (uint)(*(int*)((byte*)ChildExpanderPowerLevels + offset));
                    if (level != 0)
                    {
                        NativeHeap.Free((void*)level);
                    }
                    offset += 4;
                }
                while (offset < 64);
                NativeHeap.Free(ChildExpanderPowerLevels);
            }
            // Unlike the loop above, every one of the 16 slots is passed to NativeHeap.Free, zero
            // or not, before the table is freed.
            if (PowerLevels != null)
            {
                int offset = 0;
                do
                {
                    NativeHeap.Free((void*)(*(int*)((byte*)PowerLevels + offset)));
                    offset += 4;
                }
                while (offset < 64);
                NativeHeap.Free(PowerLevels);
            }
            // Each remaining block is deleted with the byte count shown. A null pointer is
            // skipped, so blocks that were never allocated are left alone.
            if (Global_GlobPart != null)
            {
                NativeHeap.delete(Global_GlobPart, 18u);
            }
            if (SettInMem != null)
            {
                NativeHeap.delete(SettInMem, 1376u);
            }
            if (RandGen != null)
            {
                NativeHeap.delete(RandGen, 76u);
            }
            // The constructor always allocates this block, so it is released whenever Free runs.
            if (PropsInMem != null)
            {
                NativeHeap.delete(PropsInMem, 492120u);
            }
        }

        /// <summary>
        /// Fills a router record in place and clears two doubles for the expander number in the
        /// main image. It has no return value and no checks on ExpNum.
        /// </summary>
        private unsafe void NewDMRouter(DMRouterStruct* pDMRouter, int ExpNum)
        {
            // The AND with -4128764 clears bits 0, 1, 3–15 and 17–21 of the word at offset 12. The
            // OR with 65540 (0x10004) sets bits 2 and 16, so the low 22 bits end as 0x10004 and
            // the higher bits are kept. Bytes 4, 5, 8 and 9 then get 17, and bytes 6, 7, 10 and 11
            // get 34.
            byte* router = (byte*)pDMRouter;
            *(int*)(router + 12) = (*(int*)(router + 12) & -4128764 | 65540);
            *(sbyte*)(router + 4) = 17;
            *(sbyte*)(router + 8) = 17;
            *(sbyte*)(router + 5) = 17;
            *(sbyte*)(router + 9) = 17;
            *(sbyte*)(router + 6) = 34;
            *(sbyte*)(router + 10) = 34;
            *(sbyte*)(router + 7) = 34;
            *(sbyte*)(router + 11) = 34;
            // The two zeroed doubles sit 256 bytes apart, one per expander in each of two 8-byte
            // tables. For example, ExpNum 3 clears offsets 359792 and 360048.
            byte* propsInMem = (byte*)PropsInMem;
            *(double*)(ExpNum * 8 + propsInMem + 359768) = 0.0;
            *(double*)(ExpNum * 8 + propsInMem + 360024) = 0.0;
        }

        /// <summary>
        /// Writes nine zero shorts, covering bytes 0 to 17. This matches the 18-byte size Free uses
        /// when deleting Global_GlobPart.
        /// </summary>
        private unsafe void NewGlobPart(GlobPartStruct* pPart)
        {
            byte* part = (byte*)pPart;
            *(short*)part = 0;
            *(short*)(part + 2) = 0;
            *(short*)(part + 4) = 0;
            *(short*)(part + 6) = 0;
            *(short*)(part + 8) = 0;
            *(short*)(part + 10) = 0;
            *(short*)(part + 12) = 0;
            *(short*)(part + 14) = 0;
            *(short*)(part + 16) = 0;
        }

        /// <summary>
        /// Zeroes bytes 0 to 17 as nine shorts. The AND with -12 then clears bits 0, 1 and 3 of the
        /// word at offset 20, and the OR sets bit 2. The low four bits become 4, and the higher
        /// bits are kept.
        /// </summary>
        private unsafe void NewExpState(ExpStateStruct* pExp)
        {
            byte* exp = (byte*)pExp;
            *(short*)exp = 0;
            *(short*)(exp + 2) = 0;
            *(short*)(exp + 4) = 0;
            *(short*)(exp + 6) = 0;
            *(short*)(exp + 8) = 0;
            *(short*)(exp + 10) = 0;
            *(short*)(exp + 12) = 0;
            *(short*)(exp + 14) = 0;
            *(short*)(exp + 16) = 0;
            *(int*)(exp + 20) = (*(int*)(exp + 20) & -12 | 4);
        }

        /// <summary>
        /// Produces an Info element with Type and ImportedFromStreletc attributes and a Fields
        /// list. GetSensors stores the result as a sensor's Param, and Save embeds it unescaped
        /// inside a Resource.
        /// </summary>
        private unsafe string SensorToString(int ExpNum, int SensNum, string name)
        {
            StringBuilder builder = new StringBuilder();
            TextWriter textWriter = new StringWriter(builder);
            XmlTextWriter xmlTextWriter = new XmlTextWriter(textWriter);
            xmlTextWriter.WriteStartElement("Info");
            xmlTextWriter.WriteAttributeString("Type", $"{name}");
            xmlTextWriter.WriteAttributeString("ImportedFromStreletc", $"{1}");
            xmlTextWriter.WriteStartElement("Fields");
            AddField(xmlTextWriter, "expNum", $"{ExpNum}");
            AddField(xmlTextWriter, "sensNum", $"{SensNum}");
            // The sensor word lies at ExpNum*2508 + (SensNum+6)*16. For example, ExpNum 1 and
            // SensNum 2 read offset 2508 + 128 = 2636, the same place GetSensors reads through its
            // own sensOffset.
            int sensOffset = (SensNum + 6) * 16;
            int expOffset = ExpNum * 2508;
            byte* propsInMem = (byte*)PropsInMem;
            // Bit fields of that one word: bits 0–5 address, bit 8 radio programming, bits 9–13
            // type, bits 14–17 partition, bits 18–19 checkup period, bit 20 checkup presence. The
            // unsigned shift keeps high bits from sign-extending.
            AddField(xmlTextWriter, "sensAddr", $"{(uint)(*(int*)(propsInMem + expOffset + sensOffset) & 0x3F)}");
            AddField(xmlTextWriter, "needRadioProgramming", $"{(uint)(*(int*)(propsInMem + expOffset + sensOffset) >>> 8 & 1)}");
            // The 4-bit partition is stored zero-based and reported plus one, giving 1 to 16.
            AddField(xmlTextWriter, "streletcPartition", $"{(uint)((*(int*)(propsInMem + expOffset + sensOffset) >>> 14 & 0xF) + 1)}");
            AddField(xmlTextWriter, "checkupPeriod", $"{(uint)(*(int*)(propsInMem + expOffset + sensOffset) >>> 18 & 3)}");
            AddField(xmlTextWriter, "checkupExist", $"{(uint)(*(int*)(propsInMem + expOffset + sensOffset) >>> 20 & 1)}");
            AddField(xmlTextWriter, "number", $"{SensNum}");
            AddField(xmlTextWriter, "type", $"{(uint)(*(int*)(propsInMem + expOffset + sensOffset) >>> 9 & 0x1F)}");
            // Sub-types sit in a separate byte table at 74336, with 64 bytes per expander indexed
            // by sensor number.
            AddField(xmlTextWriter, "subType", $"{*(byte*)(SensNum + (propsInMem + ExpNum * 64) + 74336)}");
            xmlTextWriter.WriteEndElement();
            xmlTextWriter.WriteEndElement();
            xmlTextWriter.Close();
            textWriter.Close();
            return builder.ToString();
        }

        /// <summary>
        /// Builds the same Info/Fields shape as SensorToString, from the expander's word at offset
        /// 2584 and bit 0 of its word at offset 92. GetRouters also calls it with a router number,
        /// which indexes the same 2508-byte expander stride.
        /// </summary>
        private unsafe string ExpanderToString(int ExpNum, string name)
        {
            StringBuilder builder = new StringBuilder();
            TextWriter textWriter = new StringWriter(builder);
            XmlTextWriter xmlTextWriter = new XmlTextWriter(textWriter);
            xmlTextWriter.WriteStartElement("Info");
            xmlTextWriter.WriteAttributeString("Type", $"{name}");
            xmlTextWriter.WriteAttributeString("ImportedFromStreletc", $"{1}");
            xmlTextWriter.WriteStartElement("Fields");
            AddField(xmlTextWriter, "expNum", $"{ExpNum}");
            int expOffset = ExpNum * 2508;
            byte* propsInMem = (byte*)PropsInMem;
            // Bits 13–14 give the checkup period, bits 11–12 the checkup time, and bits 18 and 17
            // the two arming restrictions. Bit 10 of this word is the presence flag that
            // GetExpanders tests.
            AddField(xmlTextWriter, "checkupPeriod", $"{(uint)(*(int*)(expOffset + propsInMem + 2584) >>> 13 & 3)}");
            AddField(xmlTextWriter, "checkupTime", $"{(uint)(*(int*)(expOffset + propsInMem + 2584) >>> 11 & 3)}");
            AddField(xmlTextWriter, "armImpossibleOnFaults", $"{(uint)(*(int*)(expOffset + propsInMem + 2584) >>> 18 & 1)}");
            AddField(xmlTextWriter, "armImpossibleOnTampers", $"{(uint)(*(int*)(expOffset + propsInMem + 2584) >>> 17 & 1)}");
            AddField(xmlTextWriter, "changePassword", $"{(uint)(*(int*)(expOffset + propsInMem + 92) & 1)}");
            AddField(xmlTextWriter, "number", $"{ExpNum}");
            xmlTextWriter.WriteEndElement();
            xmlTextWriter.WriteEndElement();
            xmlTextWriter.Close();
            textWriter.Close();
            return builder.ToString();
        }

        /// <summary>
        /// Decodes two 32-bit words. From the second word: the low nibble is the arm delay, the
        /// next nibble the disarm delay, and bits 8–10 three flags. From the first word: bits 0–4
        /// and 5–9 are relay links, bits 10–25 the partitions link, and bits 26–30 the global
        /// number.
        /// </summary>
        private unsafe string PartsStructToString(PartsStruct* part)
        {
            byte* partBytes = (byte*)part;
            StringBuilder builder = new StringBuilder();
            TextWriter textWriter = new StringWriter(builder);
            XmlTextWriter xmlTextWriter = new XmlTextWriter(textWriter);
            xmlTextWriter.WriteStartElement("PartsStruct");
            xmlTextWriter.WriteAttributeString("ArmDelay", $"{(uint)(*(int*)(partBytes + 4) & 15)}");
            xmlTextWriter.WriteAttributeString("DisarmDelay", $"{(uint)(*(int*)(partBytes + 4) >>> 4 & 15)}");
            xmlTextWriter.WriteAttributeString("FireWarning", $"{(uint)(*(int*)(partBytes + 4) >>> 8 & 1)}");
            xmlTextWriter.WriteAttributeString("GlobalNumber", $"{(uint)(*(int*)partBytes >>> 26 & 0x1F)}");
            xmlTextWriter.WriteAttributeString("KPRelayLink", $"{(uint)(*(int*)partBytes >>> 5 & 0x1F)}");
            xmlTextWriter.WriteAttributeString("OwnRelayLink", $"{(uint)(*(int*)partBytes & 0x1F)}");
            xmlTextWriter.WriteAttributeString("PartitionsLink", $"{(uint)(*(int*)partBytes >>> 10 & 0xFFFF)}");
            xmlTextWriter.WriteAttributeString("ResetFireOnDisarm", $"{(uint)(*(int*)(partBytes + 4) >>> 9 & 1)}");
            xmlTextWriter.WriteAttributeString("TechnologicalAlarm", $"{(uint)(*(int*)(partBytes + 4) >>> 10 & 1)}");
            xmlTextWriter.WriteEndElement();
            xmlTextWriter.Close();
            textWriter.Close();
            return builder.ToString();
        }

        /// <summary>
        /// The Delay element takes the raw byte at offset 4. The three masks come from the first
        /// word: bits 0–5, 6–11 and 12–14.
        /// </summary>
        private unsafe string RelayStructToString(RelayStruct* relay)
        {
            byte* relayBytes = (byte*)relay;
            StringBuilder builder = new StringBuilder();
            TextWriter textWriter = new StringWriter(builder);
            XmlTextWriter xmlTextWriter = new XmlTextWriter(textWriter);
            xmlTextWriter.WriteStartElement("RelayStruct");
            xmlTextWriter.WriteStartElement("Delay");
            xmlTextWriter.WriteString($"{*(relayBytes + 4)}");
            xmlTextWriter.WriteEndElement();
            xmlTextWriter.WriteStartElement("KpEventMask");
            xmlTextWriter.WriteString($"{(uint)(*(int*)relayBytes >>> 6 & 0x3F)}");
            xmlTextWriter.WriteEndElement();
            xmlTextWriter.WriteStartElement("OwnEventMask");
            xmlTextWriter.WriteString($"{(uint)(*(int*)relayBytes & 0x3F)}");
            xmlTextWriter.WriteEndElement();
            xmlTextWriter.WriteStartElement("OwnOperationType");
            xmlTextWriter.WriteString($"{(uint)(*(int*)relayBytes >>> 12 & 7)}");
            xmlTextWriter.WriteEndElement();
            xmlTextWriter.WriteEndElement();
            xmlTextWriter.Close();
            textWriter.Close();
            return builder.ToString();
        }

        /// <summary>
        /// The output is built as raw text, so item and resource fragments must already be valid
        /// XML. Both builders are fields; Save clears them before filling them.
        /// </summary>
        private string CompileTree()
        {
            // Fragments are appended without parsing. An empty builder yields empty Items or
            // Resources elements rather than an error.
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
            stringBuilder.Append("<Root>");
            stringBuilder.Append("<Items>");
            stringBuilder.Append(itemBuilder.ToString());
            stringBuilder.Append("</Items>");
            stringBuilder.Append("<Resources>");
            stringBuilder.Append(resBuilder.ToString());
            stringBuilder.Append("</Resources>");
            stringBuilder.Append("</Root>");
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Reads a NUL-terminated byte string from native memory. If the first byte is zero, the
        /// pointer does not move, the length is 0, and an empty string is returned.
        /// </summary>
        private unsafe string CharToString(sbyte* pString)
        {
            sbyte* ptr = pString;
            if (*pString != 0)
            {
                do
                {
                    ptr++;
                }
                while (*ptr != 0);
            }
            // The length excludes the terminator, so the NUL byte is never decoded.
            int length = (int)(ptr - pString);
            byte[] bytes = new byte[length];
            int i = 0;
            if (0 < length)
            {
                do
                {
                    bytes[i] = (byte)(*(i + pString));
                    i++;
                }
                while (i < length);
            }
            // Code page 1251 is the Windows Cyrillic single-byte encoding, so each byte maps to
            // one character.
            return Encoding.GetEncoding(1251).GetString(bytes);
        }

        /// <summary>
        /// Writes one empty Field element. XmlTextWriter escapes the Name and Value attribute
        /// values.
        /// </summary>
        private void AddField(XmlTextWriter writer, string name, string value)
        {
            writer.WriteStartElement("Field");
            writer.WriteAttributeString("Name", name);
            writer.WriteAttributeString("Value", value);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Each unit of the byte is four seconds. For example, 20 gives 80 s, which becomes "1 мин
        /// 20 сек". 15 gives 60 s and "1 мин". 0 gives "нет". The maximum, 255, is 1020 s, or "17
        /// мин".
        /// </summary>
        private string ByteTimeToString(byte time)
        {
            int seconds = time << 2;
            if (seconds == 0)
            {
                return "нет";
            }
            if (seconds < 60)
            {
                return string.Format("{0} сек", seconds);
            }
            // The remainder is computed by subtraction, so rest is always in the range 0 to 59.
            int minutes = seconds / 60;
            int rest = seconds - minutes * 60;
            if (rest == 0)
            {
                return string.Format("{0} мин", minutes);
            }
            return string.Format("{0} мин {1} сек", minutes, rest);
        }

        /// <summary>
        /// Builds a fresh tree on every call, with one node per decoded expander, and copies each
        /// info's TypeName and Param into the node. Nothing is cached between calls.
        /// </summary>
        public TreeNode GetNode()
        {
            CustomTreeNode rootNode = new CustomTreeNode();
            rootNode.Text = "РРОП-И";
            List<BaseCustomInfo> expanders = GetExpanders();
            int i = 0;
            BaseStreletcInfo expander = default(BaseStreletcInfo);
            CustomTreeNode expanderNode = default(CustomTreeNode);
            CustomTreeNode sensorNode = default(CustomTreeNode);
            if (0 < expanders.Count)
            {
                do
                {
                    expander = (BaseStreletcInfo)expanders[i];
                    expanderNode = new StreletcExpanderTreeNode();
                    expanderNode.Text = expander.TypeName;
                    expanderNode.LoadedData = expander.Param;
                    rootNode.Nodes.Add(expanderNode);
                    // Only type 64 / sub-type 0 expanders (stored type 0) get sensor child nodes.
                    // Every other expander shows up without children.
                    if (expander.Type == 64 && expander.SubType == 0)
                    {
                        // Id equals the expander number set by GetExpanders, so GetSensors reads
                        // that expander's 2508-byte record.
                        List<BaseCustomInfo> sensors = GetSensors(expander.Id);
                        int j = 0;
                        if (0 < sensors.Count)
                        {
                            do
                            {
                                BaseStreletcInfo sensor = (BaseStreletcInfo)sensors[j];
                                sensorNode = new StreletcSensorTreeNode();
                                sensorNode.Text = sensor.TypeName;
                                sensorNode.LoadedData = sensor.Param;
                                expanderNode.Nodes.Add(sensorNode);
                                j++;
                            }
                            while (j < sensors.Count);
                        }
                    }
                    i++;
                }
                while (i < expanders.Count);
            }
            return rootNode;
        }

        /// <summary>
        /// Returns a complete XML document string. The items hold qualifying expanders with nested
        /// sensors, and the resources pair each generated id with a Param. XmlDocument is used only
        /// as a node factory; the nodes are serialized through OuterXml and never attached to the
        /// document.
        /// </summary>
        public string Save()
        {
            // A second call must not repeat the items and resources of the previous one.
            itemBuilder.Clear();
            resBuilder.Clear();
            XmlDocument xmlDocument = new XmlDocument();
            List<BaseCustomInfo> expanders = GetExpanders();
            int i = 0;
            BaseStreletcInfo expander = default(BaseStreletcInfo);
            XmlNode expanderItem = default(XmlNode);
            XmlNode nameAttribute = default(XmlNode);
            XmlNode addressAttribute = default(XmlNode);
            XmlNode keyAttribute = default(XmlNode);
            DeviceDescription deviceDescription = default(DeviceDescription);
            XmlNode sensorImageKeyAttribute = default(XmlNode);
            XmlNode sensorItem = default(XmlNode);
            BaseStreletcInfo sensor = default(BaseStreletcInfo);
            XmlNode sensorKeyAttribute = default(XmlNode);
            XmlNode sensorAddressAttribute = default(XmlNode);
            XmlNode sensorNameAttribute = default(XmlNode);
            XmlNode sensorTypeAttribute = default(XmlNode);
            if (0 < expanders.Count)
            {
                do
                {
                    expander = (BaseStreletcInfo)expanders[i];
                    // "addres" is the attribute name written to the output, so a reader of this
                    // XML must use the same spelling.
                    expanderItem = xmlDocument.CreateNode(XmlNodeType.Element, "Item", "");
                    nameAttribute = xmlDocument.CreateNode(XmlNodeType.Attribute, "name", "");
                    nameAttribute.Value = expander.Name;
                    expanderItem.Attributes.SetNamedItem(nameAttribute);
                    addressAttribute = xmlDocument.CreateNode(XmlNodeType.Attribute, "addres", "");
                    addressAttribute.Value = expander.Id.ToString();
                    expanderItem.Attributes.SetNamedItem(addressAttribute);
                    keyAttribute = xmlDocument.CreateNode(XmlNodeType.Attribute, "key", "");
                    keyAttribute.Value = expander.Key;
                    expanderItem.Attributes.SetNamedItem(keyAttribute);
                    XmlNode idAttribute = xmlDocument.CreateNode(XmlNodeType.Attribute, "id", "");
                    // Fresh GUIDs link each Item to its Resource. Ids therefore differ on every
                    // Save call, even for an unchanged image.
                    idAttribute.Value = Guid.NewGuid().ToString();
                    expanderItem.Attributes.SetNamedItem(idAttribute);
                    XmlNode imageKeyAttribute = xmlDocument.CreateNode(XmlNodeType.Attribute, "imageKey", "");
                    // The icon comes from the description for the expander's type and sub-type,
                    // which GetExpanders has already shifted to 64 or 65.
                    deviceDescription = devicesCollection.GetDeviceDescription(expander.Type, expander.SubType);
                    imageKeyAttribute.Value = deviceDescription.DefaultIcon;
                    expanderItem.Attributes.SetNamedItem(imageKeyAttribute);
                    XmlNode typeAttribute = xmlDocument.CreateNode(XmlNodeType.Attribute, "type", "");
                    typeAttribute.Value = "StreletcExpander";
                    expanderItem.Attributes.SetNamedItem(typeAttribute);
                    // A Resource is appended for every expander, before the type check below. Its
                    // id matches an Item only when that expander's Item is written.
                    resBuilder.AppendFormat("<Resource id=\"{0}\">{1}</Resource>", idAttribute.Value, expander.Param);
                    // Only type 64 / sub-type 0 expanders (stored type 0), with their sensors
                    // nested, are written to the items list.
                    if (expander.Type == 64 && expander.SubType == 0)
                    {
                        List<BaseCustomInfo> sensors = GetSensors(expander.Id);
                        int j = 0;
                        if (0 < sensors.Count)
                        {
                            do
                            {
                                sensor = (BaseStreletcInfo)sensors[j];
                                sensorItem = xmlDocument.CreateNode(XmlNodeType.Element, "Item", "");
                                // The sensor element is attached before its attributes are set.
                                // Attributes added afterwards still appear, because OuterXml is
                                // taken only once the whole subtree is built.
                                expanderItem.AppendChild(sensorItem);
                                sensorNameAttribute = xmlDocument.CreateNode(XmlNodeType.Attribute, "name", "");
                                sensorNameAttribute.Value = sensor.Name;
                                sensorItem.Attributes.SetNamedItem(sensorNameAttribute);
                                sensorAddressAttribute = xmlDocument.CreateNode(XmlNodeType.Attribute, "addres", "");
                                sensorAddressAttribute.Value = sensor.Id.ToString();
                                sensorItem.Attributes.SetNamedItem(sensorAddressAttribute);
                                sensorKeyAttribute = xmlDocument.CreateNode(XmlNodeType.Attribute, "key", "");
                                sensorKeyAttribute.Value = sensor.Key;
                                sensorItem.Attributes.SetNamedItem(sensorKeyAttribute);
                                XmlNode sensorIdAttribute = xmlDocument.CreateNode(XmlNodeType.Attribute, "id", "");
                                sensorIdAttribute.Value = Guid.NewGuid().ToString();
                                sensorItem.Attributes.SetNamedItem(sensorIdAttribute);
                                sensorImageKeyAttribute = xmlDocument.CreateNode(XmlNodeType.Attribute, "imageKey", "");
                                // Type 0 sensors take their icon from the error description. This
                                // is the same split GetSensors uses when naming the Param.
                                if (sensor.Type == 0)
                                {
                                    deviceDescription = devicesCollection.GetErrorDeviceDescription(sensor.Type, sensor.SubType);
                                }
                                else
                                {
                                    deviceDescription = devicesCollection.GetDeviceDescription(sensor.Type, sensor.SubType);
                                }
                                sensorImageKeyAttribute.Value = deviceDescription.DefaultIcon;
                                sensorItem.Attributes.SetNamedItem(sensorImageKeyAttribute);
                                sensorTypeAttribute = xmlDocument.CreateNode(XmlNodeType.Attribute, "type", "");
                                sensorTypeAttribute.Value = "StreletcSensor";
                                sensorItem.Attributes.SetNamedItem(sensorTypeAttribute);
                                resBuilder.AppendFormat("<Resource id=\"{0}\">{1}</Resource>", sensorIdAttribute.Value, sensor.Param);
                                j++;
                            }
                            while (j < sensors.Count);
                        }
                        // Written after the sensor loop, so the expander's OuterXml includes all
                        // nested sensor Items.
                        itemBuilder.Append(expanderItem.OuterXml);
                    }
                    i++;
                }
                while (i < expanders.Count);
            }
            // CompileTree reads the builders just filled. Calling it without Save would return
            // whatever the last Save left there.
            return CompileTree();
        }

        /// <summary>
        /// Reports only whether the file length matched the image size. Field contents are not
        /// validated.
        /// </summary>
        public bool IsCorrect()
        {
            return isCorrect;
        }

        /// <summary>
        /// Returns 256 partitions, 16 per device for devices 0 to 15. The loop ends when the
        /// 16-byte name cursor, starting at 76816, reaches 80912 (4096 bytes / 16 = 256 names).
        /// </summary>
        public unsafe List<BaseCustomInfo> GetPartitions()
        {
            List<BaseCustomInfo> list = new List<BaseCustomInfo>();
            int deviceNumber = 0;
            int autoOffset = 0;
            int expOffset = 0;
            // Per device, the auto-arm mask moves by 2 bytes, delay records by 2508, and the
            // auto-on and auto-reset tables by 16.
            int autoArmOffset = 74022;
            int nameOffset = 76816;
            Streletc.StreletcPartition.Info partition = default(Streletc.StreletcPartition.Info);
            int partIndex = default(int);
            int currentNameOffset = default(int);
            byte* propsInMem = (byte*)PropsInMem;
            while (true)
            {
                partIndex = 0;
                // Bit deviceNumber of the ushort at 74310 decides AutomaticCheck for all 16
                // partitions of that device.
                int deviceMask = 1 << deviceNumber;
                currentNameOffset = nameOffset;
                do
                {
                    // A new info object is fetched from the factory by key for every partition, so
                    // list entries are not shared.
                    partition = (Streletc.StreletcPartition.Info)DevFactory.Instance.GetCustomInfoByKey("Локальный раздел");
                    partition.Number = partIndex + 1;
                    partition.DeviceNumber = deviceNumber;
                    partition.Name = CharToString((sbyte*)(propsInMem + currentNameOffset));
                    // Delays come from 8-byte records at 1124 inside each 2508-byte device block.
                    // The low nibble is the off delay and the next nibble the on delay, each 0 to
                    // 15.
                    partition.OffDelay = (byte)(*(int*)(partIndex * 8 + (propsInMem + expOffset) + 1124) & 0xF);
                    partition.OnDelay = (byte)(*(int*)(partIndex * 8 + (propsInMem + expOffset) + 1124) >>> 4 & 0xF);
                    // AutoOn and AutoReset are raw bytes from two 16-byte-per-device tables
                    // indexed by partition.
                    partition.AutoOn = *(partIndex + (propsInMem + autoOffset) + 74054);
                    partition.AutoArmEnable = false;
                    // Auto-arm is bit partIndex of the device's 16-bit mask. For example, mask
                    // 0x0005 enables partitions 1 and 3.
                    if ((*(ushort*)(propsInMem + autoArmOffset) & (1 << partIndex)) > 0)
                    {
                        partition.AutoArmEnable = true;
                    }
                    partition.AutoReset = *(partIndex + (propsInMem + autoOffset) + 360152);
                    // This branch only sets true. Otherwise AutomaticCheck keeps whatever value
                    // the factory object starts with.
                    if ((*(ushort*)(propsInMem + 74310) & deviceMask) > 0)
                    {
                        partition.AutomaticCheck = true;
                    }
                    list.Add(partition);
                    partIndex++;
                    currentNameOffset += 16;
                }
                while (partIndex < 16);
                deviceNumber++;
                autoArmOffset += 2;
                expOffset += 2508;
                autoOffset += 16;
                nameOffset = currentNameOffset;
                if (currentNameOffset >= 80912)
                {
                    break;
                }
            }
            return list;
        }

        /// <summary>
        /// Scans 16 expander slots, from subTypeOffset 360408 up to 360472 in steps of 4. It
        /// returns info only for slots whose presence bit is set and whose stored type is 0 or 1.
        /// </summary>
        public unsafe List<BaseCustomInfo> GetExpanders()
        {
            List<BaseCustomInfo> list = new List<BaseCustomInfo>();
            int expNum = 0;
            int nameOffset = 0;
            int expOffset = 0;
            int subTypeOffset = 360408;
            BaseStreletcInfo info = default(BaseStreletcInfo);
            byte* propsInMem;
            string name = default(string);
            byte type = default(byte);
            byte subType = default(byte);
            uint flags = default(uint);
            while (true)
            {
                propsInMem = (byte*)PropsInMem;
                // The presence flag is bit 10 (0x400) of the word at 2584 in the expander's
                // 2508-byte block. Stored type is bits 19–20 of the same word.
                flags = (uint)(*(int*)(expOffset + propsInMem + 2584));
                if ((flags & 0x400) != 0)
                {
                    type = (byte)((flags >> 19) & 3);
                    // Stored types 0 and 1 become 64 and 65. Types 2 and 3 are skipped even when
                    // present.
                    if (type <= 1u)
                    {
                        type = (byte)(type + 64u);
                        // The sub-type is the word shifted right by 4 and cut to a byte, so it
                        // keeps bits 4–11.
                        subType = (byte)(*(int*)(subTypeOffset + propsInMem) >>> 4);
                        // Names are 32-byte slots, 64 per expander (2048 bytes). The expander's
                        // own name uses slot 0, and its sensors use slots 1 to 63 in GetSensors.
                        name = CharToString((sbyte*)(propsInMem + nameOffset + 41190));
                        DeviceDescription deviceDescription = devicesCollection.GetDeviceDescription(type, subType);
                        info = (BaseStreletcInfo)DevFactory.Instance.GetCustomInfoByTypeSubType(type, subType, false);
                        // The firmware version is the low nibble of a one-byte-per-expander table
                        // at 74320.
                        info.FirmwareVersion = *(expNum + propsInMem + 74320) & 0xF;
                        info.Number = expNum;
                        // Id is the expander number cut to a byte. GetNode and Save pass it back
                        // to GetSensors.
                        info.Id = (byte)expNum;
                        info.Param = ExpanderToString(expNum, deviceDescription.Name);
                        // An empty stored name leaves the factory's default Name in place.
                        if (name.Length != 0)
                        {
                            info.Name = name;
                        }
                        list.Add(info);
                    }
                }
                expNum++;
                subTypeOffset += 4;
                expOffset += 2508;
                nameOffset += 2048;
                if (subTypeOffset >= 360472)
                {
                    break;
                }
            }
            return list;
        }

        /// <summary>
        /// Scans 16 router slots, with 20-byte flag records starting at 359328 and 32-byte
        /// descriptions starting at 360536. It returns one info object for each slot whose bit 13
        /// (0x2000) is set.
        /// </summary>
        public unsafe List<BaseCustomInfo> GetRouters()
        {
            List<BaseCustomInfo> list = new List<BaseCustomInfo>();
            int routerNum = 0;
            int nameOffset = 0;
            int flagsOffset = 0;
            BaseStreletcInfo info = default(BaseStreletcInfo);
            byte* propsInMem;
            string description = default(string);
            while (true)
            {
                propsInMem = (byte*)PropsInMem;
                if ((*(int*)(propsInMem + flagsOffset + 359328) & 0x2000) != 0)
                {
                    description = CharToString((sbyte*)(propsInMem + nameOffset + 360536));
                    // Every router uses the description for type 0, sub-type 1, whatever its slot
                    // holds.
                    DeviceDescription deviceDescription = devicesCollection.GetDeviceDescription(0, 1);
                    string name = deviceDescription.Name;
                    info = (BaseStreletcInfo)DevFactory.Instance.GetCustomInfoByTypeSubType(0, 1, false);
                    info.Number = routerNum;
                    // The router number indexes ExpanderToString's 2508-byte expander stride.
                    // Router 2 therefore reports fields from expander block 2.
                    info.Param = ExpanderToString(routerNum, name);
                    info.LogickType = 1;
                    if (description.Length != 0)
                    {
                        // Only a non-empty description replaces the factory default name.
                        info.Name = description;
                    }
                    list.Add(info);
                }
                routerNum++;
                flagsOffset += 20;
                nameOffset += 32;
                if (flagsOffset >= 320)
                {
                    break;
                }
            }
            return list;
        }

        /// <summary>
        /// Returns the present sensors of one expander. Expander 0 (or any index up to 0) is
        /// scanned for numbers 1 to 63, and other expanders for 1 to 47, since sensNum starts at 1
        /// and stops below the count.
        /// </summary>
        public unsafe List<BaseCustomInfo> GetSensors(int index)
        {
            List<BaseCustomInfo> list = new List<BaseCustomInfo>();
            int sensorCount = (index <= 0) ? 64 : 48;
            int sensNum = 1;
            if (1 < sensorCount)
            {
                int expOffset = index * 2508;
                // 112 is (1+6)*16, so sensor n's 16-byte record starts at (n+6)*16 in the expander
                // block, the same offset SensorToString computes.
                int sensOffset = 112;
                do
                {
                    byte* propsInMem = (byte*)PropsInMem;
                    uint flags = (uint)(*(int*)(sensOffset + expOffset + propsInMem));
                    // Bit 6 (0x40) of the record's first word marks the sensor as present. Absent
                    // sensors are skipped but still advance the numbering.
                    if ((flags & 0x40) != 0)
                    {
                        byte type = (byte)((flags >> 9) & 0x1F);
                        int expSensBase = index * 64;
                        // The sub-type table has 64 bytes per expander, indexed by sensor number.
                        // For example, expander 1, sensor 3 reads 74336 + 64 + 3.
                        byte subType = *(sensNum + (expSensBase + propsInMem) + 74336);
                        // Type 0 is looked up as an error description, which matches how Save
                        // picks the icon. Its name is the type written into the sensor's Param.
                        DeviceDescription deviceDescription;
                        if (type == 0)
                        {
                            deviceDescription = devicesCollection.GetErrorDeviceDescription(0, subType);
                        }
                        else
                        {
                            deviceDescription = devicesCollection.GetDeviceDescription(type, subType);
                        }
                        // The sensor name slot is (expander*64 + sensor)*32 past 41190. For
                        // example, expander 1, sensor 2 reads 41190 + 2112.
                        int nameOffset = (expSensBase + sensNum) * 32;
                        string name = CharToString((sbyte*)(nameOffset + propsInMem + 41190));
                        BaseStreletcInfo info = (BaseStreletcInfo)DevFactory.Instance.GetCustomInfoByTypeSubType(type, subType, false);
                        info.Name = name;
                        info.Id = (byte)sensNum;
                        info.Number = sensNum;
                        info.ExpNum = index;
                        info.SensNum = sensNum;
                        // These three values repeat fields that SensorToString also writes into
                        // Param. The partition is stored plus one here too.
                        info.SensAddr = *(int*)(propsInMem + sensOffset + expOffset) & 0x3F;
                        info.NeedRadioProgramming = *(int*)(propsInMem + sensOffset + expOffset) >>> 8 & 1;
                        info.LocalPartition = (*(int*)(propsInMem + sensOffset + expOffset) >>> 14 & 0xF) + 1;
                        info.Param = SensorToString(index, sensNum, deviceDescription.Name);
                        // Byte 0 packs the info's Type in the low bits and its SubType shifted
                        // left by 5. For example, Type 3, SubType 2 gives 3 | 64 = 67. Both values
                        // come from the factory object, not from the decoded bits.
                        byte[] rropParams = new byte[4] { info.Type, 0, 0, 0 };
                        uint shiftedSubType = (uint)info.SubType << 5;
                        rropParams[0] = (byte)(rropParams[0] | (byte)shiftedSubType);
                        // Byte 1 takes partition bits 14–17 into bits 0–3, checkup period bits
                        // 18–19 into bits 5–6, and checkup-present bit 20 into bit 7. Bit 4 stays
                        // 0.
                        rropParams[1] = (byte)(*(int*)(propsInMem + sensOffset + expOffset) >>> 14 & 0xF);
                        rropParams[1] = (byte)((*(int*)(propsInMem + sensOffset + expOffset) >>> 13 & 0x60) | rropParams[1]);
                        rropParams[1] = (byte)((*(int*)(propsInMem + sensOffset + expOffset) >>> 13 & 0x80) | rropParams[1]);
                        // sensOffset - 96 + 100 is sensOffset + 4. Byte 2 is the record's byte 4,
                        // and byte 3 is the low byte of the word at record offset 8.
                        rropParams[2] = *(expOffset + (propsInMem + (sensOffset - 96)) + 100);
                        rropParams[3] = (byte)(*(int*)(expOffset + (propsInMem + (sensOffset - 96)) + 104));
                        info.RropParams = rropParams;
                        byte[] sensorParams = new byte[3];
                        int k = 0;
                        do
                        {
                            // The three sensor parameter bytes are record bytes 12 to 14.
                            sensorParams[k] = *((expOffset + (propsInMem + (sensOffset - 96))) + k + 108);
                            k++;
                        }
                        while (k < 3);
                        info.SensorParams = sensorParams;
                        if (info.IsContainsAdditionalParams())
                        {
                            // The low 5 bits of the record's word at offset 8 pick one of 32
                            // blocks of 32 bytes. These blocks start at 1528 inside the expander
                            // block, so index 2 reads offset 1592.
                            int paramsIndex = *(int*)(expOffset + (propsInMem + (sensOffset - 96)) + 104) & 0x1F;
                            byte[] additionalParams = new byte[32];
                            int m = 0;
                            int paramsOffset = paramsIndex * 32;
                            do
                            {
                                additionalParams[m] = *(m + (expOffset + (propsInMem + paramsOffset)) + 1528);
                                m++;
                            }
                            while (m < 32);
                            info.AdditionalStreletcParams = additionalParams;
                        }
                        list.Add(info);
                    }
                    sensNum++;
                    sensOffset += 16;
                }
                while (sensNum < sensorCount);
            }
            return list;
        }

        /// <summary>
        /// Decodes only the system code and radio channel from the image header.
        /// </summary>
        public unsafe ConfigInfo GetInfo()
        {
            ConfigInfo result = new ConfigInfo();
            byte* propsInMem = (byte*)PropsInMem;
            // The system code is a little-endian 16-bit value. For example, byte 76 = 0x34 and
            // byte 77 = 0x12 give 0x1234.
            result.SystemCode = (*(propsInMem + 77) << 8) | *(propsInMem + 76);
            // The channel is bits 2–6, so 0 to 31. Values above 7 are renumbered from 1 in the 868
            // MHz range (9 becomes "2"), and 0 to 7 are reported as-is in the 434 MHz range.
            int channel = *(int*)(propsInMem + 4) >>> 2 & 0x1F;
            if (channel > 7)
            {
                result.ChanelNumber = $"{channel - 7}";
                result.FrequencyRange = "868 МГц";
            }
            else
            {
                result.ChanelNumber = $"{channel}";
                result.FrequencyRange = "434 МГц";
            }
            return result;
        }

        /// <summary>
        /// Native memory is released only on the explicit path, where disposing is true.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                Free();
            }
        }

        /// <summary>
        /// Calls the disposing overload and suppresses finalization, so Free runs through this
        /// path.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
