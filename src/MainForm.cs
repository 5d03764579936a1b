/*
 * Shows the main window, finds the NXT brick over the serial ports, and reports sensor readings in
 * labels. On load the remote control panel is told about the form, then each port from
 * SerialPort.GetPortNames is tried in order with a freshly configured brick until one connects.
 * After a successful connection the panel is refreshed and a battery timer starts, or the
 * application exits if no port works. The sensor poll callbacks update their labels through
 * SetLabelText, which moves the update onto the UI thread, and closing the form disconnects the
 * brick.
 */
using System;
using System.IO.Ports;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using NKH.MindSqualls;

namespace Basic_Control_Demo
{
    public class MainForm : System.Windows.Forms.Form
    {
        // Required designer variable.
        private System.ComponentModel.Container components = null;
        /// <summary>
        /// Receives DoLoad(this) before any connection attempt and UpdateControls only after a
        /// successful connection.
        /// </summary>
        private Basic_Control_Demo.Remote_Control_Panel TheRemotePanel;
        public System.Windows.Forms.Label StatusLabel;
        private System.Windows.Forms.Label Sensor1Label;
        private System.Windows.Forms.Label Sensor2Label;
        private System.Windows.Forms.Label Sensor3Label;
        /// <summary>
        /// Set from the brick's IsConnected after each port attempt, and it ends the port loop once
        /// true.
        /// </summary>
        public bool Connected = false;

        /// <summary>
        /// Each LastValue is paired with a Set flag. The flag is false until a reading is first
        /// shown, so the first poll always writes the label even when the reading equals the
        /// field's default.
        /// </summary>
        private bool Sensor1LastValue;
        private bool Sensor2LastValue;
        private int Sensor3LastValue;
        private bool Sensor1Set;
        private bool Sensor2Set;
        private bool Sensor3Set;

        public MainForm()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
        }

