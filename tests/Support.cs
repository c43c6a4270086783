using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using DravanorFwapparWin;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>A robot stand-in (stubs/Robot) in the atom-robot namespace, with its log.</summary>
    public sealed class Robot : IDisposable
    {
        public const string Ip = "10.77.0.2";
        public const string Ip2 = "10.77.0.3";
        readonly Process process;
        readonly StringBuilder log = new StringBuilder();

        public Robot(params string[] args)
        {
            string exe = Path.Combine(Support.Root, "stubs", "Robot", "bin", "Release", "net48", "Robot.exe");
            ProcessStartInfo info = new ProcessStartInfo("ip", "netns exec atom-robot mono " + exe + " " + string.Join(" ", args));
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            process = Process.Start(info);
            process.OutputDataReceived += (s, e) => { lock (log) { log.AppendLine(e.Data); } };
            process.BeginOutputReadLine();
            Support.Pump(() => Log.Contains(" ready"), 15000);
        }

        public string Log
        {
            get { lock (log) { return log.ToString(); } }
        }

        public void Dispose()
        {
            try { process.Kill(); } catch (InvalidOperationException) { }
            process.WaitForExit(5000);
        }
    }

    /// <summary>
    /// Answers the dialogs that a call opens, as a user would: the steps act in turn, each on the
    /// first open form it accepts; message boxes are recorded and closed.
    /// </summary>
    public sealed class Dialogs : IDisposable
    {
        readonly System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
        readonly Queue<Func<Form, Action>> steps;
        readonly HashSet<Form> boxes = new HashSet<Form>();
        readonly Dictionary<Form, DateTime> seen = new Dictionary<Form, DateTime>();
        readonly List<string> messages = new List<string>();
        bool pending;

        public Dialogs(params Func<Form, Action>[] steps)
        {
            this.steps = new Queue<Func<Form, Action>>(steps);
            timer.Interval = 100;
            timer.Tick += Tick;
            timer.Start();
        }

        public List<string> Messages
        {
            get { return messages.ToList(); }
        }

        public bool Done
        {
            get { return steps.Count == 0 && !pending; }
        }

        void Tick(object sender, EventArgs e)
        {
            Form[] forms = Application.OpenForms.Cast<Form>().Where(f => f.Visible && !f.IsDisposed).ToArray();
            Form[] open = forms.Where(f => f.GetType().Name == "MessageBoxForm").ToArray();
            foreach (Form form in open.Where(f => boxes.Add(f)))
            {
                messages.Add(Support.Get<string>(form, "msgbox_text"));
                form.BeginInvoke(new Action(() => form.DialogResult = DialogResult.OK));
            }
            // while a message box is open, the forms under it take no input; a form is answered
            // once it has been on screen a moment, as a person would
            foreach (Form form in open.Length > 0 ? new Form[0] : forms)
            {
                if (!seen.ContainsKey(form))
                {
                    seen[form] = DateTime.Now;
                }
                if (DateTime.Now - seen[form] < TimeSpan.FromMilliseconds(300))
                {
                    continue;
                }
                Action act = steps.Count > 0 && !pending ? steps.Peek()(form) : null;
                if (act != null)
                {
                    steps.Dequeue();
                    pending = true;
                    seen.Remove(form);
                    form.BeginInvoke(new Action(() => { pending = false; act(); }));
                }
            }
        }

        public void Dispose()
        {
            timer.Stop();
            timer.Dispose();
        }
    }

    public static class Support
    {
        static readonly StringBuilder console = new StringBuilder();

        /// <summary>Keeps what the code writes to the console, and still shows it.</summary>
        sealed class Tee : TextWriter
        {
            readonly TextWriter shown;

            public Tee(TextWriter shown)
            {
                this.shown = shown;
            }

            public override Encoding Encoding
            {
                get { return shown.Encoding; }
            }

            public override void Write(char value)
            {
                Write(value.ToString());
            }

            public override void Write(char[] buffer, int index, int count)
            {
                Write(new string(buffer, index, count));
            }

            public override void Write(string value)
            {
                lock (console) { console.Append(value); }
                shown.Write(value);
                shown.Flush();
            }
        }

        static Support()
        {
            Console.SetOut(TextWriter.Synchronized(new Tee(Console.Out)));
        }

        /// <summary>The checkout's root (where ATOMSetting.sln is).</summary>
        public static string Root
        {
            get
            {
                string dir = Path.GetDirectoryName(typeof(Support).Assembly.Location);
                while (!File.Exists(Path.Combine(dir, "ATOMSetting.sln")))
                {
                    dir = Path.GetDirectoryName(dir);
                }
                return dir;
            }
        }

        /// <summary>What the code has written to the console since the mark.</summary>
        public static string ConsoleSince(int mark)
        {
            lock (console) { return console.ToString().Substring(mark); }
        }

        public static int ConsoleMark()
        {
            lock (console) { return console.Length; }
        }

        /// <summary>Runs the message loop until the condition holds; fails after the timeout.</summary>
        public static void Pump(Func<bool> condition, int timeoutMs = 60000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.ElapsedMilliseconds < timeoutMs, "timed out waiting");
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        /// <summary>Another program holding a port as the ATOM gadget does (no address reuse).</summary>
        public static Process HoldUdpPort(int port)
        {
            ProcessStartInfo info = new ProcessStartInfo("python3", "-c \"import socket,time; s=socket.socket(2,2); s.bind(('0.0.0.0'," + port + ")); print('held', flush=True); time.sleep(120)\"");
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            Process process = Process.Start(info);
            Assert.Equal("held", process.StandardOutput.ReadLine());
            return process;
        }

        public static T Get<T>(object target, string name)
        {
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (field != null)
                {
                    return (T)field.GetValue(target);
                }
            }
            throw new MissingFieldException(name);
        }

        public static object Call(object target, string name, params object[] args)
        {
            return target.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(target, args);
        }

        /// <summary>A step acting on a form of type T once the condition holds.</summary>
        public static Func<Form, Action> On<T>(Func<T, bool> ready, Action<T> act) where T : Form
        {
            return form =>
            {
                T t = form as T;
                return t != null && ready(t) ? () => act(t) : (Action)null;
            };
        }

        public static Func<Form, Action> On<T>(Action<T> act) where T : Form
        {
            return On<T>(t => true, act);
        }

        public static void Click(Form form, string button)
        {
            Get<Button>(form, button).PerformClick();
        }

        public static ListView RobotList(CalmeVex.SelectorForm form)
        {
            return Get<ListView>(form, "lvSelectTarget");
        }

        /// <summary>The selector has finished searching (its last button is back on, the text says so).</summary>
        public static bool Searched(CalmeVex.SelectorForm form)
        {
            return Get<Button>(form, "btnUsb").Enabled && Get<Label>(form, "label1").Text != "ATOM を探しています。";
        }

        /// <summary>Chooses the robot with this serial in the selector.</summary>
        public static Func<Form, Action> Choose(string serial)
        {
            return On<CalmeVex.SelectorForm>(f => Searched(f), f =>
            {
                RobotList(f).Items.Cast<ListViewItem>().First(i => i.SubItems[3].Text == serial).Selected = true;
                Click(f, "btnOK");
            });
        }

        public static Func<Form, Action> CloseSelector()
        {
            return On<CalmeVex.SelectorForm>(f => Searched(f), f => Click(f, "btnCancel"));
        }

        /// <summary>Starts the program as its exe does, the dialogs answered by the steps.</summary>
        public static FormMain StartProgram(Dialogs dialogs)
        {
            FormMain main = new FormMain();
            main.Show();
            Pump(() => main.IsDisposed || (main.formDoor2 != null && dialogs.Done));
            return main;
        }

        /// <summary>Starts the program against a purchased, authorised robot and chooses it.</summary>
        public static FormMain StartWithRobot()
        {
            using (Dialogs dialogs = new Dialogs(Choose("S0000001")))
            {
                return StartProgram(dialogs);
            }
        }
    }
}
