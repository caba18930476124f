/*
 * Declares the constants, structs and delegate signatures that the plug-in and the client use to
 * call each other across the native boundary. The client fills ChannelEntryPoints with function
 * pointers, which marshal into the four Virtual* delegates. The plug-in passes a ChannelDef array
 * and its ChannelInitEventDelegate to VirtualChannelInit. When CONNECTED arrives, it passes a
 * ChannelOpenEventDelegate to VirtualChannelOpen. Channel data then comes back through that open
 * callback in chunks marked with CHANNEL_FLAG_FIRST and CHANNEL_FLAG_LAST.
 */
using System;
using System.Runtime.InteropServices;

namespace Win32
{
    /// <summary>
    /// The Remote Desktop client's static virtual channel interface for client plug-ins
    /// (cchannel.h): the entry points that the client hands to VirtualChannelEntry, the events
    /// that it raises and the codes that it returns.
    /// </summary>
    public class WtsApi32
    {
        /// <summary>
        /// This is the longest name without its terminating null. ChannelDef reserves one more byte
        /// for the null, so the seven-letter FTPDROP fills the name field exactly.
        /// </summary>
        public const int CHANNEL_NAME_LEN = 7;
        public const uint VIRTUAL_CHANNEL_VERSION_WIN2000 = 1;

        public const uint CHANNEL_RC_OK = 0;

        public const uint CHANNEL_EVENT_CONNECTED = 1;
        public const uint CHANNEL_EVENT_DISCONNECTED = 3;
        public const uint CHANNEL_EVENT_TERMINATED = 4;
        public const uint CHANNEL_EVENT_DATA_RECEIVED = 10;

        /// <summary>
        /// These are bit flags, so test them with &amp; and not with equality. A message that fits
        /// in one chunk carries both, that is 0x03.
        /// </summary>
        public const uint CHANNEL_FLAG_FIRST = 0x01;
        public const uint CHANNEL_FLAG_LAST = 0x02;

        /// <summary>
        /// Pack = 1 and Ansi make each element eight name bytes followed directly by the four-byte
        /// options, 12 bytes in all with no padding.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct ChannelDef
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CHANNEL_NAME_LEN + 1)]
            public string name;
            public uint options;
        }

        /// <summary>
        /// StdCall matches the client's calling convention. The client calls these after
        /// VirtualChannelEntry has returned, so a delegate that had been collected would leave it
        /// holding a dangling pointer.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void ChannelInitEventDelegate(IntPtr initHandle, uint initEvent, IntPtr data, uint dataLength);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void ChannelOpenEventDelegate(int openHandle, uint openEvent, IntPtr data, uint dataLength, uint totalLength, uint dataFlags);

        /// <summary>
        /// The array is marked [In], so it is copied out to the client and nothing the client
        /// writes into it comes back.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate uint VirtualChannelInitDelegate(ref IntPtr initHandle, [In] ChannelDef[] channels, int channelCount, uint versionRequested, ChannelInitEventDelegate initEventProc);

        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public delegate uint VirtualChannelOpenDelegate(IntPtr initHandle, ref int openHandle, string channelName, ChannelOpenEventDelegate openEventProc);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate uint VirtualChannelCloseDelegate(int openHandle);

        /// <summary>
        /// dataLength, not data.Length, gives the number of bytes to send. The test hosts decode
        /// only that many.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate uint VirtualChannelWriteDelegate(int openHandle, byte[] data, uint dataLength, byte[] userData);

        /// <summary>
        /// The field order must match the client's struct: the size and version first, then the
        /// four pointers in this order. FunctionPtr converts each native pointer into a callable
        /// delegate.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct ChannelEntryPoints
        {
            public uint cbSize;
            public uint protocolVersion;
            [MarshalAs(UnmanagedType.FunctionPtr)]
            public VirtualChannelInitDelegate VirtualChannelInit;
            [MarshalAs(UnmanagedType.FunctionPtr)]
            public VirtualChannelOpenDelegate VirtualChannelOpen;
            [MarshalAs(UnmanagedType.FunctionPtr)]
            public VirtualChannelCloseDelegate VirtualChannelClose;
            [MarshalAs(UnmanagedType.FunctionPtr)]
            public VirtualChannelWriteDelegate VirtualChannelWrite;
        }
    }
}
