using System.Collections.Generic;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using SharpTalk;

namespace SharpTalkUDSHost
{
    public static class API
    {
        public static IPCUDPReceiver _ipcReceiver;

        /// <summary>
        /// Called by the Main Method, acts as pseudo-constructor
        /// </summary>
        public static void Initialize(ushort listenPort = 8888)
        {
            // Replaces any earlier receiver; the serializer is passed in so the receiver can turn
            // packets into structs.
            _ipcReceiver = new IPCUDPReceiver(new RawSerializer(), listenPort);
        }

        /// <summary>
        /// Acts as pseudo-destructor
        /// </summary>
        public static void Dispose()
        {
            // Null-conditional, so calling this before Initialize does nothing.
            _ipcReceiver?.Dispose();
        }

        /// <summary>
        /// A plain Dictionary, so access from more than one thread needs outside locking.
        /// </summary>
        public static Dictionary<uint, FonixTalkEngine> FonixTalkEngineDict = new Dictionary<uint, FonixTalkEngine>();
    }
}
