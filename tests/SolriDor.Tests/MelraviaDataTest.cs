using System;
using System.IO;
using SolriDor.Common;

namespace SolriDor.Tests
{
    /// <summary>
    /// What CommonTests, DeviceSdkTests and FiltersTests share: MELRAVIA_DATA points at a data
    /// folder of the test's own, with an empty Devices folder, and is cleared afterwards.
    /// </summary>
    public abstract class MelraviaDataTest : IDisposable
    {
        protected readonly string dataDirectory;

        protected MelraviaDataTest(string name)
        {
            dataDirectory = Path.Combine(Path.GetTempPath(), "melravia-" + name + "-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable(Rules.DataDirectoryVariable, dataDirectory);
            Directory.CreateDirectory(Path.Combine(dataDirectory, "Devices"));
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable(Rules.DataDirectoryVariable, null);
            Directory.Delete(dataDirectory, true);
        }
    }
}
