/*
 * Answers per-tooth questions (DICOM code, left side, upper jaw, anterior) from four static tables
 * keyed by integer tooth number. The tables start null and must be assigned before any lookup, or
 * the foreach loops throw NullReferenceException. Each lookup parses the number with
 * Convert.ToInt16, so non-numeric text throws FormatException and a null string becomes 0.
 * Sequence uses these lookups to fill Tooth.ToothDicomCode and to choose a tail orientation.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace SolriDor.Common
{
    public enum ToothNumberingSystem
    {
        NotDefined = 0,
        ADA = 1,
        FDI = 2
    }

    public static class ToothNumbering
    {
        public static SortedList<int,string> toothNumberList		= null;
        public static SortedList<int,bool>	isLeftList			= null;
        public static SortedList<int,bool>	isUpperList			= null;
        public static SortedList<int, bool> isAnteriorList		= null;

		public static ToothNumberingSystem NumberingSystem
		{
			get
			{
				return numberingSystem;
			}
			set
			{
				numberingSystem = value;
			}
		}

		private static ToothNumberingSystem numberingSystem = ToothNumberingSystem.ADA;

		public static string GetDicomCode(string tn)
        {
            int toothNumber = System.Convert.ToInt16(tn);
            
            // Scans instead of indexing, so a number missing from the table yields an empty string
            // rather than KeyNotFoundException.
            foreach( KeyValuePair<int,string> kvp in toothNumberList )
                if (kvp.Key == toothNumber)
                    return (kvp.Value.ToString());

            return "";
        }
        public static SolriDor.Common.Sequence.Tooth GetToothFromDicomCode(string dicom_code)
        {
            Sequence.Tooth t = null;

            // Reverse lookup by value: the lowest key with a matching code wins, and null is
            // returned when none matches.
            foreach(KeyValuePair<int,string> kvp in toothNumberList)
                if( kvp.Value == dicom_code )
                {
                    return new Sequence.Tooth(kvp.Key.ToString());
                }        

            return t;
        }
        public static bool IsLeft(string tn)
        {
            int toothNumber = System.Convert.ToInt16(tn);

            foreach (KeyValuePair<int, bool> kvp in isLeftList)
                if (kvp.Key == toothNumber)
                    return (kvp.Value);
            return false;
        }
        public static bool IsAnterior(string tn)
        {
            int toothNumber = System.Convert.ToInt16(tn);

            foreach (KeyValuePair<int, bool> kvp in isAnteriorList)
                if (kvp.Key == toothNumber)
                    return (kvp.Value);
            // An unknown number counts as posterior here and as right-side in IsLeft, so if it is
            // the first such tooth, Sequence.SetTailOrientation sets tail E.
            return false;
        }
        public static bool IsUpper(string tn)
        {
            int toothNumber = System.Convert.ToInt16(tn);

            foreach (KeyValuePair<int, bool> kvp in isUpperList)
                if (kvp.Key == toothNumber)
                    return (kvp.Value);
            return false;
        }
    }
}
