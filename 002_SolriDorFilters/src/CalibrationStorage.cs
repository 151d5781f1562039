using System;
using System.Collections.Generic;
using System.Text;
using System.IO;


namespace SolriDor.Filters
{
    /// <summary>
    /// Calibration Storage.
    /// This class describes a single storage in the calibration file.
    /// </summary>
    public abstract class CalibrationStorage
    {
        /// <summary>
        /// Every field except the mode flag is set once in the constructor and only read
        /// afterwards.
        /// </summary>
        private readonly ushort _sensorType;
        private readonly string _sensorID;
        private readonly Rectangle16[] _imageSegments;
        private readonly Rectangle16[] _calibrationSegments;
        private readonly Rectangle16[] _lineBiasSegments;
        private readonly Rectangle16[] _fixedDefects;
		
		
		private readonly ushort _markerSize;
        private readonly Size16 _correctedImageSize;
        private readonly Rectangle16 _correctedImageOutline;
        private readonly ushort _correctedDwordLineSize;
        private readonly ushort[] _correctedSegmentOffsets;
        private bool _isCalibrationMode;

        /// <summary>
        /// The collection of data to describe a calibration.
        /// Each element describes a render object based on <see cref="BaseFilter"/> class.
        /// </summary>
        /// <value>
        /// A <see cref="Object"/>[] array or null if the storage is empty.
        /// </value>
        protected abstract Object[] Data { get; }
        /// <summary>
        /// Loads the storage.
        /// </summary>
        /// <param name="simulate">
        /// A <see cref="bool"/> indicating whether or not to simulate load.
        /// </param>
        /// <returns>
        /// A <see cref="Exception"/> if the final validation failed or <see langword="null"/> is 
        /// OK.
        /// </returns>
        protected abstract System.Exception Load(bool simulate);
        /// <summary>
        /// Saves the storage.
        /// </summary>
        /// <returns>
        /// A <see cref="Exception"/> if the validation failed (which is
        /// <see cref="InvalidStorageException"/> or a general <see cref="IOException"/>) or 
        /// <see langword="null"/> is OK.
        /// </returns>
        protected abstract System.Exception Save();
        /// <summary>
        /// Validates the storage.
        /// </summary>
        /// <param name="throwOnInvalid">
        /// This flag forces to throw an exception on invalid storage if
        /// <see langword="true"/> or returns an exception object if <see langword="false"/>.
        /// </param>
        /// <returns>
        /// A <see cref="Exception"/> if the validation failed or returns <see langword="null"/> is 
        /// OK.
        /// </returns>
        protected abstract System.Exception Validate(bool throwOnInvalid);
        /// <summary>
        /// Checks the compatibility of the supplied image with the loaded calibration.
        /// </summary>
        /// <param name="image">A <see cref="PFImage"/> to check for compatibility.</param>
        /// <returns>
        /// <see langword="true"/> if the supplied image is compatible with the loaded calibration.
        /// <see langword="false"/> if does not.
        /// </returns>
        protected abstract bool CheckImage(PFImage image);

        /// <summary>
        /// Gets the array of supported calibration spaces.
        /// </summary>
        /// <value>
        /// A <see cref="Enum"/>[] array.
        /// </value>
        protected Enum[] Supported
        {
            get
            {
                return _supported;
            }
        }
        /// <summary>
        /// Gets the type of calibration space. This property achives better performance
        /// than <see cref="GetName"/> method
        /// </summary>
        /// <value>
        /// A <see cref="Type"/>.
        /// </value>
        protected virtual Type Type
        {
            get
            {
                return typeof(CalibrationStorageBasedFilter.StorageID);
            }
        }
        /// <summary>
        /// Gets the array of supported calibration names.
        /// </summary>
        /// <value>
        /// A <see cref="string"/>[] array.
        /// </value>
        protected virtual string[] Names
        {
            get
            {
                // The array follows the sorted order of Supported, so index i matches Data[i] and
                // IDs[i].
                var size = Size;
                var names = new string[size];
                for (var i = 0; i < size; i++)
                {
                    names[i] = GetName(Supported[i]);
                }
                return names;
            }
        }
        /// <summary>
        /// Gets the array of supported calibration IDs.
        /// </summary>
        /// <value>
        /// A <see cref="Enum"/>[] array.
        /// </value>
        protected virtual Enum[] IDs
        {
            get
            {
                var size = Size;
                var IDs = new Enum[size];
                for (var i = 0; i < size; i++)
                {
                    IDs[i] = Supported[i];
                }
                return IDs;
            }
        }
        /// <summary>
        /// Gets the calibration name represented by supplied <paramref name="value"/>.
        /// </summary>
        /// <param name="value">An <see cref="Enum"/> representing a space of the calibration.
        /// </param>
        /// <returns>
        /// A <see cref="string"/> representing the appropriate calibration space.
        /// </returns>
        /// <remarks>
        /// Overriding class should have <see cref="Type"/> equal to type of provided 
        /// <paramref name="value"/>
        /// </remarks>
        protected virtual string GetName(Enum value)
        {
            // This assumes Supported holds values of the enum type given by Type; any other type
            // makes Enum.GetName throw.
            return Enum.GetName(Type, value);
        }
        /// <summary>
        /// Gets the number of supported calibration spaces in this calibration.
        /// </summary>
        /// <value>
        /// A <see cref="int"/> containing the number of calibration spaces.
        /// </value>
        protected virtual int Size
        {
            get
            {
                return Supported.Length;
            }
        }
        /// <summary>
        /// Gets the indexer's <see cref="Object"/> with the specified <paramref name="ID">condition</paramref>.
        /// </summary>
        /// <param name="ID">
        /// An <see cref="Enum"/> representing a space of the calibration.
        /// </param>
        /// <exception cref="System.InvalidOperationException">
        /// The storage container is null.
        /// </exception>
        /// <exception cref="System.ArgumentOutOfRangeException">
        /// The <paramref name="ID"/> is invalid and wasn't found in supported array of conditions.
        /// </exception>
        /// <exception cref="System.AccessViolationException">
        /// The object is not a calibration storage and calibration is not allowed.
        /// </exception>
        protected Object this[Enum ID]
        {
            get
            {
                if (this.Data == null)
                {
                    throw new InvalidOperationException("The storage is null.");
                }
                // BinarySearch works only because the constructor sorts the supported array; the
                // index found is also the position in Data.
                var index = Array.BinarySearch<Enum>(Supported, ID);
                if (index < 0)
                {
                    throw new ArgumentOutOfRangeException("ID", ID, "Not found supported.");
                }
                return Data[index];
            }
            set
            {
                if (this.Data == null)
                {
                    throw new InvalidOperationException("The storage is null.");
                }
                var index = Array.BinarySearch<Enum>(Supported, ID);
                if (index < 0)
                {
                    throw new ArgumentOutOfRangeException("ID", ID, "Not found supported.");
                }
                // Reading is allowed in any mode, but writing needs calibration mode; the other
                // checks run before it, so a bad ID fails first.
                if (!IsCalibrationMode)
                {
                    throw new AccessViolationException("The storage is in 'Correction' mode.");
                }
                Data[index] = value;
            }
        }

