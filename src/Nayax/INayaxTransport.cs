using System;
using System.Threading;
using System.Threading.Tasks;

namespace WelsaTro.Nayax
{
    /// <summary>
    /// Transport abstraction for the Nayax gateway connection.
    /// </summary>
    internal interface INayaxTransport : IDisposable
    {
        /// <summary>Fires for each message received from the gateway.</summary>
        event Action<string> ResponseReceived;

        /// <summary>Fires when a transport error occurs.</summary>
        event Action<string> ErrorReceived;

        /// <summary>Indicates whether the underlying transport is currently connected.</summary>
        bool IsConnected { get; }

        /// <summary>Establishes the transport connection to the gateway.</summary>
        Task ConnectAsync(CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>Closes the transport connection.</summary>
        void Disconnect();

        /// <summary>Sends a message to the gateway.</summary>
        Task SendAsync(string payload, CancellationToken cancellationToken = default(CancellationToken));
    }

    /// <summary>
    /// Transport selector keys used by configuration.
    /// </summary>
    public static class NayaxConnectionType
    {
        /// <summary>TCP gateway transport.</summary>
        public const string TCP = "TCP";

        /// <summary>USB gateway transport.</summary>
        public const string USB = "USB";
    }
}
