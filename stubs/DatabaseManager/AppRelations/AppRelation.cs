// Замена внешней сборки DatabaseManager: приложение на компьютере (таблица apprelation).
using NHibernate.Mapping.ByCode;
using NHibernate.Mapping.ByCode.Conformist;

namespace DatabaseMappings.AppRelations
{
	/// <summary>Приложение, разрешённое на компьютере, и его порт</summary>
	public class AppRelation
	{
		/// <summary>ID</summary>
		public virtual int ID { get; set; }

		/// <summary>ID компьютера</summary>
		public virtual int HostID { get; set; }

		/// <summary>Тип приложения</summary>
		public virtual int AppID { get; set; }

		/// <summary>Порт</summary>
		public virtual int Port { get; set; }
	}

	/// <summary>Отображение AppRelation на таблицу apprelation</summary>
	public class AppRelationMap : ClassMapping<AppRelation>
	{
		/// <summary>Конструктор</summary>
		public AppRelationMap()
		{
			Table("apprelation");
			Id(x => x.ID, m => { m.Column("id"); m.Generator(Generators.Identity); });
			Property(x => x.HostID, m => m.Column("hostid"));
			Property(x => x.AppID, m => m.Column("appid"));
			Property(x => x.Port, m => m.Column("port"));
		}
	}
}
