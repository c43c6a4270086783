/*
 * Exercises the calls the panel page makes into FormCP. Each test starts the program against an
 * authorised robot and opens the panel from the menu. Dialog steps close or answer the windows
 * those calls open, and console text taken after ConsoleMark is searched for the navigations the
 * program logs. Private handlers, such as the browser's navigate-error and navigated events, are
 * raised through reflection. The last test calls Reshow from a worker thread while the main thread
 * pumps messages.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using DravanorFwapparWin;
using Xunit;
using static Tests.Support;

namespace Tests
{
    /// <summary>Jobs P5–P9: what the panel's page calls through window.external.</summary>
    public class PanelTests
    {
        /// <summary>
        /// Launching the base entry from the menu leaves the panel in main.formCP, which is
        /// returned for the test to use.
        /// </summary>
        static FormCP OpenPanel(FormMain main)
        {
            main.formDoor2.extLaunchBase();
            return main.formCP;
        }

        [Fact]
        public void P5_StoreDialogIsShownAndReused()
        {
            using (new Robot("--ip", Robot.Ip, "--auth", "AUTHED", "--grown"))
            using (FormMain main = StartWithRobot())
            {
                FormCP panel = OpenPanel(main);
                FormStoreWebDlg first;
                // There are two identical close steps, one for each extStoreWindow call. Done is
                // true only if the dialog was shown twice.
                using (Dialogs dialogs = new Dialogs(On<FormStoreWebDlg>(f => f.Close()), On<FormStoreWebDlg>(f => f.Close())))
                {
                    panel.extStoreWindow();
                    first = panel.formStoreWebDlg;
                    panel.extStoreWindow();
                    Assert.True(dialogs.Done);
                }
                // The second call reuses the same dialog object instead of creating a new one.
                Assert.Same(first, panel.formStoreWebDlg);
            }
        }

        [Fact]
        public void P6_CloseWindowEndsTheProgram()
        {
            using (new Robot("--ip", Robot.Ip, "--auth", "AUTHED", "--grown"))
            using (FormMain main = StartWithRobot())
            {
                // The program must already be disposed when extCloseWindow returns.
                OpenPanel(main).extCloseWindow(500);
                Assert.True(main.IsDisposed);
            }
        }

        [Fact]
        public void P7_LinksOpenInTheirPlace()
        {
            using (new Robot("--ip", Robot.Ip, "--auth", "AUTHED", "--grown"))
            using (FormMain main = StartWithRobot())
            {
                FormCP panel = OpenPanel(main);
                using (Dialogs dialogs = new Dialogs(On<FormAppiWebDlgFB>(f => f.Close())))
                {
                    // An oauth dialog address opens the in-program web dialog. Once that dialog is
                    // closed, main no longer holds a reference to it.
                    panel.extWebWindow("https://www.facebook.com/dialog/oauth");
                    Assert.True(dialogs.Done);
                    Assert.Null(main.formWebDlgFb);
                }

                using (Dialogs dialogs = new Dialogs())
                {
                    // A javascript address is refused, and the browser-start failure is the only
                    // message.
                    panel.extWebWindow("javascript:alert(1)");
                    Assert.Equal(new[] { "ブラウザを起動することができませんでした。" }, dialogs.Messages);
                }
            }

            // Here the navigated handler is fed addresses directly. A code on another host leaves
            // AuthKey empty, while a code on the robot's own address, KEY42, becomes the key.
            using (FormAppiWebDlgFB dialog = new FormAppiWebDlgFB(Robot.Ip))
            {
                Call(dialog, "wbexFB_Navigated", null, new WebBrowserNavigatedEventArgs(new Uri("https://www.facebook.com/x?code=OTHER")));
                Assert.Equal(string.Empty, dialog.AuthKey);
                Call(dialog, "wbexFB_Navigated", null, new WebBrowserNavigatedEventArgs(new Uri("http://" + Robot.Ip + "/dravanor/fb?state=1&code=KEY42")));
                Assert.Equal("KEY42", dialog.AuthKey);
            }
        }

        [Fact]
        public void P8_UnreachablePanelOffersSystemInit()
        {
            using (new Robot("--ip", Robot.Ip, "--auth", "AUTHED", "--grown"))
            using (FormMain main = StartWithRobot())
            {
                FormCP panel = OpenPanel(main);
                int mark = ConsoleMark();
                // Cancelling the system-init offer closes the panel and sends the menu back to its
                // main_id1 page.
                using (new Dialogs(On<FormSystemInit>(f => Click(f, "btnCancel"))))
                {
                    RaiseNavigateError(panel);
                }
                Assert.Null(main.formCP);
                Assert.Contains("/html/main_id1.html?date=", ConsoleSince(mark));

                // Second round: accepting the offer leads to the repair dialog, and cancelling
                // that ends the program.
                panel = OpenPanel(main);
                using (Dialogs dialogs = new Dialogs(On<FormSystemInit>(f => Click(f, "btnOK")), On<FormSystemRepair>(f => Click(f, "btnCancel"))))
                {
                    RaiseNavigateError(panel);
                    Assert.True(dialogs.Done);
                }
                Assert.True(main.IsDisposed);
            }
        }

        static void RaiseNavigateError(FormCP panel)
        {
            // Takes the panel's private browser and invokes its protected OnNavigateError with a
            // 404 for the robot's page, as if loading the page had failed.
            WebBrowserEx browser = Get<WebBrowserEx>(panel, "wbexCP");
            Call(browser, "OnNavigateError", new WebBrowserNavigateErrorEventArgs("http://" + Robot.Ip + "/dravanor/", "", 404, false));
        }

        [Fact]
        public void P9_ReshowFromAnotherThread()
        {
            using (new Robot("--ip", Robot.Ip, "--auth", "AUTHED", "--grown"))
            using (FormMain main = StartWithRobot())
            {
                FormCP panel = OpenPanel(main);
                int mark = ConsoleMark();
                // Reshow runs off the UI thread. The main thread keeps pumping messages until the
                // worker ends, so any call marshalled back to the UI can run.
                Thread thread = new Thread(() => panel.Reshow("config_mail"));
                thread.Start();
                Pump(() => !thread.IsAlive);
                Assert.Equal("config_mail", panel.targetQuery);
                // The query must appear both in targetQuery and as the indi parameter of the
                // logged navigation.
                Assert.Contains("Navigate[http://" + Robot.Ip + "/dravanor/?indi=config_mail]", ConsoleSince(mark));
            }
        }
    }
}
