/*
 * Drives hardware outputs by writing one shared bit pattern to a parallel port data register, and
 * reads a status register one address above it. The constructor reads every bit mask and the port
 * address from configuration once. Each Start method sets or clears bits in currentOutput under a
 * lock and then writes the whole pattern to the port. Each Make or Switch method calls a Start
 * method and then arms a one-shot timer whose callback calls the matching Stop method. StopAll
 * disarms all four timers and then writes the all-off pattern.
 */
using System;
using System.Threading;
using SolriDor.ProductPAN;

namespace SolriDor.Production
{
    /// <summary>
    /// Only Up is tested directly. Any other value, not just Down, is treated as the downward
    /// direction by StartColumnMotion and GetColumnStatus.
    /// </summary>
    public enum ColumnMotion
    {
        Up = 0,
        Down = -1
    }

    public class PanoramicAutomation : IDisposable
    {
        #region Constructor

        public PanoramicAutomation()
        {
            parallelPortDataAddress = PanoramicConfiguration.PanoramicAutomationProperties.ParallelPortDataAddress;
            // For example, a data address of 0x378 gives a status address of 0x379.
            parallelPortStatusAddress = (ushort)(parallelPortDataAddress + 1);
            exposureSwitchOn = PanoramicConfiguration.PanoramicAutomationProperties.ExposureSwitchOn;
            columnUpOn = PanoramicConfiguration.PanoramicAutomationProperties.ColumnUpOn;
            columnDownOn = PanoramicConfiguration.PanoramicAutomationProperties.ColumnDownOn;
            wandsOn = PanoramicConfiguration.PanoramicAutomationProperties.WandsOn;
            lasersOn = PanoramicConfiguration.PanoramicAutomationProperties.LasersOn;
            allOff = PanoramicConfiguration.PanoramicAutomationProperties.AllOff;
            columnHome1On = PanoramicConfiguration.PanoramicAutomationProperties.ColumnHome1On;
            columnHome2On = PanoramicConfiguration.PanoramicAutomationProperties.ColumnHome2On;

            // Timers built without a due time stay disarmed until Change arms them. Callbacks run
            // on thread-pool threads, which is why every port write takes outputLock.
            ExposureTimer = new Timer(new TimerCallback(this.OnExposureTimer));
            ColumnTimer = new Timer(new TimerCallback(this.OnMotionTimer));
            WandsTimer = new Timer(new TimerCallback(this.OnWandsTimer));
            LasersTimer = new Timer(new TimerCallback(this.OnLasersTimer));

            // This only sets the in-memory pattern. Nothing reaches the port until a Start, Stop
            // or StopAll call writes it.
            currentOutput = allOff;
        }

        #endregion

        #region Setting Current Output To Port

        public void StartExposure()
        {
            lock (outputLock)
            {
                // This assigns rather than ORs, so starting an exposure drops any column, wands or
                // laser bits from the pattern.
                currentOutput = exposureSwitchOn;
                ParallelPortIO.Output(parallelPortDataAddress, currentOutput);
            }
        }

        public void StopExposure()
        {
            lock (outputLock)
            {
                // This writes allOff, so an exposure ending also switches off column, wands and
                // lasers, not only the exposure bit.
                currentOutput = allOff;
                ParallelPortIO.Output(parallelPortDataAddress, currentOutput);
            }
        }

        public void MakeExposure(int exposureTime)
        {
            StartExposure();
            // The period is Infinite, so the timer fires once. Calling again before it fires
            // re-arms it from now, which extends the exposure.
            ExposureTimer.Change(exposureTime, Timeout.Infinite);
        }

        private void OnExposureTimer(object state)
        {
            StopExposure();
        }

        public void StartColumnMotion(ColumnMotion direction)
        {
            lock (outputLock)
            {
                if (direction == ColumnMotion.Up)
                    currentOutput |= columnUpOn;
                else
                    currentOutput |= columnDownOn;

                ParallelPortIO.Output(parallelPortDataAddress, currentOutput);
            }
        }

        public void StopColumnMotion()
        {
            lock (outputLock)
            {
                // Both direction bits are cleared whichever one was set. For example, masks 0x02
                // and 0x04 leave currentOutput ANDed with ~0x06.
                currentOutput &= (ushort) ~(columnUpOn | columnDownOn);
                ParallelPortIO.Output(parallelPortDataAddress, currentOutput);
            }
        }

