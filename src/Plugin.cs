using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;

using Win32;

namespace MyEMRRDP
{
    /// <summary>
    /// The plug-in's start. The Remote Desktop client calls VirtualChannelEntry after loading the
    /// DLL; on CONNECTED the channel is opened and FTPDrop runs on a thread of its own, channel
    /// data goes to SetPersonal, and DISCONNECTED or TERMINATED closes the form.
    /// </summary>
    public static class Plugin
    {
        public const string ChannelName = "FTPDROP";

        private static WtsApi32.ChannelEntryPoints EntryPoints;

        // Kept in fields so that they live as long as the channel.
        private static WtsApi32.ChannelInitEventDelegate InitEventProc = InitEvent;
        private static WtsApi32.ChannelOpenEventDelegate OpenEventProc = OpenEvent;

        private static IntPtr InitHandle;
        private static MemoryStream Received = new MemoryStream();

        public static bool VirtualChannelEntry(ref WtsApi32.ChannelEntryPoints entryPoints)
        {
            EntryPoints = entryPoints;

            WtsApi32.ChannelDef[] channels = new WtsApi32.ChannelDef[1];
            channels[0].name = ChannelName;

            return EntryPoints.VirtualChannelInit(ref InitHandle, channels, 1,
                WtsApi32.VIRTUAL_CHANNEL_VERSION_WIN2000, InitEventProc) == WtsApi32.CHANNEL_RC_OK;
        }

        private static void InitEvent(IntPtr initHandle, uint initEvent, IntPtr data, uint dataLength)
        {
            if (initEvent == WtsApi32.CHANNEL_EVENT_CONNECTED)
            {
                string strServerName = Marshal.PtrToStringAnsi(data);
                int openChannel = 0;

                if (EntryPoints.VirtualChannelOpen(initHandle, ref openChannel, ChannelName, OpenEventProc) != WtsApi32.CHANNEL_RC_OK)
                {
                    return;
                }

                // Returns once the form is shown, so channel data and events that follow find it.
                ManualResetEvent shown = new ManualResetEvent(false);
                Thread formThread = new Thread(delegate ()
                {
                    FTPDrop form = new FTPDrop(strServerName, EntryPoints, openChannel);
                    form.Shown += delegate { shown.Set(); };
                    Application.Run(form);
                });
                formThread.SetApartmentState(ApartmentState.STA);
                formThread.Start();
                shown.WaitOne();
            }
            else if (initEvent == WtsApi32.CHANNEL_EVENT_DISCONNECTED || initEvent == WtsApi32.CHANNEL_EVENT_TERMINATED)
            {
                FTPDrop form = FTPDrop.MainFTPDrop;

                if (form != null && form.IsHandleCreated)
                {
                    form.RealClosing = true;
                    form.Invoke(new FTPDrop.Void(form.Close));
                }
            }
        }

        private static void OpenEvent(int openHandle, uint openEvent, IntPtr data, uint dataLength, uint totalLength, uint dataFlags)
        {
            if (openEvent != WtsApi32.CHANNEL_EVENT_DATA_RECEIVED)
            {
                return;
            }

            if ((dataFlags & WtsApi32.CHANNEL_FLAG_FIRST) != 0)
            {
                Received.SetLength(0);
            }

            byte[] chunk = new byte[dataLength];
            Marshal.Copy(data, chunk, 0, (int)dataLength);
            Received.Write(chunk, 0, chunk.Length);

            if ((dataFlags & WtsApi32.CHANNEL_FLAG_LAST) != 0)
            {
                FTPDrop.MainFTPDrop.SetPersonal(Encoding.UTF8.GetString(Received.ToArray()));
            }
        }
    }
}
