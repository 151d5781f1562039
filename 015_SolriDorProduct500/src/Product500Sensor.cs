/*
 * Describes Product 500 sensor geometries as a static table of four Sensor entries, which the base
 * class receives through the overridden SENSOR_ARRAY property; the class adds no other state or
 * behavior.
 */
using System;

using SolriDor.Common;

namespace SolriDor.Product500
{
    public class Product500Sensor : DeviceSensorWithoutCalibration
    {
        #region PRIVATE CONSTANTS
        /// <summary>
        /// Built once and shared by all instances; readonly stops the array from being reassigned
        /// but not its elements from being changed. Entry 2 is exactly double entry 1 in size,
        /// marker width and pixels per meter, for example 684 to 1368 and 22727 to 45454.
        /// </summary>
        private static readonly Sensor[] _SENSOR_ARRAY = new Sensor[]
        {
            // Index 0
            new Sensor
            {
                // Entry 0 alone has zero size, no marker and no vertical flip.
                Size = { H = 0, W = 0 },
                NumberOfBits = 16,
                MarkerWidth = 0,
                PixelsPerMeter = { H = 45454, W = 45454 },
                FlipHorz = false,
                FlipVert = false,
                ImageSegments = null,
                LineBiasSegments = null
            },
            // Index 1
            new Sensor
            {
                Size = { H = 684, W = 462 },
                NumberOfBits = 16,
                MarkerWidth = 6,
                PixelsPerMeter = { H = 22727, W = 22727 },
                FlipHorz = false,
                FlipVert = true,
                ImageSegments = null,
                LineBiasSegments = null
            },
            // Index 2
            new Sensor
            {
                Size = { H = 1368, W = 924 },
                NumberOfBits = 16,
                MarkerWidth = 12,
                PixelsPerMeter = { H = 45454, W = 45454 },
                FlipHorz = false,
                FlipVert = true,
                ImageSegments = null,
                LineBiasSegments = null
            },
            // Index 3
            new Sensor
            {
                Size = { H = 1640, W = 1262 },
                NumberOfBits = 16,
                MarkerWidth = 12,
                PixelsPerMeter = { H = 45454, W = 45454 },
                FlipHorz = false,
                FlipVert = true,
                ImageSegments = null,
                LineBiasSegments = null
            },
        };
        #endregion
        #region PROTECTED PROPERTIES
        /// <summary>
        /// Returns the same shared array on every call, so changing an element changes it for every
        /// instance.
        /// </summary>
        protected override Sensor[] SENSOR_ARRAY { get { return _SENSOR_ARRAY; } }
        #endregion
    }
}
