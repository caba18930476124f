/*
 * Tests the channel plumbing and the form's lifetime. Each test builds its own Host with its own
 * server name and disconnects in finally, so the form closes even when an assertion fails. The
 * tests cover labels filled from a record sent in small chunks, rejection of a record with too few
 * fields, and closing by the user versus closing by a disconnect. They also cover the window
 * location kept per server name and a card-swipe file whose line goes back over the channel.
 */
using System;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace FTPDrop.Tests
{
    public class PluginTests
    {
        const string Personal = "localhost:2121|clinic|ftpdrop|secret|1001|Doe, Jane|01/02/1970|DISPLAY|";

        // Where DetectOPOSCache looks here: TEMP is not set for the user, and MONO_IOMAP maps the path.
        const string OPOSCache = "/OPOSCache.txt";

        [Fact]
        public void ConnectShowsTheWindowAndTheSelectedPatient()
        {
            Host host = new Host();
            var form = host.Connect("SRV-START");
            try
            {
                Assert.Equal("SRV-START", form.Text);
                Assert.Equal(0.35, form.Opacity, 2);

                // SetLabels sets the DOB label last.
                host.Send(Personal, 10);
                // In 10-byte chunks the record arrives as a FIRST chunk, middle chunks and a LAST
                // chunk, which tests reassembly. Once the DOB label matches, the chart and name
                // labels can be read at once.
                Host.WaitFor(() => Host.Label(form, "lblDOB") == "DOB: 01/02/1970");
                Assert.Equal("1001", Host.Label(form, "lblChart"));
                Assert.Equal("Doe, Jane", Host.Label(form, "lblFullname"));

                // Chart -1 clears the chart and DOB labels and sets the name label to a prompt.
                host.Send(Personal.Replace("|1001|", "|-1|"));
                Host.WaitFor(() => Host.Label(form, "lblDOB") == "");
                Assert.Equal("", Host.Label(form, "lblChart"));
                Assert.Equal("Select a patient.", Host.Label(form, "lblFullname"));
            }
            finally
            {
                host.Disconnect();
            }
            Assert.True(form.IsDisposed);
            // The disconnect closes the channel once, with the handle that VirtualChannelOpen gave
            // out.
            Assert.Equal(new[] { Host.OpenHandle }, host.Closes);
        }

        [Fact]
        public async Task TooFewFieldsShowAMessageAndKeepTheLabels()
        {
            Host host = new Host();
            var form = host.Connect("SRV-FIELDS");
            try
            {
                host.Send(Personal);
                Host.WaitFor(() => Host.Label(form, "lblDOB") == "DOB: 01/02/1970");

                // The send runs on another task because the message box appears while the data is
                // being handled, and Send does not return until the box is closed.
                Task send = Task.Run(() => host.Send("localhost:2121|clinic|ftpdrop|secret|2002|Roe, Rick|03/04/1980|DISPLAY"));
                Assert.StartsWith("Incorrect number of SetPersonal parameters", Host.CloseMessageBox());
                await send;
                // The earlier patient stays: the rejected record changes no label.
                Assert.Equal("1001", Host.Label(form, "lblChart"));
                Assert.Equal("Doe, Jane", Host.Label(form, "lblFullname"));
            }
            finally
            {
                host.Disconnect();
            }
        }

        [Fact]
        public void CloseOnlyHidesAndThePlaceIsKeptPerServer()
        {
            // A new server name on each run means no location saved by an earlier run is read
            // back.
            string server = "SRV-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            Host host = new Host();
            var form = host.Connect(server);
            form.Invoke(new Action(() => form.Location = new Point(40, 50)));
            // A close by the user only hides the form and keeps the channel open. The location set
            // afterwards is the one a new connection with the same server name restores, after the
            // disconnect has really closed the form.
            form.Invoke(new Action(form.Close));
            Assert.False(form.Visible);
            Assert.False(form.IsDisposed);
            Assert.Empty(host.Closes);

            form.Invoke(new Action(() => form.Location = new Point(123, 234)));
            host.Disconnect();
            Assert.True(form.IsDisposed);

            host = new Host();
            form = host.Connect(server);
            try
            {
                Assert.Equal(new Point(123, 234), form.Location);
            }
            finally
            {
                host.Disconnect();
            }
        }

        [Fact]
        public void CardSwipeLineGoesBackOverTheChannel()
        {
            Host host = new Host();
            host.Connect("SRV-OPOS");
            try
            {
                // Writing the file triggers the pickup. The file is deleted once read, and its
                // line is sent without the line break and without the space before the first
                // separator.
                File.WriteAllText(OPOSCache, "a |b|c|d|e|f\r\n");
                Host.WaitFor(() => !File.Exists(OPOSCache));
                Assert.Equal(new[] { "a|b|c|d|e|f" }, host.Writes);

                // With every write failing, the file stays and the line is sent again; the test
                // waits for at least two more attempts.
                host.WriteResult = 1;
                File.WriteAllText(OPOSCache, "g|h|i|j|k|l\r\n");
                Host.WaitFor(() => host.Writes.Count >= 3);
                Assert.True(File.Exists(OPOSCache));
            }
            finally
            {
                // The file is deleted even when the test fails, so no cache file is left for the
                // next run.
                File.Delete(OPOSCache);
                host.Disconnect();
            }
        }
    }
}
