// Замена внешней сборки Core: запрос, узнающий свой ответ.
namespace Core.Commands.Adapters
{
    public interface IRequest
    {
        bool IsReply(byte[] reply);
    }
}
