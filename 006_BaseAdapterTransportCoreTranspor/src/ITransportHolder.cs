/*
 * Adds the enabled transport type to the transport channel contract.
 */
using System;
using Core.Adapters;

namespace BaseAdapterTransport.Core.Transport
{
    public interface ITransportHolder : ITransportChannel, IDisposable
    {
        TransportType EnabledTransport { get; }
    }
}