        /// <summary>
        /// Gets the sensor type. See <see cref="CalibrationStorageBasedFilter.SensorType"/>
        /// </summary>
        protected ushort SensorType
        {
            get
            {
                return _sensorType;
            }
        }
        /// <summary>
        /// Gets the unique sensor ID. See <see cref="CalibrationStorageBasedFilter.SensorID"/>
        /// </summary>
        protected string SensorID
        {
            get
            {
                return _sensorID;
            }
        }
        /// <summary>
        /// Gets the array of image segments. 
        /// See <see cref="CalibrationStorageBasedFilter.ImageSegments"/>
        /// </summary>
        protected Rectangle16[] ImageSegments
        {
            get
            {
                return _imageSegments;
            }
        }
        /// <summary>
        /// Gets the array of calibration segments. 
        /// See <see cref="CalibrationStorageBasedFilter.CalibrationSegments"/>
        /// </summary>
        protected Rectangle16[] CalibrationSegments
        {
            get
            {
                return _calibrationSegments;
            }
        }
        /// <summary>
        /// Gets the array of line bias segments. 
        /// See <see cref="CalibrationStorageBasedFilter.LineBiasSegments"/>
        /// </summary>
        protected Rectangle16[] LineBiasSegments
        {
            get
            {
                return _lineBiasSegments;
            }
        }
        /// <summary>
        /// Gets the array of fixed defect pixels. 
        /// See <see cref="CalibrationStorageBasedFilter.FixedDefects"/>
        /// </summary>
        protected Rectangle16[] FixedDefects
        {
            get
            {
                return _fixedDefects;
            }
        }
        /// <summary>
        /// Gets the width of the image marker. 
        /// See <see cref="CalibrationStorageBasedFilter.MarkerSize"/>
        /// </summary>
        protected ushort MarkerSize
        {
            get
            {
                return _markerSize;
            }
        }
        /// <summary>
        /// Gets the image size. See <see cref="CalibrationStorageBasedFilter.CorrectedImageSize"/>
        /// </summary>
        protected Size16 CorrectedImageSize
        {
            get
            {
                return _correctedImageSize;
            }
        }
        /// <summary>
        /// Gets the size of rectangle containing the corrected image. 
        /// See <see cref="CalibrationStorageBasedFilter.CorrectedImageOutline"/>
        /// </summary>
        protected Rectangle16 CorrectedImageOutline
        {
            get
            {
                return _correctedImageOutline;
            }
        }
        /// <summary>
        /// Gets the size of corrected image line in dwords. 
        /// See <see cref="CalibrationStorageBasedFilter.CorrectedDwordLineSize"/>
        /// </summary>
        protected ushort CorrectedDwordLineSize
        {
            get
            {
                return _correctedDwordLineSize;
            }
        }
        /// <summary>
        /// Gets the array of corrected segment offsets. See 
        /// <see cref="CalibrationStorageBasedFilter.CorrectedSegmentOffsets"/>
        /// </summary>
        protected ushort[] CorrectedSegmentOffsets
        {
            get
            {
                return _correctedSegmentOffsets;
            }
        }
        /// <summary>
        /// Gets the mode of the storage: appliance or calibration mode.
        /// </summary>
        protected virtual bool IsCalibrationMode
        {
            get
            {
                return _isCalibrationMode;
            }
        }

        /// <summary>
        /// Switches the storage in Calibration mode.
        /// </summary>
        /// <returns>
        /// <see langword="true"/> if calibration mode is enabled; <see langword="false"/> otherwise.
        /// </returns>
        protected virtual bool SwitchToCalibrationMode()
        {
            // Calibration mode can be switched on, but nothing in this class switches it off; the
            // assignment's value (always true) is returned.
            return _isCalibrationMode = true;
        }

        /// <summary>
        /// Gets the string representation of the calibration storage.
        /// </summary>
        /// <returns>
        /// A <see cref="String"/> representing the calibration storage.
        /// </returns>
        public override string ToString()
        {
            // SensorID is never null after construction, because the constructor rejects a null
            // ID.
            return string.Format("Calibration storage for '{0}'", this.SensorID);
        }

        /// <summary>
        /// This class represents invalid storage exception
        /// that might be thrown when the calibration storage unit is invalid.
        /// </summary>
        public class InvalidStorageException : Exception
        {
            /// <summary>
            /// This enumerator defines possible failures of the storage.
            /// </summary>
            public enum Failure
            {
                /// <summary>
                /// Unknown failure.
                /// </summary>
                UNKNOWN = 0,
                /// <summary>
                /// Storage not found.
                /// </summary>
                STORAGE_NOT_FOUND = 1,
                /// <summary>
                /// Storage conrrupted.
                /// </summary>
                STORAGE_CORRUPTED = 2,
                // Names other parts use.
                Unknown = UNKNOWN,
                StorageNotFound = STORAGE_NOT_FOUND,
                StorageCorrupted = STORAGE_CORRUPTED,
                SerialNumberNotMatched = 3,
                SensorIdNotMatched = 4,
            }
            /// <summary>
            /// A <see cref="Failure"/> indicating reason of the failure.
            /// </summary>
            private Failure _kind;
            /// <summary>
            /// A <see cref="IDictionary"/> of data as some supplementary information.
            /// </summary>
            private readonly System.Collections.IDictionary _data;

