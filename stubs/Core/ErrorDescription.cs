// Замена внешней сборки Core: описание ошибки открытия канала (члены не используются).
namespace Core
{
    public class ErrorDescription
    {
    }
}
