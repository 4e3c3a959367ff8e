using System;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Core.SApi;
using Core.Service;
using DatabaseManager;
using DatabaseMappings.AppRelations;
using log4net;

namespace CommonServer
{
	/// <summary>
	/// Базовый класс для всех наших серверов с Integral
	/// </summary>
	public abstract class IntegralServiceWithDB : IntegralService
	{
		/// <summary>Логгер</summary>
		private static readonly ILog log = LogManager.GetLogger(typeof(IntegralServiceWithDB));


		/// <summary>
		/// Получить сведения о запуске приложения на этом компьютере
		/// </summary>
		/// <param name="appType"> Тип запускаемого приложения </param>
		/// <returns> Компьютер и порт запуска приложения </returns>
		public static ServerInfo GetServerInfo(Core.Common.ApplicationType appType)
		{
			// Any exception from the lookup, including database or DNS failures, ends up as a
			// ServerSettingException, so callers need to catch only that type.
			try
			{
				// The session is disposed when the block exits, including when an exception is
				// thrown inside it.
				using (var session = DBManager.Instance.GetSessionWithTransaction()) //получ. соединения с транзакцией
				{
					var thisComputerName = Dns.GetHostName(); //имя ПК
					log.DebugFormat("Проверка прав на запуск по имени ПК: {0}", thisComputerName);

					//  проверим запуск с машины, где запущен этот сервер
					var hosts = session.GetAllRow<Host>(
						"from Host where upper(HostName) = upper('" + thisComputerName.Replace("'", "''") + "')").ToList(); //список, чтобы написать проверку выполнения, заодно

					//  получить все IP, кроме IPv6 - при проверке не нужны
					foreach (var ipAddr in Dns.GetHostAddresses(thisComputerName))
					{
						// IPv6 addresses are skipped, so only the machine name and its IPv4
						// addresses are matched against HostName.
						if (ipAddr.AddressFamily == AddressFamily.InterNetworkV6)
							continue;
						var hostName = ipAddr.ToString();
						log.DebugFormat("Проверка прав на запуск по IP: {0}", hostName);
						// Matches by IP are appended after the match by name, so a row for the
						// machine name is checked first. The same row can appear twice if it
						// matches more than once.
						hosts.AddRange(session.GetAllRow<Host>(
							"from Host where upper(HostName) = upper('" + hostName.Replace("'", "''") + "')"));
					}

					// An empty list means neither the name nor any IPv4 address is registered.
					// This is reported as UnknownHostException, not PermissionDeniedException.
					if (!hosts.Any())
					{
						log.Info("Не нашли зарегистрированных имен и IP в БД.");
						throw new UnknownHostException(appType.GetDescription());
					}

					var hostFound = string.Empty; //нашли хост для этого компьютера или нет

					AppRelation[] relations = Array.Empty<AppRelation>();

					// The first host that has a relation for appType wins, and later hosts are not
					// queried.
					foreach (var host in hosts)
					{
						var hostID = host.ID;
						relations =
							session.GetAllRow<AppRelation>(
								$"from AppRelation where HostID = {hostID} and AppID = {(int) appType:D}").ToArray();
						if (relations.Any())
						{
							hostFound = host.HostName;
							log.InfoFormat("Проверка прав на запуск - успех: {0}", hostFound);
							break;
						}
					}

					// The array holds the relations of the last host queried, so it is empty only
					// when no host had a relation for appType.
					if (!relations.Any())
						throw new PermissionDeniedException(appType.GetDescription());

					// With several relations for one host, the port of the first returned row is
					// used.
					return new ServerInfo(hostFound, relations[0].Port);
				}
			}
			catch (ServerSettingException)
			{
				// Setting errors are rethrown as they are, so they are not wrapped again by the
				// general handler below.
				throw;
			}
			catch (Exception e)
			{
				throw new ServerSettingException("Не удалось получить настройки " + appType.GetDescription() +
				                                 " для этого компьютера", e);
			}
		}


		/// <summary>Создать соединение</summary>
		/// <returns> Соединение </returns>
		protected IDbConnection CreateCreateConnectionEx()
		{
			return DBManager.Instance.CreateConnectionEx();
		}
	}
}
