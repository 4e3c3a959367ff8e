// Замена внешней сборки DatabaseManager: компьютер, зарегистрированный в базе (таблица host).
using NHibernate.Mapping.ByCode;
using NHibernate.Mapping.ByCode.Conformist;

namespace DatabaseMappings.AppRelations
{
	/// <summary>Компьютер: имя или IP-адрес</summary>
	public class Host
	{
		/// <summary>Конструктор</summary>
		public Host()
		{
		}

		/// <summary>Копия</summary>
		public Host(Host other)
		{
			ID = other.ID;
			HostName = other.HostName;
		}

		/// <summary>ID</summary>
		public virtual int ID { get; set; }

		/// <summary>Имя или IP-адрес</summary>
		public virtual string HostName { get; set; }
	}

	/// <summary>Отображение Host на таблицу host</summary>
	public class HostMap : ClassMapping<Host>
	{
		/// <summary>Конструктор</summary>
		public HostMap()
		{
			Table("host");
			Id(x => x.ID, m => { m.Column("id"); m.Generator(Generators.Identity); });
			Property(x => x.HostName, m => m.Column("hostname"));
		}
	}
}
