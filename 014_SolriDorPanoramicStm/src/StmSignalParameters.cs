using System;
using System.Globalization;
using System.Threading;

namespace SolriDor.Panoramic.Stm
{
    /// <summary>
    /// The class to hold details about a signal for a procedure
    /// </summary>
    public class StmSignalParameters
    {
        /// <summary>
        /// Gets the type of the signal.
        /// </summary>
        /// <value>The type of the signal.</value>
        public StmSignal Signal { get; private set; }

        /// <summary>
        /// Gets or sets the input signal connector.
        /// </summary>
        /// <value>The input signal connector.</value>
        public IStmSignalConnector SignalConnectorIn { get; private set; }

        /// <summary>
        /// Gets or sets the output signal connector.
        /// </summary>
        /// <value>The output signal connector.</value>
        public IStmSignalConnector SignalConnectorOut { get; private set; }

        /// <summary>
        /// Gets or sets the input signal connector thread.
        /// </summary>
        /// <value>The input signal connector thread.</value>
        public Thread SignalConnectorInThread { get; set; }

        /// <summary>
        /// Gets or sets the output signal connector thread.
        /// </summary>
        /// <value>The output signal connector thread.</value>
        public Thread SignalConnectorOutThread { get; set; }

        /// <summary>
        /// Gets or sets the asynchronous operation result for the thread of the input signal connector.
        /// </summary>
        /// <value>The asynchronous operation result.</value>
        public IAsyncResult AsyncOpsResult { get; set; }

        /// <summary>
        /// Gets the name of the input signal connector thread.
        /// </summary>
        /// <value>The name of the input signal connector thread.</value>
        public string SignalConnectorInThreadName { get { return string.Format(CultureInfo.InvariantCulture, "Stm{0:G}In", Signal); } }

        /// <summary>
        /// Gets the name of the output signal connector thread.
        /// </summary>
        /// <value>The name of the output signal connector thread.</value>
        public string SignalConnectorOutThreadName { get { return string.Format(CultureInfo.InvariantCulture, "Stm{0:G}Out", Signal); } }

        /// <summary>
        /// Initializes a new instance of the <see cref="StmSignalParameters"/> class.
        /// </summary>
        /// <param name="signal">The type of the signal.</param>
        /// <param name="signalConnectorIn">The input signal connector.</param>
        /// <param name="signalConnectorOut">The output signal connector.</param>
        public StmSignalParameters(StmSignal signal, IStmSignalConnector signalConnectorIn, IStmSignalConnector signalConnectorOut)
        {
            // The thread fields start as null and are filled in later by the code that starts the
            // connector threads.
            Signal = signal;
            SignalConnectorIn = signalConnectorIn;
            SignalConnectorOut = signalConnectorOut;
            SignalConnectorInThread = null;
            // Both thread names are built from the signal enum name, for example "Stm" + name +
            // "In", using the invariant culture, so the names are the same on every locale.
            SignalConnectorOutThread = null;
        }
    }
}
