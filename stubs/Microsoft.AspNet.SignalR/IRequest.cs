// Замена сервера SignalR 2: запрос соединения и его форма.
using System.Collections.Specialized;
using System.Threading.Tasks;
using Microsoft.AspNet.SignalR.Hosting;

namespace Microsoft.AspNet.SignalR
{
    public interface IRequest
    {
        Task<INameValueCollection> ReadForm();
    }

    /// <summary>
    /// Запрос, который хост передаёт хабу: поля формы задаёт хост.
    /// </summary>
    public class HostRequest : IRequest
    {
        private readonly NameValueCollection form;

        public HostRequest(NameValueCollection form = null)
        {
            this.form = form ?? new NameValueCollection();
        }

        public Task<INameValueCollection> ReadForm()
        {
            return Task.FromResult<INameValueCollection>(new HostNameValueCollection(form));
        }
    }
}
