// Stand-in replacement for the NKH.MindSqualls library (no registry serves it), written from the
// calls Basic Control Demo makes: motors, alone or as a synced pair, on the brick's output ports.
namespace NKH.MindSqualls
{
    public class NxtMotor
    {
        private readonly bool reverse;
        internal NxtBrick Brick;
        internal byte Port;

        public NxtMotor(bool reverse)
        {
            this.reverse = reverse;
        }

        public void Run(sbyte power, uint tachoLimit)
        {
            this.SetOutputState(power, 0x05, 0x01, 0, tachoLimit);
        }

        public void Brake()
        {
            this.SetOutputState(0, 0x07, 0x01, 0, 0);
        }

        /// <summary>SETOUTPUTSTATE with run state running; a reversed motor gets the power negated.</summary>
        internal void SetOutputState(sbyte power, byte mode, byte regulation, sbyte turnRatio, uint tachoLimit)
        {
            this.Brick.Send(0x04, this.Port, (byte)(this.reverse ? -power : power), mode, regulation, (byte)turnRatio, 0x20,
                (byte)tachoLimit, (byte)(tachoLimit >> 8), (byte)(tachoLimit >> 16), (byte)(tachoLimit >> 24));
        }
    }

    public class NxtMotorSync
    {
        private readonly NxtMotor motor1;
        private readonly NxtMotor motor2;

        public NxtMotorSync(NxtMotor motor1, NxtMotor motor2)
        {
            this.motor1 = motor1;
            this.motor2 = motor2;
        }

        public void Run(sbyte power, uint tachoLimit, sbyte turnRatio)
        {
            // The brick picks the motor that a turn ratio slows by its sign and the ports, so a pair
            // given in the other order gets the ratio negated: swapping the motors reverses the turn.
            sbyte ratio = this.motor1.Port < this.motor2.Port ? turnRatio : (sbyte)-turnRatio;
            this.motor1.SetOutputState(power, 0x05, 0x02, ratio, tachoLimit);
            this.motor2.SetOutputState(power, 0x05, 0x02, ratio, tachoLimit);
        }

        public void Brake()
        {
            this.motor1.SetOutputState(0, 0x07, 0x02, 0, 0);
            this.motor2.SetOutputState(0, 0x07, 0x02, 0, 0);
        }

        public void ResetMotorPosition(bool relative)
        {
            this.motor1.Brick.Send(0x0A, this.motor1.Port, (byte)(relative ? 1 : 0));
            this.motor2.Brick.Send(0x0A, this.motor2.Port, (byte)(relative ? 1 : 0));
        }
    }
}
