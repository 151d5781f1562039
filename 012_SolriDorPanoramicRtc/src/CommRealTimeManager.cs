/*
 * Relays fixed-size frames between a UDP socket manager and a state-machine (STM) peer, using two
 * background pump threads. Incoming bytes arrive through OnSignalFromSocket, which checks them for
 * a known state byte and a zero byte-sum checksum, copies them into SignalInData and wakes
 * SignalInPump. SignalInPump decodes them into a reused linked chain of StmFromRealTimeEventArgs
 * and forwards them to the STM handler. OnSignalFromStm packs outgoing STM requests into an 8-byte
 * frame ending in a checksum and queues it in STMMessages, and SignalOutPump sends it.
 * SignalToStmHandler must be set and RunManager called before data flows; TerminateManager stops
 * the threads, and Dispose then releases the events.
 */
namespace SolriDor.Panoramic.Rtc
{
    using System;
    using System.Diagnostics;
    using System.Net;
    using System.Net.NetworkInformation;
    using System.Net.Sockets;
    using System.Threading;
    using System.Security.Permissions;
    using System.Collections.Generic;

    using SolriDor.ProductPAN;
    using SolriDor.Panoramic.Stm;

    /// <summary>
    /// Implements the manager contract and both STM communication interfaces; the pumps reach the
    /// socket and the STM only through the delegates wired in the constructor and in
    /// SignalToStmHandler.
    /// </summary>
    public class CommRealTimeManager : ICommRealTimeManager, IStmCommunicableFromStm<StmToRealTimeEventArgs>, IStmCommunicableToStm<StmFromRealTimeEventArgs>, IDisposable
    {
        /// <summary>
        /// Shared by every instance; trace calls use event ids from the IdCommRealTime enums,
        /// except three literal ids in the decoder.
        /// </summary>
        public static TraceSource CommRealTimeTraceSource = new TraceSource("Panoramic.Rtc");
        /// <summary>
        /// Owns the UDP link: the constructor hooks its receive and timeout callbacks, RunManager
        /// starts it, TerminateManager stops it and Dispose disposes it.
        /// </summary>
        private CommRealTimeSocketManager SocketManager = new CommRealTimeSocketManager(); // Socket manager

        /// <summary>
        /// Wakes SignalInPump when a frame was stored, a timeout forced bad data, an STM request
        /// arrived or shutdown began; an auto-reset event releases one wait per Set.
        /// </summary>
        private AutoResetEvent SignalInReceived = new AutoResetEvent(false);
        /// <summary>
        /// Wakes SignalOutPump when OnSignalFromStm queues a frame; the pump also runs each time
        /// signalOutInterval expires.
        /// </summary>
        private AutoResetEvent SignalOutReceived = new AutoResetEvent(false);

        /// <summary>
        /// Outgoing frame layout: byte 0 is the STM state, bytes 1 to 6 are parameters and byte 7
        /// is the checksum. The array also serves as the lock for itself and for STMMessages.
        /// </summary>
        private byte[] SignalOutData = new byte[8];
        /// <summary>
        /// Latest incoming frame, at most 16 bytes, since OnSignalFromSocket rejects longer data.
        /// Also the lock shared by the receive callback, the timeout callback and the decoder.
        /// </summary>
        private byte[] SignalInData = new byte[16];
        /// <summary>
        /// Copy of the latest incoming frame, kept only while DebugRtcEvent has subscribers; this
        /// is the buffer RTCMessages records.
        /// </summary>
        private byte[] SignalInDebugData = new byte[16];
        private byte[] SignalOutDebugData = new byte[8];
        /// <summary>
        /// Debug history read by GetRTCCommBuffer; it is trimmed before each add, so it never
        /// exceeds six entries.
        /// </summary>
        public List<byte[]> RTCMessages = new List<byte[]>(5);
        /// <summary>
        /// Outgoing frame queue. The out-pump sends index 0 and removes it only when a newer entry
        /// follows, so the last frame stays queued and is resent; GetSTMCommBuffer returns the same
        /// head entry.
        /// </summary>
        public List<byte[]> STMMessages = new List<byte[]>(5);

        /// <summary>
        /// Current link in a chain of reusable event args; the pump moves along Next instead of
        /// allocating per frame, and calls AllocateLinks when no free link lies ahead.
        /// </summary>
        private StmFromRealTimeEventArgs rtcArgs = new StmFromRealTimeEventArgs();

        /// <summary>
        /// Supplied by TerminateManager(ManualResetEvent) and set once background shutdown has
        /// joined or aborted both pumps.
        /// </summary>
        private ManualResetEvent TerminationDoneEvent; // Messeging to caller thread and terminate
        /// <summary>
        /// Bound in the constructor to the socket manager's send handler and called only by
        /// SignalOutPump.
        /// </summary>
        private event CommRealTimeSocketEventType SendSignalToSocket; // Messeging to socket manager
        /// <summary>
        /// Set through SignalToStmHandler and invoked only while signalToStmValid is true.
        /// </summary>
        private event StmSignalInType<StmFromRealTimeEventArgs> SendSignalToStm; // Messeging to STM manager
        /// <summary>
        /// Raised only when a socket timeout reports RealTimeNotInstalled.
        /// </summary>
        private event CommRealTimeTerminatedType SendTerminationNotification; // Notify Termination

        private Thread SignalInPumpThread;
        private Thread SignalOutPumpThread;

        /// <summary>
        /// Wait times in milliseconds for the two pumps. The constructor clamps negative values to
        /// 0, so WaitOne never receives -1, which would mean waiting forever.
        /// </summary>
        private int signalOutInterval; // Signal out pump interval
        private int signalInInterval; // Signal in pump interval

        /// <summary>
        /// Run of consecutive invalid frames, reset to 0 by a valid frame or by RunManager. The
        /// increment is checked, so overflow throws instead of wrapping.
        /// </summary>
        private int BadDataCounter; // Count bad checksums from the RTC
        /// <summary>
        /// Enables decoding of RTC_STATE_OFFSET_YA and RTC_STATE_OFFSET_YB; without it those states
        /// are logged and dropped.
        /// </summary>
        private Boolean FactoryBoardTesting;