            /// <summary>
            /// Gets a <see cref="Failure"/> indicating reason of the failure.
            /// <para>
            /// Use this property to detect different kind of failures and react accordingly.
            /// </para>
            /// </summary>
            public Failure Kind
            {
                get
                {
                    return _kind;
                }
            }
            /// <summary>
            /// Gets the supplementary information describing the failure.
            /// </summary>
            public override System.Collections.IDictionary Data
            {
                get
                {
                    return _data;
                }
            }
            /// <summary>
            /// Gets a message that describes the current exception.
            /// </summary>
            public override string Message
            {
                get
                {
                    string message;
                    StringBuilder sb;
                    switch (_kind)
                    {
                    case Failure.STORAGE_NOT_FOUND:
                    case Failure.STORAGE_CORRUPTED:
                        sb = new StringBuilder();
                        sb.AppendFormat("{0}\nKind: {1}\n", base.Message, Enum.GetName(typeof(Failure), _kind));
                        // The supplementary entries are listed only for the two storage failure
                        // kinds; any other kind returns just the base message.
                        if (this.Data != null)
                        {
                            foreach (var key in this.Data.Keys)
                            {
                                sb.AppendFormat("  Storage {0} - {1}\n", key.ToString(), this.Data[key]);
                            }
                        }
                        message = sb.ToString();
                        break;
                    default:
                        message = base.Message;
                        break;
                    }
                    return message;
                }
            }

            /// <summary>
            /// Constructor.
            /// </summary>
            /// <remarks>
            /// In the concreate constructor the value of property 
            /// <see cref="System.Exception.Message"/> is in the default state <see langword="null"/>. 
            /// The same is with property 
            /// <see cref="System.Exception.InnerException"/>.
            /// </remarks>
            public InvalidStorageException()
                : this("The calibration storage is invalid.", null)
            {
            }
            /// <summary>
            /// Constructor.
            /// </summary>
            /// <remarks>
            /// In the concreate constructor the value of property <see cref="System.Exception.InnerException"/> is in the default state
            /// <see langword="null"/>.
            /// </remarks>
            /// <param name="message">A <see cref="String"/> the value for the property 
            /// <see cref="System.Exception.Message"/>.
            /// 
            /// </param>
            public InvalidStorageException(string message)
                : this(message, null)
            {
            }
            /// <summary>
            /// Constructor.
            /// </summary>
            /// <param name="message">A <see cref="String"/> the value for the property 
            /// <see cref="System.Exception.Message"/>.
            /// </param>
            /// <param name="innerException">An <see cref="Exception"/> used to provide extended 
            /// exception information.
            /// </param>
            public InvalidStorageException(string message, Exception innerException)
                : base(message, innerException)
            {
            }
            /// <summary>
            /// Constructor.
            /// </summary>
            /// <remarks>
            /// In the concreate constructor the values of properties 
            /// <see cref="Data"/>, <see cref="System.Exception.Message"/> and
            /// <see cref="System.Exception.InnerException"/> are in the default state 
            /// <see langword="null"/>.
            /// </remarks>
            /// <param name="kind">A <see cref="Failure"/> indicating reason of the failure.
            /// </param>
            public InvalidStorageException(string message, Failure kind)
                : this(message, kind, null, null)
            {
            }
            /// <summary>
            /// Constructor.
            /// </summary>
            /// <remarks>
            /// In the concreate constructor the value of <see cref="System.Exception.InnerException"/>
            /// is in the default state <see langword="null"/> and the <param name="message"></param>
            /// <param name="kind">A <see cref="Failure"/> indicating reason of the failure.
            /// </param>
            /// <param name="data">An <see cref="IDictionary"/> of data as some supplementary 
            /// information.
            /// </param>
            public InvalidStorageException(string message, Failure kind, System.Collections.IDictionary data)
                : this(message, kind, data, null)
            {
            }
            /// <summary>
            /// Constructor.
            /// </summary>
            /// <param name="message">A <see cref="String"/> the value for the property 
            /// <see cref="System.Exception.Message"/>.
            /// </param>
            /// <param name="kind">A <see cref="Failure"/> indicating reason of the failure.
            /// </param>
            /// <param name="innerException">An <see cref="Exception"/> used to provide extended 
            /// exception information.
            /// </param>
            public InvalidStorageException(string message, Failure kind, Exception innerException)
                : this(message, kind, null, innerException)
            {
            }
            /// <summary>
            /// Constructor.
            /// </summary>
            /// <param name="message">A <see cref="String"/> the value for the property 
            /// <see cref="System.Exception.Message"/>.
            /// </param>
            /// <param name="kind">A <see cref="Failure"/> indicating reason of the failure.
            /// </param>
            /// <param name="data">An <see cref="IDictionary"/> of data as some supplementary 
            /// information.
            /// </param>
            /// <param name="innerException">An <see cref="Exception"/> used to provide extended 
            /// exception information.
            /// </param>
            public InvalidStorageException(string message, Failure kind, System.Collections.IDictionary data, Exception innerException)
                : base(message, innerException)
            {
                this._kind = kind;
                this._data = data;
            }
        }

        #region Constructor

        /// <summary>
        /// The array of supported calibration spaces.
        /// </summary>
        protected readonly Enum[] _supported = new Enum[0];

        /// <summary>
        /// The private parameterless constructor forces derived classes to call the validating
        /// constructor.
        /// </summary>
        private CalibrationStorage()
        {
        }


