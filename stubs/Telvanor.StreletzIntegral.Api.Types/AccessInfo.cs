// Замена сборки типов API: учётные данные клиента и ответ на авторизацию.
namespace Telvanor.StreletzIntegral.Api.Types
{
    public class Credentials
    {
        public string UserLogin { get; set; }

        public string UserPassword { get; set; }

        public string[] AllowedToBrodcastEvents { get; set; }
    }

    public class AccessInfoModel
    {
        public string UserName { get; set; }

        public string UserRole { get; set; }

        public string NotAuthenticated { get; set; }
    }
}
