/*
 * Declares a disposable byte-array channel. It can be opened with a cancellation token, reports
 * whether it is open and exposes a collection of open errors. Whole buffers can be exchanged
 * synchronously with timeouts or asynchronously with tokens.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Core;

namespace BaseAdapterTransport.Core.Transport
{
    public interface ITransportChannel : IDisposable
    {
        event EventHandler Opened;

        string ChannelIdent { get; }

        bool IsOpen { get; }

        ICollection<ErrorDescription> OpenErrors { get; }

        /// <summary>
        /// Returns a bool for the open result, with fastOpen optional and defaulting to false.
        /// </summary>
        bool Open(CancellationToken cancel, bool fastOpen = false);

        void Close();

        bool Write(byte[] buffer, int timeout = 0);

        byte[] Read(int timeout = 0);

        void CancelIo();

        Task<bool> WriteAsync(byte[] buffer, CancellationToken token);

        Task<byte[]> ReadAsync(CancellationToken token);
    }
}
