/*
 * Tests the rules behind the demo form's jobs: how motor states compare, which motors drive and
 * steer, when motor objects are rebuilt, how sensor errors are shown and how the battery timer
 * behaves. Each test opens a Brick from a setup string and an App. It then acts through controls
 * found by name and checks the commands the brick expects, the status lines, label texts, message
 * boxes or shared GlobalVariables. Run, Brake, PairStops and BatteryTimer come from JobTests
 * through the static import.
 */
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Basic_Control_Demo;
using Xunit;
using static Tests.JobTests;

namespace Tests
{
    /// <summary>The rules and branches that the jobs rest on.</summary>
    public class RuleTests
    {
        [Fact]
        public void MotorStateCompare()
        {
            Assert.True(new MotorState().Compare(new MotorState()));
            Assert.False(new MotorState().Compare(null));
            // Each public field is changed in turn to a non-default value, true for a bool and 1
            // otherwise, so Compare must report every single-field difference on its own.
            foreach (FieldInfo field in typeof(MotorState).GetFields())
            {
                MotorState other = new MotorState();
                field.SetValue(other, field.FieldType == typeof(bool) ? (object)true : 1);
                Assert.False(new MotorState().Compare(other), field.Name + " differs");
            }
        }

        [Fact]
        public void SecondDriveMotorIsChosen()
        {
            using (Brick brick = new Brick("battery=7400"))
            using (App app = new App())
            {
                // A alone gives A and B; C alone and none give B and C (B alone is in the setup job).
                foreach (string[] c in new[]
                {
                    new[] { "A", "Selected Motor B as second drive motor.", "A", "B" },
                    new[] { "C", "Selected Motor B as second drive motor.", "B", "C" },
                    new[] { "", "Selected motors B and C as drive motor.", "B", "C" },
                })
                {
                    // Every box is set on each round, so a box checked in one case does not carry
                    // into the next.
                    foreach (string motor in new[] { "A", "B", "C" })
                    {
                        app.Check("DriveMotor" + motor + "CheckBox", c[0] == motor);
                    }
                    app.Press("DriveFButton");
                    Assert.Contains(c[1], app.Statuses);
                    // Both chosen motors run synced at 75 while the button is held, and on release
                    // they stop as a pair.
                    brick.Expect(Run(c[2], 75, "sync"), Run(c[3], 75, "sync"));
                    app.Release("DriveFButton");
                    brick.Expect(PairStops(c[2], c[3]));
                }
            }
        }

        [Fact]
        public void TurningWithThreeDriveMotorsSlowsOneAndIgnoresSteering()
        {
            using (Brick brick = new Brick("battery=7400"))
            using (App app = new App())
            {
                app.Check("DriveMotorACheckBox", true);
                app.Check("AuxAsSteerCheckBox", true);
                Ui.Find<NumericUpDown>(app.Form, "TurnRatioBox").Value = 40;
                // With ratio 40 the inner motor runs at 75 - 40 = 35, which is C on a left turn
                // and B on a right turn. A is checked as a drive motor, so it runs at full power
                // and is not used to steer even though the aux steer box is checked.
                app.Hold(brick, "DriveLButton", new[] { Run("A", 75, "speed"), Run("B", 75, "speed"), Run("C", 35, "speed") },
                    Brake("A", "speed"), Brake("B", "speed"), Brake("C", "speed"));
                app.Hold(brick, "DriveRButton", new[] { Run("A", 75, "speed"), Run("B", 35, "speed"), Run("C", 75, "speed") },
                    Brake("A", "speed"), Brake("B", "speed"), Brake("C", "speed"));
            }
        }

