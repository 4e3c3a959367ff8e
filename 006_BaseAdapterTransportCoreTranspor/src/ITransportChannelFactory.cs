/*
 * Builds a transport holder from an adapter name and description, also returning HID information
 * through an out parameter.
 */
using BaseAdapter;
using Core.Adapters;

namespace BaseAdapterTransport.Core.Transport
{
    public interface ITransportChannelFactory
    {
        ITransportHolder CreateTransportChannel(string adapterName, AdapterDescription description,
            out IHidInformation hidInformation);
    }
}
