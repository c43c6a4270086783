/*
 * Tests the CalmeVex selector library directly. The setups use robot processes on one or two
 * addresses, a Python process holding a UDP port, and Dialogs steps that act on the selector,
 * code-entry and information forms. Select shows the selector over a throwaway owner window and
 * returns the chosen robot's address, or an empty string when nothing is chosen. The tests read
 * the selector's label, its list rows or the robots' logs to check searching, authentication,
 * launch refusals, direct launch by serial, the USB route, licence notices and caller-supplied
 * settings.
 */
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using static Tests.Support;

namespace Tests
{
    /// <summary>Jobs L1–L7: the selector library against robot stand-ins, inside the namespaces.</summary>
    public class SelectorTests
    {
        /// <summary>
        /// Reads the selector's private status label, which carries the outcome texts asserted
        /// below.
        /// </summary>
        static string Label(CalmeVex.SelectorForm form)
        {
            return Get<Label>(form, "label1").Text;
        }

        /// <summary>
        /// The owner is shown first so the selector has a visible parent. The using block disposes
        /// the owner once ShowSelector returns.
        /// </summary>
        static string Select(CalmeVex.CalmeVex calmeVex, Dialogs dialogs)
        {
            using (Form owner = new Form())
            {
                owner.Show();
                return calmeVex.ShowSelector(owner, "REQ LAUNCH CTRP");
            }
        }

        [Fact]
        public void L1_FindsEachRobotOnce()
        {
            int rows = 0;
            // Two robots run with different serials on two addresses. The test expects two rows,
            // so neither robot may be listed twice.
            using (new Robot("--ip", Robot.Ip, "--serial", "A1"))
            using (new Robot("--ip", Robot.Ip2, "--serial", "B2"))
            using (Dialogs dialogs = new Dialogs(On<CalmeVex.SelectorForm>(f => Searched(f), f =>
            {
                rows = RobotList(f).Items.Count;
                Click(f, "btnCancel");
            })))
            {
                // Cancelling makes Select return an empty string.
                Assert.Equal("", Select(new CalmeVex.CalmeVex(), dialogs));
            }
            Assert.Equal(2, rows);
        }

        [Fact]
        public void L1_NoRobotOrBusyPortShowsWhy()
        {
            string text = null;
            using (Dialogs dialogs = new Dialogs(On<CalmeVex.SelectorForm>(f => Searched(f), f => { text = Label(f); Click(f, "btnCancel"); })))
            {
                Select(new CalmeVex.CalmeVex(), dialogs);
            }
            Assert.Equal("ATOM が見つかりませんでした。", text);

            // While another process holds UDP port 50071, the selector shows the gadget notice
            // instead of the not-found text.
            using (System.Diagnostics.Process gadget = HoldUdpPort(50071))
            using (Dialogs dialogs = new Dialogs(On<CalmeVex.SelectorForm>(f => Searched(f), f => { text = Label(f); Click(f, "btnCancel"); })))
            {
                Select(new CalmeVex.CalmeVex(), dialogs);
                // The holder is killed inside the block, because disposing the Process object
                // alone would leave it running and the port held.
                gadget.Kill();
            }
            Assert.Equal("ATOM ガジェットで、ATOM を探しています。", text);
        }

        [Fact]
        public void L2_AuthenticatesLaunchesAndReturnsTheRobot()
        {
            string wrong = null;
            // The robot expects code 4321. The first step enters 1111, and the second waits for
            // the wrong-code message on the reopened form before entering 4321.
            using (Robot robot = new Robot("--ip", Robot.Ip, "--code", "4321"))
            using (Dialogs dialogs = new Dialogs(
                Choose("S0000001"),
                On<CalmeVex.CheckAuthForm>(f => { Get<TextBox>(f, "txtAuthCode").Text = "1111"; Click(f, "btnOK"); }),
                On<CalmeVex.CheckAuthForm>(f => Get<Label>(f, "lblMessage").Text.Contains("違います"), f =>
                {
                    wrong = Get<Label>(f, "lblMessage").Text;
                    Get<TextBox>(f, "txtAuthCode").Text = "4321";
                    Click(f, "btnOK");
                })))
            {
                CalmeVex.CalmeVex calmeVex = new CalmeVex.CalmeVex();
                calmeVex.SetApplicationPort(50072);
                Assert.Equal(Robot.Ip, Select(calmeVex, dialogs));
                Assert.Contains("認証コードが違います", wrong);
                Assert.Contains("tcp/50089", robot.Log);
                Assert.Contains("REQ REQUESTAUTH 1111", robot.Log);
                Assert.Contains("REQ LAUNCH CTRP", robot.Log);
                Assert.Contains("ACK READY CTRP", robot.Log);
            }
        }

