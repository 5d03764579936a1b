/*
 * Drives the three motors of GlobalVariables.TheNxt from buttons that act only while held down.
 * Setup controls are not read when they change. Instead, each read of CurrentState while no button
 * is held runs SetUp. SetUp copies the checkboxes and number boxes into one shared MotorState and,
 * when that differs from the previous snapshot, builds new motor and synchronized-pair objects in
 * GlobalVariables. A press takes that snapshot, sets Running so later reads skip SetUp, and starts
 * the motors; the release brakes them and clears Running. DoLoad must run before any button
 * handler, because every handler writes status text through the form it stores.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Basic_Control_Demo
{
    /// <summary>
    /// Two checked drive motors form a synchronized pair and the third becomes the auxiliary motor,
    /// which can also steer; with all three checked, all three drive and there is no aux motor.
    /// </summary>
    public class Remote_Control_Panel : UserControl
    {
        public Remote_Control_Panel()
        {
            InitializeComponent();
        }

        #region Designer

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.GroupBox SetupGroupBox;
        private System.Windows.Forms.CheckBox DriveMotorCCheckBox;
        private System.Windows.Forms.CheckBox DriveMotorBCheckBox;
        private System.Windows.Forms.CheckBox DriveMotorACheckBox;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.NumericUpDown TurnRatioBox;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.CheckBox ReverseRatioCheckBox;
        private System.Windows.Forms.CheckBox AuxAsSteerCheckBox;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.NumericUpDown DriveMotorsPowerBox;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.NumericUpDown AuxMotorPowerBox;
        private System.Windows.Forms.CheckBox ReverseAuxMotorCheckBox;
        private System.Windows.Forms.CheckBox ReverseDriveMotorsCheckBox;
        private System.Windows.Forms.GroupBox RunGroupBox;
        private System.Windows.Forms.Button DriveRButton;
        private System.Windows.Forms.Button DriveLButton;
        private System.Windows.Forms.Button DriveBButton;
        private System.Windows.Forms.Button DriveFButton;
        private System.Windows.Forms.Button AuxFButton;
        private System.Windows.Forms.Button AuxHalveButton;
        private System.Windows.Forms.Button AuxBButton;
        private System.Windows.Forms.Button DriveHalveButton;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label label6;

        /// <summary>
        /// Disposes the designer container only when disposing is true and the container exists,
        /// then lets the base control release its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The three number boxes start at 75 within the default 0 to 100 range, and the turn ratio
        /// steps by 10. Motors B and C start checked, so the first SetUp finds the BC pair. Only
        /// Run buttons get handlers here: MouseDown and MouseUp on the six movement buttons, so
        /// motors run only while a button is held, and Click on the two halve toggles. Setup
        /// controls get no handlers; SetUp reads them later.
        /// </summary>
        private void InitializeComponent()
        {
            this.SetupGroupBox = new System.Windows.Forms.GroupBox();
            this.ReverseAuxMotorCheckBox = new System.Windows.Forms.CheckBox();
            this.ReverseDriveMotorsCheckBox = new System.Windows.Forms.CheckBox();
            this.AuxMotorPowerBox = new System.Windows.Forms.NumericUpDown();
            this.label5 = new System.Windows.Forms.Label();
            this.DriveMotorsPowerBox = new System.Windows.Forms.NumericUpDown();
            this.label4 = new System.Windows.Forms.Label();
            this.AuxAsSteerCheckBox = new System.Windows.Forms.CheckBox();
            this.label3 = new System.Windows.Forms.Label();
            this.ReverseRatioCheckBox = new System.Windows.Forms.CheckBox();
            this.TurnRatioBox = new System.Windows.Forms.NumericUpDown();
            this.label2 = new System.Windows.Forms.Label();
            this.DriveMotorCCheckBox = new System.Windows.Forms.CheckBox();
            this.label1 = new System.Windows.Forms.Label();
            this.DriveMotorBCheckBox = new System.Windows.Forms.CheckBox();
            this.DriveMotorACheckBox = new System.Windows.Forms.CheckBox();
            this.RunGroupBox = new System.Windows.Forms.GroupBox();
            this.AuxHalveButton = new System.Windows.Forms.Button();
            this.AuxBButton = new System.Windows.Forms.Button();
            this.AuxFButton = new System.Windows.Forms.Button();
            this.DriveHalveButton = new System.Windows.Forms.Button();
            this.DriveRButton = new System.Windows.Forms.Button();
            this.DriveLButton = new System.Windows.Forms.Button();
            this.DriveBButton = new System.Windows.Forms.Button();
            this.DriveFButton = new System.Windows.Forms.Button();
            this.label6 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.SetupGroupBox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.AuxMotorPowerBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.DriveMotorsPowerBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.TurnRatioBox)).BeginInit();
            this.RunGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // SetupGroupBox
            // 
            this.SetupGroupBox.Controls.Add(this.label8);
            this.SetupGroupBox.Controls.Add(this.ReverseAuxMotorCheckBox);
            this.SetupGroupBox.Controls.Add(this.ReverseDriveMotorsCheckBox);
            this.SetupGroupBox.Controls.Add(this.AuxMotorPowerBox);
            this.SetupGroupBox.Controls.Add(this.label5);
            this.SetupGroupBox.Controls.Add(this.DriveMotorsPowerBox);
            this.SetupGroupBox.Controls.Add(this.label4);
            this.SetupGroupBox.Controls.Add(this.AuxAsSteerCheckBox);
            this.SetupGroupBox.Controls.Add(this.label3);
            this.SetupGroupBox.Controls.Add(this.ReverseRatioCheckBox);
            this.SetupGroupBox.Controls.Add(this.TurnRatioBox);
            this.SetupGroupBox.Controls.Add(this.label2);
            this.SetupGroupBox.Controls.Add(this.DriveMotorCCheckBox);
            this.SetupGroupBox.Controls.Add(this.label1);
            this.SetupGroupBox.Controls.Add(this.DriveMotorBCheckBox);
            this.SetupGroupBox.Controls.Add(this.DriveMotorACheckBox);
            this.SetupGroupBox.Location = new System.Drawing.Point(0, 0);
            this.SetupGroupBox.Name = "SetupGroupBox";
            this.SetupGroupBox.Size = new System.Drawing.Size(419, 202);
            this.SetupGroupBox.TabIndex = 0;
            this.SetupGroupBox.TabStop = false;
            this.SetupGroupBox.Text = "Setup";
            // 
            // ReverseAuxMotorCheckBox
            // 
            this.ReverseAuxMotorCheckBox.AutoSize = true;
            this.ReverseAuxMotorCheckBox.Location = new System.Drawing.Point(277, 102);
            this.ReverseAuxMotorCheckBox.Name = "ReverseAuxMotorCheckBox";
            this.ReverseAuxMotorCheckBox.Size = new System.Drawing.Size(95, 17);
            this.ReverseAuxMotorCheckBox.TabIndex = 13;
            this.ReverseAuxMotorCheckBox.Text = "Reverse motor";
            this.ReverseAuxMotorCheckBox.UseVisualStyleBackColor = true;
            // 
            // ReverseDriveMotorsCheckBox
            // 
            this.ReverseDriveMotorsCheckBox.AutoSize = true;
            this.ReverseDriveMotorsCheckBox.Location = new System.Drawing.Point(37, 169);
            this.ReverseDriveMotorsCheckBox.Name = "ReverseDriveMotorsCheckBox";
            this.ReverseDriveMotorsCheckBox.Size = new System.Drawing.Size(100, 17);
            this.ReverseDriveMotorsCheckBox.TabIndex = 12;
            this.ReverseDriveMotorsCheckBox.Text = "Reverse motors";
            this.ReverseDriveMotorsCheckBox.UseVisualStyleBackColor = true;
            // 
            // AuxMotorPowerBox
            // 
            this.AuxMotorPowerBox.Location = new System.Drawing.Point(277, 76);
            this.AuxMotorPowerBox.Name = "AuxMotorPowerBox";
            this.AuxMotorPowerBox.Size = new System.Drawing.Size(60, 20);
            this.AuxMotorPowerBox.TabIndex = 11;
            this.AuxMotorPowerBox.Value = new decimal(new int[] { 75, 0, 0, 0 });
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(274, 60);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(43, 13);
            this.label5.TabIndex = 10;
            this.label5.Text = "Power :";
            // 
            // DriveMotorsPowerBox
            // 
            this.DriveMotorsPowerBox.Location = new System.Drawing.Point(37, 143);
            this.DriveMotorsPowerBox.Name = "DriveMotorsPowerBox";
            this.DriveMotorsPowerBox.Size = new System.Drawing.Size(60, 20);
            this.DriveMotorsPowerBox.TabIndex = 9;
            this.DriveMotorsPowerBox.Value = new decimal(new int[] { 75, 0, 0, 0 });
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(34, 127);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(43, 13);
            this.label4.TabIndex = 8;
            this.label4.Text = "Power :";
            // 
            // AuxAsSteerCheckBox
            // 
            this.AuxAsSteerCheckBox.AutoSize = true;
            this.AuxAsSteerCheckBox.Location = new System.Drawing.Point(277, 40);
            this.AuxAsSteerCheckBox.Name = "AuxAsSteerCheckBox";
            this.AuxAsSteerCheckBox.Size = new System.Drawing.Size(99, 17);
            this.AuxAsSteerCheckBox.TabIndex = 7;
            this.AuxAsSteerCheckBox.Text = "Use as steering";
            this.AuxAsSteerCheckBox.UseVisualStyleBackColor = true;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(274, 24);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(64, 13);
            this.label3.TabIndex = 6;
            this.label3.Text = "Aux. Motor :";
            // 
            // ReverseRatioCheckBox
            // 
            this.ReverseRatioCheckBox.AutoSize = true;
            this.ReverseRatioCheckBox.Location = new System.Drawing.Point(149, 66);
            this.ReverseRatioCheckBox.Name = "ReverseRatioCheckBox";
            this.ReverseRatioCheckBox.Size = new System.Drawing.Size(89, 17);
            this.ReverseRatioCheckBox.TabIndex = 5;
            this.ReverseRatioCheckBox.Text = "Reverse ratio";
            this.ReverseRatioCheckBox.UseVisualStyleBackColor = true;
            // 
            // TurnRatioBox
            // 
            this.TurnRatioBox.Increment = new decimal(new int[] { 10, 0, 0, 0 });
            this.TurnRatioBox.Location = new System.Drawing.Point(149, 40);
            this.TurnRatioBox.Name = "TurnRatioBox";
            this.TurnRatioBox.Size = new System.Drawing.Size(60, 20);
            this.TurnRatioBox.TabIndex = 4;
            this.TurnRatioBox.Value = new decimal(new int[] { 75, 0, 0, 0 });
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(146, 24);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(63, 13);
            this.label2.TabIndex = 3;
            this.label2.Text = "Turn Ratio :";
            // 
            // DriveMotorCCheckBox
            // 
            this.DriveMotorCCheckBox.AutoSize = true;
            this.DriveMotorCCheckBox.Checked = true;
            this.DriveMotorCCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.DriveMotorCCheckBox.Location = new System.Drawing.Point(37, 88);
            this.DriveMotorCCheckBox.Name = "DriveMotorCCheckBox";
            this.DriveMotorCCheckBox.Size = new System.Drawing.Size(63, 17);
            this.DriveMotorCCheckBox.TabIndex = 2;
            this.DriveMotorCCheckBox.Text = "Motor C";
            this.DriveMotorCCheckBox.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(16, 24);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(73, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Drive Motors :";
            // 
            // DriveMotorBCheckBox
            // 
            this.DriveMotorBCheckBox.AutoSize = true;
            this.DriveMotorBCheckBox.Checked = true;
            this.DriveMotorBCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.DriveMotorBCheckBox.Location = new System.Drawing.Point(37, 64);
            this.DriveMotorBCheckBox.Name = "DriveMotorBCheckBox";
            this.DriveMotorBCheckBox.Size = new System.Drawing.Size(63, 17);
            this.DriveMotorBCheckBox.TabIndex = 1;
            this.DriveMotorBCheckBox.Text = "Motor B";
            this.DriveMotorBCheckBox.UseVisualStyleBackColor = true;
            // 
            // DriveMotorACheckBox
            // 
            this.DriveMotorACheckBox.AutoSize = true;
            this.DriveMotorACheckBox.Location = new System.Drawing.Point(37, 40);
            this.DriveMotorACheckBox.Name = "DriveMotorACheckBox";
            this.DriveMotorACheckBox.Size = new System.Drawing.Size(63, 17);
            this.DriveMotorACheckBox.TabIndex = 0;
            this.DriveMotorACheckBox.Text = "Motor A";
            this.DriveMotorACheckBox.UseVisualStyleBackColor = true;
            // 
            // RunGroupBox
            // 
            this.RunGroupBox.Controls.Add(this.label7);
            this.RunGroupBox.Controls.Add(this.label6);
            this.RunGroupBox.Controls.Add(this.AuxHalveButton);
            this.RunGroupBox.Controls.Add(this.DriveHalveButton);
            this.RunGroupBox.Controls.Add(this.AuxBButton);
            this.RunGroupBox.Controls.Add(this.AuxFButton);
            this.RunGroupBox.Controls.Add(this.DriveRButton);
            this.RunGroupBox.Controls.Add(this.DriveLButton);
            this.RunGroupBox.Controls.Add(this.DriveFButton);
            this.RunGroupBox.Controls.Add(this.DriveBButton);
            this.RunGroupBox.Location = new System.Drawing.Point(3, 208);
            this.RunGroupBox.Name = "RunGroupBox";
            this.RunGroupBox.Size = new System.Drawing.Size(416, 155);
            this.RunGroupBox.TabIndex = 1;
            this.RunGroupBox.TabStop = false;
            this.RunGroupBox.Text = "Run";
            // 
            // AuxHalveButton
            // 
            this.AuxHalveButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.AuxHalveButton.Location = new System.Drawing.Point(260, 61);
            this.AuxHalveButton.Name = "AuxHalveButton";
            this.AuxHalveButton.Size = new System.Drawing.Size(104, 23);
            this.AuxHalveButton.TabIndex = 2;
            this.AuxHalveButton.Text = "Halve Power";
            this.AuxHalveButton.UseVisualStyleBackColor = true;
            this.AuxHalveButton.Click += new System.EventHandler(this.AuxHalveButton_Click);
            // 
            // AuxBButton
            // 
            this.AuxBButton.Location = new System.Drawing.Point(328, 32);
            this.AuxBButton.Name = "AuxBButton";
            this.AuxBButton.Size = new System.Drawing.Size(75, 23);
            this.AuxBButton.TabIndex = 1;
            this.AuxBButton.Text = "Reverse";
            this.AuxBButton.UseVisualStyleBackColor = true;
            this.AuxBButton.MouseDown += new System.Windows.Forms.MouseEventHandler(this.AuxBButton_MouseDown);
            this.AuxBButton.MouseUp += new System.Windows.Forms.MouseEventHandler(this.AuxBButton_MouseUp);
            // 
            // AuxFButton
            // 
            this.AuxFButton.Location = new System.Drawing.Point(216, 32);
            this.AuxFButton.Name = "AuxFButton";
            this.AuxFButton.Size = new System.Drawing.Size(75, 23);
            this.AuxFButton.TabIndex = 0;
            this.AuxFButton.Text = "Forward";
            this.AuxFButton.UseVisualStyleBackColor = true;
            this.AuxFButton.MouseDown += new System.Windows.Forms.MouseEventHandler(this.AuxFButton_MouseDown);
            this.AuxFButton.MouseUp += new System.Windows.Forms.MouseEventHandler(this.AuxFButton_MouseUp);
            // 
            // DriveHalveButton
            // 
            this.DriveHalveButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.DriveHalveButton.Location = new System.Drawing.Point(59, 119);
            this.DriveHalveButton.Name = "DriveHalveButton";
            this.DriveHalveButton.Size = new System.Drawing.Size(104, 23);
            this.DriveHalveButton.TabIndex = 3;
            this.DriveHalveButton.Text = "Halve Power";
            this.DriveHalveButton.UseVisualStyleBackColor = true;
            this.DriveHalveButton.Click += new System.EventHandler(this.DriveHalveButton_Click);
            // 
            // DriveRButton
            // 
            this.DriveRButton.Location = new System.Drawing.Point(131, 61);
            this.DriveRButton.Name = "DriveRButton";
            this.DriveRButton.Size = new System.Drawing.Size(75, 23);
            this.DriveRButton.TabIndex = 3;
            this.DriveRButton.Text = "Right";
            this.DriveRButton.UseVisualStyleBackColor = true;
            this.DriveRButton.MouseDown += new System.Windows.Forms.MouseEventHandler(this.DriveRButton_MouseDown);
            this.DriveRButton.MouseUp += new System.Windows.Forms.MouseEventHandler(this.DriveRButton_MouseUp);
            // 
            // DriveLButton
            // 
            this.DriveLButton.Location = new System.Drawing.Point(12, 61);
            this.DriveLButton.Name = "DriveLButton";
            this.DriveLButton.Size = new System.Drawing.Size(75, 23);
            this.DriveLButton.TabIndex = 2;
            this.DriveLButton.Text = "Left";
            this.DriveLButton.UseVisualStyleBackColor = true;
            this.DriveLButton.MouseDown += new System.Windows.Forms.MouseEventHandler(this.DriveLButton_MouseDown);
            this.DriveLButton.MouseUp += new System.Windows.Forms.MouseEventHandler(this.DriveLButton_MouseUp);
            // 
            // DriveBButton
            // 
            this.DriveBButton.Location = new System.Drawing.Point(72, 90);
            this.DriveBButton.Name = "DriveBButton";
            this.DriveBButton.Size = new System.Drawing.Size(75, 23);
            this.DriveBButton.TabIndex = 1;
            this.DriveBButton.Text = "Reverse";
            this.DriveBButton.UseVisualStyleBackColor = true;
            this.DriveBButton.MouseDown += new System.Windows.Forms.MouseEventHandler(this.DriveBButton_MouseDown);
            this.DriveBButton.MouseUp += new System.Windows.Forms.MouseEventHandler(this.DriveBButton_MouseUp);
            // 
            // DriveFButton
            // 
            this.DriveFButton.Location = new System.Drawing.Point(72, 32);
            this.DriveFButton.Name = "DriveFButton";
            this.DriveFButton.Size = new System.Drawing.Size(75, 23);
            this.DriveFButton.TabIndex = 0;
            this.DriveFButton.Text = "Forward";
            this.DriveFButton.UseVisualStyleBackColor = true;
            this.DriveFButton.MouseDown += new System.Windows.Forms.MouseEventHandler(this.DriveFButton_MouseDown);
            this.DriveFButton.MouseUp += new System.Windows.Forms.MouseEventHandler(this.DriveFButton_MouseUp);
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(93, 66);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(32, 13);
            this.label6.TabIndex = 4;
            this.label6.Text = "Drive";
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(297, 37);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(25, 13);
            this.label7.TabIndex = 5;
            this.label7.Text = "Aux";
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(27, 108);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(73, 13);
            this.label8.TabIndex = 14;
            this.label8.Text = "(Select 2 or 3)";
            // 
            // Remote_Control_Panel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.RunGroupBox);
            this.Controls.Add(this.SetupGroupBox);
            this.Name = "Remote_Control_Panel";
            this.Size = new System.Drawing.Size(423, 365);
            this.SetupGroupBox.ResumeLayout(false);
            this.SetupGroupBox.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.AuxMotorPowerBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.DriveMotorsPowerBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.TurnRatioBox)).EndInit();
            this.RunGroupBox.ResumeLayout(false);
            this.RunGroupBox.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion

        #region Declarations

        /// <summary>
        /// Set by DoLoad; SetUp and every handler write status through it, so a press before DoLoad
        /// would hit a null reference.
        /// </summary>
        private MainForm TheForm;

        /// <summary>
        /// SetUp writes into this field directly rather than through CurrentState, because the
        /// property getter itself calls SetUp and would recurse.
        /// </summary>
        private MotorState currentState = new MotorState();
        /// <summary>
        /// Reading this property has a side effect: while Running is false, each read reruns SetUp,
        /// which rereads every Setup control and may rebuild motor objects. While a button is held,
        /// reads return the settings taken at press time.
        /// </summary>
        private MotorState CurrentState {
            get {
                if (!Running) {
                    SetUp();
                }
                return currentState;
            }
            set {
                currentState = value;
            }
        }

        /// <summary>
        /// Copy of the settings from the last SetUp, compared with currentState to decide whether
        /// new motor objects are needed; null until the first SetUp.
        /// </summary>
        private MotorState LastState;

        /// <summary>
        /// Toggled by the halve buttons. When set, power is integer-divided by two at each run
        /// call, so 75 becomes 37.
        /// </summary>
        public bool AuxHalf;
        public bool DriveHalf;

        /// <summary>
        /// Set by each press handler after it has taken its state, and cleared by each release
        /// handler; it only decides whether CurrentState reruns SetUp.
        /// </summary>
        public bool Running;

        #endregion

        #region Main Thread

        /// <summary>
        /// Stores the host form, then enables or disables both groups according to the connection
        /// through UpdateControls.
        /// </summary>
        public void DoLoad(MainForm AForm)
        {
            TheForm = AForm;
            TheForm.StatusLabel.Text = "Loading control panel...";
            TheForm.Refresh();

            UpdateControls();
        }

        /// <summary>
        /// Only the flag and the button colour change; no motor call is made, so a motor already
        /// running keeps its power until the next press.
        /// </summary>
        private void DriveHalveButton_Click(object sender, EventArgs e)
        {
            DriveHalf = !DriveHalf;
            DriveHalveButton.BackColor = DriveHalf ? Color.Red : Color.Transparent;
            TheForm.StatusLabel.Text = DriveHalf ? "Half drive power." : "Full drive power.";
            TheForm.Refresh();
        }

        private void AuxHalveButton_Click(object sender, EventArgs e)
        {
            AuxHalf = !AuxHalf;
            AuxHalveButton.BackColor = AuxHalf ? Color.Red : Color.Transparent;
            TheForm.StatusLabel.Text = AuxHalf ? "Half aux power." : "Full aux power.";
            TheForm.Refresh();
        }

        #region Buttons

        /// <summary>
        /// CurrentState is read before Running is set, so SetUp runs once for this press and the
        /// later reads inside MotorPair and AuxMotor reuse its result. When all three motors drive
        /// there is no pair: A and B run at drive power and C at drive power minus TurnRatio. With
        /// power 75 and ratio 75, C gets 0 and stops; with DriveHalf it gets 37 − 75 = −38 and
        /// turns backward. Otherwise the pair runs with −TurnRatio as its turn argument.
        /// </summary>
        private void DriveLButton_MouseDown(object sender, MouseEventArgs e)
        {
            MotorState state = CurrentState;
            Running = true;

            TheForm.StatusLabel.Text = "Turning left.";
            TheForm.Refresh();

            if (!state.AuxIsSteering) {
                if (MotorPair == null) {
                    GlobalVariables.TheNxt.MotorA.Run((sbyte)(DriveHalf ? (state.DrivePower / 2) : state.DrivePower), 0);
                    GlobalVariables.TheNxt.MotorB.Run((sbyte)(DriveHalf ? (state.DrivePower / 2) : state.DrivePower), 0);
                    GlobalVariables.TheNxt.MotorC.Run((sbyte)((DriveHalf ? (state.DrivePower / 2) : state.DrivePower) - state.TurnRatio), 0);
                }
                else {
                    MotorPair.Run((sbyte)(DriveHalf ? (state.DrivePower / 2) : state.DrivePower), 0, (sbyte)-state.TurnRatio);
                }
            }
            else {
                // The steering motor runs for a limited tacho count of 5 × TurnRatio, so ratio 75
                // gives 375. Left and right use opposite power signs. Ratio 0 means no steer, and
                // is skipped because a tacho limit of 0 would mean run without limit.
                if (state.TurnRatio != 0)
                    AuxMotor.Run((sbyte)(AuxHalf ? (state.AuxPower / 2) : state.AuxPower), (uint)(5 * state.TurnRatio)); 
                // The drive pair runs straight with turn 0, since the aux motor does the steering.
                MotorPair.Run((sbyte)(DriveHalf ? (state.DrivePower / 2) : state.DrivePower), 0, 0);
            }
        }

        /// <summary>
        /// Every run call uses tacho limit 0, so the motors keep going until the release handler
        /// brakes them. With no pair, all three motors get the same power; otherwise the pair gets
        /// that power with turn 0.
        /// </summary>
        private void DriveFButton_MouseDown(object sender, MouseEventArgs e)
        {
            MotorState state = CurrentState;
            Running = true;

            TheForm.StatusLabel.Text = "Driving forward.";
            TheForm.Refresh();

            if (MotorPair == null) {
                GlobalVariables.TheNxt.MotorA.Run((sbyte)(DriveHalf ? (state.DrivePower / 2) : state.DrivePower), 0);
                GlobalVariables.TheNxt.MotorB.Run((sbyte)(DriveHalf ? (state.DrivePower / 2) : state.DrivePower), 0);
                GlobalVariables.TheNxt.MotorC.Run((sbyte)(DriveHalf ? (state.DrivePower / 2) : state.DrivePower), 0);
            }
            else {
                MotorPair.Run((sbyte)(DriveHalf ? (state.DrivePower / 2) : state.DrivePower), 0, 0);
            }
        }

        /// <summary>
        /// Mirror of the left turn. Here motor B takes drive power minus TurnRatio, the pair gets
        /// +TurnRatio, and the steering aux motor gets negated power so it turns the other way.
        /// </summary>
        private void DriveRButton_MouseDown(object sender, MouseEventArgs e)
        {
            MotorState state = CurrentState;
            Running = true;

            TheForm.StatusLabel.Text = "Turning right.";
            TheForm.Refresh();

            if (!state.AuxIsSteering) {
                if (MotorPair == null) {
                    GlobalVariables.TheNxt.MotorA.Run((sbyte)(DriveHalf ? (state.DrivePower / 2) : state.DrivePower), 0);
                    GlobalVariables.TheNxt.MotorB.Run((sbyte)((DriveHalf ? (state.DrivePower / 2) : state.DrivePower) - state.TurnRatio), 0);
                    GlobalVariables.TheNxt.MotorC.Run((sbyte)(DriveHalf ? (state.DrivePower / 2) : state.DrivePower), 0);
                }
                else {
                    MotorPair.Run((sbyte)(DriveHalf ? (state.DrivePower / 2) : state.DrivePower), 0, (sbyte)state.TurnRatio);
                }
            }
            else {
                if (state.TurnRatio != 0)
                    AuxMotor.Run((sbyte)-(AuxHalf ? (state.AuxPower / 2) : state.AuxPower), (uint)(5 * state.TurnRatio));
                MotorPair.Run((sbyte)(DriveHalf ? (state.DrivePower / 2) : state.DrivePower), 0, 0);
            }
        }

        /// <summary>
        /// Same as driving forward with the power negated; at half power, 37 becomes −37.
        /// </summary>
        private void DriveBButton_MouseDown(object sender, MouseEventArgs e)
        {
            MotorState state = CurrentState;
            Running = true;

            TheForm.StatusLabel.Text = "Driving backward.";
            TheForm.Refresh();

            if (MotorPair == null) {
                GlobalVariables.TheNxt.MotorA.Run((sbyte)-(DriveHalf ? (state.DrivePower / 2) : state.DrivePower), 0);
                GlobalVariables.TheNxt.MotorB.Run((sbyte)-(DriveHalf ? (state.DrivePower / 2) : state.DrivePower), 0);
                GlobalVariables.TheNxt.MotorC.Run((sbyte)-(DriveHalf ? (state.DrivePower / 2) : state.DrivePower), 0);
            }
            else {
                MotorPair.Run((sbyte)-(DriveHalf ? (state.DrivePower / 2) : state.DrivePower), 0, 0);
            }
        }

        /// <summary>
        /// When all three motors drive, AuxMotor would return null, so this handler only reports
        /// that there is no aux motor. It still sets Running, which the release handler clears.
        /// </summary>
        private void AuxFButton_MouseDown(object sender, MouseEventArgs e)
        {
            MotorState state = CurrentState;
            Running = true;

            if (!state.AllDriveMotors) {
                TheForm.StatusLabel.Text = "Running aux forward.";
                TheForm.Refresh();
                
                AuxMotor.Run((sbyte)(AuxHalf ? (state.AuxPower / 2) : state.AuxPower), 0);
            }
            else {
                TheForm.StatusLabel.Text = "No aux motor.";
                TheForm.Refresh();
            }
        }

        /// <summary>
        /// Same as aux forward with the power negated and no tacho limit.
        /// </summary>
        private void AuxBButton_MouseDown(object sender, MouseEventArgs e)
        {
            MotorState state = CurrentState;
            Running = true;

            if (!state.AllDriveMotors) {
                TheForm.StatusLabel.Text = "Running aux backward.";
                TheForm.Refresh();
                AuxMotor.Run((sbyte)-(AuxHalf ? (state.AuxPower / 2) : state.AuxPower), 0);
            }
            else {
                TheForm.StatusLabel.Text = "No aux motor.";
                TheForm.Refresh();
            }
        }

        /// <summary>
        /// The reads of CurrentState here happen while Running is still true, so they return the
        /// press-time settings without rerunning SetUp. In steering mode the aux motor runs the
        /// same 5 × TurnRatio count with the opposite sign from the press, which runs it back over
        /// the same count. The pair is then braked and its position reset. Running is cleared last
        /// so every read above sees the press-time state.
        /// </summary>
        private void DriveLButton_MouseUp(object sender, MouseEventArgs e)
        {
            TheForm.StatusLabel.Text = "Stopping.";
            TheForm.Refresh();

            if (!CurrentState.AuxIsSteering) {
                if (MotorPair == null) {
                    GlobalVariables.TheNxt.MotorA.Brake();
                    GlobalVariables.TheNxt.MotorB.Brake();
                    GlobalVariables.TheNxt.MotorC.Brake();
                }
                else {
                    MotorPair.Brake();
                    MotorPair.ResetMotorPosition(true);
                }
            }
            else {
                if (CurrentState.TurnRatio != 0)
                    AuxMotor.Run((sbyte)-(AuxHalf ? (CurrentState.AuxPower / 2) : CurrentState.AuxPower), (uint)(5 * CurrentState.TurnRatio));
                MotorPair.Brake();
                MotorPair.ResetMotorPosition(true);
            }

            Running = false;
        }

        /// <summary>
        /// Stop path shared by forward and reverse: three separate brakes when there is no pair,
        /// otherwise brake the pair and reset its position.
        /// </summary>
        private void DriveFButton_MouseUp(object sender, MouseEventArgs e)
        {
            TheForm.StatusLabel.Text = "Stopping.";
            TheForm.Refresh();

            if (MotorPair == null) {
                GlobalVariables.TheNxt.MotorA.Brake();
                GlobalVariables.TheNxt.MotorB.Brake();
                GlobalVariables.TheNxt.MotorC.Brake();
            }
            else {
                MotorPair.Brake();
                MotorPair.ResetMotorPosition(true);
            }

            Running = false;
        }

        /// <summary>
        /// Release for a right turn. The aux return run uses positive power, the opposite of the
        /// negative power used on the press.
        /// </summary>
        private void DriveRButton_MouseUp(object sender, MouseEventArgs e)
        {
            TheForm.StatusLabel.Text = "Stopping.";
            TheForm.Refresh();

            if (!CurrentState.AuxIsSteering) {
                if (MotorPair == null) {
                    GlobalVariables.TheNxt.MotorA.Brake();
                    GlobalVariables.TheNxt.MotorB.Brake();
                    GlobalVariables.TheNxt.MotorC.Brake();
                }
                else {
                    MotorPair.Brake();
                    MotorPair.ResetMotorPosition(true);
                }
            }
            else {
                if (CurrentState.TurnRatio != 0)
                    AuxMotor.Run((sbyte)(AuxHalf ? (CurrentState.AuxPower / 2) : CurrentState.AuxPower), (uint)(5 * CurrentState.TurnRatio));
                MotorPair.Brake();
                MotorPair.ResetMotorPosition(true);
            }

            Running = false;
        }

        /// <summary>
        /// Same stop as the forward release.
        /// </summary>
        private void DriveBButton_MouseUp(object sender, MouseEventArgs e)
        {
            TheForm.StatusLabel.Text = "Stopping.";
            TheForm.Refresh();

            if (MotorPair == null) {
                GlobalVariables.TheNxt.MotorA.Brake();
                GlobalVariables.TheNxt.MotorB.Brake();
                GlobalVariables.TheNxt.MotorC.Brake();
            }
            else {
                MotorPair.Brake();
                MotorPair.ResetMotorPosition(true);
            }

            Running = false;
        }

        /// <summary>
        /// Brakes the aux motor only when one exists; Running is cleared in both branches.
        /// </summary>
        private void AuxFButton_MouseUp(object sender, MouseEventArgs e)
        {
            if (!CurrentState.AllDriveMotors) {
                TheForm.StatusLabel.Text = "Stopping.";
                TheForm.Refresh();
                AuxMotor.Brake();
            }
            else {
                TheForm.StatusLabel.Text = "No aux motor.";
                TheForm.Refresh();
            }

            Running = false;
        }

        /// <summary>
        /// Same as the aux forward release.
        /// </summary>
        private void AuxBButton_MouseUp(object sender, MouseEventArgs e)
        {
            if (!CurrentState.AllDriveMotors) {
                TheForm.StatusLabel.Text = "Stopping.";
                TheForm.Refresh();
                AuxMotor.Brake();
            }
            else {
                TheForm.StatusLabel.Text = "No aux motor.";
                TheForm.Refresh();
            }

            Running = false;
        }

        #endregion

        /// <summary>
        /// Returns the motor outside the drive pair: C for AB, B for AC and A for BC, or null when
        /// all three drive. The setter writes the same slot of GlobalVariables.TheNxt, testing AB,
        /// AC and BC in that order. Every access goes through CurrentState, so outside a press it
        /// reruns SetUp.
        /// </summary>
        private NKH.MindSqualls.NxtMotor AuxMotor {
            get {
                if (CurrentState.AllDriveMotors) {
                    return null;
                }
                if (CurrentState.AB) {
                    return GlobalVariables.TheNxt.MotorC;
                }
                if (CurrentState.AC) {
                    return GlobalVariables.TheNxt.MotorB;
                }
                if (CurrentState.BC) {
                    return GlobalVariables.TheNxt.MotorA;
                }
                return null;
            }
            set {
                if (CurrentState.AB) {
                    GlobalVariables.TheNxt.MotorC = value;
                    return;
                }
                if (CurrentState.AC) {
                    GlobalVariables.TheNxt.MotorB = value;
                    return;
                }
                if (CurrentState.BC) {
                    GlobalVariables.TheNxt.MotorA = value;
                    return;
                }
            }
        }

        /// <summary>
        /// Returns the GlobalVariables sync pair matching the active flag, or null when all three
        /// drive. The handlers read null as meaning they should drive A, B and C one by one.
        /// </summary>
        private NKH.MindSqualls.NxtMotorSync MotorPair {
            get {
                if (CurrentState.AllDriveMotors) {
                    return null;
                }
                if (CurrentState.AB) {
                    return GlobalVariables.AB;
                }
                if (CurrentState.AC) {
                    return GlobalVariables.AC;
                }
                if (CurrentState.BC) {
                    return GlobalVariables.BC;
                }
                return null;
            }
            set {
                if (CurrentState.AB) {
                    GlobalVariables.AB = value;
                    return;
                }
                if (CurrentState.AC) {
                    GlobalVariables.AC = value;
                    return;
                }
                if (CurrentState.BC) {
                    GlobalVariables.BC = value;
                    return;
                }
            }
        }

        /// <summary>
        /// Copies the Setup controls into currentState and, when fewer than two drive motors are
        /// checked, checks a second one. It then rebuilds motor objects if anything changed since
        /// LastState, and finally records the snapshot.
        /// </summary>
        private void SetUp()
        {
            TheForm.StatusLabel.Text = "Setting up motors...";
            TheForm.Refresh();

            DriveHalveButton.BackColor = DriveHalf ? Color.Red : Color.Transparent;
            AuxHalveButton.BackColor = AuxHalf ? Color.Red : Color.Transparent;

            // When all three are checked, AB, AC and BC are not recomputed and keep their old
            // values. Readers must therefore test AllDriveMotors before the pair flags, as
            // AuxMotor and MotorPair do.
            currentState.AllDriveMotors = DriveMotorACheckBox.Checked && DriveMotorBCheckBox.Checked && DriveMotorCCheckBox.Checked;

            if (!currentState.AllDriveMotors) {
                currentState.AB = DriveMotorACheckBox.Checked && DriveMotorBCheckBox.Checked;
                currentState.AC = DriveMotorACheckBox.Checked && DriveMotorCCheckBox.Checked;
                currentState.BC = DriveMotorBCheckBox.Checked && DriveMotorCCheckBox.Checked;
            }

            // Fewer than two drive motors are checked, so one is checked for the user: A alone
            // adds B, B alone adds C, C alone adds B, and none adds B and C. Once the flags are
            // recomputed, exactly one of AB, AC and BC is true.
            if (!currentState.AllDriveMotors && !currentState.AB && !currentState.AC && !currentState.BC) {
                if (DriveMotorACheckBox.Checked) {
                    TheForm.StatusLabel.Text = "Selected Motor B as second drive motor.";
                    TheForm.Refresh();

                    DriveMotorBCheckBox.Checked = true;
                }
                else if (DriveMotorBCheckBox.Checked) {
                    TheForm.StatusLabel.Text = "Selected Motor C as second drive motor.";
                    TheForm.Refresh();

                    DriveMotorCCheckBox.Checked = true;
                }
                else if (DriveMotorCCheckBox.Checked) {
                    TheForm.StatusLabel.Text = "Selected Motor B as second drive motor.";
                    TheForm.Refresh();

                    DriveMotorBCheckBox.Checked = true;
                }
                else {
                    TheForm.StatusLabel.Text = "Selected motors B and C as drive motor.";
                    TheForm.Refresh();
                    
                    DriveMotorBCheckBox.Checked = true;
                    DriveMotorCCheckBox.Checked = true;
                }

                if (!currentState.AllDriveMotors) {
                    currentState.AB = DriveMotorACheckBox.Checked && DriveMotorBCheckBox.Checked;
                    currentState.AC = DriveMotorACheckBox.Checked && DriveMotorCCheckBox.Checked;
                    currentState.BC = DriveMotorBCheckBox.Checked && DriveMotorCCheckBox.Checked;
                }
                
            }

            currentState.DriveReversed = ReverseDriveMotorsCheckBox.Checked;
            currentState.AuxReversed = ReverseAuxMotorCheckBox.Checked;
            currentState.ReversedTurnRatio = ReverseRatioCheckBox.Checked;
            // Steering needs a separate aux motor, so the flag is forced off when all three motors
            // drive, whatever the checkbox says.
            currentState.AuxIsSteering = AuxAsSteerCheckBox.Checked && !currentState.AllDriveMotors;
            // The decimal values are truncated to int. Within the default ranges they fit the
            // sbyte casts in the handlers, and drive power minus TurnRatio stays between −100 and
            // 100.
            currentState.TurnRatio = (int)TurnRatioBox.Value;
            currentState.DrivePower = (int)DriveMotorsPowerBox.Value;
            currentState.AuxPower = (int)AuxMotorPowerBox.Value;

            // New motor objects are built only when Compare reports a difference from LastState,
            // so repeated presses with unchanged settings reuse the existing ones. Drive motors
            // get DriveReversed and the aux motor gets AuxReversed. ReversedTurnRatio swaps the
            // order of the two motors passed to NxtMotorSync; for example, BC is built as (C, B).
            // When all three drive, no pair is built and ReversedTurnRatio has no effect.
            if (!currentState.Compare(LastState)) {
                if (currentState.AllDriveMotors) {
                    GlobalVariables.TheNxt.MotorA = new NKH.MindSqualls.NxtMotor(currentState.DriveReversed);
                    GlobalVariables.TheNxt.MotorB = new NKH.MindSqualls.NxtMotor(currentState.DriveReversed);
                    GlobalVariables.TheNxt.MotorC = new NKH.MindSqualls.NxtMotor(currentState.DriveReversed);
                }
                else if (currentState.AB) {
                    GlobalVariables.TheNxt.MotorA = new NKH.MindSqualls.NxtMotor(currentState.DriveReversed);
                    GlobalVariables.TheNxt.MotorB = new NKH.MindSqualls.NxtMotor(currentState.DriveReversed);
                    if (!currentState.ReversedTurnRatio) {
                        GlobalVariables.AB = new NKH.MindSqualls.NxtMotorSync(GlobalVariables.TheNxt.MotorA, GlobalVariables.TheNxt.MotorB);
                    }
                    else {
                        GlobalVariables.AB = new NKH.MindSqualls.NxtMotorSync(GlobalVariables.TheNxt.MotorB, GlobalVariables.TheNxt.MotorA);
                    }
                    GlobalVariables.TheNxt.MotorC = new NKH.MindSqualls.NxtMotor(currentState.AuxReversed);
                }
                else if (currentState.AC) {
                    GlobalVariables.TheNxt.MotorA = new NKH.MindSqualls.NxtMotor(currentState.DriveReversed);
                    GlobalVariables.TheNxt.MotorC = new NKH.MindSqualls.NxtMotor(currentState.DriveReversed);
                    if (!currentState.ReversedTurnRatio) {
                        GlobalVariables.AC = new NKH.MindSqualls.NxtMotorSync(GlobalVariables.TheNxt.MotorA, GlobalVariables.TheNxt.MotorC);
                    }
                    else {
                        GlobalVariables.AC = new NKH.MindSqualls.NxtMotorSync(GlobalVariables.TheNxt.MotorC, GlobalVariables.TheNxt.MotorA);
                    }
                    GlobalVariables.TheNxt.MotorB = new NKH.MindSqualls.NxtMotor(currentState.AuxReversed);
                }
                else if (currentState.BC) {
                    GlobalVariables.TheNxt.MotorB = new NKH.MindSqualls.NxtMotor(currentState.DriveReversed);
                    GlobalVariables.TheNxt.MotorC = new NKH.MindSqualls.NxtMotor(currentState.DriveReversed);
                    if (!currentState.ReversedTurnRatio) {
                        GlobalVariables.BC = new NKH.MindSqualls.NxtMotorSync(GlobalVariables.TheNxt.MotorB, GlobalVariables.TheNxt.MotorC);
                    }
                    else {
                        GlobalVariables.BC = new NKH.MindSqualls.NxtMotorSync(GlobalVariables.TheNxt.MotorC, GlobalVariables.TheNxt.MotorB);
                    }
                    GlobalVariables.TheNxt.MotorA = new NKH.MindSqualls.NxtMotor(currentState.AuxReversed);
                }
            }

            // LastState gets field-by-field copies rather than a reference to currentState. SetUp
            // rewrites currentState in place, so a shared reference would make LastState change
            // along with it and lose the previous settings.
            if (LastState == null) {
                LastState = new MotorState();
            }

            LastState.AB = currentState.AB;
            LastState.AC = currentState.AC;
            LastState.AllDriveMotors = currentState.AllDriveMotors;
            LastState.AuxIsSteering = currentState.AuxIsSteering;
            LastState.AuxPower = currentState.AuxPower;
            LastState.AuxReversed = currentState.AuxReversed;
            LastState.BC = currentState.BC;
            LastState.DrivePower = currentState.DrivePower;
            LastState.DriveReversed = currentState.DriveReversed;
            LastState.ReversedTurnRatio = currentState.ReversedTurnRatio;
            LastState.TurnRatio = currentState.TurnRatio;

            TheForm.StatusLabel.Text = "Setup complete.";
            TheForm.Refresh();
        }

        /// <summary>
        /// Enables both groups only while TheForm.Connected is true, so the Setup and Run controls
        /// cannot be used while disconnected. The status label passes through intermediate messages
        /// and ends at "Updated.".
        /// </summary>
        public void UpdateControls()
        {
            TheForm.StatusLabel.Text = "Updating...";
            TheForm.Refresh();

            if (TheForm.Connected) {
                TheForm.StatusLabel.Text = "Running...";
                TheForm.Refresh();

                SetupGroupBox.Enabled = true;
                RunGroupBox.Enabled = true;
            }
            else {
                TheForm.StatusLabel.Text = "Disconnected.";
                TheForm.Refresh();

                SetupGroupBox.Enabled = false;
                RunGroupBox.Enabled = false;
            }

            TheForm.StatusLabel.Text = "Updated.";
            TheForm.Refresh();
        }

        #endregion
    }

}
