// Stand-in for the panoramic unit's real-time controller, the board that drives the motors and
// the X-ray generator. It speaks the UDP protocol of 012's CommRealTimeManager: it takes the
// state machine's 8-byte driver-state packets (byte 0 the StmDriverState, bytes 1-6 the
// acquisition or procedure data, byte sums to 0 mod 256) and answers each with a 16-byte
// controller-state packet (byte 0 the StmRealTimeState, byte sum 0 mod 256), first the version
// packet. The answers are the controller states that move each driver state on: idle then
// ready in Safe, the motion to the patient position, the exposure and its end, the maintenance
// procedure's service states, and an error when one is requested.
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using SolriDor.Panoramic.Stm;
using SolriDor.ProductPAN;

namespace SolriDor.Stubs
{
    public class RealTimeControllerStandIn : IDisposable
    {
        /// <summary>Major version (high nibble) and protocol version the codec accepts.</summary>
        public const byte Version = 0x21;
        public const byte ProtocolVersion = 6;

        private readonly IPEndPoint local;
        private Socket socket;
        private readonly Thread receiver;
        private volatile bool stopping;
        private bool versionSent;
        private StmDriverState lastDriverState = StmDriverState.Offline;
        private int repeats;
        private bool idleAnswered;

        /// <summary>Number of packets with a bad length or checksum that were dropped.</summary>
        public int BadCommands { get; private set; }

        /// <summary>Last valid driver state received.</summary>
        public StmDriverState DriverState { get { return lastDriverState; } }

        /// <summary>The driver states received, each change once.</summary>
        public readonly System.Collections.Generic.List<StmDriverState> DriverStates = new System.Collections.Generic.List<StmDriverState>();

        /// <summary>The last valid driver-state packet received.</summary>
        public byte[] LastCommand { get; private set; }

        /// <summary>Protocol version the version packet names.</summary>
        public byte AnsweredProtocolVersion { get; set; } = ProtocolVersion;

        /// <summary>When set, answers go out with a wrong checksum.</summary>
        public bool CorruptChecksums { get; set; }

        /// <summary>Number of answers sent with a wrong checksum.</summary>
        public int CorruptAnswers { get; private set; }

        /// <summary>The next answer is the version packet again.</summary>
        public void SendVersion()
        {
            versionSent = false;
        }

        /// <summary>
        /// Set when a maintenance step makes the controller move: it answers the procedure's
        /// pending state until the state machine's update carries the pending flag, then the
        /// move is done.
        /// </summary>
        public bool Moving { get; set; }

        /// <summary>Procedure of the last procedure update.</summary>
        public MaintenanceProcedure Procedure { get; private set; }

        /// <summary>When set, every answer is the controller's error state.</summary>
        public bool Error { get; set; }

        /// <summary>How many answers the exposure lasts before the controller ends it.</summary>
        public int ExposureAnswers { get; set; } = 3;

        /// <summary>How many answers the entry position holds before the move to ready starts.</summary>
        public int EntryAnswers { get; set; } = 5;

        /// <summary>
        /// Whether the generator is ready to expose in acquisition setup; when not, the
        /// controller reports itself ready for other work (as before maintenance).
        /// </summary>
        public bool GeneratorReady { get; set; } = true;

        /// <summary>
        /// The unit's exposure key, wired to the controller: pressed in acquisition setup, it
        /// starts the move from the entry position to ready.
        /// </summary>
        public bool ExposureSwitch { get; set; }
        private int switchAnswers;

        /// <summary>
        /// Answers at the controller's address. The link binds the same port on every address of
        /// this machine, without sharing it, from its own thread a moment after it is run; a
        /// stand-in bound first keeps it out for good. So the stand-in waits (at most 10 s) until
        /// the link holds the port, then binds with ReuseAddress beside it; when the link binds
        /// again meanwhile, it waits and binds again as Rebind does.
        /// </summary>
        public RealTimeControllerStandIn(IPEndPoint local)
        {
            this.local = local;
            Stopwatch waited = Stopwatch.StartNew();
            while (PortIsFree(local.Port) && waited.ElapsedMilliseconds < 10000)
            {
                Thread.Sleep(20);
            }

            try
            {
                socket = Open();
            }
            catch (SocketException)
            {
                Rebind();
            }

            receiver = new Thread(Run) { IsBackground = true, Name = "RealTimeControllerStandIn" };
            receiver.Start();
        }

