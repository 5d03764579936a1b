// Stand-in replacement for the NKH.MindSqualls library (no registry serves it), written from the
// calls Basic Control Demo makes. It speaks the NXT direct commands over the brick's serial port.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace NKH.MindSqualls
{
    public class NxtBrick
    {
        // Every reply waits this long at most: a port with no brick behind it never answers.
        private const int ReplyTimeout = 1000;

        private readonly string portName;
        private readonly object linkLock = new object();
        private readonly NxtSensor[] sensors = new NxtSensor[4];
        private readonly NxtMotor[] motors = new NxtMotor[3];
        private FileStream port;
        private ManualResetEvent stopPolling;

        public NxtBrick(string portName)
        {
            this.portName = portName;
        }

        public NxtSensor Sensor1 { get { return this.sensors[0]; } set { this.AttachSensor(0, value); } }
        public NxtSensor Sensor2 { get { return this.sensors[1]; } set { this.AttachSensor(1, value); } }
        public NxtSensor Sensor3 { get { return this.sensors[2]; } set { this.AttachSensor(2, value); } }
        public NxtSensor Sensor4 { get { return this.sensors[3]; } set { this.AttachSensor(3, value); } }

        public NxtMotor MotorA { get { return this.motors[0]; } set { this.AttachMotor(0, value); } }
        public NxtMotor MotorB { get { return this.motors[1]; } set { this.AttachMotor(1, value); } }
        public NxtMotor MotorC { get { return this.motors[2]; } set { this.AttachMotor(2, value); } }

        public bool IsConnected { get; private set; }

        /// <summary>The brick's battery voltage in mV.</summary>
        public ushort BatteryLevel
        {
            get
            {
                byte[] reply = this.Request(0x0B);
                return (ushort)(reply[3] | reply[4] << 8);
            }
        }

        public void Connect()
        {
            // Mono's SerialPort can't open a pseudo-terminal, so the port is opened as a file.
            this.port = new FileStream(this.portName, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1);
            try
            {
                // A brick is there only if it answers a first command.
                this.Request(0x0B);
            }
            catch
            {
                this.port.Close();
                this.port = null;
                throw;
            }
            this.IsConnected = true;

            this.stopPolling = new ManualResetEvent(false);
            for (byte i = 0; i < this.sensors.Length; i++)
            {
                if (this.sensors[i] != null)
                {
                    this.Send(0x05, i, this.sensors[i].SensorType, this.sensors[i].SensorMode);
                    this.sensors[i].StartPolling(this.stopPolling);
                }
            }
        }

        public void Disconnect()
        {
            if (this.stopPolling != null)
            {
                this.stopPolling.Set();
            }
            lock (this.linkLock)
            {
                if (this.port != null)
                {
                    this.port.Close();
                    this.port = null;
                }
                this.IsConnected = false;
            }
        }

        private void AttachSensor(int index, NxtSensor sensor)
        {
            this.sensors[index] = sensor;
            if (sensor != null)
            {
                sensor.Brick = this;
                sensor.Port = (byte)index;
            }
        }

        private void AttachMotor(int index, NxtMotor motor)
        {
            this.motors[index] = motor;
            if (motor != null)
            {
                motor.Brick = this;
                motor.Port = (byte)index;
            }
        }

        /// <summary>Sends a direct command that wants no reply.</summary>
        internal void Send(params byte[] command)
        {
            lock (this.linkLock)
            {
                this.Write(0x80, command);
            }
        }

        /// <summary>
        /// Sends a direct command and returns the brick's whole reply (its values start at index 3).
        /// A status other than success throws, so the caller has no value.
        /// </summary>
        internal byte[] Request(params byte[] command)
        {
            lock (this.linkLock)
            {
                this.Write(0x00, command);
                byte[] length = this.ReadBytes(2);
                byte[] reply = this.ReadBytes(length[0] | length[1] << 8);
                if (reply[2] != 0x00)
                {
                    throw new IOException("The brick answered command 0x" + command[0].ToString("X2") + " with status 0x" + reply[2].ToString("X2") + ".");
                }
                return reply;
            }
        }

        private void Write(byte commandType, byte[] command)
        {
            byte[] telegram = new byte[command.Length + 3];
            telegram[0] = (byte)(command.Length + 1);
            telegram[1] = (byte)((command.Length + 1) >> 8);
            telegram[2] = commandType;
            command.CopyTo(telegram, 3);
            this.port.Write(telegram, 0, telegram.Length);
            this.port.Flush();
        }

        private byte[] ReadBytes(int count)
        {
            // The port's own descriptor is waited on and read, not the FileStream: a read left
            // blocked on a port that never answers would keep it open after Close, and Mono's
            // FileStream would write back the bytes that it read ahead.
            PollFd[] wait = { new PollFd { Fd = (int)this.port.SafeFileHandle.DangerousGetHandle(), Events = PollIn } };
            byte[] bytes = new byte[count];
            byte[] chunk = new byte[count];
            for (int got = 0; got < count; )
            {
                int ready;
                // Mono's own signals interrupt a poll (EINTR); it is then asked again.
                while ((ready = poll(wait, 1, ReplyTimeout)) < 0 && Marshal.GetLastWin32Error() == 4)
                {
                }
                if (ready <= 0)
                {
                    throw new TimeoutException("No reply from the brick on " + this.portName + ".");
                }
                int read = (int)Read(wait[0].Fd, chunk, (UIntPtr)(count - got));
                if (read <= 0)
                {
                    throw new EndOfStreamException("The port " + this.portName + " was closed.");
                }
                Array.Copy(chunk, 0, bytes, got, read);
                got += read;
            }
            return bytes;
        }

        private const short PollIn = 0x01;

        [StructLayout(LayoutKind.Sequential)]
        private struct PollFd
        {
            public int Fd;
            public short Events;
            public short Revents;
        }

        [DllImport("libc", SetLastError = true)]
        private static extern int poll([In, Out] PollFd[] fds, uint count, int timeout);

        [DllImport("libc", EntryPoint = "read", SetLastError = true)]
        private static extern IntPtr Read(int fd, byte[] buffer, UIntPtr count);
    }
}