        /// <summary>
        /// Volatile, so both pump loops see a shutdown request made on another thread without
        /// taking a lock.
        /// </summary>
        private volatile bool IsTerminating; // Shutdown Flag

        /// <summary>
        /// True only after a non-null STM handler has been set; while it is false the in-pump skips
        /// decoding and forwarding.
        /// </summary>
        private volatile bool signalToStmValid;
        private Boolean disposed = false;

        public CommRealTimeManager()
        {
            // Routes the socket's receive and timeout callbacks into this manager and keeps the
            // socket's send handler for SignalOutPump.
            SocketManager.SendFromSocketHandler = OnSignalFromSocket;
            SendSignalToSocket = SocketManager.SendToSocketHandler;
            SocketManager.SocketTimeoutHandler = OnSocketTimeout;

            // Intervals come from configuration; a negative value is logged and replaced by 0,
            // which makes that pump's wait return at once.
            this.signalOutInterval = PanoramicConfiguration.CommRealTimeProperties.SignalOutInterval;
            if (this.signalOutInterval < 0)
            {
                CommRealTimeTraceSource.TraceEvent(TraceEventType.Error, (int)IdCommRealTimeError.InvalidSignalOutInterval, "signalOutInterval is {0}", this.signalOutInterval);
                this.signalOutInterval = 0;
            }
            this.signalInInterval = PanoramicConfiguration.CommRealTimeProperties.SignalInInterval;
            if (this.signalInInterval < 0)
            {
                CommRealTimeTraceSource.TraceEvent(TraceEventType.Error, (int)IdCommRealTimeError.InvalidSignalInInterval, "signalInInterval is {0}", this.signalInInterval);
                this.signalInInterval = 0;

            }

            // Pre-allocates the args chain so the first frames reuse links instead of allocating.
            rtcArgs.AllocateLinks(PanoramicConfiguration.CommRealTimeProperties.EventArgsListCapacity);
        }
         /// <summary>
        /// Constructor for use in the factory board testing. The STM and RTC
        /// are actually the same device.
        /// </summary>
        public CommRealTimeManager(bool isBoardTesting)
            : this()
        {
            // Set after the default constructor has wired the socket and read the intervals.
            this.FactoryBoardTesting = isBoardTesting;
        }


