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
            if (data.Length < sizeof(T))
                return null;

            fixed (byte* ptr = data)
            {
                var obj = Marshal.PtrToStructure<T>((IntPtr)ptr);
                return obj;
            }
        }

        public unsafe byte[] Serialize<T>(T data) where T : unmanaged
        {
            T* ptr = stackalloc T[1];
            Marshal.StructureToPtr(data, (IntPtr)ptr, false);
            var bytes = new ReadOnlySpan<byte>((void*)ptr, sizeof(T));

            return bytes.ToArray();
        }
    }
}
