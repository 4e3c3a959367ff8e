/*
 * Checks how IntegralServiceWithDB.GetServerInfo finds this computer's host and port in the
 * database, and how ApplicationListAddon.GetApplications reads relations for a list of application
 * ids. TestServer runs parameterized SQL over the base class connection, so tests can seed host
 * and apprelation rows directly. Each test gets a fresh class instance whose constructor and
 * Dispose both call Clean. Rows for this machine's name, its addresses and AppsHost are therefore
 * removed before and after every test. The tests need a reachable database and working DNS for the
 * local host name.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using CommonServer;
using CommonServer.ServerAddon;
using Core.Common;
using Core.Service;
using DatabaseManager;
using Xunit;

namespace Tests.CommonServerTests
{
    /// <summary>Сервер для тестов: пишет строки в базу через соединение базового класса.</summary>
    internal sealed class TestServer : IntegralServiceWithDB
    {
        public int Execute(string sql, params object[] values)
        {
            // The connection and command are disposed after each statement, so nothing is held
            // open between calls.
            using (var connection = CreateCreateConnectionEx())
            using (var command = connection.CreateCommand())
            {
                command.CommandText = sql;
                for (var i = 0; i < values.Length; i++)
                {
                    var parameter = command.CreateParameter();
                    parameter.ParameterName = "p" + i;
                    parameter.Value = values[i];
                    command.Parameters.Add(parameter);
                }
                return Convert.ToInt32(command.ExecuteScalar());
            }
        }

        /// <summary>
        /// Inserts the host and takes its new id from RETURNING, then adds one apprelation row per
        /// (app, port) pair with the enum stored as int. With no pairs, only the host row is
        /// written.
        /// </summary>
        public int AddHost(string hostName, params (ApplicationType app, int port)[] relations)
        {
            var id = Execute("INSERT INTO host (hostname) VALUES (@p0) RETURNING id", hostName);
            foreach (var (app, port) in relations)
                Execute("INSERT INTO apprelation (hostid, appid, port) VALUES (@p0, @p1, @p2)", id, (int) app, port);
            return id;
        }
    }

    /// <summary>Поиск компьютера и приложения в базе; тесты одного класса идут по очереди.</summary>
    public class IntegralServiceWithDBTests : IDisposable
    {
        private const string AppsHost = "apps-test-host";
        /// <summary>
        /// Resolved once for the test class. IPv4 takes the first IPv4 address DNS gives for that
        /// name, and First throws if there is none.
        /// </summary>
        private static readonly string Name = Dns.GetHostName();
        private static readonly string IPv4 = Dns.GetHostAddresses(Name)
            .First(a => a.AddressFamily == AddressFamily.InterNetwork).ToString();
        private readonly TestServer server = new TestServer();

        public IntegralServiceWithDBTests() => Clean();

        public void Dispose() => Clean();

        /// <summary>
        /// Names are upper-cased and compared with upper(hostname), so rows match whatever case a
        /// test wrote them in.
        /// </summary>
        private void Clean()
        {
            // Every resolved address is included, not only IPv4, along with the host name and
            // AppsHost.
            var names = Dns.GetHostAddresses(Name).Select(a => a.ToString()).Concat(new[] {Name, AppsHost})
                           .Select(n => n.ToUpperInvariant()).ToArray();
            // Relations go first because their hostid is found through the host rows that the next
            // statement deletes. The cast to object makes the string array one array parameter for
            // ANY; without it, the array would itself be taken as the params array.
            server.Execute("DELETE FROM apprelation WHERE hostid IN (SELECT id FROM host WHERE upper(hostname) = ANY(@p0))", (object) names);
            server.Execute("DELETE FROM host WHERE upper(hostname) = ANY(@p0)", (object) names);
        }

        /// <summary>
        /// Both the IPv4 row and the upper-case name row relate to Server. The lookup must return
        /// the name row with port 5001 and keep the host text as stored.
        /// </summary>
        [Fact]
        public void GetServerInfo_FindsComputerByNameBeforeItsAddress()
        {
            server.AddHost(IPv4, (ApplicationType.Server, 5002));
            server.AddHost(Name.ToUpperInvariant(), (ApplicationType.Server, 5001));

            var info = IntegralServiceWithDB.GetServerInfo(ApplicationType.Server);

            Assert.Equal(Name.ToUpperInvariant(), info.Host);
            Assert.Equal(5001, info.Port);
        }

        [Fact]
        public void GetServerInfo_FindsComputerByIPv4Address()
        {
            server.AddHost(IPv4, (ApplicationType.Server, 5002));

            var info = IntegralServiceWithDB.GetServerInfo(ApplicationType.Server);

            Assert.Equal(IPv4, info.Host);
            Assert.Equal(5002, info.Port);
        }

        /// <summary>
        /// The name row only relates to Configurator, so it does not satisfy a Server lookup, and
        /// the IPv4 row with port 5002 is returned.
        /// </summary>
        [Fact]
        public void GetServerInfo_SkipsHostsWithoutRelationToTheApplication()
        {
            server.AddHost(Name, (ApplicationType.Configurator, 5001));
            server.AddHost(IPv4, (ApplicationType.Server, 5002));

            var info = IntegralServiceWithDB.GetServerInfo(ApplicationType.Server);

            Assert.Equal(IPv4, info.Host);
            Assert.Equal(5002, info.Port);
        }

        /// <summary>
        /// Clean has left no row for this machine, so the lookup fails as an unknown host with this
        /// exact message.
        /// </summary>
        [Fact]
        public void GetServerInfo_UnregisteredComputer_ThrowsUnknownHost()
        {
            var e = Assert.Throws<UnknownHostException>(() => IntegralServiceWithDB.GetServerInfo(ApplicationType.Server));
            Assert.Equal("Сервер не зарегистрирован в БД", e.Message);
        }

        /// <summary>
        /// The host is registered but lacks a Server relation, which gives
        /// PermissionDeniedException rather than UnknownHostException.
        /// </summary>
        [Fact]
        public void GetServerInfo_NoRelation_ThrowsPermissionDenied()
        {
            server.AddHost(Name, (ApplicationType.Configurator, 5001));

            var e = Assert.Throws<PermissionDeniedException>(() => IntegralServiceWithDB.GetServerInfo(ApplicationType.Server));
            Assert.Equal("Сервер не зарегистрирован на данном компьютере.", e.Message);
        }

        [Fact]
        public void GetServerInfo_DatabaseUnreachable_ThrowsServerSettingWithCause()
        {
            // The old value is kept so the finally block can restore it for later tests. Port 1 on
            // localhost has no database behind it.
            var saved = Environment.GetEnvironmentVariable(DBManager.ConnectionStringVariable);
            Environment.SetEnvironmentVariable(DBManager.ConnectionStringVariable,
                "Host=localhost;Port=1;Database=integral;Username=integral;Password=integral");
            try
            {
                var e = Assert.Throws<ServerSettingException>(() => IntegralServiceWithDB.GetServerInfo(ApplicationType.Server));
                // The connection failure must be wrapped as the inner exception, not replaced.
                Assert.NotNull(e.InnerException);
            }
            finally
            {
                Environment.SetEnvironmentVariable(DBManager.ConnectionStringVariable, saved);
            }
        }

        [Fact]
        public void GetApplications_QueriesManyIdsInChunks()
        {
            var hostId = server.AddHost(AppsHost);
            // generate_series yields 120 rows with appid 1001 to 1120 and port equal to appid + 1.
            server.Execute("INSERT INTO apprelation (hostid, appid, port) SELECT @p0, g, g + 1 FROM generate_series(1001, 1120) g", hostId);

            // Asks for 130 ids, 1001 to 1130, so ten of them have no row. However the ids are
            // split into chunks, all 120 stored relations must come back.
            var apps = ApplicationListAddon.GetApplications(DBManager.Instance.GetSessionWithTransaction,
                                                            Enumerable.Range(1001, 130).Cast<object>()).ToList();

            // Sorted before comparing, since this test does not rely on result order.
            Assert.Equal(Enumerable.Range(1001, 120), apps.Select(a => a.ApplicationType).OrderBy(a => a));
            // Each result must carry AppsHost and the seeded port, for example appid 1001 with
            // port 1002.
            Assert.All(apps, a => Assert.Equal((AppsHost, a.ApplicationType + 1), (a.Host, a.Port)));
        }

        [Fact]
        public void GetApplications_NoIds_ReturnsEmpty()
        {
            // An empty id list gives an empty result.
            Assert.Empty(ApplicationListAddon.GetApplications(DBManager.Instance.GetSessionWithTransaction, new object[0]));
        }
    }
}