        #region  Signal pumps and handlers
        /// <summary>
        /// Runs on the CommRealTimeSignalInPump thread until IsTerminating. Each cycle decodes
        /// whatever SignalInData holds, so a timeout with no new frame re-sends the last state to
        /// the STM. If two frames arrive before a cycle, only the later one is decoded.
        /// </summary>
        private void SignalInPump()
        {
            while (!IsTerminating)
            {
                // Returns after signalInInterval ms even without a signal; the result is ignored,
                // so timeouts and wakes are handled the same way.
                SignalInReceived.WaitOne(signalInInterval, false);

                CommRealTimeTraceSource.TraceEvent(TraceEventType.Verbose, (int)IdCommRealTimeVerbose.SignalInReceived, "SignalInReceived is set");
                // With no STM handler nothing is decoded; the loop keeps waiting until
                // SignalToStmHandler supplies one or shutdown starts.
                if (!this.signalToStmValid)
                {
                    continue;
                }
                CommRealTimeTraceSource.TraceEvent(TraceEventType.Verbose, (int)IdCommRealTimeVerbose.CheckingRtcArgsIndex, "Checking rtcArgs at index {0}", rtcArgs.linkIndex);
                // A link still marked non-empty has already been handed to the STM, so the pump
                // moves to Next instead of overwriting it; a link is reused only once its IsEmpty
                // is true again.
                if (!rtcArgs.IsEmpty)
                {
                    CommRealTimeTraceSource.TraceEvent(TraceEventType.Verbose, (int)IdCommRealTimeError.RtcArgsNotEmpty, "rtcArgs are not empty at index {0}", rtcArgs.linkIndex);
                    // If Next is also in use, AllocateLinks runs before moving on; if that runs
                    // out of memory, this cycle is skipped and the frame is decoded on a later
                    // wake.
                    if (!rtcArgs.Next.IsEmpty)
                    {
                        try
                        {
                            CommRealTimeTraceSource.TraceEvent(TraceEventType.Warning, (int)IdCommRealTimeError.SignalInPumpAllocateLinksRequired, "SignalInPump AllocateLinks required at index {0}", rtcArgs.linkIndex);
                            this.rtcArgs.AllocateLinks(PanoramicConfiguration.CommRealTimeProperties.EventArgsListCapacity);
                        }
                        catch (OutOfMemoryException)
                        {
                            CommRealTimeTraceSource.TraceEvent(TraceEventType.Critical, (int)IdCommRealTimeError.SignalInPumpAllocateLinksFailed, "SignalInPump AllocateLinks failed");
                            continue;
                        }
                    }
                    rtcArgs = rtcArgs.Next;
                    CommRealTimeTraceSource.TraceEvent(TraceEventType.Verbose, (int)IdCommRealTimeVerbose.UsingAvailableRtcArgs, "Using available rtcArgs at index {0}", rtcArgs.linkIndex);
                }

                    // Decoding holds the SignalInData lock so OnSignalFromSocket and
                    // OnSocketTimeout cannot rewrite the frame mid-read. A continue inside the
                    // switch leaves the lock and skips forwarding for this cycle.
                    lock (SignalInData)
                    {


                        //First byte is STM state
                        rtcArgs.CurrentState = (StmRealTimeState)SignalInData[0];
                        // Byte 0 selects the layout of the remaining bytes; each case reads only
                        // the bytes its state defines.
                        switch (rtcArgs.CurrentState)
                        {

                            case StmRealTimeState.RTC_STATE_PROTOCOL_VERSION:
                                //Second Byte is Sensor Board Version
                                rtcArgs.CurrentParameters.CurrentRealTimeParameters.Version = SignalInData[1];
                                //Third Byte is STM Protocol
                                rtcArgs.CurrentParameters.CurrentRealTimeParameters.ProtocolVersion = SignalInData[2];

                                // Only protocol 6 and major version 2 are accepted. A mismatch
                                // turns this frame into RTC_STATE_BAD_DATA and stores the error on
                                // both the args and SocketManager, where it stays until a valid
                                // frame resets SocketManager.ErrorCode.
                                if (rtcArgs.CurrentParameters.CurrentRealTimeParameters.ProtocolVersion != 6)
                                {
                                    CommRealTimeTraceSource.TraceEvent(TraceEventType.Error, (int)IdCommRealTimeError.RTCProtocolVersionIncorrect, "RTC Protocol Version is incorrect {0}", rtcArgs.CurrentParameters.CurrentRealTimeParameters.ProtocolVersion);
                                    rtcArgs.CurrentState = StmRealTimeState.RTC_STATE_BAD_DATA;
                                    rtcArgs.CurrentParameters.DeviceErrorCode = SocketManager.ErrorCode = RealTimeError.RealTimeAIBoardProtocolError;
                                    break;
                                }
                                if (rtcArgs.CurrentParameters.CurrentRealTimeParameters.MajorVersion != 2)
                                {
                                    CommRealTimeTraceSource.TraceEvent(TraceEventType.Error, (int)IdCommRealTimeError.RTCVersionIncorrect, "RTC Version is incorrect {0}", rtcArgs.CurrentParameters.CurrentRealTimeParameters.Version);
                                    rtcArgs.CurrentState = StmRealTimeState.RTC_STATE_BAD_DATA;
                                    rtcArgs.CurrentParameters.DeviceErrorCode = SocketManager.ErrorCode = RealTimeError.RealTimeAIBoardVersionError;
                                    break;
                                }
                                // Bytes 3 and 4 are read as the error code only after both version
                                // checks pass.
                                rtcArgs.CurrentParameters.SetErrorCode(SignalInData[3], SignalInData[4]);

                                break;
                            // Ready and error states share one layout: error code in bytes 1 and
                            // 2, cooldown time in bytes 3 and 4.
                            case StmRealTimeState.RTC_STATE_XX_READY:
                            case StmRealTimeState.RTC_STATE_XX_ERROR:
                                rtcArgs.CurrentParameters.SetErrorCode(SignalInData[1], SignalInData[2]);
                                rtcArgs.CurrentParameters.SetCooldownTime(SignalInData[3], SignalInData[4]);
                                break;
                            // Acquisition states carry two acquisition parameter bytes followed by
                            // one scan-motion status byte.
                            case StmRealTimeState.RTC_STATE_ACQ_READY:
                            case StmRealTimeState.RTC_STATE_ACQ_STARTED:
                                rtcArgs.SetAcquisitionParameters(SignalInData[1], SignalInData[2]);
                                rtcArgs.SetScanMotionStatus(SignalInData[3]);
                                break;

                            case StmRealTimeState.RTC_STATE_RELAX_READY:
                            case StmRealTimeState.RTC_STATE_RELAX_COOLDOWN:
                                rtcArgs.CurrentParameters.SetCooldownTime(SignalInData[1], SignalInData[2]);
                                break;

                            case StmRealTimeState.RTC_STATE_XX_COLLIMATED:
                                rtcArgs.SetColumnLimitStatus(SignalInData[1]);
                                break;
                            // The done state and all exposed states share one layout: exposure
                            // time in bytes 1 and 2, delay time in bytes 3 and 4.
                            case StmRealTimeState.RTC_STATE_ACQ_DONE:
                            case StmRealTimeState.RTC_STATE_ACQ_EXPOSED:
                            case StmRealTimeState.RTC_STATE_ACQ_EXPOSED_1:
                            case StmRealTimeState.RTC_STATE_ACQ_EXPOSED_2:
                            case StmRealTimeState.RTC_STATE_ACQ_EXPOSED_3:
                            case StmRealTimeState.RTC_STATE_ACQ_EXPOSED_4:
                                rtcArgs.CurrentParameters.SetExposureTime(SignalInData[1], SignalInData[2]);
                                rtcArgs.CurrentParameters.SetDelayTime(SignalInData[3], SignalInData[4]);
                                break;
                           
                            // Offset states reuse the exposure-time pair and add a position status
                            // in byte 3.
                            case StmRealTimeState.RTC_STATE_OFFSET_Y:
                            case StmRealTimeState.RTC_STATE_OFFSET_Y_BACK:
                                rtcArgs.CurrentParameters.SetExposureTime(SignalInData[1], SignalInData[2]);
                                rtcArgs.CurrentParameters.SetPositionStatus(SignalInData[3]);
                                break;
                            case StmRealTimeState.RTC_STATE_OFFSET_YA:
                                // Factory board testing only. Byte 1 feeds the keypad, laser and
                                // switch status together, bytes 2 to 9 the eight motors, byte 10
                                // the X-ray status and bytes 11 and 12 the laser position.
                                if (FactoryBoardTesting)
                                {
                                    rtcArgs.CurrentMaintenanceParameters.CurrentKeypadStatus.SetStatus(SignalInData[1]);
                                    rtcArgs.CurrentMaintenanceParameters.CurrentLasersStatus.SetStatus(SignalInData[1]);
                                    rtcArgs.CurrentMaintenanceParameters.CurrentSwitchStatus.SetStatus(SignalInData[1]);


                                    rtcArgs.CurrentMaintenanceParameters.RMotorStatus.SetStatus(SignalInData[2]);
                                    rtcArgs.CurrentMaintenanceParameters.XMotorStatus.SetStatus(SignalInData[3]);
                                    rtcArgs.CurrentMaintenanceParameters.YMotorStatus.SetStatus(SignalInData[4]);
                                    rtcArgs.CurrentMaintenanceParameters.SXMotorStatus.SetStatus(SignalInData[5]);
                                    rtcArgs.CurrentMaintenanceParameters.SYMotorStatus.SetStatus(SignalInData[6]);
                                    

                                    rtcArgs.CurrentMaintenanceParameters.WMotorStatus.SetStatus(SignalInData[7]);
                                    rtcArgs.CurrentMaintenanceParameters.CMotorStatus.SetStatus(SignalInData[8]);
                                    rtcArgs.CurrentMaintenanceParameters.LMotorStatus.SetStatus(SignalInData[9]);
                                   

                                    rtcArgs.CurrentMaintenanceParameters.CurrentXRayStatus.SetStatus(SignalInData[10]);

                                    rtcArgs.CurrentMaintenanceParameters.CurrentLasersStatus.SetPosition(SignalInData[11], SignalInData[12]);

                                }
                                else
                                {
                                    // Outside board testing this state is rejected: it is logged
                                    // and skipped, so nothing reaches the STM for this frame.
                                    CommRealTimeTraceSource.TraceEvent(TraceEventType.Error, 145, "RTC State {0} is incorrect ", rtcArgs.CurrentState);
                                    continue;
                                }

                                break;
                            // Same maintenance layout as RTC_STATE_OFFSET_YA, except that bytes 11
                            // and 12 carry the error code.
                            case StmRealTimeState.RTC_STATE_OFFSET_YB:
                                if (FactoryBoardTesting)
                                {
                                    rtcArgs.CurrentMaintenanceParameters.CurrentKeypadStatus.SetStatus(SignalInData[1]);
                                    rtcArgs.CurrentMaintenanceParameters.CurrentLasersStatus.SetStatus(SignalInData[1]);
                                    rtcArgs.CurrentMaintenanceParameters.CurrentSwitchStatus.SetStatus(SignalInData[1]);


                                    rtcArgs.CurrentMaintenanceParameters.RMotorStatus.SetStatus(SignalInData[2]);
                                    rtcArgs.CurrentMaintenanceParameters.XMotorStatus.SetStatus(SignalInData[3]);
                                    rtcArgs.CurrentMaintenanceParameters.YMotorStatus.SetStatus(SignalInData[4]);
                                    rtcArgs.CurrentMaintenanceParameters.SXMotorStatus.SetStatus(SignalInData[5]);
                                    rtcArgs.CurrentMaintenanceParameters.SYMotorStatus.SetStatus(SignalInData[6]);


                                    rtcArgs.CurrentMaintenanceParameters.WMotorStatus.SetStatus(SignalInData[7]);
                                    rtcArgs.CurrentMaintenanceParameters.CMotorStatus.SetStatus(SignalInData[8]);
                                    rtcArgs.CurrentMaintenanceParameters.LMotorStatus.SetStatus(SignalInData[9]);
                                    

                                    rtcArgs.CurrentMaintenanceParameters.CurrentXRayStatus.SetStatus(SignalInData[10]);

                                    rtcArgs.CurrentParameters.SetErrorCode(SignalInData[11], SignalInData[12]);
                                }
                                else
                                {
                                    CommRealTimeTraceSource.TraceEvent(TraceEventType.Error, 146, "RTC State {0} is incorrect ", rtcArgs.CurrentState);
                                    continue;
                                }

                                break;
                            // Reached when OnSignalFromSocket replaced byte 0 after too many bad
                            // frames, or when OnSocketTimeout forced it; the error code is
                            // whatever SocketManager last recorded.
                            case StmRealTimeState.RTC_STATE_BAD_DATA:
                                rtcArgs.CurrentParameters.DeviceErrorCode = SocketManager.ErrorCode;
                                break;
                            // Carries no payload; RunManager seeds this state so the first
                            // forwarded cycle reports it.
                            case StmRealTimeState.RTC_STATE_DATA_READY:
                                break;

                            default:
                                // Maintenance states lie in 0x40 to 0x5A inclusive and share bytes
                                // 1 to 10 with the board-testing layout; bytes 11 to 14 depend on
                                // the exact state. Any other value is logged and skipped.
                                if ((int)rtcArgs.CurrentState >= 0x40 && (int)rtcArgs.CurrentState <= 0x5A)
                                {
                                    rtcArgs.CurrentMaintenanceParameters.CurrentKeypadStatus.SetStatus(SignalInData[1]);
                                    rtcArgs.CurrentMaintenanceParameters.CurrentLasersStatus.SetStatus(SignalInData[1]);
                                    rtcArgs.CurrentMaintenanceParameters.CurrentSwitchStatus.SetStatus(SignalInData[1]);
                                    
                                    rtcArgs.CurrentMaintenanceParameters.RMotorStatus.SetStatus(SignalInData[2]);
                                    rtcArgs.CurrentMaintenanceParameters.XMotorStatus.SetStatus(SignalInData[3]);
                                    rtcArgs.CurrentMaintenanceParameters.YMotorStatus.SetStatus(SignalInData[4]);
                                    rtcArgs.CurrentMaintenanceParameters.SXMotorStatus.SetStatus(SignalInData[5]);
                                    rtcArgs.CurrentMaintenanceParameters.SYMotorStatus.SetStatus(SignalInData[6]);


                                    rtcArgs.CurrentMaintenanceParameters.WMotorStatus.SetStatus(SignalInData[7]);
                                    rtcArgs.CurrentMaintenanceParameters.CMotorStatus.SetStatus(SignalInData[8]);
                                    rtcArgs.CurrentMaintenanceParameters.LMotorStatus.SetStatus(SignalInData[9]); 


                                    rtcArgs.CurrentMaintenanceParameters.CurrentXRayStatus.SetStatus(SignalInData[10]);
                                    // Maintenance states not listed below keep only the common
                                    // bytes 1 to 10.
                                    switch (rtcArgs.CurrentState)
                                    {
                                        case StmRealTimeState.RTC_STATE_XX_NOT_READY:
                                        case StmRealTimeState.RTC_STATE_ACQ_NOT_READY:
                                            break;
                                        case StmRealTimeState.RTC_STATE_READ_ERROR_CODE:
                                            rtcArgs.CurrentParameters.SetErrorCode(SignalInData[11], SignalInData[12]);
                                            break;
                                        case StmRealTimeState.RTC_STATE_READ_POSITION:
                                            rtcArgs.CurrentMaintenanceParameters.YMotorStatus.SetPosition(SignalInData[11], SignalInData[12]);
                                            rtcArgs.CurrentMaintenanceParameters.YMotorStatus.SetOffset(SignalInData[13], SignalInData[14]);
                                            break;
                                        case StmRealTimeState.RTC_STATE_READ_VOLT_VALUE:
                                            rtcArgs.CurrentMaintenanceParameters.XMotorStatus.SetPosition(SignalInData[11], SignalInData[12]);
                                            break;
                                        case StmRealTimeState.RTC_STATE_READ_U_SIGNAL1:
                                            rtcArgs.CurrentMaintenanceParameters.RMotorStatus.SetPosition(SignalInData[11], SignalInData[12]);
                                            break;
                                        case StmRealTimeState.RTC_STATE_READ_U_SIGNAL2:
                                            rtcArgs.CurrentMaintenanceParameters.CurrentLasersStatus.SetPosition(SignalInData[11], SignalInData[12]);
                                            break;
                                        case StmRealTimeState.RTC_STATE_READ_V_SIGNAL1:
                                        case StmRealTimeState.RTC_STATE_READ_V_SIGNAL2:
                                            // For the V signal reads, bytes 11 to 14 are stored as
                                            // raw parts without conversion.
                                            rtcArgs.CurrentMaintenanceParameters.RealTimeData.Part1 = SignalInData[11];
                                            rtcArgs.CurrentMaintenanceParameters.RealTimeData.Part2 = SignalInData[12];
                                            rtcArgs.CurrentMaintenanceParameters.RealTimeData.Part3 = SignalInData[13];
                                            rtcArgs.CurrentMaintenanceParameters.RealTimeData.Part4 = SignalInData[14];
                                            break;
                                        case StmRealTimeState.RTC_STATE_READ_CYCLE_COUNT:
                                        case StmRealTimeState.RTC_STATE_READ_XX_SIGNAL1:
                                            rtcArgs.CurrentMaintenanceParameters.SetCycleCount(SignalInData[11], SignalInData[12]);
                                            break;
                                        //xray voltage current exposure time
                                        case StmRealTimeState.RTC_STATE_READ_XX_SIGNAL2:
                                            // Byte 11 is cast directly to XRayCalibrationStatus;
                                            // bytes 12 to 14 then give voltage, current and a
                                            // single exposure-time byte.
                                            rtcArgs.CurrentMaintenanceParameters.XRayParameters.Status = (XRayCalibrationStatus)SignalInData[11];
                                            rtcArgs.CurrentMaintenanceParameters.XRayParameters.Voltage = SignalInData[12];
                                            rtcArgs.CurrentMaintenanceParameters.XRayParameters.Current = SignalInData[13];
                                            rtcArgs.CurrentMaintenanceParameters.XRayParameters.SetExposureTime(SignalInData[14]);
                                            break;
                                        //XRAY status, Feedback A B
                                        case StmRealTimeState.RTC_STATE_READ_XX_POSITION:
                                            rtcArgs.CurrentMaintenanceParameters.XRayParameters.Status = (XRayCalibrationStatus)SignalInData[11];
                                            rtcArgs.CurrentMaintenanceParameters.XRayParameters.SetFeedbackParameters(SignalInData[12], SignalInData[13]);
                                            break;

                                        case StmRealTimeState.RTC_STATE_READ_XX_OFFSET_POSITION:
                                        case StmRealTimeState.RTC_STATE_READ_XX_SET_POSITION:
                                            rtcArgs.CurrentMaintenanceParameters.XRayParameters.ModulationLevel = (int)SignalInData[11];
                                            break;

                                        default:
                                            break;
                                    }
                                }
                                else
                                {
                                    CommRealTimeTraceSource.TraceEvent(TraceEventType.Error, 150, "RTC State {0} is incorrect ", rtcArgs.CurrentState);
                                    continue;
                                }
                                break;
                        }
                    } //lock (SignalInData)

                // Debug subscribers get their own args object instead of the chain link, raised
                // through BeginInvoke so the pump does not wait for their handlers.
                if (DebugRtcEvent != null)
                {
                    StmFromRealTimeEventArgs debugEventArgs = new StmFromRealTimeEventArgs();
                    debugEventArgs = new StmFromRealTimeEventArgs();
                    debugEventArgs.CurrentParameters = rtcArgs.CurrentParameters;
                    debugEventArgs.CurrentMaintenanceParameters = rtcArgs.CurrentMaintenanceParameters;
                    debugEventArgs.CurrentState = rtcArgs.CurrentState;

                    //for prognusis intensity info
                    debugEventArgs.AcquisitionCurrentLevel = rtcArgs.AcquisitionCurrentLevel;
                    debugEventArgs.AcquisitionVoltageLevel = rtcArgs.AcquisitionVoltageLevel;
                    // Trimming before adding keeps the history at six entries or fewer.
                    if (this.RTCMessages.Count > 5)
                    {
                        this.RTCMessages.RemoveAt(0);
                    }
                    RTCMessages.Add(SignalInDebugData);
                    DebugRtcEvent.BeginInvoke(this, debugEventArgs, null, null);
                }
                // Marking the link in use before sending makes the next cycle move past it while
                // the STM still holds it.
                rtcArgs.IsEmpty = false;
                // Called synchronously on the pump thread, so a slow STM handler delays the next
                // decode.
                SendSignalToStm(rtcArgs);
            } // while (!IsTerminating)
        }

