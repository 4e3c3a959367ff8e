// Замена внешней сборки DatabaseManager: сессия NHibernate с транзакцией.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using NHibernate;

namespace DatabaseManager
{
	/// <summary>Сессия с транзакцией; закрывается вместе с соединением</summary>
	public class SessionHolder : IDisposable
	{
		private readonly IDbConnection connection;
		private readonly ISession session;
		private readonly ITransaction transaction;

		internal SessionHolder(IDbConnection connection, ISession session)
		{
			this.connection = connection;
			this.session = session;
			transaction = session.BeginTransaction();
		}

		/// <summary>Все строки запроса HQL</summary>
		public IEnumerable<T> GetAllRow<T>(string hql)
		{
			return session.CreateQuery(hql).List<T>();
		}

		/// <summary>Все строки запроса HQL со списком значений, переданным частями не больше splitLimit</summary>
		public IEnumerable<T> GetAllRow<T>(string hql, string parameterName, IEnumerable<object> values, int splitLimit)
		{
			var all = values.ToList();
			var result = new List<T>();
			for (var i = 0; i < all.Count; i += splitLimit)
				result.AddRange(session.CreateQuery(hql)
				                       .SetParameterList(parameterName, all.Skip(i).Take(splitLimit).ToList())
				                       .List<T>());
			return result;
		}

		/// <summary>Завершить транзакцию и закрыть сессию</summary>
		public void Dispose()
		{
			try
			{
				if (transaction.IsActive)
					transaction.Commit();
			}
			finally
			{
				session.Dispose();
				connection.Dispose();
			}
		}
	}
}