        [Fact]
        public void AuxSteeringTurnsAndTurnsBack()
        {
            using (Brick brick = new Brick("battery=7400"))
            using (App app = new App())
            {
                app.Check("AuxAsSteerCheckBox", true);
                // Holding the button turns aux motor A by a tacho limit of 375, and releasing it
                // turns A back by the same limit before B and C stop. A right turn uses the
                // opposite signs.
                app.Hold(brick, "DriveLButton", new[] { Run("A", 75, "speed", 0, 375), Run("B", 75, "sync"), Run("C", 75, "sync") },
                    new[] { Run("A", -75, "speed", 0, 375) }.Concat(PairStops("B", "C")).ToArray());
                app.Hold(brick, "DriveRButton", new[] { Run("A", -75, "speed", 0, 375), Run("B", 75, "sync"), Run("C", 75, "sync") },
                    new[] { Run("A", 75, "speed", 0, 375) }.Concat(PairStops("B", "C")).ToArray());

                // Ratio 0 is no steer: the aux motor must not run, as tacho limit 0 is no limit.
                Ui.Find<NumericUpDown>(app.Form, "TurnRatioBox").Value = 0;
                app.Hold(brick, "DriveLButton", new[] { Run("B", 75, "sync"), Run("C", 75, "sync") }, PairStops("B", "C"));
                app.Hold(brick, "DriveRButton", new[] { Run("B", 75, "sync"), Run("C", 75, "sync") }, PairStops("B", "C"));
            }
        }

        [Fact]
        public void MotorsAreRebuiltOnlyWhenTheSetupChanged()
        {
            using (new Brick("battery=7400"))
            using (App app = new App())
            {
                app.Press("DriveFButton");
                app.Release("DriveFButton");
                // These references are kept after the first drive and checked by identity. An
                // unchanged setup must reuse them, and a changed aux power must replace both the
                // motor and the B-C sync pair.
                NKH.MindSqualls.NxtMotor motor = GlobalVariables.TheNxt.MotorB;
                NKH.MindSqualls.NxtMotorSync pair = GlobalVariables.BC;
                app.Press("DriveFButton");
                app.Release("DriveFButton");
                Assert.Same(motor, GlobalVariables.TheNxt.MotorB);
                Assert.Same(pair, GlobalVariables.BC);
                Ui.Find<NumericUpDown>(app.Form, "AuxMotorPowerBox").Value = 50;
                app.Press("DriveFButton");
                app.Release("DriveFButton");
                Assert.NotSame(motor, GlobalVariables.TheNxt.MotorB);
                Assert.NotSame(pair, GlobalVariables.BC);
            }
        }

        [Fact]
        public void SensorWithNoReadingShowsError()
        {
            // touch2=none and distance=none give sensors with no reading, so their labels must
            // show Error. Setting touch1=none later must switch sensor 1 to Error in the same way.
            using (Brick brick = new Brick("battery=7400 touch1=1 touch2=none distance=none"))
            using (App app = new App())
            {
                Ui.WaitUntil(() => app.Text("Sensor1Label") == "Sensor 1 : True" && app.Text("Sensor2Label") == "Sensor 2 : Error" && app.Text("Sensor3Label") == "Sensor 3 : Error");
                brick.Set("touch1=none");
                Ui.WaitUntil(() => app.Text("Sensor1Label") == "Sensor 1 : Error");
            }
        }

        [Fact]
        public void BatteryCheckRepeatsOnTheTimer()
        {
            using (Brick brick = new Brick("battery=7400"))
            using (App app = new App())
            {
                System.Windows.Forms.Timer timer = BatteryTimer(app);
                Assert.Equal(30000, timer.Interval);
                brick.Set("battery=6500");
                // Waiting until the brick logs the new level makes sure the change has taken
                // effect before the tick is raised.
                Ui.WaitUntil(() => brick.Printed("Setting battery = 6500"));
                // OnTick is called through reflection so the check runs at once, without waiting
                // for the interval.
                typeof(System.Windows.Forms.Timer).GetMethod("OnTick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(timer, new object[] { System.EventArgs.Empty });
                Assert.Equal(new[] { "Warning : Your Nxt has low battery level!" }, app.Boxes);
                Assert.Equal("Basic Control Demo - LOW BATTERY!", app.Form.Text);
                // After the low battery warning, the interval goes from 30000 to 60000 ms.
                Assert.Equal(60000, timer.Interval);
            }
        }
    }
}