        /// <summary>
        /// Calibration storage base instance constructor.
        /// </summary>
        /// <param name="sensorType">The sensor type.</param>
        /// <param name="uniqueSensorID">The sensor's unique ID.</param>
        /// <param name="sensorSize">The sensor's <see cref="Size16"/> width and height in pixel.</param>
        /// <param name="imageSegments">The array of <see cref="Rectangle16"/> each element describes 
        /// a rectangle part in an image.
        /// <para>
        /// The number of valid <paramref name="imageSegments"/> should be non-zero.
        /// </para>
        /// </param>
        /// <param name="calibrationSegments">The array of <see cref="Rectangle16"/> each element 
        /// describes a rectangle part in an image.
        /// <para>
        /// The number of valid <paramref name="calibrationSegments"/> should be non-zero and equal 
        /// to the number of <paramref name="imageSegments"/>.
        /// </para>
        /// </param>
        /// <param name="lineBiasSegments">The array of <see cref="Rectangle16"/> each element 
        /// describes a rectangle part in an image.
        /// <para>
        /// The number of valid <paramref name="lineBiasSegments"/> should be non-zero and equal 
        /// to the number of <paramref name="imageSegments"/>.
        /// </para>
        /// </param>
        /// <param name="fixedDefects">An array of custom fixed defects each 
        /// indicated by a given x and y coordinates. If <paramref name="fixedDefects"/> is 
        /// <see langword="null"/>, no custom fixed defects.
        /// <para>
        /// eg: (new Rectangle16(0,0), new Rectangle16(2,3))
        /// </para>
        /// </param>
        /// <param name="markerSize">The image marker size.</param>
        /// <param name="bytesPerPixel">Number of bytes per each pixel, 1 or 2.</param>
        /// <param name="supportedStorages">The collection of supported calibration names.
        /// </param>
        /// <param name="switchToCalibrationMode">To simulate file without saving; pass
        /// <see langword="true"/> for no save and <see langword="false"/> to save.
        /// </param>
        /// <exception cref="System.ArgumentNullException">
        /// The sensor's ID is null.-or-
        /// <paramref name="supportedStorages"/> is null.
        /// </exception>
        /// <exception cref="System.ArgumentOutOfRangeException">
        /// Either width or height of the sensor is less than 1.-or-
        /// The number of valid <paramref name="imageSegments"/> is zero.-or-
        /// The number of valid <paramref name="calibrationSegments"/> is zero.-or-
        /// The number of valid <paramref name="lineBiasSegments"/> is zero.-or-
        /// The number of valid <paramref name="calibrationSegments"/> is different from a number
        /// of <paramref name="imageSegments"/>.-or-
        /// The number of valid <paramref name="lineBiasSegments"/> is different from a number
        /// of <paramref name="imageSegments"/>.-or-
        /// The <paramref name="markerSize"/> is greater than or equal to width.-or-
        /// One of the <paramref name="imageSegments"/> elements defines a region outside of the 
        /// corrected image.-or-
        /// One of the <paramref name="calibrationSegments"/> elements defines a region outside of the 
        /// corrected image.-or-
        /// One of the <paramref name="lineBiasSegments"/> elements defines a region outside of the 
        /// corrected image.-or-
        /// Two or more different <paramref name="imageSegments"/> elements are overlap.
        /// </exception>
        protected CalibrationStorage(ushort sensorType, string uniqueSensorID, Size16 sensorSize,
            Rectangle16[] imageSegments, Rectangle16[] calibrationSegments, Rectangle16[] lineBiasSegments,
			Rectangle16[] fixedDefects,  ushort markerSize, byte bytesPerPixel, Enum[] supportedStorages, bool switchToCalibrationMode)
        {
            // A null segment array counts as one segment, so that the three arrays' counts can
            // still be compared; null stands for "the whole sensor".
            int numImageSegments = imageSegments != null ? imageSegments.Length : 1;
            int numCalibrationSegments = calibrationSegments != null ? calibrationSegments.Length : 1;
            int numLineBiasSegments = lineBiasSegments != null ? lineBiasSegments.Length : 1;
            if (uniqueSensorID == null)
            {
                throw new ArgumentNullException("uniqueSensorID");
            }
            if (sensorSize.W < 1 || sensorSize.H < 1)
            {
                throw new ArgumentOutOfRangeException("sensorSize", sensorSize, "Size must be non zero.");
            }
            if (supportedStorages == null)
            {
                throw new ArgumentNullException("supportedStorages");
            }
            // Counts are capped at Int16.MaxValue, because other loops in this file use a short as
            // the segment index.
            if (1 > numImageSegments || numImageSegments > Int16.MaxValue)
            {
                throw new ArgumentOutOfRangeException("imageSegments", imageSegments,
                                                      String.Format(
                                                          "The number of segments must be between 1 and {0}.",
                                                          (Int16)Int16.MaxValue));
            }
            if (1 > numCalibrationSegments || numCalibrationSegments > Int16.MaxValue)
            {
                throw new ArgumentOutOfRangeException("calibrationSegments", calibrationSegments,
                                                      String.Format(
                                                          "The number of segments must be between 1 and {0}.",
                                                          (Int16)Int16.MaxValue));
            }
            if (1 > numLineBiasSegments || numLineBiasSegments > Int16.MaxValue)
            {
                throw new ArgumentOutOfRangeException("lineBiasSegments", lineBiasSegments,
                                                      String.Format(
                                                          "The number of segments must be between 1 and {0}.",
                                                          (Int16)Int16.MaxValue));
            }
            // Image, calibration and line-bias segments are paired by index, so all three counts
            // must match; for example two image segments with one calibration segment is rejected.
            if (numCalibrationSegments != numImageSegments)
            {
                throw new ArgumentOutOfRangeException("numCalibrationSegments", numCalibrationSegments,
                                                      "The number of segments must match the number of image segments.");
            }
            if (numLineBiasSegments != numImageSegments)
            {
                throw new ArgumentOutOfRangeException("numLineBiasSegments", numLineBiasSegments,
                                                      "The number of segments must match the number of image segments.");
            }
            // The marker takes columns on the left of the corrected image, so it has to be
            // narrower than the sensor.
            if (markerSize >= sensorSize.W)
            {
                throw new ArgumentOutOfRangeException("markerSize", markerSize,
                                                      "Must be less than the image width.");
            }

            _sensorType = sensorType;
            _sensorID = uniqueSensorID;
            int i;
            // This rectangle is the full sensor area with inclusive edges, and every segment is
            // checked against it.
            var image = new Rectangle16
                           {X1 = 0, Y1 = 0, X2 = (ushort) (sensorSize.W - 1), Y2 = (ushort) (sensorSize.H - 1)};
            if (imageSegments != null)
            {
                // The order is enforced before sorting, so each rectangle's corners are in a fixed
                // order when they are compared. The caller's arrays are changed in place.
                Rectangle16.EnforceOrder(imageSegments);
                // After sorting, segments run left to right, which the overlap test and the
                // running offsets below depend on.
                Array.Sort<Rectangle16>(imageSegments);
                if (!imageSegments[0].IsInside(image))
                {
                    throw new ArgumentOutOfRangeException("imageSegments", imageSegments[0],
                                                          "The segments must be inside of the image.");
                }
                ushort top = imageSegments[0].Y1;
                ushort bottom = imageSegments[0].Y2;
                // The corrected width starts as the marker plus the first segment's width; the
                // height is filled in once every segment's vertical span is known.
                _correctedImageSize = new Size16
                                          {
                                              W = (ushort) (imageSegments[0].X2 - imageSegments[0].X1 + 1 + markerSize),
                                              H = 0
                                          };
                _correctedSegmentOffsets = new ushort[numImageSegments];
                // The first segment is placed right after the marker; for example a marker of 4
                // gives an offset of 4.
                _correctedSegmentOffsets[0] = markerSize;
                for (i = 1; i < numImageSegments; i++)
                {
                    if (!imageSegments[i].IsInside(image))
                    {
                        throw new ArgumentOutOfRangeException("imageSegments", imageSegments[i],
                                                              "The segments must be inside of the image.");
                    }
                    // Because segments are sorted, only neighbouring ones need checking, and each
                    // must start after the previous one ends in X. Two segments that share a
                    // column are also rejected.
                    if (imageSegments[i - 1].X2 >= imageSegments[i].X1)
                    {
                        throw new ArgumentOutOfRangeException("imageSegments",
                                                              "The image segments must not overlap.");
                    }
                    // Each segment is placed where the corrected width has reached so far.
                    // Example: marker 4 and widths 100 and 80 give offsets 4 and 104, and a total
                    // width of 184.
                    _correctedSegmentOffsets[i] = _correctedImageSize.W;
                    _correctedImageSize.W += (ushort) (imageSegments[i].X2 - imageSegments[i].X1 + 1);
                    if (imageSegments[i].Y1 < top)
                    {
                        top = imageSegments[i].Y1;
                    }
                    if (imageSegments[i].Y2 > bottom)
                    {
                        bottom = imageSegments[i].Y2;
                    }
                }
                _imageSegments = imageSegments;
                // The height covers every segment's rows, from the highest Y1 to the lowest Y2
                // with both ends inclusive; for example top 2 and bottom 101 give 100.
                _correctedImageSize.H = (ushort) (bottom - top + 1);
                _correctedImageOutline = new Rectangle16
                                             {
                                                 X1 = imageSegments[0].X1,
                                                 Y1 = top,
                                                 X2 = imageSegments[numImageSegments - 1].X2,
                                                 Y2 = bottom
                                             };
                // The row size is rounded up to whole dwords; for example 184 pixels at 2 bytes is
                // 368 bytes, which is 92 dwords, and 185 pixels gives 93.
                _correctedDwordLineSize = (ushort) ((_correctedImageSize.W*bytesPerPixel + 3) >> 2);
            }
            else
            {
                // With no segments, a single offset is used, and the segment is placed right after
                // the marker, as in the segmented case.
                _correctedSegmentOffsets = new ushort[] {markerSize};
                _imageSegments = new[] {image};
                _correctedImageSize = sensorSize;
                _correctedImageSize.W += markerSize;
                _correctedImageOutline = _imageSegments[0];
                _correctedDwordLineSize = (ushort) ((_correctedImageSize.W*bytesPerPixel + 3) >> 2);
            }
            // Calibration segments are only checked to lie inside the sensor; they may overlap
            // each other.
            if (calibrationSegments != null)
            {
                Rectangle16.EnforceOrder(calibrationSegments);
                Array.Sort<Rectangle16>(calibrationSegments);
                for (i = 0; i < numCalibrationSegments; i++)
                {
                    if (!calibrationSegments[i].IsInside(image))
                    {
                        throw new ArgumentOutOfRangeException("calibrationSegments", calibrationSegments[i],
                                                              "The segments must be inside of the image.");
                    }
                }
            }
            _calibrationSegments = calibrationSegments;
            // Line-bias segments follow the same rule: each must be inside the sensor, and
            // overlaps are allowed.
            if (lineBiasSegments != null)
            {
                Rectangle16.EnforceOrder(lineBiasSegments);
                Array.Sort<Rectangle16>(lineBiasSegments);
                for (i = 0; i < numLineBiasSegments; i++)
                {
                    if (!lineBiasSegments[i].IsInside(image))
                    {
                        throw new ArgumentOutOfRangeException("lineBiasSegments", lineBiasSegments[i],
                                                              "The segments must be inside of the image.");
                    }
                }
            }
            _lineBiasSegments = lineBiasSegments;
            _markerSize = markerSize;
            _fixedDefects = fixedDefects;
            // The supported IDs are sorted in place, and the indexer's BinarySearch depends on
            // that order.
            Array.Sort<Enum>(supportedStorages);
            _supported = supportedStorages;
            // This goes through the virtual method, so a derived override runs before the derived
            // constructor body has run.
            if (switchToCalibrationMode)
            {
                SwitchToCalibrationMode();
            }
        }
        #endregion

