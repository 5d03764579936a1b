using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Basic_Control_Demo;
using Xunit;

// The forms share one display and the brick's one port: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>The brick stand-in, started through stubs/nxt-brick as a user starts it, and what it prints.</summary>
    sealed class Brick : IDisposable
    {
        private readonly Process process;
        private readonly List<string> lines = new List<string>();
        private int taken;

        public Brick(string settings)
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "stubs/nxt-brick")))
            {
                root = Path.GetDirectoryName(root.TrimEnd('/'));
            }
            this.process = Process.Start(new ProcessStartInfo("bash", "\"" + Path.Combine(root, "stubs/nxt-brick") + "\" " + settings)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            });
            this.process.OutputDataReceived += (sender, e) => { if (e.Data != null) { lock (this.lines) { this.lines.Add(e.Data); } } };
            this.process.BeginOutputReadLine();
            Ui.WaitUntil(() => this.Printed("NXT brick stand-in on"));
        }

        /// <summary>Types a settings line into the stand-in.</summary>
        public void Set(string settings)
        {
            this.process.StandardInput.WriteLine(settings);
        }

        public bool Printed(string start)
        {
            lock (this.lines)
            {
                return this.lines.Any(l => l.StartsWith(start));
            }
        }

        /// <summary>Asserts that the motor lines printed since the last call are exactly these.</summary>
        public void Expect(params string[] motorLines)
        {
            List<string> got = null;
            Ui.WaitUntil(() => (got = this.MotorLines()).Count >= motorLines.Length, 3000, false);
            Thread.Sleep(200);
            got = this.MotorLines();
            this.taken += got.Count;
            Assert.Equal(motorLines, got);
        }

        private List<string> MotorLines()
        {
            lock (this.lines)
            {
                return this.lines.Where(l => l.StartsWith("Motor ")).Skip(this.taken).ToList();
            }
        }

        public void Dispose()
        {
            // The stand-in ends when the program closes the port; one that doesn't is ended here.
            if (!this.process.WaitForExit(5000))
            {
                Process.Start("pkill", "-f NxtBrickStandIn.exe").WaitForExit();
                this.process.WaitForExit();
            }
        }
    }

    /// <summary>The program's window, shown as Program.Main shows it; message boxes are answered OK.</summary>
    sealed class App : IDisposable
    {
        public readonly MainForm Form = new MainForm();
        public readonly List<string> Statuses = new List<string>();
        public readonly Boxes Boxes = new Boxes();

        public App()
        {
            this.Form.StatusLabel.TextChanged += (sender, e) => this.Statuses.Add(this.Form.StatusLabel.Text);
            this.Form.Show();
        }

        public string Text(string name)
        {
            return Ui.Find<Control>(this.Form, name).Text;
        }

        public void Check(string name, bool value)
        {
            Ui.Find<CheckBox>(this.Form, name).Checked = value;
        }

        public void Press(string button)
        {
            Ui.Raise(Ui.Find<Button>(this.Form, button), "OnMouseDown");
        }

        public void Release(string button)
        {
            Ui.Raise(Ui.Find<Button>(this.Form, button), "OnMouseUp");
        }

        /// <summary>Holds the button down, then lets it go; the stand-in gets these motor lines for each.</summary>
        public void Hold(Brick brick, string button, string[] whileHeld, params string[] onRelease)
        {
            this.Press(button);
            brick.Expect(whileHeld);
            this.Release(button);
            brick.Expect(onRelease);
        }

        public void Click(string button)
        {
            Ui.Find<Button>(this.Form, button).PerformClick();
        }

        public void Dispose()
        {
            this.Form.Close();
            // The program ends with its window; here the next test goes on, so the window's battery timer is stopped.
            JobTests.BatteryTimer(this).Dispose();
            this.Boxes.Dispose();
        }
    }

    /// <summary>Answers OK to each message box shown on this thread, keeping its text.</summary>
    sealed class Boxes : List<string>, IDisposable
    {
        private readonly System.Windows.Forms.Timer closer = new System.Windows.Forms.Timer { Interval = 200 };

        public Boxes()
        {
            this.closer.Tick += (sender, e) =>
            {
                foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
                {
                    // Mono's box keeps its message in this field.
                    this.Add((string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
                    box.Controls.OfType<Button>().Single(b => b.Text == "OK").PerformClick();
                }
            };
            this.closer.Start();
        }

        public void Dispose()
        {
            this.closer.Dispose();
        }
    }

    static class Ui
    {
        /// <summary>Waits while the form's messages are handled, as its own loop would.</summary>
        public static bool WaitUntil(Func<bool> condition, int milliseconds = 8000, bool mustHappen = true)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > milliseconds)
                {
                    Assert.False(mustHappen, "timed out waiting");
                    return false;
                }
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return true;
        }

        public static T Find<T>(Control root, string name) where T : Control
        {
            return (T)root.Controls.Find(name, true).Single();
        }

        public static void Raise(Button button, string method)
        {
            typeof(Control).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(button, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0) });
        }
    }
}
