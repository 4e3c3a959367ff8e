// Замена внешней сборки Core: адрес устройства в сети LON и его изменяемая реализация.
namespace Core
{
    using System.Linq;

    public interface IAddres
    {
        byte ShortDomenAddres { get; }

        byte SegmentAddres { get; }

        byte NodeAddres { get; set; }

        byte[] Nid { get; set; }

        byte[] Pid { get; set; }

        /// <summary>
        /// Совпадают ли домен, сегмент и узел.
        /// </summary>
        bool IsEqual(IAddres other);
    }

    /// <summary>
    /// Адрес домен/сегмент/узел, при необходимости с Neuron ID.
    /// </summary>
    public class Addres : IAddres
    {
        public Addres(byte shortDomenAddres, byte segmentAddres, byte nodeAddres, byte[] nid = null)
        {
            ShortDomenAddres = shortDomenAddres;
            SegmentAddres = segmentAddres;
            NodeAddres = nodeAddres;
            Nid = nid;
        }

        public byte ShortDomenAddres { get; }

        public byte SegmentAddres { get; }

        public byte NodeAddres { get; set; }

        public byte[] Nid { get; set; }

        public byte[] Pid { get; set; }

        public bool IsEqual(IAddres other) => other != null && other.ShortDomenAddres == ShortDomenAddres
            && other.SegmentAddres == SegmentAddres && other.NodeAddres == NodeAddres;

        public override string ToString() => Nid == null
            ? $"{ShortDomenAddres}/{SegmentAddres}/{NodeAddres}"
            : $"{ShortDomenAddres}/{SegmentAddres}/{NodeAddres} NID {string.Join("", Nid.Select(b => b.ToString("X2")))}";
    }

    public static class AddresExtensions
    {
        /// <summary>
        /// Новая изменяемая копия адреса.
        /// </summary>
        public static IAddres ToIAddres(this IAddres addres) =>
            new Addres(addres.ShortDomenAddres, addres.SegmentAddres, addres.NodeAddres, addres.Nid) { Pid = addres.Pid };
    }
}