        /// <summary>
        /// Calibration storage based filter.
        /// A filter re-calibrates an image using storage unit with 
        /// <see cref="CalibrationStorage"/> as a carrier.
        /// </summary>
        public abstract class CalibrationStorageBasedFilter : BaseFilter
        {
            /// <summary>
            /// The xml filter name.
            /// </summary>
            public new const string XmlFilterName = "CalibrationStorageBasedFilter";

            /// <summary>
            /// This class encapsulates calibration storage.
            /// </summary>
            private CalibrationStorage _second;


            /// <summary>
            /// Loads the calibration.
            /// </summary>
            /// <param name="simulate">
            /// A <see cref="bool"/> indicating whether or not to simulate load.
            /// </param>
            /// <returns>
            /// A <see cref="Exception"/> if the final validation failed or <see langword="null"/> is 
            /// OK.
            /// </returns>
            protected Exception LoadCalibration(bool simulate)
            {
                return _second.Load(simulate);
            }

            /// <summary>
            /// Saves the calibration.
            /// </summary>
            /// <returns>
            /// A <see cref="Exception"/> if the validation failed (which is
            /// <see cref="CalibrationStorage.InvalidStorageException"/> or a general 
            /// <see cref="System.IO.IOException"/>) or <see langword="null"/> is OK.
            /// </returns>
            protected Exception SaveCalibration()
            {
                return _second.Save();
            }

            /// <summary>
            /// Validates the suppport for the various brightness states. (e.g. Bright, Dark).
            /// </summary>
            /// <param name="throwOnInvalid">
            /// This flag forces to throw an exception on invalid storage if
            /// <see langword="true"/> or returns an exception object if <see langword="false"/>.
            /// </param>
            /// <returns>
            /// A <see cref="Exception"/> if the validation failed or returns <see langword="null"/> is 
            /// OK.
            /// </returns>
            public Exception ValidateCalibration(bool throwOnInvalid)
            {
                return _second.Validate(throwOnInvalid);
            }

            /// <summary>
            /// Checks the compatibility of the supplied <see cref="PFImage"/> with the 
            /// loaded calibration.
            /// </summary>
            /// <param name="image">A <see cref="PFImage"/> to check for compatibility.</param>
            /// <returns>
            /// <see langword="true"/> if the supplied image is compatible with the loaded calibration.
            /// <see langword="false"/> if does not.
            /// </returns>
            protected bool CheckImage(PFImage image)
            {
                return _second.CheckImage(image);
            }
            #region Access to sub-storage