        /// <summary>
        /// Runs on the CommRealTimeSignalOutPump thread. Each wake or timeout sends the head of
        /// STMMessages, so the most recent STM frame is repeated every signalOutInterval ms until a
        /// newer one is queued.
        /// </summary>
        private void SignalOutPump()
        {
            while (!IsTerminating)
            {
                SignalOutReceived.WaitOne(signalOutInterval, false);

                // Uses the same lock as OnSignalFromStm, so packing and queueing never overlap
                // with a send.
                lock (SignalOutData)
                {
                    if (this.STMMessages.Count > 0)
                    {
                        byte[] debugBytes = this.STMMessages[0];
                        SendSignalToSocket(debugBytes);
                        // Removing the head only when another entry follows keeps one frame
                        // queued. For example, with [A] the pump sends A every cycle; with [A, B]
                        // it sends and drops A, then repeats B.
                        if (this.STMMessages.Count > 1)
                        {
                            this.STMMessages.RemoveAt(0);
                        }
                    }


                    // Debug snapshot of the latest decoded RTC state, raised on every out cycle
                    // when subscribers exist.
                    StmFromRealTimeEventArgs debugEventArgs = new StmFromRealTimeEventArgs();
                    debugEventArgs = new StmFromRealTimeEventArgs();
                    debugEventArgs.CurrentParameters = rtcArgs.CurrentParameters;
                    debugEventArgs.CurrentMaintenanceParameters = rtcArgs.CurrentMaintenanceParameters;
                    debugEventArgs.CurrentState = rtcArgs.CurrentState;

                    //for prognusis intensity info
                    debugEventArgs.AcquisitionCurrentLevel = rtcArgs.AcquisitionCurrentLevel;
                    debugEventArgs.AcquisitionVoltageLevel = rtcArgs.AcquisitionVoltageLevel;
                    if (DebugRtcEvent != null)
                    {
                        DebugRtcEvent.BeginInvoke(this, debugEventArgs, null, null);
                    }

                    // Discards any wake signalled between the wait returning and this point;
                    // frames still queued are sent on a later cycle.
                    SignalOutReceived.Reset();
                } //lock (SignalOutData)
            } // while (!IsTerminating)
        }


