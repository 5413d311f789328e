/*
 * Receives fixed-layout UDSPacket datagrams on a UDP port and turns each one into a command on a
 * speech engine kept in the shared API.FonixTalkEngineDict, keyed by a client-chosen uint index.
 * The constructor builds an IPv4 datagram socket for every local address. Start binds that socket
 * and runs ReceiveThreaded. ReceiveThreaded reads one datagram at a time into a reused buffer,
 * deserializes it through the injected IStructSerializer and hands each readable packet to
 * HandleUDPPacket. Dispose clears the loop flag and closes the socket.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using SharpTalkUDSHost.Network;
using SharpTalk;

namespace SharpTalkUDSHost
{
    public class IPCUDPReceiver : IDisposable
    {
        private Socket _socket;
        private IPEndPoint _EP;

        /// <summary>
        /// A single receive buffer is reused for every datagram, and each received slice is copied
        /// out before deserializing, so a packet value does not change when the next Receive
        /// overwrites the buffer.
        /// </summary>
        private byte[] _buffer;
        private const int BUFSIZE = 1024;

        private Task _receiverTask;
        private IStructSerializer _serializer;

        /// <summary>
        /// The loop checks this flag before each Receive.
        /// </summary>
        private bool _keepReceive = false;

        public IPCUDPReceiver(IStructSerializer serializer, ushort listenPort = 8888, bool autoStart = true)
        {
            _socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.IP);
            _EP = new IPEndPoint(IPAddress.Any, listenPort);
            _buffer = new byte[BUFSIZE];

            _serializer = serializer;

            // With autoStart the loop runs on the calling thread (blocking: true), so the
            // constructor does not return until the loop ends, and API.Initialize and Main stay
            // inside it.
            if (autoStart)
                Start(blocking: true);
        }

        public void Start(bool blocking = true)
        {
            // Binding happens here, so a receiver built with autoStart: false gets nothing on the
            // port until Start is called.
            _socket.Bind(_EP);
            _keepReceive = true;

            if (blocking)
                ReceiveThreaded();
            else
                _receiverTask = Task.Run(ReceiveThreaded);

            // In blocking mode this line runs only after ReceiveThreaded has returned.
            Console.WriteLine($"Started server");
        }

        private void ReceiveThreaded()
        {
            Console.WriteLine("Receive Threaded");

            while( _keepReceive)
            {
                int len = _socket.Receive(_buffer, 0, _buffer.Length, SocketFlags.None);

                // An empty datagram yields 0, and this ends the receive loop for good instead of
                // skipping to the next packet.
                if (len <= 0)
                    return;

                // Only the first len bytes are passed on. With RawSerializer, a datagram shorter
                // than sizeof(UDSPacket) comes back as null, and bytes beyond that size are
                // ignored.
                var data = _serializer.Deserialize<UDSPacket>(_buffer.AsMemory(0, len).ToArray());

                if (!data.HasValue)
                {
                    Console.WriteLine("Received malformed packet received");
                    continue;
                }

                HandleUDPPacket(data.Value);
            }
        }

        /// <summary>
        /// Dispatches on packet.Type and reads only the argument block that matches that type,
        /// ignoring the other blocks in the packet. Every case that addresses an existing engine
        /// looks it up by index first. If the index is absent, it logs and returns without changing
        /// anything.
        /// </summary>
        private unsafe void HandleUDPPacket(UDSPacket packet)
        {
            Console.WriteLine($"HandleUDPPacket: Type={packet.Type}");

            FonixTalkEngine engine = null;
            switch(packet.Type)
            {
                case UDSPacketType.None:
                    break;
                case UDSPacketType.Initialize:
                    Console.WriteLine($"HandleUDPPacket: Initialize. Rate={packet.InitArgs.Rate}, TtsVoice={packet.InitArgs.TtsVoice}");

                    // An Initialize for an index that already exists is ignored, so the existing
                    // engine keeps its rate and voice. For example, a second Initialize with
                    // NewIdx 3 leaves the first engine at index 3 in place.
                    if (!API.FonixTalkEngineDict.ContainsKey(packet.InitArgs.NewIdx))
                        API.FonixTalkEngineDict.Add(packet.InitArgs.NewIdx, new FonixTalkEngine(packet.InitArgs.Rate, packet.InitArgs.TtsVoice));

                    break;
                case UDSPacketType.InitializeDefault:
                    Console.WriteLine($"HandleUDPPacket: InitializeDefault");

                    if (!API.FonixTalkEngineDict.ContainsKey(packet.InitDefaultArgs.NewIdx))
                        API.FonixTalkEngineDict.Add(packet.InitDefaultArgs.NewIdx, new FonixTalkEngine());

                    break;
                case UDSPacketType.SetRate:
                    Console.WriteLine($"HandleUDPPacket: SetRate. Idx={packet.SetRateArgs.Idx}, Rate={packet.SetRateArgs.Rate}");

                    if (!API.FonixTalkEngineDict.TryGetValue(packet.SetRateArgs.Idx, out engine))
                    {
                        Console.WriteLine($"HandleUDPPacket: SetRate. Idx={packet.SetRateArgs.Idx}, Rate={packet.SetRateArgs.Rate} -- IDX MISSING!");
                        return;
                    }

                    engine.Rate = packet.SetRateArgs.Rate;
                    break;
                case UDSPacketType.SpeakAsFP:
                    // Each speak case decodes the whole 256-byte Text buffer as UTF-8, so any zero
                    // bytes after the text remain in the string as NUL characters.
                    Console.WriteLine($"HandleUDPPacket: SpeakFP. Text={Encoding.UTF8.GetString(packet.SpeakFPArgs.Text, 256)})");

                    if (!API.FonixTalkEngineDict.TryGetValue(packet.SpeakFPArgs.Idx, out engine))
                    {
                        Console.WriteLine($"HandleUDPPacket: SpeakFP. Idx={packet.SpeakFPArgs.Idx}, Text={Encoding.UTF8.GetString(packet.SpeakFPArgs.Text, 256)} -- IDX MISSING!");
                        return;
                    }

                    engine.Speak(Encoding.UTF8.GetString(packet.SpeakFPArgs.Text, 256));
                    break;
                case UDSPacketType.SpeakAsMoon:
                    Console.WriteLine($"HandleUDPPacket: SpeakMoon. Text={Encoding.UTF8.GetString(packet.SpeakMoonArgs.Text, 256)}");

                    if (!API.FonixTalkEngineDict.TryGetValue(packet.SpeakMoonArgs.Idx, out engine))
                    {
                        Console.WriteLine($"HandleUDPPacket: SpeakMoon. Idx={packet.SpeakMoonArgs.Idx}, Text={Encoding.UTF8.GetString(packet.SpeakMoonArgs.Text, 256)} -- IDX MISSING!");
                        return;
                    }

                    engine.Speak(Encoding.UTF8.GetString(packet.SpeakMoonArgs.Text, 256));
                    break;
                case UDSPacketType.Sync:
                    Console.WriteLine($"HandleUDPPacket: Sync.");

                    if (!API.FonixTalkEngineDict.TryGetValue(packet.SyncArgs.Idx, out engine))
                    {
                        Console.WriteLine($"HandleUDPPacket: Sync. Idx={packet.SyncArgs.Idx} -- IDX MISSING!");
                        return;
                    }

                    engine.Sync();
                    break;
                case UDSPacketType.Dispose:
                    Console.WriteLine($"HandleUDPPacket: Dispose.");

                    if (!API.FonixTalkEngineDict.TryGetValue(packet.DisposeArgs.Idx, out engine))
                    {
                        Console.WriteLine($"HandleUDPPacket: Dispose. Idx={packet.DisposeArgs.Idx} -- IDX MISSING!");
                        return;
                    }

                    // The engine is disposed before its entry is removed, after which the index is
                    // free for a later Initialize or InitializeDefault.
                    engine.Dispose();
                    API.FonixTalkEngineDict.Remove(packet.DisposeArgs.Idx);
                    break;
            }
        }

        /// <summary>
        /// Clears the loop flag first, then closes the socket the loop reads from.
        /// </summary>
        public void Dispose()
        {
            _keepReceive = false;
            _socket.Close();
            _socket.Dispose();
        }
    }
}