            /// <summary>
            /// Sets calibration storage unit.
            /// </summary>
            /// <param name="ID">An <see cref="Enum"/> representing a condition of the calibration.</param>
            /// <param name="value">An <see cref="Object"/> where the data is stored.
            /// </param>
            /// <exception cref="System.ArgumentNullException">
            /// The <paramref name="value"/> is null.
            /// </exception>
            /// <exception cref="System.InvalidOperationException">
            /// The storage container is null.
            /// </exception>
            /// <exception cref="System.ArgumentOutOfRangeException">
            /// The <paramref name="ID"/> is invalid and wasn't found in supported array of conditions.
            /// </exception>
            /// <exception cref="System.AccessViolationException">
            /// The object is not a calibration storage and calibration is not allowed.
            /// </exception>
            protected void SetStorage(Enum ID, Object value)
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                // Null values are blocked here; the ID and mode checks happen in the storage's
                // indexer.
                _second[ID] = value;
            }

            /// <summary>
            /// Returns the calibration storage unit.
            /// </summary>
            /// <param name="ID">An <see cref="Enum"/> representing a condition of the calibration.</param>
            /// <returns>An <see cref="Object"/> holding the data of the storage.
            /// </returns>
            /// <exception cref="System.InvalidOperationException">
            /// The storage container is null.
            /// </exception>
            /// <exception cref="System.ArgumentOutOfRangeException">
            /// The <paramref name="ID"/> is invalid and wasn't found in supported array of conditions.
            /// </exception>
            /// <exception cref="System.AccessViolationException">
            /// The object is not a calibration storage and calibration is not allowed.
            /// </exception>
            protected Object GetStorage(Enum ID)
            {
                return _second[ID];
            }

            #endregion

            /// <summary>
            /// Gets the sensor type.
            /// </summary>
            public ushort SensorType
            {
                get
                {
                    return _second.SensorType;
                }
            }
            /// <summary>
            /// Gets the unique sensor ID.
            /// </summary>
            public string SensorID
            {
                get
                {
                    return _second.SensorID;
                }
            }
            /// <summary>
            /// Gets the array of image segments. 
            /// <para>
            /// The image is split into several segments each of which defines some region on an image.
            /// This property is the collection of been applied segmentsto a raw buffer
            /// </para>
            /// </summary>
            protected Rectangle16[] ImageSegments
            {
                get
                {
                    return _second.ImageSegments;
                }
            }
            /// <summary>
            /// Gets the array of calibration segments.
            /// <para>
            /// Calibration file contains two types of segments. Image segment is
            /// a rectangle shape child object of <see cref="System.Drawing.Region"/> specifying
            /// which regions will be taken from 
            /// a raw image. There might be several image segments. The calibration segment is 
            /// a rectangle shape child object of <see cref="System.Drawing.Region"/> specifying 
            /// What region will be taken as control area, Reference Level (RL) region for specific 
            /// image segment.Each image segment have particular refernce level region as well.
            /// As a result, the number of image segments must be equal to number of calibration 
            /// segments and every <see cref="Rectangle16"/> element shold be aligned accordingly.
            /// </para>
            /// </summary>
            protected Rectangle16[] CalibrationSegments
            {
                get
                {
                    return _second.CalibrationSegments;
                }
            }
            /// <summary>
            /// Gets the array of line bias segments.
            /// <para>
            /// Calibration file contains three types of segments. Image segment is
            /// a rectangle shape child object of <see cref="System.Drawing.Region"/> specifying
            /// which regions will be taken from 
            /// a raw image. There might be several image segments. The line bias segment is 
            /// a rectangle shape child object of <see cref="System.Drawing.Region"/> specifying 
            /// What region will be taken as line bias Lut values for 
            /// specific cut image segment.
            /// Each image segment have particular refernce level region as well.
            /// As a result, the number of image segments must be equal to number of calibration 
            /// segments and every <see cref="Rectangle16"/> element shold be aligned accordingly.
            /// </para>
            /// </summary>
            protected Rectangle16[] LineBiasSegments
            {
                get
                {
                    return _second.LineBiasSegments;
                }
            }
            /// <summary>
            /// Gets the fixed frame of fixed defects.
            /// Each element describes a defect offset by x and y-coordinates.
            /// </summary>
            protected Rectangle16[] FixedDefects
            {
                get
                {
                    return _second.FixedDefects;
                }
            }
            /// <summary>
            /// Gets the size of image's marker.
            /// <para>
            /// Image marker is a part of corrected image where segment's information is stored.
            /// This includes the offset of first segment in correct image and is always on the left
            /// hand side of correct image.
            /// </para>
            /// </summary>
            protected ushort MarkerSize
            {
                get
                {
                    return _second.MarkerSize;
                }
            }
            /// <summary>
            /// Gets the corrected image's width and height.
            /// <para>
            /// The returned image width equals to a sum of widths of every image segments 
            /// in <see cref="ImageSegments"/> array plus the <see cref="MarkerSize"/> property value.
            /// The returned image height equals to the most distant y coordinate minus smallest y 
            /// coordinate taken from segment outlines in ImageSegment array. 
            /// These y-coordinatesare describes by <see cref="Rectangle16.Y1"/> and 
            /// <see cref="Rectangle16.Y2"/> properties.
            /// </para>
            /// </summary>
            /// <value>
            /// A <see cref="Size16"/> always greater than zero.
            /// </value>
            protected Size16 CorrectedImageSize
            {
                get
                {
                    return _second.CorrectedImageSize;
                }
            }
            /// <summary>
            /// Gets the rectangle outline covering the required region which will hold correct image.
            /// <para>
            /// This property provides a possibility not to identify the the entire image as a corrected
            /// image.This is why the minimal rectangle outline containing all image segment outlines
            /// is a corrected image.
            /// </para>
            /// </summary>
            /// <value>
            /// A <see cref="Rectangle16"/> of the smallest rectangle outline.
            /// </value>
            protected Rectangle16 CorrectedImageOutline
            {
                get
                {
                    // This reads the private field directly; it is allowed because this class is
                    // nested inside CalibrationStorage.
                    return _second._correctedImageOutline;
                }
            }
            /// <summary>
            /// Gets the size of one corrected image line in dwords.
            /// </summary>
            /// <value>
            /// A <see cref="ushort"/> of 32bits length.
            /// </value>
            protected ushort CorrectedDwordLineSize
            {
                get
                {
                    return _second._correctedDwordLineSize;
                }
            }
            /// <summary>
            /// Gets the offset of segments relatively to left edge of the <see cref="CorrectedImageSize"/>.
            /// Each element in the array is less than the image width.
            /// </summary>
            protected ushort[] CorrectedSegmentOffsets
            {
                get
                {
                    return _second._correctedSegmentOffsets;
                }
            }