        /// <summary>
        /// Called by the socket manager on a receive timeout. Forcing byte 0 to RTC_STATE_BAD_DATA
        /// makes the next decode report the socket's error code to the STM instead of repeating
        /// stale data.
        /// </summary>
        private void OnSocketTimeout(RealTimeError errorCode)
        {
            CommRealTimeTraceSource.TraceEvent(TraceEventType.Start, (int)IdCommRealTimeCall.OnSocketTimeout, "OnSocketTimeout");
            lock (SignalInData)
            {
                SignalInData[0] = (byte)StmRealTimeState.RTC_STATE_BAD_DATA;
            } //lock (SignalInData)
            SignalInReceived.Set();

            // A missing controller ends the manager: both pump loops stop after their current
            // cycle, and the termination handler, if set, is notified. The threads are not joined
            // here.
            if (errorCode == RealTimeError.RealTimeNotInstalled)
            {
                IsTerminating = true;
                SignalInReceived.Set();
                if (SendTerminationNotification != null)
                {
                    SendTerminationNotification();
                }
            }
            CommRealTimeTraceSource.TraceEvent(TraceEventType.Verbose, (int)IdCommRealTimeVerbose.OnSocketTimeoutDone, "OnSocketTimeout is done");
        }


        /// <summary>
        /// Receive callback from the socket manager. Frames of 1 to 16 bytes are accepted; a
        /// shorter frame overwrites only its own length, so trailing SignalInData bytes keep
        /// earlier values.
        /// </summary>
        private void OnSignalFromSocket(byte[] data)
        {
            if (data == null)
            {
                CommRealTimeTraceSource.TraceEvent(TraceEventType.Error, (int)IdCommRealTimeError.NullData, "Data is null");
                return;
            }
            if (data.Length == 0 || data.Length > SignalInData.Length)
            {
                CommRealTimeTraceSource.TraceEvent(TraceEventType.Error, (int)IdCommRealTimeError.DataIncorrect, "Data length is incorrect: {0}", data.Length);
                return;
            }

            // Analyze the state
            Boolean stateIsValidFlag = false;
            byte checksum = 0;
            // A frame is valid only when byte 0 is below RTC_STATE_DATA_READY, matches a defined
            // StmRealTimeState value, and all its bytes, checksum included, add up to 0 modulo
            // 256. For example, bytes 0x05, 0x10 and 0xEB sum to 256, which wraps the byte
            // accumulator to 0.
            if (data[0] < (byte)StmRealTimeState.RTC_STATE_DATA_READY)
            {
                foreach (StmRealTimeState i in Enum.GetValues(typeof(StmRealTimeState)))
                {
                    if (data[0] == (byte)i)
                    {
                        stateIsValidFlag = true;
                        foreach (byte b in data)
                        {
                            checksum += b;
                        }
                        break;
                    }
                }
            }
            // Validate the checksum
            if (checksum != 0 || stateIsValidFlag == false)
            {
                CommRealTimeTraceSource.TraceEvent(TraceEventType.Error, (int)IdCommRealTimeError.DataIncorrect, "Data is incorrect. Checksum is {0}, State is {1}", checksum, data[0]);
                // Bad frames are dropped until the counter reaches MaxBadSignalCount. With a limit
                // of 3, the first two are ignored and the third is passed on as
                // RTC_STATE_BAD_DATA, as is each later one until a valid frame resets the counter.
                if (checked(++BadDataCounter) < PanoramicConfiguration.CommRealTimeProperties.MaxBadSignalCount)
                {
                    return;
                }
                SocketManager.ErrorCode = RealTimeError.RealTimeBadDataError;
                // Overwrites byte 0 of the caller's array, so the socket manager's buffer also
                // holds the substituted state.
                data[0] = (byte)StmRealTimeState.RTC_STATE_BAD_DATA;
            }
            else
            {
                // A valid frame clears both the bad-frame run and the socket error code that
                // BAD_DATA reports.
                BadDataCounter = 0;
                SocketManager.ErrorCode = RealTimeError.RealTimeOk;
            }

            lock (SignalInData)
            {
                Array.Copy(data, SignalInData, data.Length);
                if (DebugRtcEvent != null)
                {
                    Array.Copy(data, SignalInDebugData, data.Length);
                }
            } //lock (SignalInData)
            // Set after the lock is released so the woken pump can take the lock at once.
            SignalInReceived.Set();
        }


