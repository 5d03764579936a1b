using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Basic_Control_Demo;
using Xunit;

namespace Tests
{
    /// <summary>One test for each job of the program, through MainForm and its control panel with the brick stand-in.</summary>
    public class JobTests
    {
        /// <summary>
        /// Builds the status line expected from the brick for a run. Ratio and tacho limit default
        /// to 0, which is what plain drives send.
        /// </summary>
        internal static string Run(string motor, int power, string regulation, int ratio = 0, int tachoLimit = 0)
        {
            return "Motor " + motor + ": run, power " + power + ", " + regulation + " regulation, turn ratio " + ratio + ", tacho limit " + tachoLimit;
        }

        /// <summary>
        /// A brake always goes out with power, ratio and tacho limit 0.
        /// </summary>
        internal static string Brake(string motor, string regulation)
        {
            return "Motor " + motor + ": brake, power 0, " + regulation + " regulation, turn ratio 0, tacho limit 0";
        }

        /// <summary>
        /// Releasing a synced pair brakes both motors, then resets both positions, in this order.
        /// </summary>
        internal static string[] PairStops(string motor1, string motor2)
        {
            return new[] { Brake(motor1, "sync"), Brake(motor2, "sync"), "Motor " + motor1 + ": position reset (relative)", "Motor " + motor2 + ": position reset (relative)" };
        }