            /// <summary>
            /// Gets sets a value indicating if the program is currently in calibration mode.
            /// <para>
            /// When <see langword="true"/>, the program's filters are in calibration mode. 
            /// When <see langword="false"/>  the program's filters are in correction mode.
            /// </para>
            /// </summary>
            public bool IsCalibrationMode
            {
                get
                {
                    return _second.IsCalibrationMode;
                }
            }

            /// <summary>
            /// Switches to calibration mode.
            /// </summary>
            /// <returns>
            /// <see langword="true"/> if calibration mode is switched;
            /// <see langword="false"/> otherwise.
            /// </returns>
            public bool SwitchToCalibrationMode()
            {
                return _second.SwitchToCalibrationMode();
            }
            /// <summary>
            /// This enumerator defines the conditions of calibration. The validity 
            /// is checked when <see cref="ValidateCalibration"/> method is invoked.
            /// The bright calibration is REQUIRED, the others are optional.
            /// </summary>
            public enum StorageID
            {
                /// <summary>
                /// Offset for bright calibration.
                /// </summary>
                OFFSET,
                /// <summary>
                /// Gain for bright calibration.
                /// </summary>
                GAIN,
                /// <summary>
                /// Pixel mask for bright calibration.
                /// </summary>
                MASK,
                /// <summary>
                /// Line bias for bright calibration.
                /// </summary>
                LINEBIAS
            }

            #region Constructors and destructor

