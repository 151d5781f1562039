using System;
using System.Runtime.InteropServices;

namespace SolriDor.Filters
{
	public class StatisticOrderFilter : Filter2DWithKernel
	{
		/// <summary>
		/// Rank is the 0-based position in the sorted kernel: 0 is the minimum and
		/// KernelSize - 1 the maximum.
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

		/// <summary>
		/// Replaces each pixel by the value of rank Rank among the KernelWidth x KernelHeight
		/// pixels around it (in managed code; the native line filter is not shipped). Pixels past
		/// the edges repeat the nearest edge pixel.
		/// </summary>
		public override unsafe void ApplyFilter(PFImage image)
		{
			CheckApplyFilterInput(image);
			int width = image.Size.W, height = image.Size.H;
			int lineWords = image.NumLineDWords << 1;
			int rw = _kernelWidth >> 1, rh = _kernelHeight >> 1;
			int rank = (int)Math.Min(_rank, _kernelSize - 1);
			ushort[] kernel = new ushort[_kernelSize];
			ushort[] source = new ushort[width * height];
			fixed (byte* pPixels = image.Pixels)
			{
				ushort* pFirst = (ushort*)(pPixels + image.HeaderLength);
				for (int y = 0; y < height; y++)
					for (int x = 0; x < width; x++)
						source[y * width + x] = pFirst[y * lineWords + x];
				for (int y = 0; y < height; y++)
				{
					for (int x = 0; x < width; x++)
					{
						int n = 0;
						for (int j = -rh; j <= rh; j++)
						{
							int row = Math.Min(Math.Max(y + j, 0), height - 1) * width;
							for (int i = -rw; i <= rw; i++)
								kernel[n++] = source[row + Math.Min(Math.Max(x + i, 0), width - 1)];
						}
						Array.Sort(kernel);
						pFirst[y * lineWords + x] = kernel[rank];
					}
				}
			}
		}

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
			// 9/2 = 4, the fifth of nine.
			Rank = _kernelSize / 2;
		}
		/// <summary>
		/// The base constructor must read the radius itself, because it runs before this body and
		/// sizes the kernel from it.
		/// </summary>
		public MedianFilter(System.Xml.XmlNodeReader reader)
			: base((ushort)getXmlParameter(reader, "Median", "MedianRadius", 1))
		{
			radius = (ushort)getXmlParameter(reader, XmlFilterName, "MedianRadius", 1);
			Rank = _kernelSize / 2;
		}
	}
}
