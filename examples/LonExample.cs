/*
 * Builds LON command packets for a plain address and for one carrying a six-byte Neuron ID,
 * printing each with and without its header. It then exercises the transport helpers in turn:
 * adapter framing, a reply whose XOR byte is computed and then checked by CheckReply, status
 * parsing, a SendSnode map round trip, and an online check that reads node state from an in-memory
 * adapter.
 */
using System;
using BaseAdapter;
using BaseLonPackets;
using BaseLonPackets.Packets;
using BaseLonPackets.Structs;
using BaseLonPackets.Transport;
using Core;

namespace Examples
{
    /// <summary>
    /// 005 + 008: пакеты LON для адреса сегмент/узел и для Neuron ID, кадр адаптера, состояние
    /// устройства, строка назначения и проверка устройства в сети по памяти КСГ.
    /// </summary>
    internal static class LonExample
    {
        public static void Run()
        {
            var node = new Addres(1, 5, 10);
            var neuron = new Addres(1, 5, 0, new byte[] { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06 });
            foreach (var addres in new[] { node, neuron })
            {
                Console.WriteLine("Адрес {0}:", addres);
                Print("  ChecksumRecalculate", new ChecksumRecalculate(addres, 1));
                Print("  ClearStatus", new ClearStatus(addres, true));
                Print("  LeaveDomain", new LeaveDomain(addres, 0, true));
                Print("  MemSet", new MemSet(addres, 0x1F234, 16, 0xFF, false));
            }

            Print("Без адреса: ClearStatus", new ClearStatus());
            Print("Без адреса: LeaveDomain", new LeaveDomain());
            Console.WriteLine("Ответ 0x31 на NM_query_status (81): {0}", MessageCodeRange.Includes(81, 0x31));

            var frame = LonTransport.ToLonData(new ChecksumRecalculate(node, 1).GetData());
            Console.WriteLine("Кадр адаптера: {0}", BitConverter.ToString(frame));
            var reply = new byte[] { 0x9D, 0x02, 0x80, 0x2F, 0x00, 0 };
            // Fills the last byte with GetXOR computed with length 5, so CheckReply is given a
            // reply with a matching checksum.
            reply[5] = LonTransport.GetXOR(reply, 5);
            // lastError receives CheckReply's error code; the second out value is discarded.
            var ok = LonTransport.CheckReply(reply, reply.Length, false, out var lastError, out _);
            Console.WriteLine("Ответ {0}: принят {1}, ошибка 0x{2:X2}, данные {3}", BitConverter.ToString(reply), ok, lastError,
                BitConverter.ToString(LonTransport.GetDataFromLonReply(reply)));

            // A zeroed 29-byte buffer with four distinct nonzero bytes, so each printed counter
            // shows which offset it was read from.
            var status = new byte[29];
            status[1] = 3;
            status[15] = 1;
            status[16] = 2;
            status[20] = 7;
            var statusStruct = new RetrieveStatusStruct(status);
            Console.WriteLine("Состояние: ошибок передачи {0}, принято L2 {1}, передано L3 {2}",
                statusStruct.TransmissionErrors, statusStruct.Layer2Received, statusStruct.Layer3Transmitted);

            var snode = new SendSnode { Type = 1, Node = 5, Domain = 1, Retry = 3, Rpt_timer = 2, Tx_timer = 7, Subnet = 9 };
            var copy = new SendSnode();
            // Copies through GetMap and SetMap; printing both maps shows whether the round trip
            // keeps every field.
            copy.SetMap(snode.GetMap());
            Console.WriteLine("SendSnode: {0}, после SetMap: {1}", BitConverter.ToString(snode.GetMap()), BitConverter.ToString(copy.GetMap()));

            // КСГ Pro (тип 1) с таблицей по 8 байт на узел; у узла 11 старший бит записи установлен.
            var adapter = new MemoryAdapter { AbsoluteMemory = new byte[] { 0x01 }, ConfigMemory = new byte[8 * 16] };
            adapter.ConfigMemory[8 * 11] = 0x80;
            // Only byte 8 * 11 is nonzero in ConfigMemory, so node 11 is the one entry that
            // differs among the four nodes queried.
            var checker = new QuickLonDeviceOnlineCachedChecker(adapter);
            foreach (byte n in new byte[] { 10, 11, 0, 1 })
            {
                Console.WriteLine("Узел {0} в сети: {1}", n, checker.IsOnline(new Addres(1, 5, n)));
            }
        }

        private static void Print(string name, BaseCommand packet)
        {
            // Prints GetData and GetRawData side by side as dash-separated hex from
            // BitConverter.ToString.
            Console.WriteLine("{0}: {1} | без заголовка: {2}", name, BitConverter.ToString(packet.GetData()), BitConverter.ToString(packet.GetRawData()));
        }
    }
}
