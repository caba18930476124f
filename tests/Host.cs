/*
 * Plays the client's part in-process. The constructor builds the entry points from lambdas and
 * calls VirtualChannelEntry, which hands back the plug-in's init callback. Connect raises
 * CONNECTED, which supplies the open callback, and Connect returns once the form is shown. Send
 * and Disconnect then call the callbacks directly on the test's thread. Writes, Closes and
 * WriteResult let tests see and steer what the plug-in sends back. Because the form runs on a
 * thread of its own, WaitFor and CloseMessageBox poll. Test parallelization is disabled because
 * Plugin keeps its state in static fields and a single MainFTPDrop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using MyEMRRDP;
using Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FTPDrop.Tests
{
    /// <summary>
    /// A test double of the Remote Desktop client: the entry points that it hands to
    /// VirtualChannelEntry, and the events that it raises.
    /// </summary>
    class Host
    {
        /// <summary>
        /// VirtualChannelOpen hands this out, and PluginTests expects exactly this handle in Closes
        /// after a disconnect.
        /// </summary>
        public const int OpenHandle = 7;
        public readonly List<string> Writes = new List<string>();
        public readonly List<int> Closes = new List<int>();
        /// <summary>
        /// Every write returns this value. Setting it to anything but CHANNEL_RC_OK makes the
        /// plug-in's writes fail.
        /// </summary>
        public uint WriteResult = WtsApi32.CHANNEL_RC_OK;

        WtsApi32.ChannelEntryPoints entryPoints;
        WtsApi32.ChannelInitEventDelegate initEvent;
        WtsApi32.ChannelOpenEventDelegate openEvent;

        public Host()
        {
            entryPoints.VirtualChannelInit = (ref IntPtr handle, WtsApi32.ChannelDef[] channels, int count, uint version, WtsApi32.ChannelInitEventDelegate proc) =>
            {
                initEvent = proc;
                return WtsApi32.CHANNEL_RC_OK;
            };
            entryPoints.VirtualChannelOpen = (IntPtr handle, ref int openHandle, string name, WtsApi32.ChannelOpenEventDelegate proc) =>
            {
                openEvent = proc;
                openHandle = OpenHandle;
                return WtsApi32.CHANNEL_RC_OK;
            };
            entryPoints.VirtualChannelWrite = (openHandle, data, length, userData) =>
            {
                // The lock is needed because writes can come from a thread other than the test's,
                // while tests read the list.
                lock (Writes) Writes.Add(Encoding.UTF8.GetString(data, 0, (int)length));
                return WriteResult;
            };
            entryPoints.VirtualChannelClose = openHandle =>
            {
                Closes.Add(openHandle);
                return WtsApi32.CHANNEL_RC_OK;
            };
            // This must succeed before Connect, because this call is what stores the init callback
            // in initEvent.
            Assert.True(Plugin.VirtualChannelEntry(ref entryPoints));
        }

        public MyEMRRDP.FTPDrop Connect(string serverName)
        {
            IntPtr name = Marshal.StringToHGlobalAnsi(serverName);
            // Length + 1 counts the terminating null that StringToHGlobalAnsi appends, for an
            // ASCII name. Freeing right after the call works because Plugin copies the name into a
            // string before the callback returns.
            initEvent(IntPtr.Zero, WtsApi32.CHANNEL_EVENT_CONNECTED, name, (uint)serverName.Length + 1);
            Marshal.FreeHGlobal(name);
            return MyEMRRDP.FTPDrop.MainFTPDrop;
        }

        /// <summary>Sends the text as channel data in chunks of chunkSize bytes.</summary>
        public void Send(string text, int chunkSize = 1600)
        {
            byte[] data = Encoding.UTF8.GetBytes(text);
            // The array is pinned so that each chunk's address stays valid while the plug-in
            // copies from it.
            GCHandle pinned = GCHandle.Alloc(data, GCHandleType.Pinned);
            for (int offset = 0; offset < data.Length; offset += chunkSize)
            {
                int length = Math.Min(chunkSize, data.Length - offset);
                // Example: a 25-byte text in 10-byte chunks goes at offsets 0, 10 and 20, with the
                // flags FIRST, none and LAST. A text no longer than chunkSize goes as one chunk
                // marked FIRST | LAST, and an empty text sends nothing.
                uint flags = (offset == 0 ? WtsApi32.CHANNEL_FLAG_FIRST : 0) | (offset + length == data.Length ? WtsApi32.CHANNEL_FLAG_LAST : 0);
                openEvent(OpenHandle, WtsApi32.CHANNEL_EVENT_DATA_RECEIVED, pinned.AddrOfPinnedObject() + offset, (uint)length, (uint)data.Length, flags);
            }
            pinned.Free();
        }

        public void Disconnect()
        {
            initEvent(IntPtr.Zero, WtsApi32.CHANNEL_EVENT_DISCONNECTED, IntPtr.Zero, 0);
            initEvent(IntPtr.Zero, WtsApi32.CHANNEL_EVENT_TERMINATED, IntPtr.Zero, 0);
        }

        public static string Label(Form form, string name)
        {
            return form.Controls[name].Text;
        }

        public static void WaitFor(Func<bool> condition, int seconds = 30)
        {
            DateTime deadline = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                // Fails the test at the deadline instead of returning, so callers need no check of
                // their own.
                Assert.True(DateTime.Now < deadline, "timed out");
                Thread.Sleep(100);
            }
        }

        /// <summary>Waits for a message box from any thread, closes it and returns its text.</summary>
        public static string CloseMessageBox(int seconds = 30)
        {
            DateTime deadline = DateTime.Now.AddSeconds(seconds);
            while (DateTime.Now < deadline)
            {
                // ToArray takes a snapshot, because other threads can open or close forms during
                // the search. The box is found by its type name, and its text is read from the
                // private field msgbox_text by reflection.
                Form box = Application.OpenForms.Cast<Form>().ToArray()
                    .FirstOrDefault(f => f.GetType().Name == "MessageBoxForm" && f.IsHandleCreated && f.Visible);
                if (box != null)
                {
                    string text = (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
                    // The box may belong to the form's thread, so it is closed through Invoke.
                    box.Invoke(new Action(box.Close));
                    return text;
                }
                Thread.Sleep(100);
            }
            // Returns null on timeout, so callers can assert that no box appeared.
            return null;
        }
    }
}
