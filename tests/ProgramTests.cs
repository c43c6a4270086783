/*
 * Checks the program's start, the menu window it hosts and the panel the menu opens, against a
 * robot process run in the atom-robot network namespace. StartWithRobot picks the robot in the
 * selector, and the tests then read FormMain's fields, the CGlobalValue flags and the logged
 * navigation lines. One test compares the menu page's MAC with the one the ip tool reports for the
 * robot's link, and the last checks that quitting brings the selector back.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using DravanorFwapparWin;
using Xunit;
using static Tests.Support;

namespace Tests
{
    /// <summary>Jobs P1, P2, P3, P12, P13: the program's start, its menu and panel.</summary>
    public class ProgramTests
    {
        [Fact]
        public void P1_StartShowsTheMenuForTheChosenRobot()
        {
            // An authorised, grown robot clears both the restriction flag and the USB flag, and
            // the menu is embedded as a child control rather than a top-level window.
            using (new Robot("--ip", Robot.Ip, "--auth", "AUTHED", "--grown"))
            using (FormMain main = StartWithRobot())
            {
                Assert.Equal(Robot.Ip, main.targetIP);
                Assert.Equal(Robot.Ip, FormMain.tgtip);
                Assert.Contains(main.formDoor2, main.Controls.Cast<Control>());
                Assert.False(main.formDoor2.TopLevel);
                Assert.False(CGlobalValue.g_bIsRestriction);
                Assert.False(CGlobalValue.g_bIsConnectUsb);
            }
            // a robot that holds no right to ATOM Setting keeps the restriction (main_id3)
            using (new Robot("--ip", Robot.Ip, "--auth", "AUTHED"))
            using (FormMain main = StartWithRobot())
            {
                Assert.True(CGlobalValue.g_bIsRestriction);
            }
            // With no robot running, closing the selector ends the start, so the returned main
            // window is already disposed.
            using (Dialogs dialogs = new Dialogs(CloseSelector()))
            {
                Assert.True(StartProgram(dialogs).IsDisposed);
            }
        }

        [Fact]
        public void P2_P3_MenuOpensThePanelAndComesBack()
        {
            using (new Robot("--ip", Robot.Ip, "--auth", "AUTHED", "--grown"))
            using (FormMain main = StartWithRobot())
            {
                int mark = ConsoleMark();
                // Opening the info entry hides the menu and gives the panel main as its owner. The
                // pump waits for the navigation with indi=config_info.
                main.formDoor2.extLaunchInfo();
                FormCP first = main.formCP;
                Pump(() => ConsoleSince(mark).Contains("Navigate[http://" + Robot.Ip + "/dravanor/?indi=config_info]"));
                Assert.Same(main, first.Owner);
                Assert.False(main.formDoor2.Visible);

                mark = ConsoleMark();
                // extTerm disposes the panel, clears main.formCP and sends the menu back to its
                // main_id1 page.
                first.extTerm();
                Assert.True(first.IsDisposed);
                Assert.Null(main.formCP);
                Assert.Contains("/html/main_id1.html?date=", ConsoleSince(mark));

                mark = ConsoleMark();
                // A second launch builds a fresh panel instead of reusing the disposed one.
                main.formDoor2.extLaunchMail();
                Assert.NotSame(first, main.formCP);
                Pump(() => ConsoleSince(mark).Contains("/dravanor/?indi=config_mail]"));
            }
        }

        [Fact]
        public void P12_MenuPageGetsTheRobotsAddresses()
        {
            // Asks the ip tool in the robot's namespace for the atom-veth-rb link. The regex takes
            // the address after link/ether as the expected MAC.
            ProcessStartInfo info = new ProcessStartInfo("ip", "-n atom-robot -o link show atom-veth-rb");
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            string mac = Regex.Match(Process.Start(info).StandardOutput.ReadToEnd(), "link/ether ([0-9a-f:]+)").Groups[1].Value;
            using (new Robot("--ip", Robot.Ip, "--auth", "AUTHED", "--grown"))
            using (FormMain main = StartWithRobot())
            {
                Assert.Equal(Robot.Ip, main.formDoor2.getIP());
                // The comparison ignores case, because the ip tool prints lowercase hex.
                Assert.Equal(mac, main.formDoor2.getMAC(), StringComparer.OrdinalIgnoreCase);
            }
        }

        [Fact]
        public void P13_QuitSelectsARobotAgain()
        {
            int found = 0;
            using (new Robot("--ip", Robot.Ip, "--auth", "AUTHED", "--grown"))
            using (FormMain main = StartWithRobot())
            {
                FormDoor2 menu = main.formDoor2;
                // Quitting from the menu shows the selector again. The step waits for the search
                // to finish, counts the rows and cancels.
                using (new Dialogs(On<CalmeVex.SelectorForm>(f => Searched(f), f =>
                {
                    found = RobotList(f).Items.Count;
                    Click(f, "btnCancel");
                })))
                {
                    menu.extLaunchTerm();
                }
                Assert.True(main.IsDisposed);
            }
            // One robot is running, so exactly one row is expected.
            Assert.Equal(1, found);
        }
    }
}
