// Замена внешней сборки Core: команды адаптера. Настоящие коды неизвестны, значения выбраны простые.
namespace Core
{
    public enum CommandType : byte
    {
        SendPacket = 1,
        ClearStatus = 2,
        ReadMem = 3,
        UpdateDomain = 4
    }
}
