// Замена внешней сборки Core: вид адресации LON.
namespace Core.Commands.Adapters
{
    public enum AddresType
    {
        SubnetNode,
        Tag,
        BroadcastGroup,
        NeuronID
    }
}
