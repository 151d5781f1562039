using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Soap;
using System.Runtime.Serialization.Formatters;
using System.Runtime.InteropServices;
using System.IO;
using System.Text;

namespace SolriDor.Filters
{
  /// <summary>
  /// Manages storing of still image storages (calibration, masks, lines) where each of them is
  /// serialized into a separate file. This class is for testing purposes only. There is no 
  /// support for parallel access. If you will need storing of storages in one file you will
  /// have to implement separate class which derives from CalibrationStorage class.
  /// </summary>
  public class CalibrationStorageInSeparateFiles : CalibrationStorage
  {
    /// <summary>
    /// Initial capacity of the string builders used for file names and messages.
    /// </summary>
    protected const int MAX_PATH = 260;

    /// <summary>
    /// Contains full path names for storage files. They correspond to Supported.
    /// </summary>
    protected string[] _fileNames = null;

    /// <summary>
    /// Implements the getter from CalibrationStorage. It returns the underlying calibration
    /// data array.
    /// </summary>
    private object[] _data = null;
    protected override object[] Data { get { return _data; } }

    /// <summary>
    /// Loads all the stilll image storages from XML into _data[]. It uses the relative file path
    /// and calibration storage element names to load the file.
    /// </summary>
    /// <param name="simulate">If set, nothing gets loaded and stored but the function does invoke
    /// all necessary validations. It allows to verify, if the call would be successful and also
    /// the parameters are correct.</param>
    /// <returns>The last exception caught, or null if the function succeeds.</returns>
    protected override Exception Load(bool simulate)
    {
      // One formatter instance is reused for every file in the loop.
      SoapFormatter deserializer = new SoapFormatter();
      Exception ex = null;

      // A failing file does not stop the loop, so every file is tried; only the last exception is
      // returned, and earlier ones are lost.
      for (int i = 0; i < _fileNames.Length; i++)
      {
        FileStream stream = null; // whatever happends the stream gets closed in the end.
        {
          try
          {
            // FileShare.Read lets other readers open the file at the same time but keeps writers
            // out while it is read.
            stream = new FileStream(_fileNames[i], FileMode.Open, FileAccess.Read, FileShare.Read);
            object obj = deserializer.Deserialize(stream);

            // A simulated run still deserializes the whole file, so broken content is caught as
            // well as a missing file; it just does not keep the result.
            if (!simulate)
              Data[i] = obj;
          }
          catch (UnauthorizedAccessException exc)
          {
            ex = exc;
          }
          catch (System.Security.SecurityException exc)
          {
            ex = exc;
          }
          catch (IOException exc)
          {
            ex = exc;
          }
          catch (Exception exc)
          {
            // Deserialization errors end up here. The slot of a failed file keeps its old value,
            // which is the element name string set by the constructor if nothing was loaded yet.
            ex = exc;
          }
          finally
          {
            // The stream is still null when the FileStream constructor threw, so there is nothing
            // to close.
            if (stream != null)
            {
              stream.Close();
              stream = null;
            }
          }
        }
      }

      return ex;
    }

    /// <summary>
    /// Saves all the still image storages from Data as separate files in XML. It uses the 
    /// relative file paths and calibration storage element names to store the files.
    /// </summary>
    /// <returns>The last exception caught, or null if the function succeeds.</returns>
    protected override Exception Save()
    {
      SoapFormatter serializer = new SoapFormatter();
      Exception ex = null;

      // Data was created with the same length as _fileNames, so both share the index.
      for (int i = 0; i < _fileNames.Length; i++)
      {
        FileStream stream = null; // whatever happends the stream gets closed in the end.
        {
          try
          {
            // FileMode.Create empties an existing file before writing, so a failure inside
            // Serialize leaves a shortened file. FileShare.None keeps everyone else out until
            // Close.
            stream = new FileStream(_fileNames[i], FileMode.Create, FileAccess.Write, FileShare.None);
            serializer.Serialize(stream, Data[i]);
          }
          catch (UnauthorizedAccessException exc)
          {
            ex = exc;
          }
          catch (System.Security.SecurityException exc)
          {
            ex = exc;
          }
          catch (IOException exc)
          {
            ex = exc;
          }
          catch (Exception exc)
          {
            ex = exc;
          }
          finally
          {
            if (stream != null)
            {
              stream.Close();
              stream = null;
            }
          }
        }
      }

      return ex;
    }

