/*
 * Builds placement records (application ID, host name, port) for a set of application IDs.
 * GetApplications opens a session from the supplied factory, loads the matching AppRelation rows
 * and every Host row, then joins each relation to its host by HostID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DatabaseManager;
using DatabaseMappings.AppRelations;

namespace CommonServer.ServerAddon
{
	/// <summary>Данные о размещении приложения</summary>
	internal class AppDTO
	{
		/// <summary>ID приложения</summary>
		public int ApplicationType { get; set; }

		/// <summary>Хост приложения</summary>
		public string Host { get; set; }

		/// <summary>Порт приложения</summary>
		public int Port { get; set; }
	}

	/// <summary>Дополнение функций приложения</summary>
	internal static class ApplicationListAddon
	{
		/// <summary>Локальные параметры скриптов</summary>
		private static class HqlOptions
		{
			/// <summary>Количество обазцов для Split</summary>
			public const int SplitLimit = 50;
		}

		/// <summary>
		///     Получить список приложений
		/// </summary>
		public static IEnumerable<AppDTO> GetApplications(Func<SessionHolder> transactionFunc,
		                                                  IEnumerable<object> listID)
		{
			// The factory is invoked below, so a null one is rejected before any session opens.
			if (transactionFunc == null)
			{
				throw new ArgumentNullException(nameof(transactionFunc));
			}

			var result = new List<AppDTO>();

			// AddRange enumerates the lazy Select inside this block, so the rows are read before
			// the session is disposed.
			using (var session = transactionFunc())
			{
				// The ID list is bound to the Apps parameter, with HqlOptions.SplitLimit passed as
				// the split limit.
				var applicationRelations = session.GetAllRow<AppRelation>(
						"from AppRelation R where R.AppID in (:Apps)", "Apps", listID,
						HqlOptions.SplitLimit)
				                                  .ToList();
				// ToDictionary throws if two hosts share an ID.
				var hosts = session.GetAllRow<Host>("from Host")
				                   .ToDictionary(host => host.ID, host => new Host(host));

				// Each relation yields one AppDTO, so an application on two hosts appears twice; a
				// HostID missing from the dictionary throws KeyNotFoundException.
				result.AddRange(applicationRelations.Select(relation => new {relation, host = hosts[relation.HostID]})
				                                    .Select(n => new AppDTO
				                                                 {
					                                                 ApplicationType = n.relation.AppID,
					                                                 Host = n.host.HostName,
					                                                 Port = n.relation.Port
				                                                 }));
			}

			return result;
		}
	}
}