        public void MakeColumnMotion(ColumnMotion direction, int motionTimeout)
        {
            StartColumnMotion(direction);
            ColumnTimer.Change(motionTimeout, Timeout.Infinite);
        }

        private void OnMotionTimer(object state)
        {
            StopColumnMotion();
        }

        public void StartWandsMotion()
        {
            lock (outputLock)
            {
                currentOutput |= wandsOn;
                ParallelPortIO.Output(parallelPortDataAddress, currentOutput);
            }
        }

        public void StopWandsMotion()
        {
            lock (outputLock)
            {
                // The cast back to ushort is required because ~ on a ushort produces an int.
                currentOutput &= ((ushort)~wandsOn);
                ParallelPortIO.Output(parallelPortDataAddress, currentOutput);
            }
        }

        public void MakeWandsMotion(int motionTimeout)
        {
            StartWandsMotion();
            WandsTimer.Change(motionTimeout, Timeout.Infinite);
        }

        private void OnWandsTimer(object state)
        {
            StopWandsMotion();
        }

        public void StartLasers()
        {
            lock (outputLock)
            {
                currentOutput |= lasersOn;
                ParallelPortIO.Output(parallelPortDataAddress, currentOutput);
            }
        }

        public void StopLasers()
        {
            lock (outputLock)
            {
                currentOutput &= ((ushort)~lasersOn);
                ParallelPortIO.Output(parallelPortDataAddress, currentOutput);
            }
        }

        public void SwitchLasers(int switchTimeout)
        {
            StartLasers();
            LasersTimer.Change(switchTimeout, Timeout.Infinite);
        }

        private void OnLasersTimer(object state)
        {
            StopLasers();
        }

        #endregion

        #region Getting Input From Port

        public ushort GetStatus()
        {
            // The raw status word is read from the port on every call; no value is cached.
            return ParallelPortIO.Input(parallelPortStatusAddress);
        }

        public bool GetColumnStatus(ColumnMotion direction)
        {
            // The whole status word is compared for equality, so any other bit being set makes the
            // result false.
            if (direction == ColumnMotion.Up)
                return (GetStatus() == columnHome1On);
            else
                return (GetStatus() == columnHome2On);
        }

        #endregion

        #region Stopping Everything

        public void StopAll()
        {
            // The timers are disarmed first so no pending one-shot callback fires after the
            // outputs have been reset.
            ExposureTimer.Change(Timeout.Infinite, Timeout.Infinite);
            ColumnTimer.Change(Timeout.Infinite, Timeout.Infinite);
            WandsTimer.Change(Timeout.Infinite, Timeout.Infinite);
            LasersTimer.Change(Timeout.Infinite, Timeout.Infinite);
            lock (outputLock)
            {
                currentOutput = allOff;
                ParallelPortIO.Output(parallelPortDataAddress, currentOutput);
            }
        }

        #endregion

        #region Implementation of IDisposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposed flag turns repeated calls into no-ops. Only the timers are released; the
        /// port output is left as it was.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    ExposureTimer.Dispose();
                    ExposureTimer = null;
                    ColumnTimer.Dispose();
                    ColumnTimer = null;
                    WandsTimer.Dispose();
                    WandsTimer = null;
                    LasersTimer.Dispose();
                    LasersTimer = null;
                }
                disposed = true;
            }
        }

        #endregion

        #region Private Variables

        private ushort parallelPortDataAddress = 0;
        private ushort parallelPortStatusAddress = 0;
        private ushort exposureSwitchOn = 0;
        private ushort columnUpOn = 0;
        private ushort columnDownOn = 0;
        private ushort wandsOn = 0;
        private ushort lasersOn = 0;
        private ushort allOff = 0;
        private ushort columnHome1On = 0;
        private ushort columnHome2On = 0;
        private Timer ExposureTimer = null;
        private Timer ColumnTimer = null;
        private Timer WandsTimer = null;
        private Timer LasersTimer = null;
        /// <summary>
        /// This is the single pattern every method edits. Read-modify-write updates from different
        /// timer threads happen under outputLock so no bit change is lost.
        /// </summary>
        private volatile ushort currentOutput = 0;
        private readonly object outputLock = new object();
        private bool disposed = false;

        #endregion
    }
}
