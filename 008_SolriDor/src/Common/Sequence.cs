using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.ComponentModel;

namespace SolriDor.Common
{
    /// <summary>
    /// The Sequence STATE enumeration. Sequence state determines the background color 
    /// of the sequence on the teeth panel.
    /// </summary>
    public enum SequenceState
    {
        /// <summary>
        /// The numeric groups (1x selection, 2x waiting, 3x capture, 4x pause) are only grouping;
        /// the State setter matches each value explicitly.
        /// </summary>
        Stateless                       = -1,
        Selected                        = 10,
        Hovered                         = 11,
        Deselected                      = 12,

        ReadyForCapture                 = 20,
        WaitingForXray                  = 21,
        WaitingForXrayBlink             = 22,
        CapturingImage                  = 30,
        Captured                        = 31,
        Paused                          = 40,
        PausedBlink                     = 41,

        Error                           = 99  
    }

    /// <summary>
    /// Describes the orientation of the receiver with respect to the subject's face/body.
    /// </summary>
    public enum TailOrientation
    {
        /// <summary>
        /// Values are compass degrees clockwise from N, 45 apart.
        /// </summary>
        Stateless   = -1,
        N           = 0,
        NE          = 45,
        E           = 90,
        SE          = 135,
        S           = 180,
        SW          = 225,
        W           = 270,
        NW          = 315
    }

    /// <summary>
    /// The SEQUENCE description class stores tooth numbers of all teeth in the sequence
    /// and also a sequence number. A tail orientation also exists -- indicating the direction 
    /// in which the sequence should expand when the teeth receiver is placed in a clipping frame.
    /// </summary>
    [Serializable]
    public class Sequence
    {
        /// <summary>
        /// Set only by a constructor; no setter exists.
        /// </summary>
        private bool isInTemplate;
        /// <summary>
        /// Defaults to 0, which is no named state, and colorPaint stays White until State is first
        /// assigned.
        /// </summary>
        private SequenceState state;

        /// <summary>
        /// The TOOTH desciption. The class holds a tooth number and its DICOM code.
        /// </summary>
        [Serializable]
        public class Tooth
        {
            /// <summary>
            /// Empty when the number is missing from the lookup list at construction; it is not
            /// refreshed later.
            /// </summary>
            public string ToothDicomCode    = "";
            public string ToothNumber       = "";

            public Tooth(string tn)
            {
                // Requires ToothNumbering.toothNumberList to be filled and tn to be numeric, or
                // this throws.
                ToothDicomCode = ToothNumbering.GetDicomCode(tn);
                ToothNumber = tn;
            }
        }

        /// <summary>
        /// Comparer class for Tooth objects. Sorts teeth by tooth numbers.
        /// </summary>
        public class ToothSortComparer : IComparer
        {
            /// <summary>
            /// Both arguments must be Tooth objects with numeric ToothNumber strings, else the
            /// casts or Convert throw.
            /// </summary>
            int IComparer.Compare(System.Object x, System.Object y)
            {
                Sequence.Tooth firstTooth  = (Sequence.Tooth)x;
                Sequence.Tooth secondTooth = (Sequence.Tooth)y;

                // Sort using Tooth Number
                if (System.Convert.ToInt16(firstTooth.ToothNumber) >  System.Convert.ToInt16(secondTooth.ToothNumber)) return 1;
                // Compares numerically, so "9" sorts before "10" unlike a string compare.
                if (System.Convert.ToInt16(firstTooth.ToothNumber) <  System.Convert.ToInt16(secondTooth.ToothNumber)) return -1;

                // Tooth numbers are equal, return Zero
                return 0;
            }
        }

        private string seriesNumber = "";
		[Browsable(false)]
		public string SeriesNumber { get { return seriesNumber; } set { seriesNumber = value; } }

        private bool tailAutoSet = true;
        /// <summary>
        /// Used to set tail orientation based on rules.  If set to false, the tail orientation must be set explicitly.
        /// </summary>
		[Browsable(false)]
		public bool TailAutoSet { get { return tailAutoSet; } set { tailAutoSet = value; } }

