/*
 * Defines the fixed binary layout of one datagram: a type byte followed by every command's
 * argument block, laid out in sequence rather than overlapping. The receiver reads only the block
 * matching Type, so every packet has the same size whatever its command.
 */
using System;
using SharpTalk;

namespace SharpTalkUDSHost.Network
{
    [Serializable]
    public enum UDSPacketType : byte
    {
        None,
        Initialize,
        InitializeDefault,
        SetRate,
        SpeakAsFP,
        SpeakAsMoon,
        Sync,
        Dispose
    }

    [Serializable]
    public unsafe struct UDSPacket
    {
        public UDSPacketType Type;

        public UDSPacket_InitArgs InitArgs;
        public UDSPacket_InitDefaultArgs InitDefaultArgs;

        public UDSPacket_SetRateArgs SetRateArgs;
        public UDSPacket_SpeakFPArgs SpeakFPArgs;
        public UDSPacket_SpeakMoonArgs SpeakMoonArgs;
        public UDSPacket_SyncArgs SyncArgs;
        public UDSPacket_DisposeArgs DisposeArgs;
    }

    [Serializable]
    public struct UDSPacket_InitArgs
    {
        public uint NewIdx;
        public uint Rate;
        public TtsVoice TtsVoice;
    }

    [Serializable]
    public struct UDSPacket_InitDefaultArgs
    {
        public uint NewIdx;
    }

    [Serializable]
    public struct UDSPacket_SetRateArgs
    {
        public uint Idx;
        public uint Rate;
    }

    [Serializable]
    public unsafe struct UDSPacket_SpeakFPArgs
    {
        public uint Idx;

        /// <summary>
        /// An inline 256-byte UTF-8 text buffer that is part of the struct itself, which keeps the
        /// packet unmanaged and copyable as raw bytes.
        /// </summary>
        public fixed byte Text[256];
    }

    [Serializable]
    public unsafe struct UDSPacket_SpeakMoonArgs
    {
        public uint Idx;

        public fixed byte Text[256];
    }

    [Serializable]
    public struct UDSPacket_SyncArgs
    {
        public uint Idx;
    }

    [Serializable]
    public struct UDSPacket_DisposeArgs
    {
        public uint Idx;
    }
}
