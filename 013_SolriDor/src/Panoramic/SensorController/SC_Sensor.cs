/*
 * Keeps the "Sensor Correction" hardware pre-filter in step with the attached sensor, using a
 * fixed table of sensor geometries indexed by sensor type. ScheduleResponceCorrectionFilterUpdate
 * clears the filter for an unknown sensor and keeps an existing filter that already matches.
 * Otherwise it builds calibration storage under SensorConfigPath from the table entry and
 * schedules a flat-field correction filter that wraps it. A missing storage or an identity
 * mismatch leads to one retry that initializes storage. Other failures are returned as an
 * Exception, and the filter is reset to NoFilter.
 */
using System;
using SolriDor.Filters;
using SolriDor.Generics;

namespace SolriDor.Panoramic.SensorController {
    public class SC_Sensor : DeviceSensor {
        /// <summary>
        /// This radius is passed to every TDIFlatFieldCorrectionFilter this class schedules.
        /// </summary>
        protected const ushort DefectCorrectionRadius = 3;

        /// <summary>
        /// Indexed directly by sensorType. Entries 0, 5 and 6 have null ImageSegments, so they
        /// cannot reach the storage step. Entry 4 passes null LineBiasSegments to the storage.
        /// </summary>
        private static readonly Sensor[] _SENSOR_ARRAY = new Sensor[] {
            new Sensor{
                Size = {H = 0,W = 0}, NumberOfBits = 16, MarkerWidth = 0, PixelsPerMeter = {H = 10416, W = 10416}, FlipHorz = false, FlipVert = false, ImageSegments = null,                        LineBiasSegments = null, 
            },
            new Sensor{
                Size = {H = 3180,W = 1680}, NumberOfBits = 16, MarkerWidth = 11, PixelsPerMeter = {H = 10416, W = 10416}, FlipHorz = true,  FlipVert = true,  ImageSegments = new Rectangle16[]{
                    new Rectangle16{X1 =   15, Y1 =   45, X2 =  771, Y2 = 3089}, new Rectangle16{X1 =  839, Y1 =   45, X2 =  840, Y2 = 3089}, new Rectangle16{X1 =  908, Y1 =   45, X2 = 1675, Y2 = 3089}}, LineBiasSegments = new Rectangle16[]{
                    new Rectangle16{X1 =  789, Y1 =   45, X2 =  838, Y2 = 3089}, new Rectangle16{X1 =  839, Y1 =   45, X2 =  840, Y2 = 3089}, new Rectangle16{X1 =  841, Y1 =   45, X2 =  890, Y2 = 3089}},
                FixedDefects = new Rectangle16[]{
                    new Rectangle16{X1 =  768, Y1 =    0, X2 =  769, Y2 = 3044}},
            },    
            new Sensor{
                Size = {H = 3180,W = 1680}, NumberOfBits = 16, MarkerWidth = 11, PixelsPerMeter = {H = 10416, W = 10416}, FlipHorz = true,  FlipVert = true,  ImageSegments = new Rectangle16[]{
                    new Rectangle16{X1 =   15, Y1 =   45, X2 =  771, Y2 = 3089}, new Rectangle16{X1 =  839, Y1 =   45, X2 =  840, Y2 = 3089}, new Rectangle16{X1 =  908, Y1 =   45, X2 = 1675, Y2 = 3089}}, LineBiasSegments = new Rectangle16[]{ 
                    new Rectangle16{X1 =  789, Y1 =   45, X2 =  838, Y2 = 3089}, new Rectangle16{X1 =  839, Y1 =   45, X2 =  840, Y2 = 3089}, new Rectangle16{X1 =  841, Y1 =   45, X2 =  890, Y2 = 3089}},
                FixedDefects = new Rectangle16[]{ 
                    new Rectangle16{X1 =  768, X2 =  769, Y1 =    0, Y2 = 3044}}, 
            },
            new Sensor{
                Size = {H =   64,W = 1680}, NumberOfBits = 16, MarkerWidth = 11, PixelsPerMeter = {H = 10416, W = 10416}, FlipHorz = true,  FlipVert = true,  ImageSegments = new Rectangle16[]{
                    new Rectangle16{X1 =   15, Y1 =    0, X2 =  771, Y2 =   63}, new Rectangle16{X1 =  839, Y1 =    0, X2 =  840, Y2 =   63}, new Rectangle16{X1 =  908, Y1 =    0, X2 = 1675, Y2 =   63}}, LineBiasSegments = new Rectangle16[]{
                    new Rectangle16{X1 =  789, Y1 =    0, X2 =  838, Y2 =   63}, new Rectangle16{X1 =  839, Y1 =    0, X2 =  840, Y2 =   63}, new Rectangle16{X1 =  841, Y1 =    0, X2 =  890, Y2 =   63}},
                FixedDefects = new Rectangle16[]{ 
                    new Rectangle16{X1 =  768, Y1 =    0, X2 =  769, Y2 =   63}}, 
            },
            new Sensor{
                Size = {H =   64,W = 1680}, NumberOfBits = 16, MarkerWidth = 11, PixelsPerMeter = {H = 10416, W = 10416}, FlipHorz = true,  FlipVert = true,  ImageSegments = new Rectangle16[]{
                    new Rectangle16{X1 =   15, Y1 =    0, X2 =  771, Y2 =   63}, new Rectangle16{X1 =  839, Y1 =    0, X2 =  840, Y2 =   63}, new Rectangle16{X1 =  908, Y1 =    0, X2 = 1675, Y2 =   63}}, LineBiasSegments = null,
                FixedDefects = new Rectangle16[]{ 
                    new Rectangle16{X1 =  768, Y1 =    0, X2 =  769, Y2 =   63}}, 
            },
            new Sensor{
                Size = {H =  320,W =  210}, NumberOfBits =  8, MarkerWidth = 0, PixelsPerMeter = {H = 10416, W = 10416}, FlipHorz = false, FlipVert = false, ImageSegments = null,                        LineBiasSegments = null, 
            },
            new Sensor{
                Size = {H =  320,W =  210}, NumberOfBits = 16, MarkerWidth = 0, PixelsPerMeter = {H = 10416, W = 10416}, FlipHorz = false, FlipVert = false, ImageSegments = null,                        LineBiasSegments = null, 
            },
        };