        /// <summary>
        /// Each case sets one robot option that makes it refuse. The step waits until the cancel
        /// button is visible and enabled, then reads the label and cancels. Both version cases
        /// expect the same full text.
        /// </summary>
        [Theory]
        [InlineData("--launch", "BUSY", "ATOM が忙しいようなので実行できません。")]
        [InlineData("--launch", "VERSION", "システムソフトウェアのバージョンが")]
        [InlineData("--launch", "SHORT", "システムソフトウェアのバージョンが")]
        [InlineData("--auth", "AUTHCANCEL", "ATOM が忙しいようなので実行できません。")]
        public void L2_RobotRefusalsShowTheirNotice(string option, string value, string notice)
        {
            string text = null;
            using (new Robot("--ip", Robot.Ip, "--auth", "AUTHED", option, value))
            using (Dialogs dialogs = new Dialogs(
                Choose("S0000001"),
                On<CalmeVex.SelectorForm>(f => Get<Button>(f, "btnCancel").Visible && Get<Button>(f, "btnCancel").Enabled, f => { text = Label(f); Click(f, "btnCancel"); })))
            {
                Assert.Equal("", Select(new CalmeVex.CalmeVex(), dialogs));
            }
            Assert.Equal(notice, text);
        }

        [Fact]
        public void L2_CancellingTheCodeCancelsTheAuth()
        {
            // The stopwatch is started lazily on the first check. The second code form is
            // therefore held open until the robot logs a keep-alive or 15 seconds pass.
            Stopwatch shown = null;
            using (Robot robot = new Robot("--ip", Robot.Ip))
            using (Dialogs dialogs = new Dialogs(
                Choose("S0000001"),
                On<CalmeVex.CheckAuthForm>(f => Click(f, "btnCancel")),
                // tried again: the robot hears the keep-alive (every 10 s) while the code is asked
                Choose("S0000001"),
                On<CalmeVex.CheckAuthForm>(f => (shown = shown ?? Stopwatch.StartNew()).ElapsedMilliseconds > 15000 || robot.Log.Contains("REQ ALIVE"), f => Click(f, "btnCancel")),
                CloseSelector()))
            {
                Assert.Equal("", Select(new CalmeVex.CalmeVex(), dialogs));
                // The cancel and the keep-alive must both reach the robot, and the launch request
                // must never be sent.
                Assert.Contains("REQ CANCELAUTH", robot.Log);
                Assert.Contains("REQ ALIVE", robot.Log);
                Assert.DoesNotContain("REQ LAUNCH CTRP", robot.Log);
            }
        }

        [Fact]
        public void L2_ReadyWaitOnABusyPortShowsTheTimeout()
        {
            // Runs the ready wait directly, without showing the selector, while the port is held.
            // The private mainForm label is polled until it equals the library's timeout notice,
            // within 10 seconds.
            CalmeVex.CalmeVex calmeVex = new CalmeVex.CalmeVex();
            CalmeVex.SelectorForm form = Get<CalmeVex.SelectorForm>(calmeVex, "mainForm");
            using (Process gadget = HoldUdpPort(50071))
            {
                calmeVex.AppWakeupReady(null, Robot.Ip);
                Pump(() => Label(form) == calmeVex.notice_tout_01, 10000);
                gadget.Kill();
            }
        }

        [Fact]
        public void L3_LaunchesAKnownRobotDirectly()
        {
            // First half: with serial B2 given, ShowSelector returns the second robot's address
            // without any dialog step, and B2 logs the ready reply.
            using (new Robot("--ip", Robot.Ip, "--serial", "A1", "--auth", "AUTHED"))
            using (Robot b2 = new Robot("--ip", Robot.Ip2, "--serial", "B2", "--auth", "AUTHED"))
            using (Dialogs dialogs = new Dialogs())
            using (Form owner = new Form())
            {
                owner.Show();
                CalmeVex.CalmeVex calmeVex = new CalmeVex.CalmeVex();
                calmeVex.SetApplicationPort(50072);
                Assert.Equal(Robot.Ip2, calmeVex.ShowSelector(owner, "REQ LAUNCH CTRP", false, "B2"));
                Assert.Contains("ACK READY CTRP", b2.Log);
            }

            // Second half: when only A1 runs, asking for C3 shows the not-found notice, and the
            // call returns an empty string.
            string text = null;
            using (new Robot("--ip", Robot.Ip, "--serial", "A1"))
            using (Dialogs dialogs = new Dialogs(On<CalmeVex.SelectorForm>(f => Get<Button>(f, "btnCancel").Visible, f => { text = Label(f); Click(f, "btnCancel"); })))
            using (Form owner = new Form())
            {
                owner.Show();
                Assert.Equal("", new CalmeVex.CalmeVex().ShowSelector(owner, "REQ LAUNCH CTRP", false, "C3"));
            }
            Assert.Equal("ATOM が見つからないため実行できません。", text);
        }