            /// <summary>
            /// Constructor.
            /// </summary>
            public CalibrationStorageBasedFilter(CalibrationStorage calibrationStorage)
            {
                // The exception is created but never thrown, so a null storage is accepted and the
                // first use of _second then fails.
                if (calibrationStorage == null)
                {
                    new ArgumentNullException("calibrationStorage");
                }
                this._second = calibrationStorage;
            }
            #endregion
        }
    }
    #region Filter2D

    /// <summary>
    /// 2D filter with kernel.
    /// The 2D image filter descries a rectangle shape kernel with
    /// odd width and hegith.
    /// </summary>
    public abstract class Filter2DWithKernel : BaseFilter
    {
        /// <summary>
        /// The kernel height. 
        /// </summary>
        protected ushort _kernelHeight = 1;
        /// <summary>
        /// The kernel width.
        /// </summary>
        protected ushort _kernelWidth = 1;
        /// <summary>
        /// The kernel size.
        /// </summary>
        protected uint _kernelSize = 1;

        /// <summary>
        /// Gets the kernel's height.
        /// </summary>
        /// <value>
        /// A <see cref="ushort"/>.
        /// </value>
        public ushort KernelHeight
        {
            get
            {
                return _kernelHeight;
            }
        }

        /// <summary>
        /// Gets the kernel's width.
        /// </summary>
        /// <value>
        /// A <see cref="ushort"/>.
        /// </value>
        public ushort KernelWidth
        {
            get
            {
                return _kernelWidth;
            }
        }

        /// <summary>
        /// Gets the number of kernel's items.
        /// </summary>
        /// <value>
        /// A <see cref="uint"/>.
        /// </value>
        public uint KernelSize
        {
            get
            {
                return _kernelSize;
            }
        }

        #region Constructors and destructor

        /// <summary>
        /// Constructor with radius.
        /// </summary>
        /// <param name="radius">
        /// A <see cref="ushort"/> containing the diametr of kernel.
        /// <para>
        /// This number should be non-zero. This is because the defined formula for kernel 
        /// width and height is:
        /// <code>width = 2 * radius + 1;
        /// height = 2 * radius + 1;</code>
        /// </para>
        /// <para>
        /// Returning a doubled and increased by one value makes the kernel odd to simplify 
        /// future calculations.
        /// </para>
        /// </param>
        /// <exception cref="System.ArgumentOutOfRangeException">
        /// A <paramref name="radius"/> is zero.
        /// </exception>
        protected Filter2DWithKernel(ushort radius)
        {
            Filter2DWithKernelInit(radius);
        }
        /// <summary>
        /// Protected constructor.
        /// <para>
        /// Constructor that adopts default filter kernel.
        /// </para>
        /// </summary>
        /// <seealso cref="Filter2DWithKernel(System.UInt16)"/>
        protected Filter2DWithKernel()
        {
            // The default radius of 3 gives a 7×7 kernel.
            Filter2DWithKernelInit(3);
        }
        /// <summary>
        /// Initialization.
        /// Common initialization of the <see cref="Filter2DWithKernel"/> class.
        /// </summary>
        /// <param name="radius"></param>
        /// <exception cref="System.ArgumentNullException">
        /// The <paramref name="radius"/> is zero.
        /// </exception>
        /// <exception cref="System.ArgumentOutOfRangeException">
        /// The <paramref name="radius"/> gives a kernel size too big.
        /// </exception>
        protected void Filter2DWithKernelInit(ushort radius)
        {
            // A radius of 0 would give a 1×1 kernel; it is refused with ArgumentNullException
            // rather than an out-of-range error.
            if (radius == 0)
            {
                throw new ArgumentNullException("radius");
            }
            // The limit keeps 2 * radius + 1 within ushort; for example radius 3 gives a 7×7
            // kernel, so KernelSize is 49.
            if (radius > short.MaxValue)
            {
                throw new ArgumentOutOfRangeException("radius", radius, "Too big.");
            }
            _kernelHeight = (ushort)(2 * radius + 1);
            _kernelWidth = _kernelHeight;
            // The product is taken in uint, because the largest side (65535) squared does not fit
            // in ushort.
            _kernelSize = (uint)_kernelWidth * _kernelHeight;
        }
        #endregion

        /// <summary>
        /// Processing kernel. 
        /// </summary>
        /// <param name="pCurrPixel"> A reference to a <see cref="ushort*"/> pointing to the first pixel of the buffer transferred from the ribbon. (on the first pass) </param>
        /// <param name="kernel"> A <see cref="CircularKernelBuffer"/> passed by the ApplyFilter method.</param>
        /// <param name="ribbon"> A <see cref="CircularImgBuffer"/> passed by the ApplyFilter method.</param>
        protected virtual unsafe void ProcessKernel(ref ushort* pCurrPixel, CircularKernelBuffer kernel, CircularImgBuffer ribbon)
        {
        }

        #region Circular buffers

        /// <summary>
        /// This class provides an internal reprentation of a cylindric image buffer.
        /// No dynamic size allocations, since the border conditions are defined in the 
        /// header of the file.
        /// </summary>
        protected sealed class CircularImgBuffer
        {
            /// <summary>
            /// Size of left extension of circular buffer.
            /// </summary>
            public readonly ushort _extensionWidth;
            /// <summary>
            /// Width of buffer's content, without borders
            /// </summary>
            public readonly ushort _activeWidth;
            /// <summary>
            /// The total width of the buffer, including its left and right extensions.
            /// </summary>
            public readonly uint _totalWidth;
            /// <summary>
            /// This is the number of rows in use; the storage behind it is rounded up to a power of
            /// two (_height2).
            /// </summary>
            public readonly ushort _height;
            /// <summary>
            /// The ribbon's height.
            /// No size-checking in buffer relocation procedure is heights.
            /// </summary>
            public readonly ushort _height2;
            /// <summary>
            /// The least integer to satisfy a condition 2^(mask + 1) >= height.
            /// </summary>
            public readonly ushort _heightLog2;
            /// <summary>
            /// Because _height2 is a power of two, masking with _height2 - 1 wraps row indexes
            /// without a division; for example a height of 5 gives 8 rows and a mask of 7.
            /// </summary>
            public readonly ushort _mask;
            /// <summary>
            /// The circular buffer's starting index flag.
            /// Indicates the starting row of physical representation of circular buffer.
            /// </summary>
            public ushort _startRow;
            /// <summary>
            /// The physically representation of log circular buffer in sort of ribbon.
            /// The size of the buffer is a power of two.
            /// </summary>
            public ushort[,] _data;

            /// <summary>
            /// The height must be at least 1, because height - 1u would wrap for zero.
            /// </summary>
            public CircularImgBuffer(ushort height, ushort activeWidth, ushort extensionWidth)
            {
                // For example a height of 5 gives bits(4) = 3, so 8 rows are stored; a height of 1
                // gives bits(0) = 1, so 2 rows are stored.
                _heightLog2 = __CalcNumBits(height - 1u); // height can't be zero.
                // Half the extension goes on each side; the total width still adds the full
                // extension, so an odd extension leaves one extra column on the right.
                _extensionWidth = (ushort)(extensionWidth >> 1);
                _activeWidth = activeWidth;
                _totalWidth = (uint)activeWidth + extensionWidth;
                _height = height;
                _height2 = (ushort)(1 << _heightLog2);
                _mask = (ushort)(_height2 - 1);
                _startRow = 0;
                // The array is indexed [column, row], so the row index is always the second
                // subscript.
                _data = new ushort[_totalWidth, _height2];
            }

            /// <summary>
            /// Expands specified image line to the left and right stated by the objects property
            /// description.
            /// </summary>
            /// <param name="row">The index of row to be expanded. Should be less than 
            /// <see cref="_height"/>.
            /// </param>
            /// <param name="data">A <see cref="ushort*"/> pointing to the row which has to be 
            /// expanded.
            /// </param>
            public unsafe void ExpandRow(ushort row, ushort* data)
            {
                // Left padding repeats the first pixel, then the active pixels are copied, then
                // right padding repeats the last pixel, which is why data is stepped back by one.
                uint c, lim;
                lim = (uint)_activeWidth + _extensionWidth;
                for (c = 0; c < _extensionWidth; c++)
                {
                    _data[c, row] = *data;
                }
                while (c < lim)
                {
                    _data[c, row] = *data;
                    c++; data++;
                }
                data--;
                for (; c < _totalWidth; c++)
                {
                    _data[c, row] = *data;
                }
            }

            /// <summary>
            /// Expands next row to the most 'older' one after it will moved to a viewable area.
            /// </summary>
            /// <param name="data">
            /// A <see cref="ushort*"/> pointing to the most 'fresh' row to be 
            /// expanded in the buffer.
            /// </param>
            public unsafe void ExpandNextLastRowAndMove(ushort* data)
            {
                // The row just past the window, wrapped by the mask, is overwritten; it is then
                // brought into view by moving the start forward by one.
                ushort lastRow = (ushort)((_startRow + _height) & _mask);
                uint c, lim;
                lim = (uint)_activeWidth + _extensionWidth;
                for (c = 0; c < _extensionWidth; c++)
                {
                    _data[c, lastRow] = *data;
                }
                while (c < lim)
                {
                    _data[c, lastRow] = *data;
                    c++; data++;
                }
                data--;
                for (; c < _totalWidth; c++)
                {
                    _data[c, lastRow] = *data;
                }
                // The start moves forward and wraps, so the oldest row drops out of the window.
                _startRow++;
                _startRow &= _mask;
            }

            /// <summary>
            /// Copies one line to another.
            /// </summary>
            /// <param name="srcLine">The source line index.</param>
            /// <param name="dstLine">The destination line index.</param>
            public void CopyRow(ushort srcLine, ushort dstLine)
            {
                // Indexes are not masked here, so callers must pass physical row numbers below
                // _height2.
                for (uint c = 0; c < _totalWidth; c++)
                {
                    _data[c, dstLine] = _data[c, srcLine];
                }
            }
        }

        /// <summary>
        /// This class provides an internal representation of a round kernel with 
        /// circular access. Span covers a complete kernel width.
        /// </summary>
        protected sealed class CircularKernelBuffer
        {
            /// <summary>
            /// The kernel's width.
            /// </summary>
            public readonly ushort _width;
            /// <summary>
            /// The buffer width is always a power of 2.
            /// </summary>
            public readonly ushort _width2;
            /// <summary>
            /// The least integer to satify the condition 2^(mask + 1) >= width
            /// </summary>
            public readonly ushort _widthLog2;
            /// <summary>
            /// The kernel's height.
            /// </summary>
            public readonly ushort _height;
            /// <summary>
            /// A bit mask. 
            /// This mask is inverted upper bound of <see cref="_width"/>.
            /// </summary>
            public readonly ushort _mask;
            /// <summary>
            /// An index of the first active element of 
            /// the circular kernel.
            /// </summary>
            public ushort _startCol = 0;
            /// <summary>
            /// A 2D array of <see cref="ushort"/> data.
            /// </summary>
            public readonly ushort[,] _data;

            public CircularKernelBuffer(ushort height, ushort width)
            {
                // (width + 1 - 1) is just width, so for example a width of 7 gives 3 bits and 8
                // columns, and a width of 8 gives 4 bits and 16 columns.
                _widthLog2 = __CalcNumBits((uint)width + 1 - 1);
                _height = height;
                _width = width;
                _width2 = (ushort)(1 << _widthLog2);
                // The mask wraps column indexes within the power-of-two width; for example 8
                // columns give a mask of 7.
                _mask = (ushort)(_width2 - 1);
                _startCol = 0;
                _data = new ushort[_width2, _height];
            }
        }
        #endregion
    }

    #endregion
}
