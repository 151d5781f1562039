using System;
using System.IO;
using System.Linq;

namespace Agent.Common
{
    /// <summary>
    /// A sample served by the simulation devices. Samples lie in one folder per category
    /// (SimulationImages/&lt;Category&gt;/); the file name's "_"-separated parts tell the rest: whole
    /// numbers are tooth numbers, "Male" or "Female" the gender. Example:
    /// SimulationImages/DigitalSensor/bitewing_18_19_20.png.
    /// </summary>
    public class SimulationImage
    {
        public static SimulationImage[] SimulationImages { get; private set; } = new SimulationImage[0];

        public string ImagePath { get; set; }

        public string Category { get; set; }

        public string Gender { get; set; } = string.Empty;

        public int[] ToothNumbers { get; set; } = new int[0];

        /// <summary>
        /// Loads the samples below the folder; a missing folder leaves the list empty.
        /// </summary>
        public static void InitializeSimulationImages(string directory)
        {
            if (!Directory.Exists(directory))
            {
                SimulationImages = new SimulationImage[0];
                return;
            }

            SimulationImages = Directory.GetDirectories(directory)
                .SelectMany(categoryDirectory => Directory.GetFiles(categoryDirectory)
                    .Select(path => FromPath(path, Path.GetFileName(categoryDirectory))))
                .ToArray();
        }

        public static SimulationImage[] NarrowCandidatesByCategory(SimulationImage[] images, string category)
        {
            return images.Where(image => string.Equals(image.Category, category, StringComparison.OrdinalIgnoreCase)).ToArray();
        }

        /// <summary>
        /// The samples showing any of the teeth; when none does, every sample that shows teeth.
        /// </summary>
        public static SimulationImage[] NarrowCandidatesByTeeth(SimulationImage[] images, int[] toothNumbers)
        {
            var matching = images.Where(image => image.ToothNumbers.Intersect(toothNumbers).Any()).ToArray();
            return matching.Length != 0 ? matching : images.Where(image => image.ToothNumbers.Length != 0).ToArray();
        }

        private static SimulationImage FromPath(string path, string category)
        {
            var parts = Path.GetFileNameWithoutExtension(path).Split('_');
            return new SimulationImage
            {
                ImagePath = path,
                Category = category,
                Gender = parts.FirstOrDefault(part => part == "Male" || part == "Female") ?? string.Empty,
                ToothNumbers = parts.Where(part => part.Length > 0 && part.All(char.IsDigit)).Select(int.Parse).ToArray()
            };
        }
    }
}
