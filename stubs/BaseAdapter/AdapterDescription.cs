// Замена внешней сборки BaseAdapter: описание адаптера и сведения о HID-устройстве (члены не используются).
namespace BaseAdapter
{
    public class AdapterDescription
    {
    }

    public interface IHidInformation
    {
    }
}