        private Socket Open()
        {
            Socket opened = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            opened.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            try
            {
                opened.Bind(local);
            }
            catch (SocketException)
            {
                opened.Close();
                throw;
            }

            opened.ReceiveTimeout = 500;
            return opened;
        }

        /// <summary>
        /// A packet the link sent before this stand-in was bound comes back refused, and the link
        /// then binds again, which fails for good while this socket holds the controller's address
        /// (the link sends every 200 ms, so 2 s of silence tells). The stand-in lets go, waits
        /// until the link holds the port again and binds beside it once more.
        /// </summary>
        private void Rebind()
        {
            socket?.Close();
            while (!stopping)
            {
                Thread.Sleep(20);
                if (PortIsFree(local.Port))
                {
                    continue;
                }

                try
                {
                    socket = Open();
                    return;
                }
                catch (SocketException)
                {
                    // The link holds the port on every address, not yet sending from one.
                }
            }
        }

        /// <summary>True while nobody holds the UDP port on every address.</summary>
        private static bool PortIsFree(int port)
        {
            using (Socket probe = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
            {
                try
                {
                    probe.Bind(new IPEndPoint(IPAddress.Any, port));
                    return true;
                }
                catch (SocketException)
                {
                    return false;
                }
            }
        }

        /// <summary>True when the bytes sum to 0 modulo 256.</summary>
        public static bool ChecksumIsValid(byte[] packet, int length)
        {
            byte sum = 0;
            for (int i = 0; i < length; i++)
            {
                sum += packet[i];
            }

            return sum == 0;
        }

        /// <summary>Sets the last byte so that the packet sums to 0 modulo 256.</summary>
        public static byte[] Seal(byte[] packet)
        {
            byte sum = 0;
            for (int i = 0; i < packet.Length - 1; i++)
            {
                sum += packet[i];
            }

            packet[packet.Length - 1] = (byte)(0x100 - sum);
            return packet;
        }

        private void Run()
        {
            byte[] buffer = new byte[64];
            EndPoint from = new IPEndPoint(IPAddress.Any, 0);
            Stopwatch silent = Stopwatch.StartNew();
            while (!stopping)
            {
                int length;
                try
                {
                    length = socket.ReceiveFrom(buffer, ref from);
                }
                catch (SocketException)
                {
                    if (silent.ElapsedMilliseconds > 2000)
                    {
                        Rebind();
                        silent.Restart();
                    }

                    continue;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }

                silent.Restart();

                if (length != 8 || !ChecksumIsValid(buffer, length))
                {
                    BadCommands++;
                    continue;
                }

                LastCommand = (byte[])buffer.Clone();
                byte[] answer = Answer((StmDriverState)buffer[0], buffer);
                if (CorruptChecksums)
                {
                    answer[answer.Length - 1]++;
                    CorruptAnswers++;
                }

                try
                {
                    socket.SendTo(answer, from);
                }
                catch (SocketException)
                {
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
            }
        }

        /// <summary>The controller state packet that answers one driver state packet.</summary>
        public byte[] Answer(StmDriverState driverState, byte[] command)
        {
            byte[] packet = new byte[16];
            if (driverState != lastDriverState)
            {
                lock (DriverStates)
                {
                    DriverStates.Add(driverState);
                }

                lastDriverState = driverState;
                repeats = 0;
                idleAnswered = false;
            }
            else
            {
                repeats++;
            }

            if (!versionSent)
            {
                versionSent = true;
                packet[0] = (byte)StmRealTimeState.RTC_STATE_PROTOCOL_VERSION;
                packet[1] = Version;
                packet[2] = AnsweredProtocolVersion;
                return Seal(packet);
            }

            packet[0] = (byte)State(driverState, command);
            return Seal(packet);
        }

        private StmRealTimeState State(StmDriverState driverState, byte[] command)
        {
            if (Error)
            {
                return StmRealTimeState.RTC_STATE_XX_ERROR;
            }

            switch (driverState)
            {
                case StmDriverState.Safe:
                    // The first answer to Safe is the reset's idle; ready follows.
                    if (!idleAnswered)
                    {
                        idleAnswered = true;
                        return StmRealTimeState.IDLE;
                    }

                    return StmRealTimeState.SW_READY;
                case StmDriverState.AcquisitionSetup:
                    if (!GeneratorReady)
                    {
                        return StmRealTimeState.RTC_STATE_XX_READY;
                    }

                    if (!ExposureSwitch)
                    {
                        switchAnswers = 0;
                        return StmRealTimeState.Ready;
                    }

                    return switchAnswers++ < EntryAnswers ? StmRealTimeState.EntryMoveToReadyStart : StmRealTimeState.MoveToReadyStart;
                case StmDriverState.AcquisitionUserOptions:
                    // The generator stays ready while the user is in the options.
                    return StmRealTimeState.Ready;
                case StmDriverState.AcquisitionMotionToReady:
                    return StmRealTimeState.MotionPending;
                case StmDriverState.AcquisitionReady:
                    return StmRealTimeState.State_Idle;
                case StmDriverState.Acquisition:
                    return repeats <= ExposureAnswers ? StmRealTimeState.RTC_STATE_ACQ_STARTED : StmRealTimeState.RTC_STATE_ACQ_DONE;
                case StmDriverState.Maintenance:
                    // A procedure update: byte 1 the procedure, byte 2 its status with the
                    // pending flag when the procedure waits for the controller.
                    Procedure = (MaintenanceProcedure)command[1];
                    if (Moving && (command[2] & (byte)MaintenanceParameterType.PendingFlag) != 0)
                    {
                        Moving = false;
                    }

                    return MaintenanceState(Procedure, Moving);
                case StmDriverState.Terminating:
                    // The software shuts down: the controller goes to sleep.
                    return StmRealTimeState.SleepState;
                default:
                    return StmRealTimeState.RTC_STATE_XX_READY;
            }
        }

        /// <summary>The service or pending state of the procedure of a procedure update.</summary>
        private StmRealTimeState MaintenanceState(MaintenanceProcedure procedure, bool pending)
        {
            switch (procedure)
            {
                case MaintenanceProcedure.ServiceOverheadY:
                    return pending ? StmRealTimeState.MaintenancePendingY : StmRealTimeState.MaintenanceServiceY;
                case MaintenanceProcedure.ServiceOverheadX:
                    return pending ? StmRealTimeState.MaintenancePendingX : StmRealTimeState.MaintenanceServiceX;
                case MaintenanceProcedure.ServiceOverheadR:
                    return pending ? StmRealTimeState.MaintenancePendingR : StmRealTimeState.MaintenanceServiceR;
                case MaintenanceProcedure.ServiceCollimatorX:
                    return pending ? StmRealTimeState.MaintenancePendingCollimatorX : StmRealTimeState.MaintenanceServiceCollimatorX;
                case MaintenanceProcedure.ServiceCollimatorY:
                    return pending ? StmRealTimeState.MaintenancePendingCollimatorY : StmRealTimeState.MaintenanceServiceCollimatorY;
                case MaintenanceProcedure.ServiceSensor:
                    return pending ? StmRealTimeState.MaintenancePendingSensor : StmRealTimeState.MaintenanceServiceSensor;
                case MaintenanceProcedure.ServiceColumn:
                    return pending ? StmRealTimeState.MaintenancePendingColumn : StmRealTimeState.MaintenanceServiceColumn;
                case MaintenanceProcedure.ServiceWands:
                    return pending ? StmRealTimeState.MaintenancePendingWands : StmRealTimeState.MaintenanceServiceWands;
                case MaintenanceProcedure.ServiceData:
                    return pending ? StmRealTimeState.MaintenancePendingData : StmRealTimeState.MaintenanceServiceData;
                case MaintenanceProcedure.ServiceSystem:
                    return pending ? StmRealTimeState.MaintenancePendingSystem : StmRealTimeState.MaintenanceServiceSystem;
                case MaintenanceProcedure.ServiceXRay:
                    return pending ? StmRealTimeState.MaintenancePendingXRay : StmRealTimeState.MaintenanceServiceXRay;
                default:
                    return StmRealTimeState.MaintenanceSetup;
            }
        }

        public void Dispose()
        {
            stopping = true;
            socket.Close();
            receiver.Join(2000);
            // A rebind may have opened another socket meanwhile.
            socket.Close();
        }
    }
}
