// Stand-in replacement for the NKH.MindSqualls library (no registry serves it), written from the
// calls Basic Control Demo makes: sensors that the brick polls on threads of their own.
using System.Threading;

namespace NKH.MindSqualls
{
    public delegate void Polled(NxtPollable polledItem);

    public abstract class NxtPollable
    {
        /// <summary>Milliseconds between polls; read anew after each poll, so a handler may change it.</summary>
        public int PollInterval { get; set; }

        public event Polled OnPolled;

        /// <summary>Reads the value; it throws when the brick has none.</summary>
        protected abstract void Poll();

        internal void StartPolling(WaitHandle stop)
        {
            Thread poller = new Thread(() =>
            {
                do
                {
                    // The link may fail or be closed, and a handler may throw: nothing leaves this thread.
                    try { this.Poll(); } catch { }
                    try
                    {
                        Polled handler = this.OnPolled;
                        if (handler != null)
                        {
                            handler(this);
                        }
                    }
                    catch { }
                }
                while (!stop.WaitOne(this.PollInterval));
            });
            poller.IsBackground = true;
            poller.Start();
        }
    }

    public abstract class NxtSensor : NxtPollable
    {
        internal readonly byte SensorType;
        internal readonly byte SensorMode;
        internal NxtBrick Brick;
        internal byte Port;

        protected NxtSensor(byte sensorType, byte sensorMode)
        {
            this.SensorType = sensorType;
            this.SensorMode = sensorMode;
        }
    }

    public class NxtTouchSensor : NxtSensor
    {
        // A switch in boolean mode: its scaled value is 1 while pressed.
        public NxtTouchSensor() : base(0x01, 0x20) { }

        public bool? IsPressed { get; private set; }

        protected override void Poll()
        {
            this.IsPressed = null;
            byte[] reply = this.Brick.Request(0x07, this.Port);
            this.IsPressed = (reply[12] | reply[13]) != 0;
        }
    }

    public class NxtUltrasonicSensor : NxtSensor
    {
        // An I2C device on the low-speed 9V port, read in raw mode.
        public NxtUltrasonicSensor() : base(0x0B, 0x00) { }

        public byte? DistanceCm { get; private set; }

        protected override void Poll()
        {
            this.DistanceCm = null;
            // Ask the device at address 0x02 for one byte from its first distance register (0x42).
            this.Brick.Request(0x0F, this.Port, 2, 1, 0x02, 0x42);
            while (this.Brick.Request(0x0E, this.Port)[3] == 0)
            {
            }
            this.DistanceCm = this.Brick.Request(0x10, this.Port)[4];
        }
    }

    public class NxtNoSensor : NxtSensor
    {
        public NxtNoSensor() : base(0x00, 0x00) { }

        protected override void Poll()
        {
        }
    }
}
