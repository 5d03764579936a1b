/*
 * Holds the program-wide static state and a snapshot type for motor settings. GlobalVariables
 * keeps the NXT brick connection, three synchronized motor pairs and two flags in static fields,
 * so any form can reach them without passing references. MainForm assigns TheNxt while it scans
 * ports and disconnects it when closing. MotorState records drive, auxiliary and steering
 * settings, and Compare tests two snapshots field by field.
 */
using NKH.MindSqualls;

namespace Basic_Control_Demo
{
    public class GlobalVariables
    {
        /// <summary>
        /// Reassigned once for each port tried during form load, so after a failed scan it holds
        /// the last brick tried, which is not connected; it is null until the first attempt.
        /// </summary>
        public static NxtBrick TheNxt;
        public static NxtMotorSync AB;
        public static NxtMotorSync AC;
        public static NxtMotorSync BC;
        public static bool IsClosing = false;
        public static bool Error = false;
    }

    public class MotorState
    {
        public bool AllDriveMotors = false;
        public bool AB = false;
        public bool AC = false;
        public bool BC = false;
        public bool DriveReversed = false;
        public bool AuxReversed = false;
        public bool ReversedTurnRatio = false;
        public bool AuxIsSteering = false;
        public int TurnRatio = 0;
        public int DrivePower = 0;
        public int AuxPower = 0;

        public MotorState()
        {
        }

        /// <summary>
        /// Starts from true and ANDs each of the eleven field comparisons, so one differing field
        /// gives false and a null argument also gives false; two fresh instances compare equal. A
        /// new field is only compared once a line for it is added here.
        /// </summary>
        public bool Compare(MotorState State2)
        {
            bool IsTheSame = true;

            if (State2 != null)
            {
                IsTheSame = IsTheSame && (this.AB == State2.AB);
                IsTheSame = IsTheSame && (this.AC == State2.AC);
                IsTheSame = IsTheSame && (this.AllDriveMotors == State2.AllDriveMotors);
                IsTheSame = IsTheSame && (this.AuxIsSteering == State2.AuxIsSteering);
                IsTheSame = IsTheSame && (this.AuxPower == State2.AuxPower);
                IsTheSame = IsTheSame && (this.AuxReversed == State2.AuxReversed);
                IsTheSame = IsTheSame && (this.BC == State2.BC);
                IsTheSame = IsTheSame && (this.DrivePower == State2.DrivePower);
                IsTheSame = IsTheSame && (this.DriveReversed == State2.DriveReversed);
                IsTheSame = IsTheSame && (this.ReversedTurnRatio == State2.ReversedTurnRatio);
                IsTheSame = IsTheSame && (this.TurnRatio == State2.TurnRatio);
            }
            else
            {
                IsTheSame = false;
            }

            return IsTheSame;
        }
    }
}
