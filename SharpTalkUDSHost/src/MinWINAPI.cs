/*
 * Declares the kernel32 process-open and wait functions, the Windows process access rights and the
 * wait result codes. Together they let the host block on another process's handle. The Process
 * overload of OpenProcess passes the process id and always asks for a non-inheritable handle.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace SharpTalkUDSHost
{
    internal static class MinWINAPI
    {
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern IntPtr OpenProcess(ProcessAccessFlags processAccess, bool bInheritHandle, uint processId);

        [DllImport("kernel32.dll")]
        public static extern uint WaitForMultipleObjects(uint nCount, IntPtr[] lpHandles, bool bWaitAll, uint dwMilliseconds);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern uint WaitForSingleObject(IntPtr hHandle, uint dwMilliseconds);

        [Flags]
        public enum ProcessAccessFlags : uint
        {
            /// <summary>
            /// These values are passed straight to OpenProcess, so they must match the Windows
            /// access-right values exactly.
            /// </summary>
            All = 0x001F0FFF,
            Terminate = 0x00000001,
            CreateThread = 0x00000002,
            VirtualMemoryOperation = 0x00000008,
            VirtualMemoryRead = 0x00000010,
            VirtualMemoryWrite = 0x00000020,
            DuplicateHandle = 0x00000040,
            CreateProcess = 0x000000080,
            SetQuota = 0x00000100,
            SetInformation = 0x00000200,
            QueryInformation = 0x00000400,
            QueryLimitedInformation = 0x00001000,
            Synchronize = 0x00100000
        }

        public static IntPtr OpenProcess(Process proc, ProcessAccessFlags flags)
        {
            return OpenProcess(flags, false, (uint)proc.Id);
        }

        /// <summary>
        /// Passed as dwMilliseconds to wait with no timeout. The wait functions report their
        /// outcome as one of the WAIT_ codes below.
        /// </summary>
        public const uint INFINITE = 0xFFFFFFFF;
        public const UInt32 WAIT_ABANDONED = 0x00000080;
        public const UInt32 WAIT_OBJECT_0 = 0x00000000;
        public const UInt32 WAIT_TIMEOUT = 0x00000102;
        public const UInt32 WAIT_FAILED = 0xFFFFFFFF;
    }
}