        private System.Drawing.Color colorFill = System.Drawing.Color.White;
        [Browsable(false)]
        public System.Drawing.Color ColorFill { get { return colorFill; } set { colorFill = value; } }

        private TailOrientation tail = TailOrientation.S;
        /// <summary>
        /// Returns the tail (direction) of expansion. Set by code.
        /// </summary>
		[Browsable(false)]
		public TailOrientation Tail { get { return tail; } set { tail = value; } }

        /// <summary>
        /// Kept sorted by tooth number and retailed after every AddTooth; adding directly through
        /// ToothArray skips both.
        /// </summary>
        private ArrayList arrayTeeth = new ArrayList();
        /// <summary>
        /// Returns the array of tooth objects describing each tooth in the sequence.
        /// </summary>
        public ArrayList ToothArray { get { return arrayTeeth; } }
        /// <summary>
        /// Determines where the sequence class instance was constructed; within a template or within a schedule editor.
        /// </summary>
        public bool IsInTemplate { get { return isInTemplate; } }
        /// <summary>
        /// Constructor for NOT IN TEMPLATE sequences.
        /// </summary>
        public Sequence()
        {
            isInTemplate = false;
        }
        /// <summary>
        /// Constructor with BOOL to determine if sequence object was constructed within a template.
        /// </summary>
        /// <param name="inTemplate">True if within a template.</param>
        public Sequence(bool inTemplate)
        {
            isInTemplate = inTemplate;
        }

        /// <summary>
        /// -1 means not yet placed in a template.
        /// </summary>
        private int sequenceNumber = -1;
        /// <summary>
        /// Returns or sets the ordinal location of the sequence within the 
        /// template. Sort is based on this property. 
        /// </summary>
        public int SequenceNumber { get { return sequenceNumber; } set { sequenceNumber = value; } }

        private string quadrant = "";
        /// <summary>
        /// May return a string (char) representing the quadrant 
        /// of the jaw. [ UL, UR, LL, LR ]
        /// </summary>
        public string Quadrant { get { return quadrant; } set { quadrant = value; } }
        /// <summary>
        /// Returns the number of teeth in the sequence object.
        /// </summary>
        public int ToothCount { get { return (arrayTeeth.Count); } }
        /// <summary>
        /// Get a comma separated list of the tooth numbers within the sequence object.
        /// </summary>
        public string ToothNumbers
        {
            get
            {
                string numbers = "";
                foreach (Sequence.Tooth s in arrayTeeth)
                {
                    // Example: teeth 3, 4, 5 give "3, 4, 5".
                    if (numbers.Length > 0)
                        numbers += ", ";
                    numbers += s.ToothNumber.ToString();
                }
                return (numbers);
            }
        }
        /// <summary>
        /// Method for adding a tooth, using the Tooth Description class.
        /// </summary>
        /// <param name="t">The Tooth to be added.</param>
        public void AddTooth(Tooth t)
        {
            // Unlike the string overload, this one adds duplicates.
            if (t != null)
            {
                arrayTeeth.Add(t);

                // Sort Array of Teeth using Tooth Description
                IComparer myComparer = new ToothSortComparer();
                arrayTeeth.Sort(myComparer);

                SetTailOrientation();
            }
        }
        /// <summary>
        /// Method for adding a tooth, using the Tooth Number.
        /// </summary>
        /// <param name="tn">The tooth number of the tooth to be added.</param>
        public void AddTooth(string tn)
        {
            // A tooth already present by exact string match is ignored; "05" and "5" are seen as
            // different teeth.
            if (tn != null && tn != "")
            {
                foreach (Tooth t in arrayTeeth)
                    if (t.ToothNumber == tn)
						return;

                arrayTeeth.Add(new Tooth(tn));

                // Sort Array of Teeth using Tooth Description
                IComparer myComparer = new ToothSortComparer();
                arrayTeeth.Sort(myComparer);

                SetTailOrientation();
            }

        }

