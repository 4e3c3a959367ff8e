// Замена внешней сборки DatabaseManager: сессии NHibernate над базой PostgreSQL этого компьютера.
using System;
using System.Data;
using DatabaseMappings.AppRelations;
using NHibernate;
using NHibernate.Cfg;
using NHibernate.Connection;
using NHibernate.Dialect;
using NHibernate.Driver;
using NHibernate.Mapping.ByCode;
using Npgsql;

namespace DatabaseManager
{
	/// <summary>Доступ к базе данных</summary>
	public class DBManager
	{
		/// <summary>Переменная окружения со строкой соединения</summary>
		public const string ConnectionStringVariable = "INTEGRAL_DB";

		/// <summary>Строка соединения по умолчанию: база на этом компьютере</summary>
		private const string DefaultConnectionString =
			"Host=localhost;Port=5432;Database=integral;Username=integral;Password=integral";

		private static readonly Lazy<DBManager> instance = new Lazy<DBManager>(() => new DBManager());

		private readonly ISessionFactory sessionFactory;

		private DBManager()
		{
			var mapper = new ModelMapper();
			mapper.AddMappings(new[] {typeof(HostMap), typeof(AppRelationMap)});
			var configuration = new Configuration().DataBaseIntegration(db =>
			{
				db.Dialect<PostgreSQL83Dialect>();
				db.Driver<NpgsqlDriver>();
				db.ConnectionProvider<UserSuppliedConnectionProvider>();
				db.KeywordsAutoImport = Hbm2DDLKeyWords.None;
			});
			configuration.AddMapping(mapper.CompileMappingForAllExplicitlyAddedEntities());
			sessionFactory = configuration.BuildSessionFactory();
		}

		/// <summary>Единственный экземпляр</summary>
		public static DBManager Instance => instance.Value;

		/// <summary>Открыть сессию с транзакцией</summary>
		public SessionHolder GetSessionWithTransaction()
		{
			var connection = OpenConnection();
			try
			{
				return new SessionHolder(connection, sessionFactory.WithOptions().Connection(connection).OpenSession());
			}
			catch
			{
				connection.Dispose();
				throw;
			}
		}

		/// <summary>Открыть соединение по строке из переменной окружения INTEGRAL_DB</summary>
		public IDbConnection CreateConnectionEx()
		{
			return OpenConnection();
		}

		private static NpgsqlConnection OpenConnection()
		{
			var connection = new NpgsqlConnection(
				System.Environment.GetEnvironmentVariable(ConnectionStringVariable) ?? DefaultConnectionString);
			try
			{
				connection.Open();
				return connection;
			}
			catch
			{
				connection.Dispose();
				throw;
			}
		}
	}
}
