/*
 * Starts a watchdog that ends this host when the RainWorld process exits. It then parses an
 * optional port from the first argument and runs the UDP receiver, which keeps Main blocked in its
 * receive loop.
 */
using System;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Net.Sockets;
using SharpTalkUDSHost.Network;

namespace SharpTalkUDSHost
{
    class Program
    {
        private const string RAIN_WORLD_PROCNAME = "RainWorld";

        private static Task keepAliveTask;


        static void Main(string[] args)
        {
            Console.WriteLine("SharpTalkUDS Host Active...");
            keepAliveTask = Task.Run(KeepAliveWatchdogThread);

            ushort port = 8888;
            if (args.Length > 0)
            {
                // ushort.Parse throws on text that is not a number from 0 to 65535. With no
                // argument, the port stays 8888.
                port = ushort.Parse(args[0]);
            }
            
            API.Initialize(port);
        }

        static bool TryGetRainWorldHandle(out IntPtr? handle)
        {
            handle = IntPtr.Zero;

            foreach (var proc in Process.GetProcesses())
            {
                if (proc.ProcessName == RAIN_WORLD_PROCNAME)
                {
                    handle = proc.Handle;
                    return true;
                }
            }
            return false;
        }

        static void KeepAliveWatchdogThread()
        {
            if (!TryGetRainWorldHandle(out var rainWorldHandle))
                throw new NullReferenceException("Rain World handle could not be found");

            // Blocks until the process handle is signaled, which happens when that process exits.
            // Kill then ends this host, including the receive loop that Main is blocked in.
            MinWINAPI.WaitForSingleObject(rainWorldHandle.Value, MinWINAPI.INFINITE);

            Console.WriteLine("Rain World closed. Exiting UDS Host");
            Process.GetCurrentProcess().Kill();
        }

    }
}
