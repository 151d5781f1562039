namespace SolriDor.Wizard
{
    /// <summary>
    /// Describes the type of device connection.
    /// </summary>
    public enum DeviceConnectionType
    {
        /// <summary>
        /// Not defined;
        /// </summary>
        NotDefined = -1,

        /// <summary>
        /// Directly connect to an existing device.
        /// </summary>
        Direct,

        /// <summary>
        /// Connect to an existing device via Static IP Address.
        /// </summary>
        StaticIP,

        /// <summary>
        /// Connect to an existing device via Dynamic IP Address.
        /// </summary>
        DynamicIP,

        /// <summary>
        /// Connect to a new device.
        /// </summary>
        NewDevice,

        /// <summary>
        /// Import from an existing device.
        /// </summary>
        ExistingDevice
    }
}
