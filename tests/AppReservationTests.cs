/*
 * Drives the app-reservation window against a robot process started for each test, and reads its
 * controls and private members through the Support reflection helpers. The end-to-end tests either
 * open the window from the main program or show it directly under a FormMain. A Dialogs queue then
 * ticks and clicks as a user would, and the tests check the robot's log for the requests sent and
 * the message boxes recorded. The last two tests skip the window and the robot: one feeds XML
 * straight into SetupData to check its return codes and flags, and the other points netStrm at a
 * loopback socket to read exactly what SendbackData writes.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;
using DravanorFwapparWin;
using Xunit;
using static Tests.Support;

namespace Tests
{
    /// <summary>Jobs P4 and P14: app reservation against the robot stand-in's app ports.</summary>
    public class AppReservationTests
    {
        /// <summary>
        /// Wraps the given item markup in a list root, writes it to a fresh temp file and returns
        /// the path, so a theory case can hand the robot an app list that is empty or holds an
        /// error element. The file is never deleted.
        /// </summary>
        static string AppList(string body)
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "<?xml version=\"1.0\" encoding=\"UTF-8\"?><list>" + body + "</list>");
            return file;
        }

        static ListView List(FormAppiMain form)
        {
            return Get<ListView>(form, "lvList");
        }

        /// <summary>
        /// This is the readiness check for the dialog step. The form must be back in its normal
        /// window state and its list must have at least one row, so the step does not act while the
        /// app list is still being fetched.
        /// </summary>
        static bool Loaded(FormAppiMain form)
        {
            return form.WindowState == FormWindowState.Normal && List(form).Items.Count > 0;
        }

        /// <summary>Shows the app reservation over the main window, as the panel's extTest does.</summary>
        static void ShowUnder(FormMain main, FormAppiMain form)
        {
            // Reading Handle forces the main window's handle to exist, so the dialog gets a real
            // owner even though main is never shown.
            Assert.NotEqual(IntPtr.Zero, main.Handle);
            form.Owner = main;
            // ShowDialog runs its own message loop and blocks. The caller's Dialogs timer keeps
            // ticking inside that loop, and the test goes on only after the form has closed.
            form.ShowDialog();
        }

        [Fact]
        public void P4_ReservesTheTickedApps()
        {
            string[] shown = null;
            bool[] ticked = null;
            int icons = 0;
            string apps = Path.Combine(Root, "stubs", "Robot", "apps.xml");
            using (Robot robot = new Robot("--ip", Robot.Ip, "--auth", "AUTHED", "--grown", "--apps", apps))
            using (FormMain main = StartWithRobot())
            {
                // Launching the list-app entry from the menu leaves main.formCP set for the
                // extTest call below, which is what shows the reservation window.
                main.formDoor2.extLaunchListApp();
                using (Dialogs dialogs = new Dialogs(On<FormAppiMain>(Loaded, f =>
                {
                    ListView list = List(f);
                    // SubItems[6] is read as the version column, so each entry pairs a row's text
                    // with its version; the pairs are checked at the end.
                    shown = list.Items.Cast<ListViewItem>().Select(i => i.Text + " " + i.SubItems[6].Text).ToArray();
                    ticked = list.Items.Cast<ListViewItem>().Select(i => i.Checked).ToArray();
                    icons = list.SmallImageList.Images.Count;
                    // Swapping the ticks makes the send carry one reserve and one cancel: row 1
                    // (quiz) becomes reserved and row 0 (dance) becomes cancelled, as the log
                    // checks below expect.
                    list.Items[1].Checked = true;
                    list.Items[0].Checked = false;
                    Click(f, "btnSend");
                })))
                {
                    // extTest shows the window modally and returns only after the step has clicked
                    // send and the window has closed, so Done can be checked right after it.
                    main.formCP.extTest();
                    Assert.True(dialogs.Done);
                }
                Assert.Null(main.formAppi);
                // The robot's output is read asynchronously. Waiting for the closing a31 tag makes
                // sure the whole request is logged before the substring checks run.
                Pump(() => robot.Log.Contains("</a31>"), 5000);
                Assert.Contains("GET_APP_LIST", robot.Log);
                Assert.Contains("tcp/50084", robot.Log);
                Assert.Contains("INSTALL_APP", robot.Log);
                Assert.Contains("<reserve>app.quiz</reserve>", robot.Log);
                Assert.Contains("<cancel>app.dance</cancel>", robot.Log);
                Assert.Contains("<install>yes</install>", robot.Log);
            }
            // The values were captured inside the step, on the UI thread, before any tick changed.
            // Initially the first app is ticked, the second is not, and two icons are loaded.
            Assert.Equal(new[] { "ダンス 1.2.0", "クイズ 2.0.1" }, shown);
            Assert.Equal(new[] { true, false }, ticked);
            Assert.Equal(2, icons);
        }

        /// <summary>
        /// Each case drives one failure path: an empty list from a live robot, a list holding an
        /// error element, and an empty list with keep-alive off. Only the start of the first
        /// message is compared.
        /// </summary>
        [Theory]
        [InlineData("", "on", "インストールできるアプリケーションがありません。")]
        [InlineData("<error>unregistered</error>", "on", "データが取得できませんでした。")]
        [InlineData("", "off", "アプリケーションインストールを起動できません。")]
        public void P4_ShowsWhyNothingCanBeReserved(string body, string alive, string message)
        {
            // No steps are given, so Dialogs only records and closes message boxes. The form is
            // built directly for Robot.Ip instead of being opened through the menu.
            using (new Robot("--ip", Robot.Ip, "--apps", AppList(body), "--alive", alive))
            using (FormMain main = new FormMain())
            using (FormAppiMain form = new FormAppiMain(Robot.Ip))
            using (Dialogs dialogs = new Dialogs())
            {
                ShowUnder(main, form);
                Pump(() => dialogs.Messages.Count > 0);
                Assert.StartsWith(message, dialogs.Messages[0]);
            }
        }

        [Fact]
        public void P4_UnreachableRobotClosesTheWaitForm()
        {
            // No robot process is started, so fetching fails. The test passes only once the
            // failure message is recorded and main's private m_formWait field is null again,
            // within 15 seconds.
            using (FormMain main = new FormMain())
            using (FormAppiMain form = new FormAppiMain(Robot.Ip))
            using (Dialogs dialogs = new Dialogs())
            {
                ShowUnder(main, form);
                Pump(() => dialogs.Messages.Any(m => m.StartsWith("データが取得できませんでした。"))
                    && Get<FormCPLoadingDlg>(main, "m_formWait") == null, 15000);
            }
        }

        [Fact]
        public void P14_LostKeepAliveClosesTheProgramOnce()
        {
            // isShowErrMsg is static, so turning it off here carries into any later test in the
            // same process.
            FormMain.isShowErrMsg = false;
            string apps = Path.Combine(Root, "stubs", "Robot", "apps.xml");
            using (new Robot("--ip", Robot.Ip, "--auth", "AUTHED", "--grown", "--apps", apps, "--alive", "drop"))
            using (FormMain main = StartWithRobot())
            using (Dialogs dialogs = new Dialogs(On<FormAppiMain>(Loaded, f =>
            {
                // Calls the timer handler directly up to five times, 300 ms apart, and stops as
                // soon as the form is disposed, so the test does not wait on the real timer
                // interval.
                for (int i = 0; i < 5 && !f.IsDisposed; i++)
                {
                    System.Threading.Thread.Sleep(300);
                    Call(f, "timer1_Tick", null, EventArgs.Empty);
                }
            })))
            {
                main.formDoor2.extLaunchListApp();
                main.formCP.extTest();
                // The program must close itself. Even though the handler may have run several
                // times, the lost-connection message must appear exactly once.
                Pump(() => main.IsDisposed);
                Assert.Equal(1, dialogs.Messages.Count(m => m.StartsWith("ATOM との通信が切れました。")));
            }
        }

        /// <summary>
        /// Builds the form without showing it, gives it empty lists and the raw XML, runs SetupData
        /// and returns the form so the caller can inspect what was filled in. Both lists must be
        /// set before SetupData runs.
        /// </summary>
        static FormAppiMain Parsed(string xml, out long result)
        {
            FormAppiMain form = new FormAppiMain("127.0.0.1");
            form.arrApps = new ArrayList();
            form.arrRsvd = new ArrayList();
            form.sContentsXML = xml;
            result = form.SetupData();
            return form;
        }

        [Fact]
        public void SetupDataRules()
        {
            long result;
            // A list holding an error element gives -2, even when it also holds an item.
            Parsed("<list><item><id>a</id></item><error/></list>", out result);
            Assert.Equal(-2, result);

            // An item missing the remaining fields gives -1 and adds nothing to arrApps.
            FormAppiMain form = Parsed("<list><item><id>a</id><name>n</name></item></list>", out result);
            Assert.Equal(-1, result);
            Assert.Empty(form.arrApps);

            // This template holds every field an item needs; the second placeholder fills both new
            // and reserved.
            string item = "<item><id>{0}</id><name>n</name><version>1</version><icon/><auth/><desc/><reldate/><new>{1}</new><reserved>{1}</reserved></item>";
            // Only lowercase yes sets the flags. Item a (yes) gives true for both new and
            // reserved, while b (Yes) gives false, so the match is case-sensitive. arrRsvd holds
            // boxed bools parallel to arrApps.
            form = Parsed("<list>" + string.Format(item, "a", "yes") + string.Format(item, "b", "Yes") + "</list>", out result);
            Assert.Equal(0, result);
            Assert.Equal(new[] { true, false }, form.arrApps.Cast<FormAppiMain.AppEntry>().Select(e => e.bNew));
            Assert.Equal(new object[] { true, false }, form.arrRsvd.ToArray());
        }

        [Fact]
        public void SendbackDataListsReservedAndCancelledIds()
        {
            // Port 0 lets the OS pick a free loopback port. The form writes to the client end and
            // the test reads from the accepted end.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            using (FormAppiMain form = new FormAppiMain("127.0.0.1"))
            using (TcpClient client = new TcpClient("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port))
            using (TcpClient robot = listener.AcceptTcpClient())
            {
                form.netStrm = client.GetStream();
                form.arrApps = new ArrayList();
                form.arrRsvd = new ArrayList();
                // Four entries are added, with A and C marked reserved in the parallel arrRsvd
                // list; B and D count as cancelled.
                foreach (string id in new[] { "A", "B", "C", "D" })
                {
                    FormAppiMain.AppEntry entry = new FormAppiMain.AppEntry();
                    entry.strID = id;
                    form.arrApps.Add(entry);
                    form.arrRsvd.Add(id == "A" || id == "C");
                }
                // SendbackData is not public, so it is invoked through reflection. Its false
                // argument is expected to show up as install no.
                Assert.True((bool)Call(form, "SendbackData", false));
                // Closing the client ends the stream, so ReadToEnd on the accepted side returns
                // instead of blocking.
                client.Close();
                string sent = new StreamReader(robot.GetStream(), Encoding.UTF8).ReadToEnd();
                Assert.StartsWith("INSTALL_APP<?xml", sent);
                // Ids are joined with commas in list order: A,C as reserved and B,D as cancelled.
                Assert.Contains("<reserve>A,C</reserve>", sent);
                Assert.Contains("<cancel>B,D</cancel>", sent);
                Assert.Contains("<install>no</install>", sent);
            }
            listener.Stop();
        }
    }
}