        /// <summary>
        /// Set the Tail Orientation based on tooth numbers using these rules:
        ///     First posterior tooth on the left -> W
        ///     First posterior tooth on the right -> E
        ///     Only anterior teeth, any of them lower -> N
        ///     Otherwise -> S
        /// </summary>
        public void SetTailOrientation()
        {
			// With TailAutoSet false the current Tail is left as is.
			if (TailAutoSet)
			{
				// Set up Defaults
				Tail = TailOrientation.S;

				foreach (Tooth t in arrayTeeth)
				{
					// The first posterior tooth in sorted order decides and ends the scan, so
					// lower-numbered teeth take precedence.
					if (!ToothNumbering.IsAnterior(t.ToothNumber))
					{
						if (ToothNumbering.IsLeft(t.ToothNumber))
							Tail = TailOrientation.W;
						else
							Tail = TailOrientation.E;
						return;
					}
					else
					{
						// A lower anterior tooth sets N, but it is overridden if a posterior tooth
						// follows.
						if (!ToothNumbering.IsUpper(t.ToothNumber))
							Tail = TailOrientation.N;
					}
				}
			}
        }

        private Color colorSelected			= Color.White;
        public Color ColorSelected			{ get { return colorSelected; } }

        private Color colorHovered			= Color.LightSteelBlue;
        public Color ColorHovered			{ get { return colorHovered; } }

        private Color colorDeselected		= Color.SlateGray;
        public Color ColorDeselected		{ get { return colorDeselected; } }

        private Color colorReadyForCapture	= Color.Orange;
        public Color ColorReadyForCapture   { get { return colorReadyForCapture; } }

        private Color colorWaitingForXray	= Color.Orange;
        public Color ColorWaitingForXray    { get { return colorWaitingForXray; } }

        private Color colorWaitingForXrayBlink = Color.NavajoWhite;
        public Color ColorWaitingForXrayBlink { get { return colorWaitingForXrayBlink; } }

        private Color colorPaused = Color.Violet;
        public Color ColorPaused { get { return colorPaused; } }

        private Color colorPausedBlink = Color.Thistle;
        public Color ColorPausedBlink { get { return colorPausedBlink; } }

        private Color colorCaptured = Color.LawnGreen;
        public Color ColorCaptured			{ get { return colorCaptured; } }

        private Color colorCapturingImage	= Color.Yellow;
        public Color ColorCapturingImage	{ get { return colorCapturingImage; } }

        private Color colorError			= Color.Crimson;
        public Color ColorError				{ get { return colorError; } }

        private Color colorPaint			= Color.White;
        [Browsable(false)]
        public Color SequenceColor			{ get { return colorPaint; } }

        /// <summary>
        /// Colours are fixed per instance; only the getters exist, so they cannot be themed here.
        /// </summary>
        private Color colorStateless       = Color.White;

        

        public SequenceState State
        {
            set
            {
                // Assigning the current state again leaves the paint colour untouched.
                if (state != value)
                {
                    state = value;

                    switch (state)
                    {
                        case (SequenceState.Stateless):
                            colorPaint = colorStateless;
                            break;
                        case(SequenceState.Selected):
                            colorPaint = ColorSelected;
                            break;
                        case(SequenceState.Deselected):
                            colorPaint = ColorDeselected;
                            break;
                        case(SequenceState.Hovered):
                            colorPaint = ColorHovered;
                            break;
                        case(SequenceState.ReadyForCapture):
                            colorPaint = ColorReadyForCapture;
                            break;
                        case(SequenceState.WaitingForXray):
                            colorPaint = ColorWaitingForXray;
                            break;
                        case(SequenceState.WaitingForXrayBlink):
                            colorPaint = ColorWaitingForXrayBlink;
                            break;
                        case(SequenceState.CapturingImage):
                            colorPaint = ColorCapturingImage;
                            break;
                        case(SequenceState.Captured):
                            colorPaint = ColorCaptured;
                            break;
                        case(SequenceState.Paused):
                            colorPaint = ColorPaused;
                            break;
                        case(SequenceState.PausedBlink):
                            colorPaint = ColorPausedBlink;
                            break;
                        // Error and any undeclared numeric value paint crimson.
                        default:
                            colorPaint = ColorError;
                            break;
                    }
                }
            }
            get { return (state); }
        }
    }
}
