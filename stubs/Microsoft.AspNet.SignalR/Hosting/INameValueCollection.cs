// Замена сервера SignalR 2: набор полей формы запроса.
using System.Collections.Specialized;

namespace Microsoft.AspNet.SignalR.Hosting
{
    /// <summary>
    /// Indexer only; SignalR's also has Get and GetValues.
    /// </summary>
    public interface INameValueCollection
    {
        string this[string key] { get; }
    }

    public class HostNameValueCollection : INameValueCollection
    {
        private readonly NameValueCollection values;

        public HostNameValueCollection(NameValueCollection values)
        {
            this.values = values;
        }

        public string this[string key] => values[key];
    }
}