    /// <summary>
    /// Checks, if all file can be deserialized and accessed (files exist).
    /// </summary>
    /// <param name="throwOnInvalid">Throw an exception if the check fails. This exception will be 
    /// the same as retruned.</param>
    /// <returns>CalibrationStorage.InvalidStorageException or the load exception if the function fails.</returns>
    protected override Exception Validate(bool throwOnInvalid)
    {
      // Too few file names throws even when throwOnInvalid is false.
      int num = Size;

      if (num > _fileNames.Length)
        throw new InvalidOperationException("_fileNames does not contain data for the whole callibration storage.");

      Exception ex = null;

      bool filesExist = true;
      ArrayList badFiles = new ArrayList();
      // Only the first Size entries are checked.
      for (int i = 0; i < num; i++)
        if (!File.Exists(_fileNames[i]))
        {
          filesExist = false;
          badFiles.Add(i);
        }

      if (!filesExist)
      {
        // Add throws ArgumentException if two storages give the same name.
        Dictionary<string, string> failure = new Dictionary<string, string>(badFiles.Capacity);
        StringBuilder sb = new StringBuilder(MAX_PATH);

        foreach (int faultyID in badFiles)
        {
          // The builder is reused, so it is emptied for each message.
          sb.Remove(0, sb.Length);
          failure.Add(GetName(Supported[faultyID]), sb.AppendFormat("File '{0}' does not exist.",
            _fileNames[faultyID]).ToString());
        }

        ex = new CalibrationStorage.InvalidStorageException(
          "The calibration file storage is invalid.",
          CalibrationStorage.InvalidStorageException.Failure.STORAGE_NOT_FOUND,
          failure);
      }
      else
      {
        // This runs only when every file exists. A load failure is returned as it is and is not
        // wrapped in InvalidStorageException.
        ex = Load(true);
      }

      if (throwOnInvalid && ex != null)
        throw ex;

      return ex;
    }

    /// <summary>
    /// Checks, if the parameter image has the same dimensions as the camera.
    /// </summary>
    /// <param name="image">The image to be checked</param>
    /// <returns>True if the check was successfull, false otherwise.</returns>
    protected override bool CheckImage(PFImage image)
    {
      PFImage stor = null;

      if (image == null)
        throw new ArgumentNullException("image");

      if (Data == null)
        throw new InvalidOperationException("Calibration data storage is null.");

      // The OFFSET storage is the size reference, so it must already be loaded as a PFImage for
      // the cast to work.
      stor = (PFImage)this[CalibrationStorageBasedFilter.StorageID.OFFSET];

      if (stor == null)
        throw new InvalidOperationException("The calibration data storage is invalid.");

      return image.Size == stor.Size;
    }

    /// <summary>
    /// Creates empty (zero sized and filled with nulls) CalibrationStorage with default defects
    /// list (FixedDefects == null). If the createData flag is set all storages are allocated 
    /// and use sensorSize as well as markerSize values.
    /// </summary>
    /// <param name="path">The prefix of a full path name for all seq storage files. The storage
    /// IDs, sensor type and the uniqueSensorID creates the full name.</param>
    /// <param name="sensorType">Sensor type. Used in file name prefix generation.</param>
    /// <param name="uniqueSensorID">Sensor identifier. Used in file name prefix generation.</param>
    /// <param name="sensorSize">Actual detector size in pixels.</param>
    /// <param name="markerSize">Length of a marker in the image buffer.</param>
    /// <param name="bytesPerPixel">Size of one pixel in the image buffer.</param>
    /// <exception cref="ArgumentOutOfRangeException">If n-th element of ROISegments
    /// and CalibrationSegments does not have the same size.</exception>
    /// <exception cref="ArgumentNullException">If sensorSize is null.</exception>
    public CalibrationStorageInSeparateFiles
      (
      string path,
      ushort sensorType,
      string uniqueSensorID,
      Size16 sensorSize,
      ushort markerSize,
      byte bytesPerPixel
      )
      : this(path, sensorType, uniqueSensorID, sensorSize,
      null, null, null, null, markerSize, bytesPerPixel, false)
    { }

