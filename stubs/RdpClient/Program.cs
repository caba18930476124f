// A stand-in for the Remote Desktop client, the host program that loads the plug-in; it is not
// the client. It does the client's part and no more: it hands its own entry points to
// VirtualChannelEntry, raises CONNECTED with the server name given as its argument, delivers
// each line of standard input as channel data (the SetPersonal fields that the server's
// application sends), and prints what the plug-in writes back and each channel close. At the
// end of input it raises DISCONNECTED and TERMINATED, and exits when the form's thread ends.
using System;
using System.Runtime.InteropServices;
using System.Text;

using MyEMRRDP;
using Win32;

namespace RdpClient
{
    static class Program
    {
        const int OpenHandle = 1;

        static WtsApi32.ChannelInitEventDelegate InitEvent;
        static WtsApi32.ChannelOpenEventDelegate OpenEvent;

        static int Main(string[] args)
        {
            WtsApi32.ChannelEntryPoints entryPoints = new WtsApi32.ChannelEntryPoints();
            entryPoints.cbSize = (uint)Marshal.SizeOf(typeof(WtsApi32.ChannelEntryPoints));
            entryPoints.protocolVersion = WtsApi32.VIRTUAL_CHANNEL_VERSION_WIN2000;
            entryPoints.VirtualChannelInit = Init;
            entryPoints.VirtualChannelOpen = Open;
            entryPoints.VirtualChannelClose = Close;
            entryPoints.VirtualChannelWrite = Write;

            if (args.Length != 1 || !Plugin.VirtualChannelEntry(ref entryPoints))
            {
                Console.Error.WriteLine("usage: RdpClient.exe SERVERNAME < SetPersonal lines");
                return 1;
            }

            IntPtr serverName = Marshal.StringToHGlobalAnsi(args[0]);
            InitEvent(IntPtr.Zero, WtsApi32.CHANNEL_EVENT_CONNECTED, serverName, (uint)args[0].Length + 1);
            Marshal.FreeHGlobal(serverName);

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                byte[] data = Encoding.UTF8.GetBytes(line);
                GCHandle pinned = GCHandle.Alloc(data, GCHandleType.Pinned);
                OpenEvent(OpenHandle, WtsApi32.CHANNEL_EVENT_DATA_RECEIVED, pinned.AddrOfPinnedObject(), (uint)data.Length,
                    (uint)data.Length, WtsApi32.CHANNEL_FLAG_FIRST | WtsApi32.CHANNEL_FLAG_LAST);
                pinned.Free();
            }

            InitEvent(IntPtr.Zero, WtsApi32.CHANNEL_EVENT_DISCONNECTED, IntPtr.Zero, 0);
            InitEvent(IntPtr.Zero, WtsApi32.CHANNEL_EVENT_TERMINATED, IntPtr.Zero, 0);
            return 0;
        }

        static uint Init(ref IntPtr initHandle, WtsApi32.ChannelDef[] channels, int channelCount, uint versionRequested, WtsApi32.ChannelInitEventDelegate initEventProc)
        {
            InitEvent = initEventProc;
            return WtsApi32.CHANNEL_RC_OK;
        }

        static uint Open(IntPtr initHandle, ref int openHandle, string channelName, WtsApi32.ChannelOpenEventDelegate openEventProc)
        {
            OpenEvent = openEventProc;
            openHandle = OpenHandle;
            return WtsApi32.CHANNEL_RC_OK;
        }

        static uint Write(int openHandle, byte[] data, uint dataLength, byte[] userData)
        {
            Console.WriteLine("VirtualChannelWrite: " + Encoding.UTF8.GetString(data, 0, (int)dataLength));
            return WtsApi32.CHANNEL_RC_OK;
        }

        static uint Close(int openHandle)
        {
            Console.WriteLine("VirtualChannelClose: " + openHandle);
            return WtsApi32.CHANNEL_RC_OK;
        }
    }
}