        /// <summary>
        ///  Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        ///  Required method for Designer support - do not modify
        ///  the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.StatusLabel = new System.Windows.Forms.Label();
            this.Sensor1Label = new System.Windows.Forms.Label();
            this.Sensor2Label = new System.Windows.Forms.Label();
            this.Sensor3Label = new System.Windows.Forms.Label();
            this.TheRemotePanel = new Basic_Control_Demo.Remote_Control_Panel();
            this.SuspendLayout();
            //
            // StatusLabel
            //
            this.StatusLabel.AutoSize = true;
            this.StatusLabel.Location = new System.Drawing.Point(12, 369);
            this.StatusLabel.Name = "StatusLabel";
            this.StatusLabel.Size = new System.Drawing.Size(0, 13);
            this.StatusLabel.TabIndex = 1;
            //
            // Sensor1Label
            //
            this.Sensor1Label.AutoSize = true;
            this.Sensor1Label.ForeColor = System.Drawing.Color.Red;
            this.Sensor1Label.Location = new System.Drawing.Point(3, 396);
            this.Sensor1Label.Name = "Sensor1Label";
            this.Sensor1Label.Size = new System.Drawing.Size(55, 13);
            this.Sensor1Label.TabIndex = 2;
            this.Sensor1Label.Text = "Sensor 1 :";
            //
            // Sensor2Label
            //
            this.Sensor2Label.AutoSize = true;
            this.Sensor2Label.ForeColor = System.Drawing.Color.Red;
            this.Sensor2Label.Location = new System.Drawing.Point(125, 396);
            this.Sensor2Label.Name = "Sensor2Label";
            this.Sensor2Label.Size = new System.Drawing.Size(55, 13);
            this.Sensor2Label.TabIndex = 3;
            this.Sensor2Label.Text = "Sensor 2 :";
            //
            // Sensor3Label
            //
            this.Sensor3Label.AutoSize = true;
            this.Sensor3Label.ForeColor = System.Drawing.Color.Red;
            this.Sensor3Label.Location = new System.Drawing.Point(244, 396);
            this.Sensor3Label.Name = "Sensor3Label";
            this.Sensor3Label.Size = new System.Drawing.Size(55, 13);
            this.Sensor3Label.TabIndex = 4;
            this.Sensor3Label.Text = "Sensor 3 :";
            //
            // TheRemotePanel
            //
            this.TheRemotePanel.Location = new System.Drawing.Point(3, 3);
            this.TheRemotePanel.Name = "TheRemotePanel";
            this.TheRemotePanel.Size = new System.Drawing.Size(425, 363);
            this.TheRemotePanel.TabIndex = 0;
            //
            // MainForm
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(427, 415);
            this.Controls.Add(this.Sensor3Label);
            this.Controls.Add(this.Sensor2Label);
            this.Controls.Add(this.Sensor1Label);
            this.Controls.Add(this.StatusLabel);
            this.Controls.Add(this.TheRemotePanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Name = "MainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Basic Control Demo";
            this.Load += new System.EventHandler(this.Form1_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form1_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        /// <summary>
        /// Created stopped. It is enabled only after a connection succeeds, so ticks never read the
        /// battery of an unconnected brick.
        /// </summary>
        private System.Windows.Forms.Timer BatteryTimer = new System.Windows.Forms.Timer();

        private void Form1_Load(object sender, System.EventArgs e)
        {
            //Alert the Remote_Control_Panel that we have loaded
            this.Controls.Add(TheRemotePanel);
            TheRemotePanel.DoLoad(this);

            //Connect to NXT
            try
            {
                //Setup the power timer
                BatteryTimer.Interval = 30000;
                BatteryTimer.Enabled = false;
                BatteryTimer.Tick += new EventHandler(BatteryTimer_Tick);

                //Open the form first so it looks nice. Then connect to the NXT.
                this.Show();
                StatusLabel.Text = "Loading...";
                // The port loop runs on the UI thread and blocks message processing, so each
                // status change is painted explicitly with Refresh.
                this.Refresh();

                int CurrentPort = 0;
                bool NoMorePorts = false;
                string[] ports = SerialPort.GetPortNames();

                StatusLabel.Text = ports.Length.ToString() + " ports found...";
                this.Refresh();

                // Example: with three ports and the brick on the second, port index 0 fails, index
                // 1 connects and the loop exits with CurrentPort at 2. With zero ports,
                // NoMorePorts is true on the first pass, Connected stays false and the program
                // exits.
                while ((Connected == false) && (NoMorePorts == false))
                {
                    NoMorePorts = CurrentPort >= ports.Length;
                    if (NoMorePorts == false)
                    {
                        // A new brick is built for every port, and its sensors and poll handlers
                        // are attached before Connect is called.
                        GlobalVariables.TheNxt = new NxtBrick(ports[CurrentPort]);
                        GlobalVariables.TheNxt.Sensor1 = new NxtTouchSensor();
                        GlobalVariables.TheNxt.Sensor2 = new NxtTouchSensor();
                        GlobalVariables.TheNxt.Sensor3 = new NxtUltrasonicSensor();
                        GlobalVariables.TheNxt.Sensor4 = new NxtNoSensor();

                        GlobalVariables.TheNxt.Sensor1.OnPolled += new Polled(Sensor1_OnPolled);
                        GlobalVariables.TheNxt.Sensor2.OnPolled += new Polled(Sensor2_OnPolled);
                        GlobalVariables.TheNxt.Sensor3.OnPolled += new Polled(Sensor3_OnPolled);
                        GlobalVariables.TheNxt.Sensor4.OnPolled += new Polled(Sensor4_OnPolled);

                        // The first polls are staggered at 1, 3, 5 and 7 seconds. Each of the
                        // first three handlers drops its interval to 100 ms after its first
                        // successful poll, while sensor 4's empty handler leaves 7000.
                        GlobalVariables.TheNxt.Sensor1.PollInterval = 1000;
                        GlobalVariables.TheNxt.Sensor2.PollInterval = 3000;
                        GlobalVariables.TheNxt.Sensor3.PollInterval = 5000;
                        GlobalVariables.TheNxt.Sensor4.PollInterval = 7000;

                        try
                        {
                            StatusLabel.Text = "Connecting... (Port " + (CurrentPort + 1).ToString() + ")";
                            this.Refresh();
                            // Exceptions from Connect are caught here so the loop moves on to the
                            // next port; IsConnected, read after this block, decides whether to
                            // stop.
                            GlobalVariables.TheNxt.Connect();
                        }
                        catch
                        {
                            StatusLabel.Text = "Connection on Port " + (CurrentPort + 1).ToString() + " failed.";
                            this.Refresh();
                        }

                        Connected = GlobalVariables.TheNxt.IsConnected;
                        CurrentPort++;
                    }
                }

                if (Connected)
                {
                    StatusLabel.Text = "Connected.";
                    this.Refresh();

                    TheRemotePanel.UpdateControls();

                    // A reading below 7000 shows the warning at once, marks the title and
                    // stretches later checks from 30 to 60 seconds.
                    if (GlobalVariables.TheNxt.BatteryLevel < 7000)
                    {
                        MessageBox.Show("Warning : Your Nxt has low battery level!");
                        this.Text = "Basic Control Demo - LOW BATTERY!";
                        BatteryTimer.Interval = 60000;
                    }

                    BatteryTimer.Enabled = true;
                }
                else
                {
                    MessageBox.Show("Could not connect to nxt. Please check your nxt is turned on and bluetooth com ports are setup.");
                    Application.Exit();
                }
            }
            catch (Exception ex)
            {
                // Errors outside the per-port connect are only reported, and the form stays open.
                MessageBox.Show("Error loading: " + ex.Message);
            }
        }

        /// <summary>
        /// While the level stays below 7000, the warning box reappears on every tick, once a minute
        /// after the first low reading.
        /// </summary>
        void BatteryTimer_Tick(object sender, EventArgs e)
        {
            if (GlobalVariables.TheNxt.BatteryLevel < 7000)
            {
                MessageBox.Show("Warning : Your Nxt has low battery level!");
                this.Text = "Basic Control Demo - LOW BATTERY!";
                BatteryTimer.Interval = 60000;
            }
        }

        private void Sensor1_OnPolled(NxtPollable polledItem)
        {
            try
            {
                // Any exception while casting or reading the sensor skips the rest of this block,
                // so the label shows Error and the poll interval is left unchanged.
                NxtTouchSensor TempSensor = (NxtTouchSensor)polledItem;
                bool IsPressed = (bool)TempSensor.IsPressed;

                if ((IsPressed != Sensor1LastValue) || (Sensor1Set == false))
                {
                    Sensor1Set = true;
                    Sensor1LastValue = IsPressed;
                    this.SetLabelText("Sensor 1 : " + IsPressed.ToString(), Sensor1Label);
                }

                // Only the first successful poll sees 1000 and switches to 100 ms. Later polls
                // find 100 and leave it alone.
                if (GlobalVariables.TheNxt.Sensor1.PollInterval == 1000)
                { GlobalVariables.TheNxt.Sensor1.PollInterval = 100; }
            }
            catch { this.SetLabelText("Sensor 1 : Error", Sensor1Label); }
        }

        private void Sensor2_OnPolled(NxtPollable polledItem)
        {
            try
            {
                NxtTouchSensor TempSensor = (NxtTouchSensor)polledItem;
                bool IsPressed = (bool)TempSensor.IsPressed;

                if ((IsPressed != Sensor2LastValue) || (Sensor2Set == false))
                {
                    Sensor2Set = true;
                    Sensor2LastValue = IsPressed;
                    this.SetLabelText("Sensor 2 : " + IsPressed.ToString(), Sensor2Label);
                }

                if (GlobalVariables.TheNxt.Sensor2.PollInterval == 3000)
                { GlobalVariables.TheNxt.Sensor2.PollInterval = 100; }
            }
            catch { this.SetLabelText("Sensor 2 : Error", Sensor2Label); }
        }

        private void Sensor3_OnPolled(NxtPollable polledItem)
        {
            try
            {
                NxtUltrasonicSensor TempSensor = (NxtUltrasonicSensor)polledItem;
                // DistanceCm is nullable.
                int? Distance = TempSensor.DistanceCm;
                // After the first distance is shown, the label is updated only for a non-null
                // distance that differs from the last one shown.
                if ((Distance.HasValue && Distance != Sensor3LastValue) || (Sensor3Set == false))
                {
                    // When the first reading is null this cast throws, so the catch shows Error
                    // and Sensor3Set stays false until a distance arrives.
                    Sensor3LastValue = (int)Distance;
                    Sensor3Set = true;
                    this.SetLabelText("Sensor 3 : " + Distance.ToString(), Sensor3Label);
                }

                if (GlobalVariables.TheNxt.Sensor3.PollInterval == 5000)
                { GlobalVariables.TheNxt.Sensor3.PollInterval = 100; }
            }
            catch { this.SetLabelText("Sensor 3 : Error", Sensor3Label); }
        }

        /// <summary>
        /// Sensor 4 is an NxtNoSensor, and its polls are ignored.
        /// </summary>
        private void Sensor4_OnPolled(NxtPollable polledItem) { }

        delegate void SetLabelTextDelegate(string TheText, Label TheLabel);

        // This method is called from multiple threads
        // The SetLabelText will invoke on the thread that created (owns) the UI
        private void SetLabelText(string Text, Label TheLabel)
        {
            if (TheLabel.InvokeRequired)
            {
                // We're not in the UI thread, so we need to do a delegate invoke
                SetLabelTextDelegate d = new SetLabelTextDelegate(SetLabelText);
                // Invoke waits until the UI thread has run the delegate, which calls this method
                // again, where InvokeRequired is false and the text is set directly.
                TheLabel.Invoke(d, new object[] { Text, TheLabel });
            }
            else
            {
                // We're in the UI thread; we can just update the content normally.
                TheLabel.Text = Text;
            }
        }

        /// <summary>
        /// Runs on the UI thread, so each status text is shown with Refresh before and after the
        /// blocking Disconnect. The null check covers a close before any port was tried.
        /// </summary>
        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            StatusLabel.Text = "Disconnecting...";
            this.Refresh();

            //Disconnect
            if (GlobalVariables.TheNxt != null)
            {
                GlobalVariables.TheNxt.Disconnect();
            }

            StatusLabel.Text = "Disconnected.";
            this.Refresh();
        }
    }
}
