/*
 * Tests the UDP host end to end: each test starts a receiver on a local port, sends serialized
 * UDSPacket datagrams from a UdpClient, and checks the effects in API.FonixTalkEngineDict and in
 * the console text that the engines write. The constructor sends the console to a StringWriter,
 * clears the static engine dictionary and starts the receiver. Dispose undoes all three. The
 * receiver's thread handles the packets, so the checks poll through Until for up to five seconds
 * instead of asserting at once. The tests share the console, the dictionary and one port, so they
 * run one at a time.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using SharpTalk;
using SharpTalkUDSHost;
using SharpTalkUDSHost.Network;
using Xunit;

// The tests capture the console, where the host and its engines write
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class HostTests : IDisposable
    {
        /// <summary>
        /// Every test's receiver binds this same port, which is one more reason the tests cannot
        /// run in parallel.
        /// </summary>
        private const ushort Port = 47613;

        private readonly RawSerializer _serializer = new RawSerializer();
        private readonly IPCUDPReceiver _receiver;
        private readonly UdpClient _client = new UdpClient();
        private readonly StringWriter _output = new StringWriter();
        private readonly TextWriter _console = Console.Out;

        public HostTests()
        {
            Console.SetOut(_output);
            // The dictionary is static, so without this, indexes left by an earlier test could
            // satisfy the ContainsKey waits.
            API.FonixTalkEngineDict.Clear();
            _receiver = new IPCUDPReceiver(_serializer, Port, autoStart: false);
            _receiver.Start(blocking: false);
        }

        public void Dispose()
        {
            _receiver.Dispose();
            _client.Dispose();
            Console.SetOut(_console);
        }

        private void Send(UDSPacket packet)
        {
            var bytes = _serializer.Serialize(packet);
            _client.Send(bytes, bytes.Length, "127.0.0.1", Port);
        }

        private static void Until(Func<bool> condition)
        {
            // The condition is polled every 10 ms until it holds or five seconds pass. The final
            // Assert then makes a timeout fail the test.
            var deadline = DateTime.UtcNow.AddSeconds(5);
            while (!condition() && DateTime.UtcNow < deadline)
                Thread.Sleep(10);
            Assert.True(condition());
        }

        private void UntilOutput(string line)
        {
            // Console.Out is the synchronized writer that the receiver's thread writes through
            Until(() => { lock (Console.Out) return _output.ToString().Contains(line); });
        }

        private static unsafe UDSPacket Speak(UDSPacketType type, uint idx, string text)
        {
            var packet = new UDSPacket { Type = type };
            // Both speak argument blocks are read through the SpeakFPArgs pointer type, so a
            // single path fills Idx and Text for either packet type.
            var args = type == UDSPacketType.SpeakAsFP ? &packet.SpeakFPArgs : (UDSPacket_SpeakFPArgs*)&packet.SpeakMoonArgs;
            args->Idx = idx;
            // The text fills the start of the 256-byte buffer and the rest stays zero. The engine
            // stops at the first NUL, so "hello pebbles" prints without padding. Text longer than
            // 256 bytes makes GetBytes throw.
            Encoding.UTF8.GetBytes(text, new Span<byte>(args->Text, 256));
            return packet;
        }

        private void Create()
        {
            Send(new UDSPacket { Type = UDSPacketType.Initialize, InitArgs = { NewIdx = 1, Rate = 300, TtsVoice = TtsVoice.Harry } });
            Send(new UDSPacket { Type = UDSPacketType.InitializeDefault, InitDefaultArgs = { NewIdx = 2 } });
            // Only index 2 is awaited. Checks on index 1 rely on the host having handled the first
            // datagram before the second.
            Until(() => API.FonixTalkEngineDict.ContainsKey(2));
        }

        [Fact]
        public void InitializeAndInitializeDefaultCreateEnginesAtTheirIndex()
        {
            Create();

            Assert.Equal(300u, API.FonixTalkEngineDict[1].Rate);
            // 200 is the rate that the parameterless engine constructor sets, and Paul is its
            // voice.
            Assert.Equal(200u, API.FonixTalkEngineDict[2].Rate);
        }

        [Fact]
        public void SpeakUsesTheEnginesVoiceAndTheRateSetLast()
        {
            Create();
            Send(new UDSPacket { Type = UDSPacketType.SetRate, SetRateArgs = { Idx = 1, Rate = 150 } });
            Send(Speak(UDSPacketType.SpeakAsFP, 1, "hello pebbles"));
            Send(Speak(UDSPacketType.SpeakAsMoon, 2, "hello moon"));

            // The voice Harry comes from Initialize, and the rate 150 comes from the later
            // SetRate, which replaced 300.
            UntilOutput("FonixTalk (Harry, 150 wpm) speaks: hello pebbles" + Environment.NewLine);
            UntilOutput("FonixTalk (Paul, 200 wpm) speaks: hello moon" + Environment.NewLine);
        }

        [Fact]
        public void SyncCallsTheEngineAndDisposeDropsTheIndex()
        {
            Create();
            Send(new UDSPacket { Type = UDSPacketType.Sync, SyncArgs = { Idx = 1 } });
            Send(new UDSPacket { Type = UDSPacketType.Dispose, DisposeArgs = { Idx = 1 } });

            UntilOutput("FonixTalk (Harry): sync");
            UntilOutput("FonixTalk (Harry): disposed");
            Until(() => !API.FonixTalkEngineDict.ContainsKey(1));
            // Dispose drops only the index it names, so index 2 stays.
            Assert.True(API.FonixTalkEngineDict.ContainsKey(2));
        }

        [Fact]
        public void MissingIndexIsReportedAndTheHostServesTheNextPacket()
        {
            // Index 7 was never created, so the host logs the miss. The next packet then shows
            // that it keeps serving.
            Send(new UDSPacket { Type = UDSPacketType.Sync, SyncArgs = { Idx = 7 } });
            UntilOutput("Sync. Idx=7 -- IDX MISSING!");

            Send(new UDSPacket { Type = UDSPacketType.InitializeDefault, InitDefaultArgs = { NewIdx = 7 } });
            Until(() => API.FonixTalkEngineDict.ContainsKey(7));
        }

        [Fact]
        public void ShortDatagramIsReportedMalformedAndTheHostServesTheNextPacket()
        {
            // These four bytes, a type byte and three zeros, are far shorter than the 556-byte
            // packet.
            _client.Send(new byte[] { (byte)UDSPacketType.Sync, 0, 0, 0 }, 4, "127.0.0.1", Port);
            UntilOutput("Received malformed packet received");

            Send(new UDSPacket { Type = UDSPacketType.InitializeDefault, InitDefaultArgs = { NewIdx = 3 } });
            Until(() => API.FonixTalkEngineDict.ContainsKey(3));
        }

        [Fact]
        public void SerializerWritesTheDocumentedLayoutAndReadsItBack()
        {
            var packet = Speak(UDSPacketType.SpeakAsMoon, 9, "moon");
            packet.InitArgs.TtsVoice = TtsVoice.Wendy;
            // Fields of three different argument blocks are set on one packet to show that each
            // has its own offset and none overwrite another.
            packet.DisposeArgs.Idx = 4;

            var bytes = _serializer.Serialize(packet);

            Assert.Equal(556, bytes.Length);
            Assert.Equal((byte)UDSPacketType.SpeakAsMoon, bytes[0]);
            Assert.Equal((uint)TtsVoice.Wendy, BitConverter.ToUInt32(bytes, 12));
            Assert.Equal(9u, BitConverter.ToUInt32(bytes, 288));
            Assert.Equal("moon", Encoding.UTF8.GetString(bytes, 292, 4));
            Assert.Equal(4u, BitConverter.ToUInt32(bytes, 552));
            // A round trip through Deserialize gives back the same bytes.
            Assert.Equal(bytes, _serializer.Serialize(_serializer.Deserialize<UDSPacket>(bytes).Value));
        }
    }
}
