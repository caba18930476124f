/*
 * Drives the form through Host against a live FTPS server, then reads that server's home folder on
 * the local disk to see what arrived. Each test gets a new Host, a new temporary folder for the
 * files it drops, and emptied upload buffers; Dispose closes any message box still open and
 * disconnects. SetPersonal sends a patient record and waits until the chart label shows it, so the
 * later steps run with that patient selected. Drops call the form's protected OnDragDrop by
 * reflection, and toolbar clicks use PerformClick, both on the form's thread.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace FTPDrop.Tests
{
    /// <summary>
    /// Against the server that ftps-server.sh starts: user ftpdrop, home /srv/ftpdrop, folder
    /// clinic, chart 1001.
    /// </summary>
    public class FtpTests : IDisposable
    {
        const string Home = "/srv/ftpdrop";
        const string Display = Home + "/clinic/IMAGING/1001/BUFFER";
        const string Demographic = Home + "/clinic/IMAGING/PERSONAL/1001/1/BUFFER";

        readonly Host host = new Host();
        readonly MyEMRRDP.FTPDrop form;
        readonly string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        readonly string desktop = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

        public FtpTests()
        {
            Directory.CreateDirectory(dir);
            // Files from earlier runs are removed, so checks such as the exact file listing see
            // only this test's uploads.
            foreach (string buffer in new[] { Display, Demographic })
            {
                foreach (string file in Directory.GetFiles(buffer)) File.Delete(file);
            }
            form = host.Connect("SRV-FTP");
        }

        public void Dispose()
        {
            // Closes boxes one at a time, waiting a second for each, until none appears, so no box
            // carries over into the next test.
            while (Host.CloseMessageBox(1) != null) { }
            host.Disconnect();
        }

        void SetPersonal(string chart, string window, string url = "localhost:2121", string user = "ftpdrop")
        {
            // The trailing separator matters: in PluginTests the same record without it is
            // rejected as having too few fields.
            host.Send(url + "|clinic|" + user + "|ftpdrop|" + chart + "|Doe, Jane|01/02/1970|" + window + "|");
            // Chart -1 means no patient and leaves the chart label empty, so in that case the wait
            // compares against "".
            Host.WaitFor(() => Host.Label(form, "lblChart") == (chart == "-1" ? "" : chart));
        }

        void Drop(params string[] files)
        {
            DragEventArgs e = new DragEventArgs(new DataObject(DataFormats.FileDrop, files), 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy);
            MethodInfo onDragDrop = typeof(Control).GetMethod("OnDragDrop", BindingFlags.NonPublic | BindingFlags.Instance);
            // Invoke returns once the handler does. Uploads are checked by polling the server
            // folder with WaitFor, not at once.
            form.Invoke(new Action(() => onDragDrop.Invoke(form, new object[] { e })));
        }

        string Local(string name, string text)
        {
            string path = Path.Combine(dir, name);
            File.WriteAllText(path, text);
            return path;
        }

        static bool Holds(string path, string text)
        {
            return File.Exists(path) && File.ReadAllText(path) == text;
        }

        void Click(string button)
        {
            ToolStripItem item = form.Controls.OfType<ToolStrip>().Single().Items[button];
            // BeginInvoke, not Invoke: the click may show a modal message box on the form's
            // thread, and Invoke would not return until the box closed, while the test thread must
            // stay free to close it.
            form.BeginInvoke(new Action(item.PerformClick));
        }

        [Fact]
        public void DropInDisplayUploadsEachFileUnderItsOwnName()
        {
            SetPersonal("1001", "DISPLAY");
            Drop(Local("a.txt", "alpha"), Local("b.txt", "beta"));
            Host.WaitFor(() => Holds(Display + "/a.txt", "alpha") && Holds(Display + "/b.txt", "beta"));

            // Dropping a.txt again with new text replaces the upload: the listing afterwards still
            // holds only a.txt and b.txt.
            Drop(Local("a.txt", "alpha 2"));
            Host.WaitFor(() => Holds(Display + "/a.txt", "alpha 2"));
            Assert.Equal(new[] { "a.txt", "b.txt" }, Directory.GetFiles(Display).Select(Path.GetFileName).OrderBy(n => n));
        }

        [Fact]
        public void TiffInDemographicUploadsAJpegOfTheFirstFrame()
        {
            string tiff = Path.Combine(dir, "scan.tif");
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "two-frames.tif"), tiff);
            SetPersonal("1001", "DEMOGRAPHIC");
            Drop(tiff);

            // Only the name with .jpg is awaited; the bytes are then checked to be a JPEG of 8 by
            // 6 pixels.
            Host.WaitFor(() => Directory.GetFiles(Demographic).Contains(Demographic + "/scan.jpg"));
            // The bytes are read first, so the Image does not keep the server file open.
            using (Image jpeg = Image.FromStream(new MemoryStream(File.ReadAllBytes(Demographic + "/scan.jpg"))))
            {
                Assert.Equal(System.Drawing.Imaging.ImageFormat.Jpeg.Guid, jpeg.RawFormat.Guid);
                Assert.Equal(new Size(8, 6), jpeg.Size);
            }
        }

        [Fact]
        public void DropWithNoPatientUploadsNothing()
        {
            SetPersonal("-1", "DISPLAY");
            Drop(Local("c.txt", "gamma"));
            // The test allows three seconds for a message box and expects none, and expects no
            // file starting with c.txt anywhere under the home folder.
            Assert.Null(Host.CloseMessageBox(3));
            Assert.Empty(Directory.GetFiles(Home, "c.txt*", SearchOption.AllDirectories));
        }

        [Fact]
        public void DownloadButtonsBringTheServerFileToTheDesktop()
        {
            // The source file is written fresh and CLAIMS0212 is removed, so one button finds its
            // file and the other reports it missing. The desktop copy is removed, so the read that
            // follows proves this click made it.
            File.WriteAllText(Home + "/Data/PatQuery.txt", "patients\r\n");
            File.Delete(Home + "/Data/EDI/CLAIMS0212.txt");
            File.Delete(desktop + "/PatQuery.txt");
            SetPersonal("1001", "DISPLAY");

            Click("tsbPatQuery");
            // CloseMessageBox waits for the completion box, so the desktop file is read only after
            // the download has ended.
            Assert.Equal("Download to Windows Desktop: Complete!", Host.CloseMessageBox());
            Assert.Equal("patients\r\n", File.ReadAllText(desktop + "/PatQuery.txt"));

            Click("tsbDiskImage0212");
            Assert.Equal("CLAIMS0212.txt does not exist in your data folder.", Host.CloseMessageBox());
            Assert.False(File.Exists(desktop + "/CLAIMS0212.txt"));
        }

        [Fact]
        public void DownloadThatCannotBeSavedClosesItsConnection()
        {
            File.WriteAllText(Home + "/Data/PatQuery.txt", "patients\r\n");
            SetPersonal("1001", "DISPLAY");
            // With the desktop folder gone the save fails; the finally block recreates the folder
            // for later tests.
            Directory.Delete(desktop, true);
            try
            {
                Click("tsbPatQuery");
                // After the failure box, the test waits up to five seconds for every established
                // connection to the server port to go away.
                Assert.Contains("PatQuery.txt", Host.CloseMessageBox());
                // Established (01) connections to port 2121 (0849) in /proc/net/tcp.
                Host.WaitFor(() => File.ReadLines("/proc/net/tcp").Select(line => line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                    .Count(field => field[2].EndsWith(":0849") && field[3] == "01") == 0, 5);
            }
            finally
            {
                Directory.CreateDirectory(desktop);
            }
        }

        [Fact]
        public void DownloadWithoutSettingsSendsNoRequest()
        {
            // Nothing listens on port 1: a request would end in a WebException message.
            SetPersonal("1001", "DISPLAY", "localhost:1", "");
            Click("tsbANSIX12837P");
            Assert.EndsWith("try your download again.", Host.CloseMessageBox());
            // Waits two more seconds for any further box; none means the only message came before
            // any request.
            Assert.Null(Host.CloseMessageBox(2));
        }
    }
}
