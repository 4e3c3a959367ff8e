// Замена внешней сборки Core: вид транспорта адаптера.
namespace Core.Adapters
{
    public enum TransportType
    {
        Usb,
        Cloud
    }
}
