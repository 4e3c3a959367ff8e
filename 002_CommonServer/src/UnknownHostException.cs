using Core.Service;

namespace CommonServer
{
	/// <summary>Исключение: неизвестный хост</summary>
	public sealed class UnknownHostException : ServerSettingException
	{
		/// <summary>
		/// Конструктор
		/// </summary>
		/// <param name="appName"> Имя приложения </param>
		public UnknownHostException(string appName) : base(appName + " не зарегистрирован в БД")
		{
		}
	}
}