        /// <summary>
        /// Entry point returned by SignalFromStmHandler. Packs the STM request into SignalOutData,
        /// queues it and wakes both pumps: the in-pump re-sends the current RTC state and the
        /// out-pump sends the new frame.
        /// </summary>
        private void OnSignalFromStm(StmToRealTimeEventArgs args)
        {
            if (args == null)
            {
                CommRealTimeTraceSource.TraceEvent(TraceEventType.Error, (int)IdCommRealTimeError.NullArgument, "StmToRealTimeEventArgs is null");
                return;
            }
            // Waking the in-pump first gives the STM a fresh RTC report for each request, even
            // when no new frame has arrived.
            SignalInReceived.Set();

            int checksum, i;
            lock (SignalOutData)
            {
                SignalOutData[0] = (byte)args.CurrentState; //First state is STM state
                // For STM_STATE_ACS_CALIB and STM_STATE_ACS_OFFSET only byte 0 changes; bytes 1 to
                // 6 keep the previous frame's values.
                if ((args.CurrentState !=StmDriverState.STM_STATE_ACS_CALIB)
                    && (args.CurrentState !=StmDriverState.STM_STATE_ACS_OFFSET))
                {
                    // Normal states send projection, voltage, current, segmentation map, patient
                    // size and jaw size; procedure updates send a maintenance layout instead.
                    if (args.CurrentState !=StmDriverState.STM_STATE_PROCEDURE_UPDATE)
                    {
                        SignalOutData[1] = (byte)args.CurrentParameters.CurrentAcquisitionProjection;
                        SignalOutData[2] = args.CurrentParameters.CurrentAcquisitionVoltage;
                        SignalOutData[3] = args.CurrentParameters.CurrentAcquisitionCurrent;
                        SignalOutData[4] = (byte)args.CurrentParameters.CurrentSegmentationMap;
                        SignalOutData[5] = (byte)args.CurrentParameters.CurrentPatientSize;
                        SignalOutData[6] = (byte)args.CurrentParameters.CurrentJawSize;
                    }
                    else
                    {
                        SignalOutData[1] = (byte)args.CurrentMaintenanceParameters.CurrentProcedure;
                        SignalOutData[2] = (byte)args.CurrentMaintenanceParameters.CurrentProcedureStatus;

                        // Bytes 3 to 6 depend on the parameter type of the procedure status;
                        // unused bytes are zeroed so no earlier values carry into the frame.
                        switch (args.CurrentMaintenanceParameters.CurrentProcedureStatus.ParameterType)
                        {
                            case MaintenanceParameterType.ProjectionAngle:
                                SignalOutData[3] = (byte)args.CurrentMaintenanceParameters.SelectedRealTimeData;
                                SignalOutData[4] = 0;
                                SignalOutData[5] = 0;
                                SignalOutData[6] = 0;
                                break;
                            case MaintenanceParameterType.Segmentation:
                                SignalOutData[3] = args.CurrentMaintenanceParameters.SelectedModulationLevel;
                                SignalOutData[4] = 0;
                                SignalOutData[5] = 0;
                                SignalOutData[6] = 0;
                                break;
                            case MaintenanceParameterType.ColumnCenterOffset:
                                SignalOutData[3] = args.CurrentMaintenanceParameters.CollimatorParameters.OffsetCenterX;
                                SignalOutData[4] = 0;
                                SignalOutData[5] = 0;
                                SignalOutData[6] = 0;
                                break;
                            case MaintenanceParameterType.ColumnFrameOffset:
                                SignalOutData[3] = args.CurrentMaintenanceParameters.CollimatorParameters.OffsetLeft;
                                SignalOutData[4] = args.CurrentMaintenanceParameters.CollimatorParameters.OffsetRight;
                                SignalOutData[5] = args.CurrentMaintenanceParameters.CollimatorParameters.OffsetTop;
                                SignalOutData[6] = args.CurrentMaintenanceParameters.CollimatorParameters.OffsetBottom;
                                break;
                            case MaintenanceParameterType.XRayParameters:
                                SignalOutData[3] = (byte)args.CurrentMaintenanceParameters.SelectedVoltage;
                                SignalOutData[4] = (byte)args.CurrentMaintenanceParameters.SelectedCurrent;
                                SignalOutData[5] = 0;
                                SignalOutData[6] = 0;
                                break;
                            default:
                                SignalOutData[3] = 0;
                                SignalOutData[4] = 0;
                                SignalOutData[5] = 0;
                                SignalOutData[6] = 0;
                                break;

                        }
                    }

                }

                // Calculate Checksum
                checksum = 256;
                // The checksum makes all eight bytes sum to 0 modulo 256: if bytes 0 to 6 sum to
                // 6, it is 250, and 6 + 250 = 256. A sum over 256 goes negative, for example 300
                // gives -44, which the unchecked byte cast turns into 212, and 300 + 212 = 512.
                for (i = 0; i < 7; i++)
                {
                    checksum = checksum - SignalOutData[i];
                }
                SignalOutData[7] = (byte)checksum;
            } //lock (SignalOutData)

            CommRealTimeTraceSource.TraceEvent(TraceEventType.Verbose, (int)IdCommRealTimeVerbose.OnSignalFromSTM, "OnSignalFromStm is out");
            
            // Trimming before adding keeps the queue at six entries or fewer, under the lock the
            // out-pump holds while sending.
            lock (SignalOutData)
            {
            if (this.STMMessages.Count > 5)
            {
                this.STMMessages.RemoveAt(0);
            }             
            STMMessages.Add(SignalOutData);
            } //lock (SignalOutData)
            // Signalled after the lock is released so SignalOutPump can take it on waking.
            SignalOutReceived.Set();
        }

