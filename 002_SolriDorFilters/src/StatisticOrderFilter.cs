using System.Runtime.InteropServices;

namespace SolriDor.Filters
{
	public class StatisticOrderFilter : Filter2DWithKernel
	{
		/// <summary>
		/// Rank is 1-based order position passed unchanged to the native line filter.
		/// </summary>
		private uint _rank;
		/// <summary>
		/// Native per-line rank filter; the sorted-kernel buffers and column pointers are scratch
		/// state it updates in place.
		/// </summary>
		[DllImport("SolriDor.Filters.Win32.dll")]
		private static extern unsafe void DoLineRankFilter(
			[In, Out]    ushort** pCurrentPixel,
			[In, Out, MarshalAs(UnmanagedType.LPArray)] ushort[] pSortedKernel0,
			[In, Out, MarshalAs(UnmanagedType.LPArray)] ushort[] pSortedKernel1,
			[In, Out]    ushort* pKernel,
			[In]         ushort* pRibbonData,
			[In, Out]    ushort** pKernelColumns, 
			[In, Out]    ushort* kernelStartColumn,
			[In, MarshalAs(UnmanagedType.U2)] ushort kernelHeight,
			[In, MarshalAs(UnmanagedType.U2)] ushort kernelWidth,
			[In,MarshalAs(UnmanagedType.U2)] ushort kernelMask,
			[In,MarshalAs(UnmanagedType.U2)] ushort kernelWidth2,
			[In,MarshalAs(UnmanagedType.U4)] uint kernelSize,
			[In,MarshalAs(UnmanagedType.U2)] ushort ribbonStartRow,
			[In,MarshalAs(UnmanagedType.U2)] ushort ribbonHeight,
			[In,MarshalAs(UnmanagedType.U4)] uint ribbonTotalWidth,
			[In,MarshalAs(UnmanagedType.U2)] ushort ribbonMask,
			[In,MarshalAs(UnmanagedType.U2)] ushort ribbonHeight2,
			[In,MarshalAs(UnmanagedType.U2)] ushort ribbonHeightLog2,
			[In,MarshalAs(UnmanagedType.U4)] uint rank
		);

		protected uint Rank
		{
			get { return _rank; }
			set { _rank = value; }
		}
	
		protected StatisticOrderFilter() : base()
		{
			_rank = 0;
		}

		protected StatisticOrderFilter(ushort radius)
			: base(radius)
		{
			_rank = 0;
		}

		public StatisticOrderFilter(ushort radius, uint rank)
			: base(radius)
		{
			_rank = rank;
		}
	}

	public class MedianFilter : StatisticOrderFilter
	{
		public const string XmlFilterName = "Median";
		public ushort radius;
		public MedianFilter(ushort radius) : base(radius)
		{
			// The median is the middle rank of the kernel; a 3x3 kernel of 9 pixels gives rank
			// (9+1)/2 = 5.
			Rank = (_kernelSize + 1) / 2;
		}
		/// <summary>
		/// The base constructor must read the radius itself, because it runs before this body and
		/// sizes the kernel from it.
		/// </summary>
		public MedianFilter(System.Xml.XmlNodeReader reader)
			: base((ushort)getXmlParameter(reader, "Median", "MedianRadius", 1))
		{
			radius = (ushort)getXmlParameter(reader, XmlFilterName, "MedianRadius", 1);
			Rank = (_kernelSize + 1) / 2;
		}
	}
}