        /// <summary>
        /// Set once by the constructor and never null. It is the first argument of both storage
        /// constructions.
        /// </summary>
        protected readonly string SensorConfigPath;

        /// <summary>
        /// Exposes the static table to the base class through the abstract property.
        /// </summary>
        protected override DeviceSensor.Sensor[] SENSOR_ARRAY { get { return _SENSOR_ARRAY; } }

        /// <summary>
        /// Reports failure by returning the exception rather than throwing it. It returns null when
        /// a filter was scheduled or the current one was kept.
        /// </summary>
        protected override Exception ScheduleResponceCorrectionFilterUpdate(ushort sensorType, string sensorID, bool displayErrorMessage) {
            // Create updated vertsion to Tune image for the sensor being used

            Exception e = null;
            // The filter in place before this call. It decides both whether the existing filter
            // can be kept and whether a reset to NoFilter needs scheduling at all.
            var sc = HwPreFilters["Sensor Correction"]; ResponceCorrectionFilter scrcf;

            // Without a usable sensor ID and type, no correction can be built, so only a reset to
            // NoFilter is scheduled. Any error from that is returned.
            if(sensorID == null || sensorID == SensorUniqueID.UNKNOWN || sensorType == IdValueData<ushort>.UNKNOWN) {
                try {
                    if(sc != BaseFilter.NoFilter) HwPreFilters.ScheduleUpdate("Sensor Correction", BaseFilter.NoFilter);
                } catch(Exception excp) { e = excp; }
                return e;
            } else if(sc is ResponceCorrectionFilter && (scrcf = sc as ResponceCorrectionFilter).SensorType == sensorType && scrcf.SensorID == sensorID && !scrcf.IsCalibrationMode) {
                // when ID is not changed then keeps alive the exist filter, otherwise will be created a new one.
                return null;
            }

            // This lookup sits outside the try. A sensorType past the table's end throws
            // IndexOutOfRangeException to the caller instead of being returned.
            var sensor = SENSOR_ARRAY[sensorType];

            CalibrationStorageInSeparateFiles css = null;

            // Passed as the second GetInside argument for all three segments.
            var remvYOffset = (ushort)1;
            // Indexes three image segments, so the chosen entry must have at least three; entries
            // with null segments throw a NullReferenceException here, which is caught below.
            Rectangle16[] rpoints = null;
            try {
            // The last argument of each GetInside call is three fifths of the segment height,
            // using integer division. For entry 1, segment 0 is 3089 - 45 + 1 = 3045 rows, giving
            // 3045 * 3 / 5 = 1827. For entry 3 it is 64 rows, giving 192 / 5 = 38. The first and
            // third arguments differ between the three segments: (0,1), (0,0) and (1,0).
            rpoints = new Rectangle16[]{ 
                sensor.ImageSegments[  0].GetInside((ushort)0, remvYOffset, (ushort)1, (ushort)((sensor.ImageSegments[0].Y2 - sensor.ImageSegments[0].Y1 + 1) * 3 / 5), false), 
                sensor.ImageSegments[  1].GetInside((ushort)0, remvYOffset, (ushort)0, (ushort)((sensor.ImageSegments[1].Y2 - sensor.ImageSegments[1].Y1 + 1) * 3 / 5), false), 
                sensor.ImageSegments[  2].GetInside((ushort)1, remvYOffset, (ushort)0, (ushort)((sensor.ImageSegments[2].Y2 - sensor.ImageSegments[2].Y1 + 1) * 3 / 5), false),
            };

                // When the storage opens, a new flat-field filter wrapping it replaces the
                // scheduled one.
                if((css = new CalibrationStorageInSeparateFiles(SensorConfigPath,   // initialize storate - the false means we dont need initialize images info storage
                    sensorType, sensorID, sensor.Size, sensor.ImageSegments, rpoints, sensor.LineBiasSegments, sensor.FixedDefects, sensor.MarkerWidth, BytesPerPixel, false)) != null) {
                    HwPreFilters.ScheduleUpdate("Sensor Correction", new TDIFlatFieldCorrectionFilter(css, DefectCorrectionRadius));
                } else {
                    if(sc != BaseFilter.NoFilter) HwPreFilters.ScheduleUpdate("Sensor Correction", BaseFilter.NoFilter);
                }
            } catch(CalibrationStorage.InvalidStorageException ise) {
                // Any Kind other than the three cases below is kept in e and handled by the reset
                // at the end.
                switch (ise.Kind) {
                default: e = ise; break;
                // A missing storage or an identity mismatch recreates storage in calibration mode;
                // every other storage failure is returned to the caller.
                case CalibrationStorage.InvalidStorageException.Failure.StorageNotFound:
                case CalibrationStorage.InvalidStorageException.Failure.SerialNumberNotMatched:    
                case CalibrationStorage.InvalidStorageException.Failure.SensorIdNotMatched: 
                    // Retries with the same table entry and rpoints, but with the final flag true.
                    try {
                        // No information in storages. Invalid file(s). Corrupt storage(s) or unsupported version. We must supply default one.
                        if ((css = new CalibrationStorageInSeparateFiles(SensorConfigPath, // initialize storate - the true means we must initialize images info storage
                            sensorType, sensorID, sensor.Size, sensor.ImageSegments, rpoints, sensor.LineBiasSegments, sensor.FixedDefects, sensor.MarkerWidth, BytesPerPixel, true)) != null) {
                            HwPreFilters.ScheduleUpdate("Sensor Correction", new TDIFlatFieldCorrectionFilter(css, DefectCorrectionRadius));
                        } else {
                            if (sc != BaseFilter.NoFilter) HwPreFilters.ScheduleUpdate("Sensor Correction", BaseFilter.NoFilter);
                        }
                    } catch (Exception excpt) { e = excpt; }
                    break;
                }
            } catch (Exception excp) { e = excp; }

            // After any failure, the filter is reset to NoFilter unless it already was NoFilter.
            // Errors from this reset are ignored so that e still holds the first failure.
            if (e != null) { try { if (sc != BaseFilter.NoFilter) HwPreFilters.ScheduleUpdate("Sensor Correction", BaseFilter.NoFilter); } catch { } }

            // Null here means a correction filter was scheduled.
            return e;
        }

        /// <summary>
        /// A null path is rejected immediately, so both storage constructions always receive a
        /// path.
        /// </summary>
        public SC_Sensor(string sensorConfigPath) { if(sensorConfigPath == null) throw new ArgumentNullException("sensorConfigPath"); else SensorConfigPath = sensorConfigPath; }
    }
}
