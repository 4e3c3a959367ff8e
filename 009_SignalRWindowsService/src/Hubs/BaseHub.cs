/*
 * Shared base for the service's SignalR hubs. It authenticates a connection against a stored SHA1
 * password hash, records per-connection state in CommonStorage, and clears that state on logout or
 * disconnect. AuthenticateAndGetClientData is the entry point: on success it registers the
 * connected user and the lower-cased list of event names the client sent. It then calls the
 * derived hub's SaveCustomCredintals to add hub-specific data. AnalogValuesHub checks this stored
 * state before answering, so a client must authenticate on its connection first. Results are both
 * returned and pushed to the caller via client callbacks.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Security.Cryptography;

using log4net;

using Core;
using Core.SApi;
using Engine;
using Core.AnalogsGroup;
using Core.Managment;

using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Hubs;
using Microsoft.AspNet.SignalR.Hosting;

using Telvanor.StreletzIntegral.Api.Types;

using SignalRWindowsService.Common;

namespace SignalRWindowsService.Hubs
{
    public abstract class BaseHub : Hub
    {
        private INameValueCollection requestNameValueCollection;
        internal const string AdminRole = "admin";
        /// <summary>
        /// Resolved from ApplicationManager on every access rather than cached.
        /// </summary>
        internal DataController Dc => ApplicationManager.Instance.GetDataController();
        protected volatile bool disposed;

        internal abstract void SaveCustomCredintals(string connectionId, IWebHwUserInfo user);
        readonly ILog log = LogManager.GetLogger(typeof(BaseHub));

        protected BaseHub() { }
        internal async void ReadRequestForm()
        {
            requestNameValueCollection = await Context.Request.ReadForm();
        }

        public override Task OnDisconnected(bool stopCalled)
        {
            // Dropping the stored state means this connection id no longer passes the
            // allowed-connection checks after it disconnects.
            CommonStorage.ClearConection(Context.ConnectionId);
            return base.OnDisconnected(stopCalled);
        }

        /// <summary>
        /// Метод, который размещает приводит текст к форме хэш строки (SHA1)
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private string GetHashString(string value)
        {
            // A null value is hashed as an empty string. The digest is lower-cased hex with dashes
            // removed, so bytes 0A-1B become "0a1b" and the result is 40 characters, the form
            // compared with WebPassword.
            SHA1 sha1 = SHA1.Create();

            UTF8Encoding encoding = new UTF8Encoding();

            byte[] bytes = encoding.GetBytes(value ?? "");

            return BitConverter.ToString(sha1.ComputeHash(bytes)).ToLower().Replace("-", "");
        }
        /// <summary>
        /// Метод, который отвечает за авторизацию пользователя
        /// </summary>
        /// <param name="credentials"></param>
        /// <returns></returns>
        public AccessInfoModel AuthenticateAndGetClientData(Credentials credentials)
        {
            bool isAuthenticated = false;
            string responsedUserLogin = null;
            string responsedUserRole = null;

            string login = credentials.UserLogin;
            string password = credentials.UserPassword;
            string connectionId = Context.ConnectionId;


            string hashedPassword = GetHashString(password);

            IWebHwUserInfo webUserInfo = null;
            try
            {
                // Only a user object that implements IWebHwUserInfo and whose WebPassword equals
                // the hash passes. Every authenticated user receives the admin role.
                var hwUser = Dc.GetWebHwUser(login);
                if (hwUser != null)
                {
                    webUserInfo = hwUser as IWebHwUserInfo;
                    if (webUserInfo != null && webUserInfo.WebPassword == hashedPassword)
                    {
                        responsedUserLogin = hwUser.Login;
                        responsedUserRole = AdminRole;
                        isAuthenticated = true;

                        CommonStorage.SetConnectedUser(connectionId, hwUser.OwnerGUID);
                    }
                }

            }
            catch (Exception ex)
            {
                // A failed lookup is logged and treated as a failed login, so the method still
                // returns the not-authenticated result.
                this.log.Error("CommonHub AuthenticateAndGetClientData method", ex);
            }


            // Starts as the failure response; fields are overwritten only when authentication
            // succeeded.
            var result = new AccessInfoModel
            {
                UserName = null,
                UserRole = null,
                NotAuthenticated = "Sorry, but you are not authenticated..."
            };

            if (isAuthenticated)
            {
                result.UserName = responsedUserLogin;
                result.UserRole = responsedUserRole;
                result.NotAuthenticated = null;
                if (credentials.AllowedToBrodcastEvents != null)
                {
                    for (int i = 0; i < credentials.AllowedToBrodcastEvents.Length; i ++)
                    {
                        // Lower-cases the names in place, which also changes the array inside the
                        // caller's credentials object.
                        credentials.AllowedToBrodcastEvents[i] = credentials.AllowedToBrodcastEvents[i].ToLower();
                    }
                }
                // Registering the connection id here is what lets it pass the allowed-connection
                // checks in AnalogValuesHub.
                CommonStorage.AddConIdAllowedEventsList(connectionId, credentials.AllowedToBrodcastEvents.Return(l => l.ToList(), null));

                // The derived hub adds its data only after the common entries for this connection
                // exist.
                SaveCustomCredintals(connectionId, webUserInfo);
            }
            // The result is pushed to the caller whether or not authentication succeeded.
            Task.Factory.StartNew(() => Clients.Client(connectionId).getAccessInfo(result));

            // Runs on every call, successful or not, whenever a CommonEngine instance exists.
            CommonEngine.Instance?.Start(1000);

            return result;
        }
        /// <summary>
        /// Метод, который производит выход пользователя из соединения и очищает занятые для него ресурсы
        /// </summary>
        /// <param name="connectionId"></param>
        /// <returns></returns>
        public string LogOut(string connectionId)
        {
            // The argument is replaced by the caller's own id. Logout always reports true, both
            // pushed and returned.
            connectionId = Context.ConnectionId;
            CommonStorage.ClearConection(connectionId);
            Task.Factory.StartNew(() => Clients.Client(connectionId).getLogoutResult(true));

            return true.ToString();
        }
        protected override void Dispose(bool disposing)
        {
            // Only sets the flag; nothing else is released here.
            disposed = true;
        }
    }
}