        #endregion

        #region Thread to Terminate, called on termination of the Sdk.common

        /// <summary>
        /// Shutdown body, run on its own background thread. The out-pump is not signalled, so it
        /// leaves only after its current wait of up to signalOutInterval ms; a pump still running
        /// after TerminateWaitInterval is aborted.
        /// </summary>
        private void TerminateManager()
        {
            CommRealTimeTraceSource.TraceEvent(TraceEventType.Start, (int)IdCommRealTimeCall.TerminateManager, "TerminateManager");
            IsTerminating = true;

            // Wakes the in-pump so its loop reaches the IsTerminating check after at most one more
            // cycle, without waiting out its interval.
            SignalInReceived.Set();

            SocketManager.TerminateManager();

            // Exceptions from Join or Abort are swallowed, including the null reference raised
            // when RunManager failed before this thread was created, so the remaining shutdown
            // steps still run.
            try
            {
                if (!SignalInPumpThread.Join(PanoramicConfiguration.CommRealTimeProperties.TerminateWaitInterval))
                {
                    SignalInPumpThread.Abort();
                    CommRealTimeTraceSource.TraceEvent(TraceEventType.Warning, (int)IdCommRealTimeCall.SignalInPumpAbort, "SignalInPump thread aborted");
                }
            }
            catch
            {
            }
            SignalInPumpThread = null;

            try
            {
                if (!SignalOutPumpThread.Join(PanoramicConfiguration.CommRealTimeProperties.TerminateWaitInterval))
                {
                    SignalOutPumpThread.Abort();
                    CommRealTimeTraceSource.TraceEvent(TraceEventType.Warning, (int)IdCommRealTimeCall.SignalOutPumpAbort, "SignalOutPump thread aborted");
                }
            }
            catch
            {
            }
            SignalOutPumpThread = null;

            CommRealTimeTraceSource.TraceEvent(TraceEventType.Verbose, (int)IdCommRealTimeVerbose.ManagerTerminated, "RTC Comm Manager terminated");

            // Lets the caller of TerminateManager(ManualResetEvent) stop waiting; skipped when no
            // event was supplied.
            if (TerminationDoneEvent != null)
            {
                TerminationDoneEvent.Set();
            }
        }

