using System;
using SolriDor.Common;
using System.Windows.Forms;

namespace Melravia.ToothPanel
{
    /// <summary>
    /// Both is its own value (3), equal to Human | Veterinary as numbers, though the enum is not
    /// marked as flags.
    /// </summary>
    public enum ToothPanelType
    {
        None = 0,
        Human = 1,
        Veterinary = 2,
        Both = 3
    }

    /// <summary>
    /// An interface cannot declare static members, so the "static/shared" notes ask implementers to
    /// return the same value from every instance.
    /// </summary>
    public interface IToothPanel
    {
        /* Implement this interface on the UserControl. 
         * The owning AcquisitionForm will use it for several purposes.
         * 
         * 1) It will look for ToothPanelID to mark it as a user control
         *      that should be exposed to customers. This should be a Static (shared) member.
         * 
         * 2) It will use ToothPanelName somewhere in the UI to inform the user passively what 
         *      tooth forms are available. This should be a Static (shared) member.
         * 
         * 3) Wire the event handlers so that Melravia Imaging can drive the Teething Panel
         *      as expected.
         */

        Guid ToothPanelID { get; }                              // (static/shared)
        /// <summary>
        /// Shown to the user to list available tooth panels.
        /// </summary>
        string ToothPanelName { get; }                          // (static/shared)
        string ToothPanelVersion { get; }                       // (static/shared) 
        ToothPanelType ToothPanelType { get; }                  // (static/shared)
        /// <summary>
        /// Returns the control the acquisition form hosts; usually the implementing UserControl
        /// itself.
        /// </summary>
        UserControl GetUserControl();

        /// <summary>
        /// Event for Study saves.
        /// </summary>
        event SaveStudyHandler                      SaveStudyEvent;
        /// <summary>
        /// Acquire and Cancel share one handler type; the command text in AcquisitionCommandArg
        /// tells the listener what was asked.
        /// </summary>
        event AcquisitionCommandHandler             AcquireEvent;
        event AcquisitionCommandHandler             CancelEvent;
        event AcquisitionHandler                    AcquisitionStartedEvent;
        event AcquisitionHandler                    AcquisitionStoppedEvent;
        /// <summary>
        /// Raised with the Sequence whose State changed, so the host can react to the new colour
        /// and state.
        /// </summary>
        event SequenceStateHandler                  SequenceStateEvent;
        event SequenceStateHandler                  SequenceStopEvent;
        event SequenceStateHandler                  SequenceRemovedEvent;

    }
}
