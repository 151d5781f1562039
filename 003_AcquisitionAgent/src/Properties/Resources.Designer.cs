namespace Acquisition_Agent.Properties
{
    /// <summary>
    /// The agent's strings, looked up in Resources.resx.
    /// </summary>
    internal static class Resources
    {
        private static global::System.Resources.ResourceManager _resourceManager;

        internal static global::System.Resources.ResourceManager ResourceManager =>
            _resourceManager ?? (_resourceManager = new global::System.Resources.ResourceManager(
                "Acquisition_Agent.Properties.Resources", typeof(Resources).Assembly));

        internal static global::System.Globalization.CultureInfo Culture { get; set; }

        internal static string StringAcquisitionAgent => ResourceManager.GetString("StringAcquisitionAgent", Culture);

        internal static string StringError => ResourceManager.GetString("StringError", Culture);

        internal static string StringInfo => ResourceManager.GetString("StringInfo", Culture);

        internal static string StringAgentCheckError => ResourceManager.GetString("StringAgentCheckError", Culture);

        internal static string StringAgentDownloadError => ResourceManager.GetString("StringAgentDownloadError", Culture);

        internal static string StringAgentUpToDate => ResourceManager.GetString("StringAgentUpToDate", Culture);

        internal static string StringUnitializedCheckError => ResourceManager.GetString("StringUnitializedCheckError", Culture);

        internal static string StringPortInUseError => ResourceManager.GetString("StringPortInUseError", Culture);

        internal static string StringImportFile => ResourceManager.GetString("StringImportFile", Culture);

        internal static string StringImportImageFilter => ResourceManager.GetString("StringImportImageFilter", Culture);

        internal static string StringImportModelFilter => ResourceManager.GetString("StringImportModelFilter", Culture);

        internal static string StringImportVolumeFilter => ResourceManager.GetString("StringImportVolumeFilter", Culture);

        internal static string StringInstallStillPin => ResourceManager.GetString("StringInstallStillPin", Culture);

        internal static string StringRemoveStillPin => ResourceManager.GetString("StringRemoveStillPin", Culture);

        internal static string StringOptimeSettingsError => ResourceManager.GetString("StringOptimeSettingsError", Culture);

        internal static string StringOp30SettingsError => ResourceManager.GetString("StringOp30SettingsError", Culture);

        internal static string StringSchickSettingsError => ResourceManager.GetString("StringSchickSettingsError", Culture);

        internal static string StringPropPageCaption => ResourceManager.GetString("StringPropPageCaption", Culture);

        internal static string StringVideoDeviceNotFound => ResourceManager.GetString("StringVideoDeviceNotFound", Culture);
    }
}