        #endregion

        #region  ICommRealTimeManager Members

        /// <summary>
        /// A null value is ignored, keeping any handler already set.
        /// </summary>
        public CommRealTimeTerminatedType TerminationNotificationHandler
        {
            set
            {
                if (value != null)
                {
                    SendTerminationNotification = value;
                }
            }
        }

        /// <summary>
        /// Returns the oldest recorded debug frame, or null if none was recorded; the list fills
        /// only while DebugRtcEvent has subscribers.
        /// </summary>
        [SecurityPermission(SecurityAction.Demand, ControlThread = true)]
        public byte[] GetRTCCommBuffer()
        {
            if (this.RTCMessages.Count > 0)
            {
                return this.RTCMessages[0];
            }
            return null;

        }
        /// <summary>
        /// Returns the head of the outgoing queue, which is the frame SignalOutPump sends next, or
        /// null before any STM request.
        /// </summary>
        [SecurityPermission(SecurityAction.Demand, ControlThread = true)]
        public byte[] GetSTMCommBuffer()
        {
            
            if (this.STMMessages.Count>0)
            {
                return this.STMMessages[0];
            }
            return null;
           
        }
        /// <summary>
        /// Demands UDP connect permission to the controller's address and port before anything
        /// starts; a denied demand throws before any thread exists.
        /// </summary>
        [NetworkInformationPermission(SecurityAction.Demand, Unrestricted = true)]
        public void RunManager()
        {
            SocketPermission permission = new SocketPermission(NetworkAccess.Connect, TransportType.Udp, PanComm.IPRealTimeController.ToString(),(int)PanComm.RealTimePort);
            permission.Demand();

            // Resetting the state bytes makes the first forwarded in-pump cycle report
            // RTC_STATE_DATA_READY rather than a leftover frame.
            SignalOutData[0] = 0;
            SignalInData[0] = (byte)StmRealTimeState.RTC_STATE_DATA_READY;

            IsTerminating = false;
            this.BadDataCounter = 0;

            try
            {
                // The socket starts before the pumps so their first sends and waits have a live
                // link; on any failure, everything started so far is stopped and the exception is
                // rethrown.
                SocketManager.RunManager();
                SignalInPumpThread = new Thread(SignalInPump);
                SignalInPumpThread.IsBackground = true;
                SignalInPumpThread.Name = "CommRealTimeSignalInPump";
                SignalInPumpThread.Start();

                SignalOutPumpThread = new Thread(SignalOutPump);
                SignalOutPumpThread.IsBackground = true;
                SignalOutPumpThread.Name = "CommRealTimeSignalOutPump";
                SignalOutPumpThread.Start();
            }
            catch
            {
                TerminateManager();
                throw;
            }
        }

        /// <summary>
        /// Returns at once; shutdown runs on a background thread, and terminationDoneEvent is set
        /// when it finishes.
        /// </summary>
        [SecurityPermission(SecurityAction.Demand, ControlThread = true)]
        public void TerminateManager(ManualResetEvent terminationDoneEvent)
        {
            CommRealTimeTraceSource.TraceEvent(TraceEventType.Information, (int)IdCommRealTimeInformation.ManagerTerminating, "RTC Comm Manager is terminating");
            this.TerminationDoneEvent = terminationDoneEvent;
            Thread threadTerminateManager = new Thread(TerminateManager);
            threadTerminateManager.IsBackground = true;
            threadTerminateManager.Name = "CommRealTimeTerminateManager";
            threadTerminateManager.Start();
        }

        /// <summary>
        /// The STM calls this delegate to send requests; each call runs OnSignalFromStm on the
        /// caller's thread.
        /// </summary>
        public StmSignalOutType<StmToRealTimeEventArgs> SignalFromStmHandler
        {
            get
            {
                return OnSignalFromStm;
            }
        }

        /// <summary>
        /// Assigning null disables forwarding but leaves the stored delegate in place.
        /// </summary>
        public StmSignalInType<StmFromRealTimeEventArgs> SignalToStmHandler
        {
            set
            {
                if (value != null)
                {
                    SendSignalToStm = value;
                    this.signalToStmValid = true;
                }
                else
                {
                    this.signalToStmValid = false;
                    CommRealTimeTraceSource.TraceEvent(TraceEventType.Verbose, (int)IdCommRealTimeError.SignalToStmFalse, "signalToStmValid is false");
                }
            }
        }

        /// <summary>
        /// Subscribing enables debug copies: RTCMessages and SignalInDebugData fill only while this
        /// has handlers, and both pumps raise it asynchronously.
        /// </summary>
        public event EventHandler<StmFromRealTimeEventArgs> DebugRtcEvent;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Closes both wake events and disposes the socket manager only on an explicit Dispose;
        /// call it after shutdown has finished, since both pumps wait on these events. Calls after
        /// the first do nothing.
        /// </summary>
        private void Dispose(Boolean disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    SignalInReceived.Close();
                    SignalInReceived = null;
                    SignalOutReceived.Close();
                    SignalOutReceived = null;
                    TerminationDoneEvent = null;
                    SocketManager.Dispose();
                    SocketManager=null;
                }
                disposed = true;
                CommRealTimeTraceSource.TraceEvent(TraceEventType.Verbose , (int)IdCommRealTimeVerbose.ManagerDisposed, "RTC Comm Manager disposed");
            }
        }
        #endregion
    }
}
