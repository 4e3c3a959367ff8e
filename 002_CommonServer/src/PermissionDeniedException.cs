using Core.Service;

namespace CommonServer
{
	/// <summary>Исключение: нет разрешения.</summary>
	public sealed class PermissionDeniedException : ServerSettingException
	{
		/// <summary>
		/// Конструктор
		/// </summary>
		/// <param name="appName"> Имя приложения </param>
		public PermissionDeniedException(string appName) : base(appName + " не зарегистрирован на данном компьютере.")
		{
		}
	}
}
