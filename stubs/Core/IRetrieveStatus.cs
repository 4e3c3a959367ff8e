// Замена внешней сборки Core: счётчики состояния устройства (класс, несмотря на префикс I).
namespace Core
{
    public abstract class IRetrieveStatus
    {
        public int TransmissionErrors { get; set; }

        public int Layer2Received { get; set; }

        public int Layer3Transmitted { get; set; }
    }
}
