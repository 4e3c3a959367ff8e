/*
 * Enumerates cloud client error codes, each tagged through DescriptionLoc with its own
 * localization key.
 */
using Localization.Attributes;

namespace BaseAdapterTransport.Core.Transport.Impl
{
    public enum CloudClientErrors
    {
        /// <summary>
        /// Ok is pinned to zero, and every later member takes the next consecutive value, so
        /// inserting or reordering members shifts the numeric codes of all members after that
        /// point.
        /// </summary>
        [DescriptionLoc("@+TR.CloudErr.Ok")]
        Ok = 0,
        [DescriptionLoc("@+TR.CloudErr.ConnectBefore")]
        ConnectBefore,
        [DescriptionLoc("@+TR.CloudErr.CloseProxyBefore")]
        CloseProxyBefore,
        [DescriptionLoc("@+TR.CloudErr.CreateProxyBefore")]
        CreateProxyBefore,
        [DescriptionLoc("@+TR.CloudErr.ClientOffline")]
        ClientOffline,
        [DescriptionLoc("@+TR.CloudErr.Timeout")]
        Timeout,
        [DescriptionLoc("@+TR.CloudErr.Busy")]
        Busy,
        [DescriptionLoc("@+TR.CloudErr.SendProxyDataError")]
        SendProxyDataError,
        [DescriptionLoc("@+TR.CloudErr.HandlerError")]
        HandlerError,
        [DescriptionLoc("@+TR.CloudErr.InternalError")]
        InternalError,
        [DescriptionLoc("@+TR.CloudErr.Closed")]
        Closed,
        /// <summary>
        /// As the twelfth member counting from Ok at zero, UnknownError has the value 11.
        /// </summary>
        [DescriptionLoc("@+TR.CloudErr.UnknownError")]
        UnknownError
    }
}
