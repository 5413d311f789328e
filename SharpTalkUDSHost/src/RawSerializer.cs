/*
 * Copies unmanaged structs to and from byte arrays with Marshal, using sizeof(T) as the byte
 * length.
 */
using System;
using System.Net.Sockets;
using SharpTalk;
using System.Runtime.InteropServices;

namespace SharpTalkUDSHost
{
    public class RawSerializer : IStructSerializer
    {
        public unsafe T? Deserialize<T>(byte[] data) where T : unmanaged
        {
            // Shorter input returns null, and bytes past sizeof(T) are not read.
            if (data.Length < sizeof(T))
                return null;

            fixed (byte* ptr = data)
            {
                return Marshal.PtrToStructure<T>((IntPtr)ptr);
            }
        }

        public unsafe byte[] Serialize<T>(T data) where T : unmanaged
        {
            T* ptr = stackalloc T[1];
            // fDeleteOld is false because the fresh stack slot holds no earlier structure to free.
            Marshal.StructureToPtr(data, (IntPtr)ptr, false);

            return new ReadOnlySpan<byte>(ptr, sizeof(T)).ToArray();
        }
    }
}
