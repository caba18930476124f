/*
 * Turns a small always-on-top tool window into a drop target that uploads dropped files over FTP
 * with TLS into a folder for the current patient chart, downloads fixed data files to the desktop
 * from its toolbar buttons, and forwards cached card-track lines through a Remote Desktop virtual
 * channel. SetPersonal receives a pipe-delimited string holding the FTP host, folder, credentials,
 * patient and target window, and stores them in fields that the upload and download paths read
 * later. Drag events switch the form between a faded idle look and a full-opacity look that shows
 * the patient. A drop hands the file list to a background thread that calls Upload up to three
 * times per file. A 500 ms timer polls a cache file in the user's TEMP folder and sends its first
 * line over the channel, while Position saves and restores the window location in the current
 * user's registry, keyed by server name.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Net;
using System.Threading;
using System.Media;

using Win32;

namespace MyEMRRDP
{
    public partial class FTPDrop : Form
    {
        /// <summary>
        /// Matches SetLabels so that method can hand itself to Invoke when it is called from a
        /// worker thread.
        /// </summary>
        private delegate void SetLabelCallback();
        /// <summary>
        /// Holds the thread started by the most recent SetPersonal call; each call replaces the
        /// reference with a new thread.
        /// </summary>
        Thread labelThread;

        public delegate void Void();

        /// <summary>
        /// Set by the constructor to the instance being built, so MainFTPDrop returns the most
        /// recently constructed form.
        /// </summary>
        private static FTPDrop mainFTPDrop;

        /// <summary>
        /// Used as the window title and as the prefix of the registry value names in Position, so
        /// each server keeps its own saved location.
        /// </summary>
        string m_strServerName;
        /// <summary>
        /// The raw pipe-delimited string from the last SetPersonal call, stored before that string
        /// is validated.
        /// </summary>
        string m_strPersonal;
        /// <summary>
        /// These four fields come from SetPersonal fields 0 to 3 and stay empty until then;
        /// RetrieveFile refuses to run while the host, user or password is blank.
        /// </summary>
        string m_strFTPURL;
        string m_strFTPFolder;
        string m_strFTPUser;
        string m_strFTPPwd;
        /// <summary>
        /// "-1" means no patient is selected; the drag, drop and label code all test against this
        /// exact string.
        /// </summary>
        string m_strChart;
        string m_strFullname;
        string m_strDOB;
        /// <summary>
        /// Selects the remote folder in Upload; only DISPLAY, DEMOGRAPHIC and XRAY1 to XRAY7 are
        /// recognised, and any other value makes Upload return false.
        /// </summary>
        string m_strWindow;

        /// <summary>
        /// Form width captured at load; it is the idle width and the minimum width in the hot
        /// state.
        /// </summary>
        int m_iWidth;

        /// <summary>
        /// True in a 64-bit process, where the code reads ProgramFiles(x86) instead of ProgramFiles
        /// to build its fixed install paths.
        /// </summary>
        bool m_bIs64bit;

        /// <summary>
        /// Guard flags for Position; either direction returns at once while either flag is set, so
        /// a save and a restore never overlap.
        /// </summary>
        bool m_bIsPositioning;
        bool m_bIsPositionWriting;

        /// <summary>
        /// Original background image saved at load, so the idle state can put it back after the hot
        /// state swaps it out.
        /// </summary>
        System.Drawing.Image m_bgi;

        /// <summary>
        /// The virtual channel's function table and open handle, both supplied by the caller;
        /// SendTrackInfo writes through them and FormClosed closes the channel.
        /// </summary>
        private Win32.WtsApi32.ChannelEntryPoints EntryPoints;
        private int OpenChannel;

        /// <summary>
        /// While false, a close request only hides the form; set it to true before calling Close to
        /// really close the form and the channel.
        /// </summary>
        public bool RealClosing = false;

        public static FTPDrop MainFTPDrop
        {
            get
            {
                return mainFTPDrop;
            }
        }

        private IntPtr mHandle = IntPtr.Zero;

        /// <summary>
        /// Only stores state here; the labels, size, position and timer are applied in Load, once
        /// the form is about to be shown. Chart "-1" and the placeholder name stay in effect until
        /// SetPersonal supplies a patient.
        /// </summary>
        public FTPDrop(string strServerName, Win32.WtsApi32.ChannelEntryPoints entryPoints, int openChannel)
        {
            InitializeComponent();

            m_strServerName = strServerName;
            m_strPersonal = "";
            m_strChart = "-1";
            m_strFullname = "Select a patient.";
            m_strFTPURL = "";
            m_strFTPFolder = "";
            m_strFTPUser = "";
            m_strFTPPwd = "";
            m_strWindow = "";
            m_bIs64bit = Is64bit();

            m_bIsPositioning = false;
            m_bIsPositionWriting = false;

            OpenChannel = openChannel;
            EntryPoints = entryPoints;

            mainFTPDrop = this;
        }

        /// <summary>
        /// The position is saved on every close request. Unless RealClosing is set or Windows is
        /// shutting down or logging off, the close is cancelled and the form only hides, so
        /// FormClosed and the channel close run only on a real close.
        /// </summary>
        private void FTPDrop_FormClosing(object sender, FormClosingEventArgs e)
        {
            Position(true);

            if (!RealClosing && e.CloseReason != CloseReason.WindowsShutDown)
            {
                e.Cancel = true;
                this.Visible = false;
            }
        }

        /// <summary>
        /// The finalizer tries to save the position again; the guard flags in Position make it
        /// return early if a save or restore is already under way.
        /// </summary>
        ~FTPDrop()
        {
            Position(true);
        }
        /// <summary>
        /// A pointer size of 8 bytes means a 64-bit process and 4 bytes means a 32-bit one.
        /// </summary>
        public bool Is64bit()
        {
            return Marshal.SizeOf(typeof(IntPtr)) == 8;
        }
        
        private void FTPDrop_Load(object sender, EventArgs e)
        {
            try
            {
                // Labels start empty or with the placeholder; SetFTPState(false) below hides them
                // until a drag makes the form hot.
                lblChart.Text = "";
                lblFullname.Text = "Select a patient.";
                lblFullname.TextAlign = System.Drawing.ContentAlignment.TopCenter;
                lblDOB.Text = "";

                // Must come before SetFTPState(false), which sets Width to m_iWidth and restores
                // m_bgi; run earlier, the width would be 0 and the background null.
                m_iWidth = this.Width;
                m_bgi = this.BackgroundImage;

                this.Text = m_strServerName;

                SetFTPState(false);

                // Restores the location after the idle width is applied, so the default
                // bottom-right placement is worked out from the final size.
                this.Position(false);

                // Starts polling the cache file only once the form has loaded.
                timer1.Enabled = true;

                string filename;

                if (m_bIs64bit)
                {
                    filename = System.Environment.GetEnvironmentVariable("ProgramFiles(x86)");
                }
                else
                {
                    filename = System.Environment.GetEnvironmentVariable("ProgramFiles");
                }
                
                // Appends a fixed subfolder and executable name to the Program Files path; the
                // program is started only if that file exists, and otherwise nothing happens.
                filename += @"\LorraNex\MyEMR SaaS\MyEMRSaaSOPOS.exe";

                if (File.Exists(filename))
                {
                    System.Diagnostics.Process.Start(filename);
                }
            }
            catch (Exception ex)
            {
                // Any setup failure is shown as the full exception text, and the form still opens.
                MessageBox.Show(ex.ToString());
            }
        }

        /// <summary>
        /// Expects at least nine pipe-separated fields and reads indices 0 to 7, for example
        /// "host|folder|user|pwd|123|name|dob|XRAY1|x". With fewer fields it shows a message and
        /// keeps the earlier connection and patient values, although m_strPersonal has already been
        /// overwritten.
        /// </summary>
        public void SetPersonal(string strPersonal)
        {
            m_strPersonal = strPersonal;

            char[] cSeparators = { '|' };
            string[] strSplit = strPersonal.Split(cSeparators);

            // GetUpperBound returns the item count minus one, so this test needs nine or more
            // fields even though field 8 is never read; eight fields give 7 and are rejected.
            if (strSplit.GetUpperBound(0) < 8)
            {
                MessageBox.Show("Incorrect number of SetPersonal parameters. GetUpperBound = " + strSplit.GetUpperBound(0).ToString(), Application.ProductName, MessageBoxButtons.OK);
                return;
            }

            m_strFTPURL = strSplit[0];
            m_strFTPFolder = strSplit[1];
            m_strFTPUser = strSplit[2];
            m_strFTPPwd = strSplit[3];
            m_strChart = strSplit[4];
            m_strFullname = strSplit[5];
            m_strDOB = strSplit[6];
            m_strWindow = strSplit[7];

            // With no patient, the supplied name is replaced by the placeholder and centred; a
            // real patient name is left-aligned.
            if (m_strChart == "-1")
            {
                m_strFullname = "Select a patient.";
                lblFullname.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            }
            else
            {
                lblFullname.TextAlign = System.Drawing.ContentAlignment.TopLeft;
            }

            // The labels are refreshed from a new thread that marshals back to the UI thread, so
            // SetPersonal returns without waiting for the labels to change.
            this.labelThread = new Thread(new ThreadStart(this.ThreadProcSafe));
            this.labelThread.Start();
        }

        private void ThreadProcSafe()
        {
            this.SetLabels();
        }

        /// <summary>
        /// Called off the UI thread, it re-enters itself on the UI thread through a blocking
        /// Invoke, and only the else branch touches the controls. Chart "-1" blanks the chart and
        /// DOB labels and leaves only the name shown.
        /// </summary>
        private void SetLabels()
        {

            // InvokeRequired required compares the thread ID of the
            // calling thread to the thread ID of the creating thread.
            // If these threads are different, it returns true.
            if (this.lblChart.InvokeRequired)
            {
                SetLabelCallback d = new SetLabelCallback(SetLabels);
                this.Invoke(d, new object[] { });
            }
            else
            {
                this.lblChart.Text = m_strChart == "-1" ? "" : m_strChart;
                this.lblFullname.Text = m_strFullname;
                this.lblDOB.Text = m_strChart == "-1" ? "" : "DOB: " + m_strDOB;
            }
        }
        
        /// <summary>
        /// In the hot state the width grows to fit the name label plus 10 px when that label is
        /// wider than the idle width: a 150 px label with a 100 px idle width gives 160. The idle
        /// state restores the width, hides the labels, fades to 35% opacity and puts back the saved
        /// background.
        /// </summary>
        private void SetFTPState(bool bHot)
        {
            if (bHot)
            {
                this.Width = lblFullname.Width > m_iWidth ? lblFullname.Width + 5 + 5 : m_iWidth;
                lblChart.Visible = lblFullname.Visible = lblDOB.Visible = true;
                this.Opacity = 1.0;

                // Loads the hidden toolbar button's resource image as the hot background, using a
                // new resource manager on every call.
                System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FTPDrop));
                this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("tbsINVISIBLE.Image")));
            }
            else
            {
                this.Width = m_iWidth;
                lblChart.Visible = lblFullname.Visible = lblDOB.Visible = false;
                this.Opacity = 0.35;

                this.BackgroundImage = m_bgi;
            }
        }

        private void FTPDrop_DragOver(object sender, DragEventArgs e)
        {
            // Reapplies the hot state on each drag movement over the form.
            SetFTPState(true);
        }

        private void FTPDrop_DragLeave(object sender, EventArgs e)
        {
            // Leaving without dropping returns the form to its faded idle look.
            SetFTPState(false);
        }

        private void FTPDrop_DragEnter(object sender, DragEventArgs e)
        {
            // Goes hot even when the drop will be refused, so the user still sees the patient
            // line.
            SetFTPState(true);

            // With no patient selected nothing may be dropped, so the cursor shows no-drop.
            if (m_strChart == "-1")
            {
                e.Effect = DragDropEffects.None;
                return;
            }

            // Only a list of files is accepted, and only as a copy.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effect = DragDropEffects.Copy;
            }
            else
            {
                e.Effect = DragDropEffects.None;
            }
        }

        private void FTPDrop_DragDrop(object sender, DragEventArgs e)
        {
            // A drop with no patient is answered by a decline sound from a fixed path under
            // Program Files and does no upload.
            if (m_strChart == "-1")
            {
                string filename;
                if (m_bIs64bit)
                {
                    filename = System.Environment.GetEnvironmentVariable("ProgramFiles(x86)");
                }
                else
                {
                    filename = System.Environment.GetEnvironmentVariable("ProgramFiles");
                }
                filename += "\\Albenor\\Applications\\Decline.WAV";
                SoundPlayer player = new SoundPlayer(filename);
                // SoundPlayer.Play loads and plays the sound asynchronously, so the handler
                // returns at once.
                player.Play();
                return;
            }

            // The FileDrop format holds the full paths of the dropped files as a string array.
            string [] FileList = (string[])e.Data.GetData(DataFormats.FileDrop, false);

            // The chart is copied now so that a patient change during the batch does not move
            // these files; m_strWindow is still read inside the thread as each upload starts.
            string strChart = this.m_strChart;

            Thread newThread = new Thread(new ThreadStart(delegate { 
                foreach (string strFile in FileList)
                {
                    // Each file gets up to three attempts; Upload shows its own error dialog for
                    // each failed attempt, and a final message follows the third failure.
                    if (!Upload(strFile, strChart, this.m_strWindow))
                    {
                        if (!Upload(strFile, strChart, this.m_strWindow))
                        {
                            if (!Upload(strFile, strChart, this.m_strWindow))
                            {
                                MessageBox.Show("FTPDrop_DragDrop(...) files on \r\n\r\n" + strFile + "\r\n\r\nafter 3 attempts.", Application.ProductName);
                            }
                        }
                    }
                }
                return;

            }));

            newThread.Priority = ThreadPriority.Normal;
            // The apartment state has to be set before Start; the worker runs in a single-threaded
            // apartment.
            newThread.SetApartmentState(ApartmentState.STA);
            newThread.Start();

            // The form returns to idle straight away, while the uploads go on in the background.
            this.SetFTPState(false);
        }

        /// <summary>
        /// Uploads to a temporary name ending in "~~~" plus the tick count, deletes any file
        /// already at the final name, then renames the temporary file to it, so the final name
        /// appears only after the data has been fully sent. Folder F, chart 42, window XRAY2, file
        /// a.jpg and tick 12345 give "/F/IMAGING/XRAY/42/2/BUFFER/a.jpg~~~12345", renamed to the
        /// same path without the suffix. Returns false for an unknown window or after showing any
        /// exception.
        /// </summary>
        private bool Upload(string filename, string strChart, string strWindow)
        {
            try
            {
                FileInfo fileInf = new FileInfo(filename);

                if (strWindow == "DEMOGRAPHIC")
                {
                    // For the DEMOGRAPHIC window a .tif or .tiff file is swapped for a JPEG of its
                    // first frame, written beside it, and that JPEG is what gets uploaded.
                    if (fileInf.Extension.ToLower() == ".tif" || fileInf.Extension.ToLower() == ".tiff")
                    {
                        string[] strJPEG = FTPDrop.ConvertTiffFrame0ToJpeg(filename);
                        filename = strJPEG[0];
                    }
                }

                FileInfo file = new FileInfo(filename);

                string strFTPfileName = "";
                string strFTPfromFileName = "";
                string strBuffer = "~~~" + System.Environment.TickCount.ToString();

                // DISPLAY goes straight under the chart folder, DEMOGRAPHIC under
                // PERSONAL/chart/1, and XRAYn under XRAY/chart/n, each into a BUFFER subfolder.
                if (strWindow == "DISPLAY")
                {
                    strFTPfileName = "/" + m_strFTPFolder + "/IMAGING/" + strChart + "/BUFFER/" + file.Name;
                    strFTPfromFileName = "/" + m_strFTPFolder + "/IMAGING/" + strChart + "/BUFFER/" + file.Name + strBuffer;
                }
                else if (strWindow == "DEMOGRAPHIC")
                {
                    strFTPfileName = "/" + m_strFTPFolder + "/IMAGING/PERSONAL/" + strChart + "/1/BUFFER/" + file.Name;
                    strFTPfromFileName = "/" + m_strFTPFolder + "/IMAGING/PERSONAL/" + strChart + "/1/BUFFER/" + file.Name + strBuffer;
                }
                else if (strWindow == "XRAY1")
                {
                    strFTPfileName = "/" + m_strFTPFolder + "/IMAGING/XRAY/" + strChart + "/1/BUFFER/" + file.Name;
                    strFTPfromFileName = "/" + m_strFTPFolder + "/IMAGING/XRAY/" + strChart + "/1/BUFFER/" + file.Name + strBuffer;
                }
                else if (strWindow == "XRAY2")
                {
                    strFTPfileName = "/" + m_strFTPFolder + "/IMAGING/XRAY/" + strChart + "/2/BUFFER/" + file.Name;
                    strFTPfromFileName = "/" + m_strFTPFolder + "/IMAGING/XRAY/" + strChart + "/2/BUFFER/" + file.Name + strBuffer;
                }
                else if (strWindow == "XRAY3")
                {
                    strFTPfileName = "/" + m_strFTPFolder + "/IMAGING/XRAY/" + strChart + "/3/BUFFER/" + file.Name;
                    strFTPfromFileName = "/" + m_strFTPFolder + "/IMAGING/XRAY/" + strChart + "/3/BUFFER/" + file.Name + strBuffer;
                }
                else if (strWindow == "XRAY4")
                {
                    strFTPfileName = "/" + m_strFTPFolder + "/IMAGING/XRAY/" + strChart + "/4/BUFFER/" + file.Name;
                    strFTPfromFileName = "/" + m_strFTPFolder + "/IMAGING/XRAY/" + strChart + "/4/BUFFER/" + file.Name + strBuffer;
                }
                else if (strWindow == "XRAY5")
                {
                    strFTPfileName = "/" + m_strFTPFolder + "/IMAGING/XRAY/" + strChart + "/5/BUFFER/" + file.Name;
                    strFTPfromFileName = "/" + m_strFTPFolder + "/IMAGING/XRAY/" + strChart + "/5/BUFFER/" + file.Name + strBuffer;
                }
                else if (strWindow == "XRAY6")
                {
                    strFTPfileName = "/" + m_strFTPFolder + "/IMAGING/XRAY/" + strChart + "/6/BUFFER/" + file.Name;
                    strFTPfromFileName = "/" + m_strFTPFolder + "/IMAGING/XRAY/" + strChart + "/6/BUFFER/" + file.Name + strBuffer;
                }
                else if (strWindow == "XRAY7")
                {
                    strFTPfileName = "/" + m_strFTPFolder + "/IMAGING/XRAY/" + strChart + "/7/BUFFER/" + file.Name;
                    strFTPfromFileName = "/" + m_strFTPFolder + "/IMAGING/XRAY/" + strChart + "/7/BUFFER/" + file.Name + strBuffer;
                }
                else return false;

                // Both full URLs join the host from SetPersonal field 0 with the server-relative
                // paths built above.
                string strfqFTPName = "ftp://" + m_strFTPURL + strFTPfileName;
                string strfqFTPfromName = "ftp://" + m_strFTPURL + strFTPfromFileName;

                // The upload runs in binary mode over passive FTP with TLS, and ContentLength is
                // set to the local file size.
                FtpWebRequest request = (FtpWebRequest)FtpWebRequest.Create(new Uri(strfqFTPfromName));

                request.EnableSsl = true;
                request.UsePassive = true;
                request.Credentials = new NetworkCredential(m_strFTPUser, m_strFTPPwd);
                request.KeepAlive = true;
                request.Method = WebRequestMethods.Ftp.UploadFile;
                request.UseBinary = true;
                request.ContentLength = file.Length;
                
                // Opening the request stream connects and starts the transfer to the temporary
                // name.
                Stream dataStream = request.GetRequestStream();
                const int iBufferSize = 2048;
                
                byte[] buffer = new byte[iBufferSize];
                
                int iReadBufferSize;
                
                using (dataStream)
                using (FileStream fileStream = file.OpenRead())
                {
                    // Copies the file in 2048-byte chunks until Read returns 0 at the end of the
                    // file.
                    iReadBufferSize = fileStream.Read(buffer, 0, iBufferSize);

                    while (iReadBufferSize != 0)
                    {
                        dataStream.Write(buffer, 0, iReadBufferSize);
                        iReadBufferSize = fileStream.Read(buffer, 0, iBufferSize);
                    }

                    dataStream.Close();
                    fileStream.Close();
                }

                // Does file strfqFTPfileName exist?
                if (DoesFileExist(strfqFTPName, m_strFTPUser, m_strFTPPwd))
                {
                    // An existing file at the final name is deleted first, so the rename can take
                    // its place.
                    FtpWebRequest requestDelete = (FtpWebRequest)FtpWebRequest.Create(new Uri(strfqFTPName));
                    requestDelete.EnableSsl = true;
                    requestDelete.UsePassive = true;
                    requestDelete.Credentials = new NetworkCredential(m_strFTPUser, m_strFTPPwd);
                    requestDelete.KeepAlive = true;
                    requestDelete.Method = WebRequestMethods.Ftp.DeleteFile;
                    FtpWebResponse responseDelete = (FtpWebResponse)requestDelete.GetResponse();
                    responseDelete.Close();
                }

                FtpWebRequest requestRename = (FtpWebRequest)FtpWebRequest.Create(new Uri(strfqFTPfromName));
                requestRename.EnableSsl = true;
                requestRename.UsePassive = true;
                requestRename.Credentials = new NetworkCredential(m_strFTPUser, m_strFTPPwd);
                requestRename.KeepAlive = true;
                requestRename.Method = WebRequestMethods.Ftp.Rename;
                requestRename.RenameTo = TrimBuffer(strFTPfromFileName, strBuffer);
                FtpWebResponse responseRename = (FtpWebResponse)requestRename.GetResponse();
                responseRename.Close();

                string filePath;

                if (m_bIs64bit)
                {
                    filePath = System.Environment.GetEnvironmentVariable("ProgramFiles(x86)");
                }
                else
                {
                    filePath = System.Environment.GetEnvironmentVariable("ProgramFiles");
                }

                // A completion sound from a fixed path under Program Files plays once for each
                // file uploaded.
                SoundPlayer player = new SoundPlayer(filePath + "\\Albenor\\Applications\\ScanComplete.WAV");
                player.Play();
            }
            catch (WebException ex)
            {
                // Reports the method and line of the exception's top frame; the line is 0 when no
                // symbol file is present.
                StackTrace st = new StackTrace(ex, true);
                MessageBox.Show("WebException: " + st.GetFrame(0).GetMethod().Name + " Line: " + st.GetFrame(0).GetFileLineNumber().ToString()
                 + "\r\n" + ex.Message, ex.Source, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            catch (System.Net.ProtocolViolationException ex)
            {
                StackTrace st = new StackTrace(ex, true);
                MessageBox.Show("ProtocolViolationException: " + st.GetFrame(0).GetMethod().Name + " Line: " + st.GetFrame(0).GetFileLineNumber().ToString()
                 + "\r\n" + ex.Message, ex.Source, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            catch (InvalidOperationException ex)
            {
                StackTrace st = new StackTrace(ex, true);
                MessageBox.Show("InvalidOperationException: " + st.GetFrame(0).GetMethod().Name + " Line: " + st.GetFrame(0).GetFileLineNumber().ToString()
                 + "\r\n" + ex.Message, ex.Source, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            catch (Exception ex)
            {
                StackTrace st = new StackTrace(ex, true);
                MessageBox.Show(st.GetFrame(0).GetMethod().Name + " Line: " + st.GetFrame(0).GetFileLineNumber().ToString()
                 + "\r\n" + ex.Message, ex.Source, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Opens the image, selects frame 0 of its first frame dimension, copies it into a Bitmap
        /// and saves that as a JPEG in the same folder under the same base name, replacing any file
        /// already there: C:\s\scan.tif becomes C:\s\scan.jpg. The loop runs only once, so the
        /// array always holds one path.
        /// </summary>
        public static string[] ConvertTiffFrame0ToJpeg(string fileName)
        {
            using (System.Drawing.Image original = System.Drawing.Image.FromFile(fileName))
            {
                System.Drawing.Imaging.FrameDimension dimension =
                     new System.Drawing.Imaging.FrameDimension(original.FrameDimensionsList[0]);

                string[] filePaths = new string[1];

                for (int i = 0; i < 1; i++)
                {
                    original.SelectActiveFrame(dimension, i);
                    using (Bitmap bitmap = new Bitmap(original))
                    {
                        filePaths[i] = Path.Combine(Path.GetDirectoryName(fileName),
                          Path.GetFileNameWithoutExtension(fileName) + ".jpg");
                        // File.Delete raises no error when the file does not exist.
                        File.Delete(filePaths[i]);
                        bitmap.Save(filePaths[i], System.Drawing.Imaging.ImageFormat.Jpeg);
                    }
                }

                return filePaths;
            }
        }

        /// <summary>
        /// Returns the text before the first occurrence of the suffix: "/F/a.jpg~~~12345" with
        /// "~~~12345" gives "/F/a.jpg". If the suffix is absent, IndexOf returns -1 and Substring
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        private string TrimBuffer(string strFile, string strTrimBuffer)
        {
            return (strFile.Substring(0, strFile.IndexOf(strTrimBuffer)));
        }

        /// <summary>
        /// Asks the server for the file's size; an answer means the file exists. Any WebException,
        /// whatever its status, leaves the result false, while other exception types reach Upload's
        /// handlers.
        /// </summary>
        private bool DoesFileExist(string strfqFile, string ftpuser, string ftppwd)
        {
            bool bExist = false;

            FtpWebRequest requestSize = (FtpWebRequest)FtpWebRequest.Create(strfqFile);

            requestSize.EnableSsl = true;
            requestSize.UsePassive = true;
            requestSize.Credentials = new NetworkCredential(ftpuser, ftppwd);
            requestSize.Method = WebRequestMethods.Ftp.GetFileSize;

            try
            {
                FtpWebResponse responseSize = (FtpWebResponse)requestSize.GetResponse();
                responseSize.Close();
                bExist = true;
            }
            catch (WebException ex)
            {
                FtpWebResponse response = (FtpWebResponse)ex.Response;

                if (response != null && response.StatusCode == FtpStatusCode.ActionNotTakenFileUnavailable)
                {
                    bExist = false;
                    // Physically non-existent
                }
            }

            return bExist;
        }

        /// <summary>
        /// The parameterless form restores the saved location.
        /// </summary>
        private void Position()
        {
            Position(false);
        }

        /// <summary>
        /// With bWriteRegistry true it saves Left and Top as the values "server.x" and "server.y";
        /// otherwise it reads them, and missing values fall back to 10 px in from the bottom-right
        /// of the primary screen's working area. A 1920x1040 working area and a 116x125 form give
        /// Left 1794 and Top 905.
        /// </summary>
        private void Position(bool bWriteRegistry)
        {
            Microsoft.Win32.RegistryKey key;

            if (bWriteRegistry)
            {
                if (m_bIsPositionWriting || m_bIsPositioning)   // Dispose is double calling for some reason.
                {
                    return;
                }
                m_bIsPositionWriting = true;

                // CreateSubKey opens the key, or creates it on the first save.
                key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("SOFTWARE\\LorraNex\\MyEMRRDP");
                if (key != null)
                {
                    try
                    {
                        key.SetValue(m_strServerName + ".x", this.Left);
                        key.SetValue(m_strServerName + ".y", this.Top);
                    }
                    catch (Exception exception)
                    {
                        // A failed write only plays a warning sound; the position is simply not
                        // saved.
                        SystemSounds.Exclamation.Play();
                    }
                    finally
                    {
                        key.Close();
                    }
                }
                m_bIsPositionWriting = false;
            }
            else
            {
                if (m_bIsPositioning || m_bIsPositionWriting)   // double calling is likely
                {
                    return;
                }
                m_bIsPositioning = true;

                Rectangle workingArea = Screen.PrimaryScreen.WorkingArea;

                key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("SOFTWARE\\LorraNex\\MyEMRRDP");
                if (key != null)
                {
                    try
                    {
                        // A value that is not numeric makes Convert throw; the catch plays a sound
                        // and leaves the form where it was.
                        this.Left = Convert.ToInt32(key.GetValue(m_strServerName + ".x", (workingArea.Width - this.Width - 10)));
                        this.Top = Convert.ToInt32(key.GetValue(m_strServerName + ".y", (workingArea.Height - this.Height - 10)));
                    }
                    catch (Exception exception)
                    {
                        SystemSounds.Exclamation.Play();
                    }
                    finally
                    {
                        key.Close();
                    }
                }
                else
                {
                    // With no key at all, as on the first run, the form goes to the default
                    // corner.
                    this.Left = workingArea.Width - this.Width - 10;
                    this.Top = workingArea.Height - this.Height - 10;
                }
                m_bIsPositioning = false;
            }
        }

        /// <summary>
        /// Joins the six trimmed fields with pipes, encodes them as UTF-8 and writes the bytes to
        /// the virtual channel; it returns true only when VirtualChannelWrite returns 0. Any
        /// exception, such as a null field making Trim throw, gives false.
        /// </summary>
        private bool SendTrackInfo(string Track1Data, string AccountNumber,
                                    string ExpirationDate, string Surname,
                                    string FirstName, string MiddleInitial)
        {
            bool bSendTrackInfo = false;
            try
            {
                System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();

                string TrackInfo = Track1Data.Trim() + "|" + AccountNumber.Trim() + "|"
                                    + ExpirationDate.Trim() + "|" + Surname.Trim() + "|"
                                    + FirstName.Trim() + "|" + MiddleInitial.Trim();

                byte[] TrackMessage = encoding.GetBytes(TrackInfo);

                if (EntryPoints.VirtualChannelWrite(OpenChannel, TrackMessage,
                    (UInt32)TrackMessage.Length, null) == 0)
                {
                    bSendTrackInfo = true;
                }
            }
            catch (Exception ex)
            {
            }

            return bSendTrackInfo;
        }

        private void FTPDrop_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Runs only on a real close, because FormClosing cancels every other close request.
            EntryPoints.VirtualChannelClose(OpenChannel);
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            // Each tick, every 500 ms, checks for the cache file.
            this.DetectOPOSCache();
        }

        /// <summary>
        /// Stops the timer while it works so ticks cannot overlap, and the finally block restarts
        /// it on every exit. Only the first line is read: if it is sent, the file is deleted; if
        /// not, the file stays for the next tick. A line with fewer than six fields throws, the
        /// exception is swallowed and the file also stays, and an empty file is never deleted.
        /// </summary>
        private void DetectOPOSCache()
        {
            try
            {
                timer1.Enabled = false;

                // Reads the user-level TEMP setting instead of the process's own environment.
                string strTempFolder = Environment.GetEnvironmentVariable("TEMP", EnvironmentVariableTarget.User);
                string strfqOPOSCache = strTempFolder + @"\OPOSCache.txt";

                if (!File.Exists(strfqOPOSCache))
                {
                    timer1.Enabled = true;
                    return;
                }

                using (StreamReader sr = File.OpenText(strfqOPOSCache))
                {
                    string strLine;
                    while ((strLine = sr.ReadLine()) != null)
                    {
                        char[] cSeparators = { '|' };
                        string[] arrPipes = strLine.Split(cSeparators);

                        if (this.SendTrackInfo(arrPipes[0], arrPipes[1], arrPipes[2], arrPipes[3], arrPipes[4], arrPipes[5]))
                        {
                            // The reader is closed before the delete so the file is no longer
                            // open; the later dispose by using has no further effect.
                            sr.Close();

                            if (File.Exists(strfqOPOSCache))
                            {
                                File.Delete(strfqOPOSCache);
                            }

                            break;
                        }
                        else
                        {
                            sr.Close();
                            break;
                        }
                    }
                }

                timer1.Enabled = true;
            }
            catch (FileNotFoundException ex)
            {
                timer1.Enabled = true;
            }
            catch (IOException ex)
            {
                timer1.Enabled = true;
            }
            catch (UnauthorizedAccessException ex)
            {
                timer1.Enabled = true;
            }
            catch (Exception ex)
            {
                timer1.Enabled = true;
            }
            finally
            {
                timer1.Enabled = true;
            }
        }

        /// <summary>
        /// Accepts a server certificate only when there are no policy errors; otherwise it writes
        /// the error to the console and refuses the connection.
        /// </summary>
        public static bool ValidateServerCertificate(
              object sender,
              System.Security.Cryptography.X509Certificates.X509Certificate certificate,
              System.Security.Cryptography.X509Certificates.X509Chain chain,
              System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            if (sslPolicyErrors == System.Net.Security.SslPolicyErrors.None)
                return true;

            Console.WriteLine("Certificate error: {0}", sslPolicyErrors);

            // Do not allow this client to communicate with unauthenticated servers.
            return false;
        }

        #region ANSIx12

        // ANSIx12...
        private void tsbDiskImage0212_MouseEnter(object sender, EventArgs e)
        {
            // Hovering a toolbar button focuses the form and makes it fully opaque; leaving fades
            // it back to the idle 35%.
            this.Focus();
            this.Opacity = 1;
        }

        private void tsbDiskImage0212_MouseLeave(object sender, EventArgs e)
        {
            this.Opacity = .35;
        }

        private void tsbDiskImage0212_2_MouseEnter(object sender, EventArgs e)
        {
            this.Focus();
            this.Opacity = 1;
        }

        private void tsbDiskImage0212_2_MouseLeave(object sender, EventArgs e)
        {
            this.Opacity = .35;
        }

        private void tsbDiskImage0805_MouseEnter(object sender, EventArgs e)
        {
            this.Focus();
            this.Opacity = 1;
        }

        private void tsbDiskImage0805_MouseLeave(object sender, EventArgs e)
        {
            this.Opacity = .35;
        }

        private void tsbPatQuery_MouseEnter(object sender, EventArgs e)
        {
            this.Focus();
            this.Opacity = 1;
        }

        private void tsbPatQuery_MouseLeave(object sender, EventArgs e)
        {
            this.Opacity = .35;
        }

        private void tsbDiskImage0212_Click(object sender, EventArgs e)
        {
            // Each download button maps to a fixed server folder and file name on the host from
            // SetPersonal.
            this.RetrieveFile(m_strFTPURL, @"/Data/EDI/", @"CLAIMS0212.txt");
        }
        private void tsbDiskImage0212_2_Click(object sender, EventArgs e)
        {
            this.RetrieveFile(m_strFTPURL, @"/Data/EDI/", @"CLAIMS0212-Secondary.txt");
        }

        private void tsbDiskImage0805_Click(object sender, EventArgs e)
        {
            this.RetrieveFile(m_strFTPURL, @"/Data/EDI/", @"CLAIMS0805.txt");
        }

        private void tsbPatQuery_Click(object sender, EventArgs e)
        {
            this.RetrieveFile(m_strFTPURL, @"/Data/", @"PatQuery.txt");
        }

        private void tsbANSIX12837P_Click(object sender, EventArgs e)
        {
            this.RetrieveFile(m_strFTPURL, @"/Data/EDI/", @"837P.edi");
        }

        /// <summary>
        /// Refuses to run until SetPersonal has supplied a host, user and password. It then checks
        /// that the file exists, downloads it and writes it to the desktop under the same name,
        /// replacing any copy there. The wait cursor is reset on every exit, and the result is true
        /// only when the file was saved.
        /// </summary>
        private bool RetrieveFile(string strURL, string strFolderDelimited, string strFTPPathFileName)
        {
            if (strURL.Trim() == "" || m_strFTPUser.Trim() == "" || m_strFTPPwd.Trim() == "")
            {
                MessageBox.Show("Please start EMR Datacenter and try your download again.");
                return false;
            }

            try
            {
                this.Cursor = Cursors.WaitCursor;

                if (!FileExists(strURL, strFolderDelimited, strFTPPathFileName))
                {
                    this.Cursor = Cursors.Arrow;
                    return false;
                }

                FtpWebRequest request = (FtpWebRequest)WebRequest.Create(new Uri("ftp://" + strURL + strFolderDelimited + strFTPPathFileName));
                
                request.EnableSsl = true;
                request.UsePassive = true;
                request.Credentials = new NetworkCredential(m_strFTPUser, m_strFTPPwd);
                request.KeepAlive = true;
                request.UseBinary = true;
                request.Method = WebRequestMethods.Ftp.DownloadFile;

                //Web request setup for SERVER CERTIFICATION
                ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(ValidateServerCertificate);
                // The certificate callback set just above applies to the whole process, so later
                // TLS connections, including uploads, are checked by ValidateServerCertificate
                // too.
                request.AuthenticationLevel = System.Net.Security.AuthenticationLevel.MutualAuthRequested;
                request.ImpersonationLevel = System.Security.Principal.TokenImpersonationLevel.Identification;

                using (WebResponse response = request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    // The content passes through StreamReader and StreamWriter as text, so it is
                    // decoded and re-encoded rather than copied byte for byte.
                    string strDesktopPath = System.Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                    string strDesktopFTPPathFileName = strDesktopPath + @"\" + strFTPPathFileName;
                    // File.Delete raises no error when there is no earlier copy on the desktop.
                    File.Delete(strDesktopFTPPathFileName);

                    using (StreamWriter writer = new StreamWriter(strDesktopFTPPathFileName))
                    {
                        writer.Write(reader.ReadToEnd());
                        writer.Flush();
                        writer.Close();
                    }
                }

                this.Cursor = Cursors.Arrow;

                MessageBox.Show("Download to Windows Desktop: Complete!");
            }
            catch (WebException ex)
            {
                this.Cursor = Cursors.Arrow;
                StackTrace st = new StackTrace(ex, true);
                MessageBox.Show("WebException: " + st.GetFrame(0).GetMethod().Name + " Line: " + st.GetFrame(0).GetFileLineNumber().ToString()
                 + "\r\n" + ex.Message, ex.Source, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            catch (System.Net.ProtocolViolationException ex)
            {
                this.Cursor = Cursors.Arrow;
                StackTrace st = new StackTrace(ex, true);
                MessageBox.Show("ProtocolViolationException: " + st.GetFrame(0).GetMethod().Name + " Line: " + st.GetFrame(0).GetFileLineNumber().ToString()
                 + "\r\n" + ex.Message, ex.Source, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            catch (InvalidOperationException ex)
            {
                this.Cursor = Cursors.Arrow;
                StackTrace st = new StackTrace(ex, true);
                MessageBox.Show("InvalidOperationException: " + st.GetFrame(0).GetMethod().Name + " Line: " + st.GetFrame(0).GetFileLineNumber().ToString()
                 + "\r\n" + ex.Message, ex.Source, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            catch (Exception ex)
            {
                this.Cursor = Cursors.Arrow;
                StackTrace st = new StackTrace(ex, true);
                MessageBox.Show(st.GetFrame(0).GetMethod().Name + " Line: " + st.GetFrame(0).GetFileLineNumber().ToString()
                 + "\r\n" + ex.Message, ex.Source, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns false only when the server answers that the file is unavailable, after telling
        /// the user. Any other WebException counts as present, so the download itself then reports
        /// the error, and non-web exceptions reach RetrieveFile's handlers.
        /// </summary>
        private bool FileExists(string strURL, string strFolderDelimited, string strFTPPathFileName)
        {
            FtpWebRequest requestSize = (FtpWebRequest)WebRequest.Create(new Uri("ftp://" + strURL + strFolderDelimited + strFTPPathFileName));

            requestSize.EnableSsl = true;
            requestSize.UsePassive = true;
            requestSize.Credentials = new NetworkCredential(m_strFTPUser, m_strFTPPwd);
            requestSize.KeepAlive = true;
            requestSize.UseBinary = true;
            requestSize.Method = WebRequestMethods.Ftp.GetFileSize;

            try
            {
                FtpWebResponse responseSize = (FtpWebResponse)requestSize.GetResponse();
                responseSize.Close();
            }
            catch (WebException ex)
            {
                FtpWebResponse response = (FtpWebResponse)ex.Response;

                if (response != null && response.StatusCode == FtpStatusCode.ActionNotTakenFileUnavailable)
                {
                    MessageBox.Show(strFTPPathFileName + " does not exist in your data folder.");
                    return false;
                }
            }

            return true;
        }
        #endregion

        private void tsbANSIX12837P_MouseEnter(object sender, EventArgs e)
        {
            // Same hover behaviour as the other toolbar buttons: focus and full opacity on enter,
            // 35% on leave.
            this.Focus();
            this.Opacity = 1;
        }

        private void tsbANSIX12837P_MouseLeave(object sender, EventArgs e)
        {
            this.Opacity = .35;
        }
    }
}