        internal static System.Windows.Forms.Timer BatteryTimer(App app)
        {
            // The battery timer is a private field, so it is read by reflection. Renaming the
            // field breaks every test that uses this.
            return (System.Windows.Forms.Timer)typeof(MainForm).GetField("BatteryTimer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(app.Form);
        }

        [Fact]
        public void StartAndConnect()
        {
            using (new Brick("battery=7400 touch1=0 touch2=0 distance=42"))
            using (App app = new App())
            {
                string[] ports = SerialPort.GetPortNames();
                // Ports are counted from 1. Each port listed before /dev/ttyUSB0 logs one failed
                // attempt. For example, ports [COM1, /dev/ttyUSB0] give brickPort 2 and one
                // failure for Port 1. If /dev/ttyUSB0 is not listed, the count passed to Range is
                // -1 and Range throws.
                int brickPort = System.Array.IndexOf(ports, "/dev/ttyUSB0") + 1;
                string[] expected = new[] { ports.Length + " ports found..." }
                    .Concat(Enumerable.Range(1, brickPort - 1).SelectMany(n => new[] { "Connecting... (Port " + n + ")", "Connection on Port " + n + " failed." }))
                    .Concat(new[] { "Connecting... (Port " + brickPort + ")", "Connected." }).ToArray();
                // Only connection lines are compared, so the later sensor and battery statuses
                // don't affect the order.
                Assert.Equal(expected, app.Statuses.Where(s => s.Contains("port") || s.Contains("Port") || s == "Connected.").ToArray());
                Assert.Equal("Basic Control Demo", app.Form.Text);
                Assert.True(Ui.Find<GroupBox>(app.Form, "SetupGroupBox").Enabled);
                Assert.True(Ui.Find<GroupBox>(app.Form, "RunGroupBox").Enabled);
                // At 7400 no message box may appear.
                Assert.Empty(app.Boxes);
            }
        }

        [Fact]
        public void NoBrick()
        {
            using (Boxes boxes = new Boxes())
            using (System.Windows.Forms.Timer stillOpen = new System.Windows.Forms.Timer { Interval = 15000 })
            {
                // The program's own start: it returns once the box is answered, or is closed here to fail.
                stillOpen.Tick += (sender, e) => { stillOpen.Stop(); Application.OpenForms[0].Close(); };
                stillOpen.Start();
                typeof(MainForm).Assembly.EntryPoint.Invoke(null, null);
                // The tick stops the timer before closing the form. If it is still enabled, the
                // program left Main by itself within 15 s.
                Assert.True(stillOpen.Enabled, "the program did not exit after OK");
                Assert.Equal(new[] { "Could not connect to nxt. Please check your nxt is turned on and bluetooth com ports are setup." }, boxes);
            }
        }

        [Fact]
        public void BatteryWarning()
        {
            using (new Brick("battery=6500 touch1=0 touch2=0 distance=42"))
            using (App app = new App())
            {
                // 6500 warns and 7400 does not, so the threshold lies between them.
                Assert.Equal(new[] { "Warning : Your Nxt has low battery level!" }, app.Boxes);
                Assert.Equal("Basic Control Demo - LOW BATTERY!", app.Form.Text);
                Assert.True(BatteryTimer(app).Enabled);
                // After a warning the check slows from 30000 to 60000 ms.
                Assert.Equal(60000, BatteryTimer(app).Interval);
            }
        }

        [Fact]
        public void SensorReadouts()
        {
            using (Brick brick = new Brick("battery=7400 touch1=1 touch2=0 distance=42"))
            using (App app = new App())
            {
                Ui.WaitUntil(() => app.Text("Sensor1Label") == "Sensor 1 : True" && app.Text("Sensor2Label") == "Sensor 2 : False" && app.Text("Sensor3Label") == "Sensor 3 : 42");
                brick.Set("touch1=0 touch2=1 distance=15");
                Ui.WaitUntil(() => app.Text("Sensor1Label") == "Sensor 1 : False" && app.Text("Sensor2Label") == "Sensor 2 : True" && app.Text("Sensor3Label") == "Sensor 3 : 15");
            }
        }

        [Fact]
        public void DriveForwardAndReverse()
        {
            using (Brick brick = new Brick("battery=7400"))
            using (App app = new App())
            {
                // Hold presses, expects the run lines, releases, then expects the stop lines.
                app.Hold(brick, "DriveFButton", new[] { Run("B", 75, "sync"), Run("C", 75, "sync") }, PairStops("B", "C"));
                app.Hold(brick, "DriveBButton", new[] { Run("B", -75, "sync"), Run("C", -75, "sync") }, PairStops("B", "C"));

                // With A also driving, the motors run one by one under speed regulation. There is
                // no pair, so nothing is reset.
                app.Check("DriveMotorACheckBox", true);
                app.Hold(brick, "DriveFButton", new[] { Run("A", 75, "speed"), Run("B", 75, "speed"), Run("C", 75, "speed") },
                    Brake("A", "speed"), Brake("B", "speed"), Brake("C", "speed"));
            }
        }

        [Fact]
        public void TurnLeftAndRight()
        {
            using (Brick brick = new Brick("battery=7400"))
            using (App app = new App())
            {
                // Turning keeps power 75 and sends the ratio in the sync command: -75 for left, 75
                // for right.
                app.Hold(brick, "DriveLButton", new[] { Run("B", 75, "sync", -75), Run("C", 75, "sync", -75) }, PairStops("B", "C"));
                app.Hold(brick, "DriveRButton", new[] { Run("B", 75, "sync", 75), Run("C", 75, "sync", 75) }, PairStops("B", "C"));
            }
        }

        [Fact]
        public void AuxMotor()
        {
            using (Brick brick = new Brick("battery=7400"))
            using (App app = new App())
            {
                app.Hold(brick, "AuxFButton", new[] { Run("A", 75, "speed") }, Brake("A", "speed"));
                app.Hold(brick, "AuxBButton", new[] { Run("A", -75, "speed") }, Brake("A", "speed"));

                app.Check("DriveMotorACheckBox", true);
                // A is a drive motor now, so the aux buttons only report a status.
                app.Press("AuxFButton");
                Assert.Equal("No aux motor.", app.Form.StatusLabel.Text);
                app.Release("AuxFButton");
                // No lines are expected from the brick for that press.
                brick.Expect();
            }
        }

        [Fact]
        public void HalvePower()
        {
            using (Brick brick = new Brick("battery=7400"))
            using (App app = new App())
            {
                app.Click("DriveHalveButton");
                Assert.Equal("Half drive power.", app.Form.StatusLabel.Text);
                Assert.Equal(System.Drawing.Color.Red, Ui.Find<Button>(app.Form, "DriveHalveButton").BackColor);
                app.Click("AuxHalveButton");
                Assert.Equal("Half aux power.", app.Form.StatusLabel.Text);
                // Halving uses integer division, so 75 / 2 gives 37.
                app.Hold(brick, "DriveFButton", new[] { Run("B", 37, "sync"), Run("C", 37, "sync") }, PairStops("B", "C"));
                app.Hold(brick, "AuxFButton", new[] { Run("A", 37, "speed") }, Brake("A", "speed"));

                // The halve button toggles, so a second click restores 75.
                app.Click("DriveHalveButton");
                app.Hold(brick, "DriveFButton", new[] { Run("B", 75, "sync"), Run("C", 75, "sync") }, PairStops("B", "C"));
            }
        }

        [Fact]
        public void Setup()
        {
            using (Brick brick = new Brick("battery=7400"))
            using (App app = new App())
            {
                // With B alone, C is checked for it.
                app.Check("DriveMotorCCheckBox", false);
                app.Check("ReverseDriveMotorsCheckBox", true);
                app.Check("ReverseAuxMotorCheckBox", true);
                Ui.Find<NumericUpDown>(app.Form, "DriveMotorsPowerBox").Value = 50;
                app.Press("DriveFButton");
                Assert.Contains("Selected Motor C as second drive motor.", app.Statuses);
                Assert.True(Ui.Find<CheckBox>(app.Form, "DriveMotorCCheckBox").Checked);
                // 50 is negated because the drive motors are reversed.
                brick.Expect(Run("B", -50, "sync"), Run("C", -50, "sync"));
                app.Release("DriveFButton");
                brick.Expect(PairStops("B", "C"));
                // Aux power is still 75, negated by its own reverse flag.
                app.Hold(brick, "AuxFButton", new[] { Run("A", -75, "speed") }, Brake("A", "speed"));

                // Reverse ratio gives the pair as C, B: the brick turns the other way.
                app.Check("ReverseRatioCheckBox", true);
                app.Hold(brick, "DriveLButton", new[] { Run("C", -50, "sync", 75), Run("B", -50, "sync", 75) }, PairStops("C", "B"));
            }
        }

        [Fact]
        public void Close()
        {
            using (Brick brick = new Brick("battery=7400"))
            {
                // Dispose is called outside a using block so the statuses can still be read
                // afterwards.
                App app = new App();
                app.Dispose();
                Assert.Equal(new[] { "Disconnecting...", "Disconnected." }, app.Statuses.Skip(app.Statuses.Count - 2));
                // The port closes after Dispose returns, so the test waits for the brick's line.
                Ui.WaitUntil(() => brick.Printed("Port closed."));
            }
        }
    }
}
