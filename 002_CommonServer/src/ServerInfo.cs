namespace CommonServer
{
	/// <summary>
	/// Информация о сервере
	/// </summary>
	public class ServerInfo
	{
		/// <summary>Конструктор</summary>
		/// <param name="host">   Имя хоста </param>
		/// <param name="port">   Порт хоста </param>
		public ServerInfo(string host, int port)
		{
			// Host is the registered HostName, which may be an IP string when the match was made
			// by address.
			this.Host = host;
			this.Port = port;
		}

		/// <summary>Имя хоста</summary>
		public string Host { get; }

		/// <summary>Порт хоста</summary>
		public int Port { get; }
	}
}
