// Замена внешней сборки Core: пространство имён исключений (типы из него не используются).
namespace Core.Exceptions
{
    internal class CoreException : System.Exception
    {
    }
}