        [Fact]
        public void L4_UsbMemoryRoute()
        {
            CalmeVex.CalmeVex calmeVex = new CalmeVex.CalmeVex();
            // Clicking the USB button once it is enabled returns an empty address and leaves the
            // library reporting a USB connection.
            using (Dialogs dialogs = new Dialogs(On<CalmeVex.SelectorForm>(f => Get<Button>(f, "btnUsb").Enabled, f => Click(f, "btnUsb"))))
            {
                Assert.Equal("", Select(calmeVex, dialogs));
            }
            Assert.True(calmeVex.IsConnectUsb());
        }

        [Fact]
        public void L5_ShowsTheLicenceNotices()
        {
            string licences = null;
            // Opens the information form through the selector's private click handler, copies the
            // licence text, then closes both windows.
            using (Dialogs dialogs = new Dialogs(
                On<CalmeVex.SelectorForm>(f => Searched(f), f => Call(f, "picAppInformation_Click", f, System.EventArgs.Empty)),
                On<CalmeVex.AppInformationForm>(f => { licences = Get<TextBox>(f, "txtLicense").Text; Click(f, "btnClose"); }),
                CloseSelector()))
            {
                Select(new CalmeVex.CalmeVex(), dialogs);
            }
            foreach (string name in new[] { "jQuery\r", "jQuery UI", "jquery.easie.js", "Managed Wifi API", "MIT License", "Microsoft Public License" })
            {
                Assert.Contains(name.TrimEnd('\r'), licences);
            }
        }

        [Fact]
        public void L7_CallerSettingsAreUsed()
        {
            string title = null;
            string first = null;
            bool selected = false;
            bool called = false;
            // The second robot has its own name and host and is grown, which gives every getter
            // checked below a distinct expected value.
            using (new Robot("--ip", Robot.Ip, "--serial", "A1", "--auth", "AUTHED"))
            using (Robot b2 = new Robot("--ip", Robot.Ip2, "--serial", "B2", "--name", "Second", "--host", "atom02", "--auth", "AUTHED", "--grown"))
            using (Dialogs dialogs = new Dialogs(On<CalmeVex.SelectorForm>(f => Searched(f), f =>
            {
                title = f.Text;
                // SubItems[3] holds the serial, as in Choose. The first row must be B2 and already
                // selected, because B2 was set as the default.
                first = RobotList(f).Items[0].SubItems[3].Text;
                selected = RobotList(f).Items[0].Selected;
                Click(f, "btnOK");
            })))
            {
                CalmeVex.CalmeVex calmeVex = new CalmeVex.CalmeVex();
                calmeVex.SetDefaultDravanor(CalmeVex.LastSelectType.DravanorSerial, "B2");
                calmeVex.SetDialogTitle("ATOM を選ぶ");
                // The icon and ready-message settings are passed but not checked below; the
                // callback flag is checked.
                calmeVex.SetLastIcon(new Bitmap(89, 69));
                calmeVex.SetListIcon(new Bitmap(32, 32));
                calmeVex.SetReadyMsg("ATOM Setting を準備しています。");
                calmeVex.SetApplicationPort(50072);
                calmeVex.SetCallback(() => called = true);

                Assert.Equal(Robot.Ip2, Select(calmeVex, dialogs));
                Assert.Equal("ATOM を選ぶ", title);
                Assert.Equal("B2", first);
                Assert.True(selected);
                Assert.True(called);
                // The robot's log must show the application port as udp/50072.
                Assert.Contains("udp/50072", b2.Log);
                Assert.Equal(new[] { "B2", "atom02", "Second", Robot.Ip2 },
                    new[] { calmeVex.GetSerialNum(), calmeVex.GetHostName(), calmeVex.GetDravanorName(), calmeVex.GetIpAddress() });
                // After selection the fast serial getter must agree with the plain one, and the
                // chosen robot must carry no restriction.
                Assert.Equal(calmeVex.GetSerialNum(), calmeVex.GetFastSerialNum());
                Assert.False(calmeVex.IsRestriction());
            }
        }
    }
}
