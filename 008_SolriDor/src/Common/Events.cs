/*
 * Defines the delegate signatures and EventArgs subclasses that carry acquisition commands,
 * sequence changes, new image paths and study names between components. The IToothPanel interface
 * declares its events with these delegates. The argument classes are plain mutable holders: each
 * keeps one private field behind a get/set property, and a constructor that takes a value fills
 * that field.
 */
using System;

namespace SolriDor.Common
{
    public delegate void AcquisitionCommandHandler(object sender, AcquisitionCommandArg e);
    public delegate void AcquisitionHandler(object sender, SequenceMsgArgs e);
    public delegate void AddImageHandler(object sender, AddImageMsgArg e);
    /// <summary>
    /// Unlike the other handlers, this one passes the image path and comment flag as direct
    /// parameters instead of wrapping them in an EventArgs object.
    /// </summary>
    public delegate void ImageCommentsChangedHandler(object sender, string imagePath, bool hasComments);
    public delegate void ImageThumbnailChangedHandler(object sender, string imagePath);
    public delegate void MouseDownOnChildHandler(object sender, System.Windows.Forms.MouseEventArgs e);
    public delegate void MoveFormToolHandler(object sender, System.EventArgs e);
    public delegate void SaveStudyHandler(object sender, SaveStudyMsgArgs e);
    public delegate void SequenceStateHandler(object sender, SequenceMsgArgs e);

    /// <summary>
    /// Subclass of System.EventArgs. 
    /// </summary>
    public class SequenceMsgArgs : System.EventArgs
    {
        /// <summary>
        /// Leaves Sequence null until the setter assigns one.
        /// </summary>
        public SequenceMsgArgs()
        {
        }
        /// <summary>
        /// Argument constructor.
        /// </summary>
        /// <param name="s"> The Sequence that is the subject of the event.</param>
        public SequenceMsgArgs(Sequence s)
        {
            sequence = s;
        }
        private Sequence sequence;
        public Sequence Sequence { get { return sequence; } set { sequence = value; } }
    }
    public class AddImageMsgArg : System.EventArgs
    {
        private string imagePath;
        public string ImagePath { get { return imagePath; } set { imagePath = value; } }
        public AddImageMsgArg(string path)
        {
            imagePath = path;
        }
    }
    public class AcquisitionCommandArg : System.EventArgs
    {
        /// <summary>
        /// Starts empty, so an instance built with the parameterless constructor returns an empty
        /// string rather than null.
        /// </summary>
        private string command = "";
        public string Command { set { command = value; } get { return (command); } }

        public AcquisitionCommandArg()
        {
        }
        public AcquisitionCommandArg(string c)
        {
            Command = c;
        }
    }
    public class SaveStudyMsgArgs : System.EventArgs
    {
        private string studyName = "";
        public string StudyName { get { return studyName; } set { studyName = value; } }

        public SaveStudyMsgArgs()
        {
        }
        public SaveStudyMsgArgs(string sn)
        {
            StudyName = sn;
        }
    }
}