    /// <summary>
    /// Creates empty (zero sized and filled with nulls) CalibrationStorage with default defects
    /// list (FixedDefects == null). If the createData flag is set all storages are allocated 
    /// and use sensorSize as well as markerSize values.
    /// </summary>
    /// <param name="path">The prefix of a full path name for all seq storage files. The storage
    /// IDs, sensor type and the uniqueSensorID creates the full name.</param>
    /// <param name="sensorType">Sensor type. Used in file name prefix generation.</param>
    /// <param name="uniqueSensorID">Sensor identifier. Used in file name prefix generation.</param>
    /// <param name="sensorSize">Actual detector size in pixels.</param>
    /// <param name="imageSegments">Segments of detector that represents an image read-out area.</param>
    /// <param name="calibrationSegments">Segments of detector that needs to be calibrated.</param>
    /// <param name="lineBiasSegments">Segments of detector that has line bias compensated.</param>
    /// <param name="fixedDefects"> Segments of detector that are handled as defects.</param>
    /// <param name="markerSize">Length of a marker in the image buffer.</param>
    /// <param name="bytesPerPixel">Size of one pixel in the image buffer.</param>
    /// <param name="switchToCalibrationMode">Activate calibration mode.</param>
    /// <exception cref="ArgumentOutOfRangeException">If n-th element of ROISegments
    /// and CalibrationSegments does not have the same size.</exception>
    /// <exception cref="ArgumentNullException">If sensorSize is null.</exception>
    public CalibrationStorageInSeparateFiles
      (
      string path,
      ushort sensorType,
      string uniqueSensorID,
      Size16 sensorSize,
      Rectangle16[] imageSegments,
      Rectangle16[] calibrationSegments,
      Rectangle16[] lineBiasSegments,
      Rectangle16[] fixedDefects,
      ushort markerSize,
      byte bytesPerPixel,
      bool switchToCalibrationMode
      )
      : base
      (
      sensorType,
        uniqueSensorID,
        sensorSize,
        imageSegments,
        calibrationSegments,
        lineBiasSegments,
        fixedDefects,
        markerSize,
        bytesPerPixel,
        SelectStorageIDs(lineBiasSegments),
        switchToCalibrationMode
      )
    {
      // This check runs only after the base constructor has finished.
      if (path == null)
        throw new ArgumentNullException("path");

      // Size follows the list from SelectStorageIDs, which holds 3 or 4 entries.
      int size = Size;
      StringBuilder sb = new StringBuilder(MAX_PATH);
      // fill the file names
      _fileNames = new string[size];
      // we store the type of the data element into the _data array
      _data = new object[size];

      // create file names for all supported storages
      for (int i = 0; i < size; i++)
      {
        string postfix = GetName(Supported[i]);

        sb.Remove(0, sb.Length);
        // No separator is added after path. For example, path "cal/", sensorType 3 and
        // uniqueSensorID "X7" give "cal/3_X7_" followed by the name and ".dat".
        _fileNames[i] = sb.AppendFormat("{0}{1}_{2}_{3}.dat", path, sensorType, uniqueSensorID, postfix).ToString();
        // This name stays in the slot until Load replaces it, and it also stays after a failed
        // load.
        _data[i] = postfix;
      }

      if ( ! IsCalibrationMode )
      {
        // Validate(true) throws on a missing file or unreadable content, so Load(false) runs only
        // after a clean trial run. Every file is read twice. In calibration mode nothing is read
        // and the slots keep their names.
        Validate(true); // here we attempt to load so no need to call it afterwards
        Load(false);
      }
    }

    /// <summary>
    /// Creates the array of supported storage and puts it into the constructor.
    /// </summary>
    /// <param name="lineBiasSegments">Line bias segments</param>
    private static Enum[] SelectStorageIDs(Rectangle16[] lineBiasSegments)
    {
      // The order here sets the index of each file and data slot: GAIN, OFFSET, optional LINEBIAS,
      // MASK. The method is static because it runs inside the base constructor call, where
      // instance members cannot be used.
      ArrayList supported = new ArrayList(4);

      supported.Add(CalibrationStorageBasedFilter.StorageID.GAIN);
      supported.Add(CalibrationStorageBasedFilter.StorageID.OFFSET);
      if (lineBiasSegments != null && lineBiasSegments.Length >= 1)
        supported.Add(CalibrationStorageBasedFilter.StorageID.LINEBIAS);
      supported.Add(CalibrationStorageBasedFilter.StorageID.MASK);

      return (Enum[])supported.ToArray(typeof(Enum));
    }
  }
}
