using System;

namespace GalneZo.Common
{
    public static class ToothUtility
    {
        /// <summary>
        /// Universal (USA) tooth numbering to FDI: permanent teeth "1".."32" (upper right third
        /// molar round to lower right third molar) and primary teeth "A".."T" the same way round.
        /// </summary>
        public static int UsaToFdi(string usa)
        {
            if (int.TryParse(usa, out var number) && number >= 1 && number <= 32)
            {
                return ToFdi(number - 1, 8, 1);
            }

            if (usa != null && usa.Length == 1 && char.ToUpperInvariant(usa[0]) >= 'A' && char.ToUpperInvariant(usa[0]) <= 'T')
            {
                return ToFdi(char.ToUpperInvariant(usa[0]) - 'A', 5, 5);
            }

            throw new ArgumentOutOfRangeException(nameof(usa), usa, "Not a universal tooth number.");
        }

        /// <summary>
        /// The universal order runs through the quadrants 1, 2, 3, 4 (5, 6, 7, 8 for primary teeth),
        /// towards the midline in quadrants 1 and 3 and away from it in 2 and 4.
        /// </summary>
        private static int ToFdi(int index, int teethPerQuadrant, int firstQuadrant)
        {
            var quadrant = index / teethPerQuadrant;
            var position = index % teethPerQuadrant;
            var tooth = quadrant % 2 == 0 ? teethPerQuadrant - position : position + 1;
            return (firstQuadrant + quadrant) * 10 + tooth;
        }
    }
}
