/*
 * Registers this machine in the host table and links it to the SignalR service on port 8080 in
 * apprelation. It then asks IntegralServiceWithDB.GetServerInfo where the SignalR service and the
 * configurator run. The finally block removes both rows by the returned host id, so the database
 * ends as it began whether or not the lookups succeed.
 */
using System;
using System.Net;
using CommonServer;
using Core.Common;
using Core.SApi;
using Core.Service;

namespace Examples
{
    /// <summary>
    /// 002: регистрирует этот компьютер с приложением и портом в базе и находит, где приложение запускается.
    /// </summary>
    internal static class CommonServerExample
    {
        /// <summary>Сервер примера: пишет в базу через соединение базового класса.</summary>
        private sealed class ExampleServer : IntegralServiceWithDB
        {
            public int Execute(string sql, params object[] values)
            {
                // Each call gets its own connection from the base class, disposed together with
                // the command when the call ends.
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
        }

        public static void Run()
        {
            var server = new ExampleServer();
            var hostName = Dns.GetHostName();
            // RETURNING id makes this Execute return the new host's id, which every later
            // statement keys on.
            var hostId = server.Execute("INSERT INTO host (hostname) VALUES (@p0) RETURNING id", hostName);
            try
            {
                server.Execute("INSERT INTO apprelation (hostid, appid, port) VALUES (@p0, @p1, @p2)",
                               hostId, (int) ApplicationType.SignalRService, 8080);
                Console.WriteLine("Зарегистрирован {0}: {1}, порт 8080", hostName, ApplicationType.SignalRService.GetDescription());

                var info = IntegralServiceWithDB.GetServerInfo(ApplicationType.SignalRService);
                Console.WriteLine("{0}: хост {1}, порт {2}", ApplicationType.SignalRService.GetDescription(), info.Host, info.Port);
                try
                {
                    // Only ServerSettingException is caught here; any other exception still leaves
                    // after the finally cleanup.
                    IntegralServiceWithDB.GetServerInfo(ApplicationType.Configurator);
                }
                catch (ServerSettingException e)
                {
                    Console.WriteLine("{0}: {1}", e.GetType().Name, e.Message);
                }
            }
            finally
            {
                server.Execute("DELETE FROM apprelation WHERE hostid = @p0", hostId);
                server.Execute("DELETE FROM host WHERE id = @p0", hostId);
            }
        }
    }
}
