// Замена внешней сборки Core: базовый класс серверов (его члены не используются).
namespace Core.Service
{
    /// <summary>Базовый класс серверов</summary>
    public abstract class IntegralService
    {
    }
}
