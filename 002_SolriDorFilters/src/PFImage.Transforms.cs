using System;
using System.Drawing;
using System.IO;
namespace SolriDor.Filters
{
	/// <summary>
	/// This class is responsible for handling Filter Images
	/// This may be 16 or 8 bit TIFF or JPG files.
	/// It provides simple operations on these files such as add/subtract,
	/// gain, white balance, rotate etc.
	/// It also allows to save/load TIFF/JPG files and render image on GUI as GDI bitmap
	/// </summary>
	public unsafe partial class PFImage : MarshalByRefObject
	{

		/////////////////////////////////////byte//////////////////////////////


		public static void ResizeImgWithBytePixel(byte[] srcImage, byte[] dstImage, uint tileSize,
			uint headerLen, uint alignedSrcWidth, uint numFullTilesX,
			uint numFullTilesY, uint remainderX, uint remainderY, 
			uint dstWidthAligned)
		{
			unsafe
			{
				fixed (byte* pSrc=srcImage,pDst=dstImage)
				{
					uint srcRowPitch=tileSize*alignedSrcWidth;

					uint srcRowPitchWithYRemainder=remainderY*alignedSrcWidth;
					uint dstPitch=numFullTilesY*dstWidthAligned;
					uint tileSizeMultiple=tileSize*tileSize;
					uint tileSizeMultipleWithXRemainder=tileSize*remainderX;
					uint tileSizeMultipleWithYRemainder=tileSize*remainderY;
					uint tileSizeWithXYRemainder=remainderX*remainderY;
					uint temResult=0;

					byte* pSrcTem=pSrc+headerLen;
					byte* pDstRow=pDst;
					byte* pDstEnd;

					while(pDstRow<pDst+dstPitch)
					{
						pDstEnd=pDstRow+numFullTilesX;
						byte* pDstTem=pDstRow;
						byte* pSrcTem2=pSrcTem;
						while(pDstTem<pDstEnd)
						{
							temResult=0;
							byte* pSrcTem21=pSrcTem2;
							while(pSrcTem21<pSrcTem2+srcRowPitch)
							{
								byte* pSrcTem22=pSrcTem21;
								while(pSrcTem22<pSrcTem21+tileSize)
								{
									temResult+=Convert.ToUInt32(*pSrcTem22);
									pSrcTem22+=1;
								}
								pSrcTem21+=alignedSrcWidth;
							}
							*pDstTem=Convert.ToByte(temResult/tileSizeMultiple);
							pDstTem+=1;
							pSrcTem2+=tileSize;
						}
						if(remainderX>0)
						{
							temResult=0;
							byte* pSrcTem21=pSrcTem2;
							while(pSrcTem21<pSrcTem2+srcRowPitch)
							{
								byte* pSrcTem22=pSrcTem21;
								while(pSrcTem22<pSrcTem21+remainderX)
								{
									temResult+=Convert.ToUInt32(*pSrcTem22);
									pSrcTem22+=1;
								}
								pSrcTem21+=alignedSrcWidth;
							}
							*pDstTem=Convert.ToByte(temResult/tileSizeMultipleWithXRemainder);
						}
						pDstRow+=dstWidthAligned;
						pSrcTem+=srcRowPitch;
					}

					if(remainderY>0)
					{
						byte* pDstTem=pDstRow;
						byte* pSrcTem2=pSrcTem;

						while(pDstTem<pDstRow+numFullTilesX)
						{
							temResult=0;
							byte* pSrcTem21=pSrcTem2;
							while(pSrcTem21<pSrcTem2+srcRowPitchWithYRemainder)
							{
								byte* pSrcTem22=pSrcTem21;
								while(pSrcTem22<pSrcTem21+tileSize)
								{
									temResult+=Convert.ToUInt32(*pSrcTem22);
									pSrcTem22+=1;
								}
								pSrcTem21+=alignedSrcWidth;
							}
							*pDstTem=Convert.ToByte(temResult/tileSizeMultipleWithYRemainder);
							pDstTem+=1;
							pSrcTem2+=tileSize;
						}
						if(remainderX>0)
						{
							temResult=0;
							byte* pSrcTem21=pSrcTem2;
							while(pSrcTem21<pSrcTem2+srcRowPitchWithYRemainder)
							{
								byte* pSrcTem22=pSrcTem21;
								while(pSrcTem22<pSrcTem21+remainderX)
								{
									temResult+=Convert.ToUInt32(*pSrcTem22);
									pSrcTem22+=1;
								}
								pSrcTem21+=alignedSrcWidth;
							}
							*pDstTem=Convert.ToByte(temResult/tileSizeWithXYRemainder);
						}
					}
				}

			}
		}

		////////////////////////////word//////////////////

	protected static void __ResizeImgWithWordPixel(byte [] srcImage, byte [] dstImage, ushort tileSize,
			uint headerLen, ushort srcNumLineDWords, ushort numFullTilesX,
			ushort numFullTilesY, ushort remainderX, ushort remainderY, 
			ushort dstWidthAligned)
		{
			ushort*pSrc, pDst, pDstEnd, pDstTileEnd, pSrcTile, pSrcInsideTile, pDstRowEnd, pDstRow, pSrcRow, pPixel;
			uint    ulTileSizeMul = (uint)tileSize *tileSize,
				ulTileSizeMulWithXRemainder = (uint)tileSize * remainderX,
				ulTileSizeMulWithYRemainder = (uint)tileSize * remainderY,
				ulTileSizeMulWithXYRemainder = (uint)remainderX * remainderY,
				ulSum,
				ulSrcTileWLineSkip = (uint)tileSize * srcNumLineDWords;
			fixed(byte* pSrcT=srcImage,pDstT=dstImage)
			{
				pSrc = (ushort*)(pSrcT + headerLen);
				byte* dstCast = pDstT;
				pDst=(ushort*)dstCast;
				pDstEnd = (ushort*)dstCast;
				pDstRow = (ushort*)dstCast;
				pDstEnd += numFullTilesX;
				pDst = (ushort*)(pDst + numFullTilesY * dstWidthAligned);

				while (pDstRow < pDst)
				{
					pSrcRow = pSrcInsideTile = pSrc;
					__NextLine16(ref pSrcInsideTile, ulSrcTileWLineSkip);

					pDstRowEnd = pDstRow;
					while (pDstRowEnd < pDstEnd)
					{
						pSrcTile = pDstTileEnd = pSrcRow;
						pDstTileEnd += tileSize;

						ulSum = 0;
						while (pSrcTile < pSrcInsideTile)
						{
							for (pPixel = pSrcTile; pPixel < pDstTileEnd; pPixel += 1)
							{
								ulSum += *pPixel;
							}

							__NextLine16(ref pSrcTile, srcNumLineDWords);
							__NextLine16(ref pDstTileEnd, srcNumLineDWords);
						}

						*pDstRowEnd = (ushort)(ulSum / ulTileSizeMul);
						pDstRowEnd += 1;

						pSrcRow += tileSize;
						pSrcInsideTile += tileSize;
					}

					if (remainderX > 0)
					{
						pSrcTile = pDstTileEnd = pSrcRow;
						pDstTileEnd += remainderX;

						ulSum = 0;
						while (pSrcTile < pSrcInsideTile)
						{
							for (pPixel = pSrcTile; pPixel < pDstTileEnd; pPixel += 1)
							{
								ulSum += *pPixel;
							}

							__NextLine16(ref pSrcTile, srcNumLineDWords);
							__NextLine16(ref pDstTileEnd, srcNumLineDWords);
						}

						*pDstRowEnd = (ushort)(ulSum / ulTileSizeMulWithXRemainder);
						pDstRowEnd += 1;
					}

					pDstRow += dstWidthAligned;
					pDstEnd += dstWidthAligned;
					__NextLine16(ref pSrc, ulSrcTileWLineSkip);
				}

				if (remainderY > 0)
				{
					pSrcRow = pSrcInsideTile = pSrc;
					__NextLine16(ref pSrcInsideTile, (uint)remainderY * srcNumLineDWords);

					pDstRowEnd = pDstRow;
					while (pDstRowEnd < pDstEnd)
					{
						pSrcTile = pDstTileEnd = pSrcRow;
						pDstTileEnd += tileSize;

						ulSum = 0;
						while (pSrcTile < pSrcInsideTile)
						{
							for (pPixel = pSrcTile; pPixel < pDstTileEnd; pPixel += 1)
							{
								ulSum += *pPixel;
							}

							__NextLine16(ref pSrcTile, srcNumLineDWords);
							__NextLine16(ref pDstTileEnd, srcNumLineDWords);
						}

						*pDstRowEnd = (ushort)(ulSum / ulTileSizeMulWithYRemainder);
						pDstRowEnd += 1;

						pSrcRow += tileSize;
						pSrcInsideTile += tileSize;
					}

					if (remainderX > 0)
					{
						pSrcTile = pDstTileEnd = pSrcRow;
						pDstTileEnd += remainderX;

						ulSum = 0;
						while (pSrcTile < pSrcInsideTile)
						{
							for (pPixel = pSrcTile; pPixel < pDstTileEnd; pPixel += 1)
							{
								ulSum += *pPixel;
							}

							__NextLine16(ref pSrcTile, srcNumLineDWords);
							__NextLine16(ref pDstTileEnd, srcNumLineDWords);
						}

						*pDstRowEnd = (ushort)(ulSum / ulTileSizeMulWithXYRemainder);
					}
				}
			}
		}

		/// <summary>
		/// Compares this image with another image. Checks Image dimensions, raw pixel format, image mode and format specific fields
		/// </summary>
		/// <param name="image">reference to another image</param>
		/// <returns>true if all fields are equal</returns>
		public bool CompareFormats(PFImage image)
		{
			return (ReferenceEquals(this,image) || (Chromaticity==image.Chromaticity &&  HeaderLength==image.HeaderLength &&
				Mode==image.Mode &&			
				NumLineDWords==image.NumLineDWords &&
				Size==image.Size) ) ;
		}


		/// <summary>
		/// simple method to rotate image 90 degrees clockwise. corrupts the data if image is not suitable for rotation, for example due to dimensions misaligment
		/// </summary>
		unsafe public void Rotate90()
		{
			ushort newlinelength;
			IsValid("this");
			newlinelength = (ushort) (((Size.H*NumBytesPerPixel) +3)>>2);
			byte [] pimag=new byte[HeaderLength + Size.W*newlinelength*4];
			ushort* psrc, pend, pend1, pdst, pend2, pcur;
			fixed(byte* pimgp=Pixels)
			{
				byte* psrc2=pimgp + HeaderLength;
				psrc=(ushort *)(psrc2);	
				pend1=(ushort *)(psrc2);							
				pend=(ushort *)(psrc2);				
				pend1+=Size.W;
				pend=(ushort *)((int *)pend+(Size.H*NumLineDWords));				
				fixed (byte *pdstt=pimag)
				{
					pdst=(ushort* )(pdstt+HeaderLength);
					try{
						while (psrc<(ushort*)pend)
						{
							pend2=psrc;
							pcur=pdst;
							ushort newline=0;							
							while(pend2<pend1)
							{
								newline=*pend2;
								*pcur=newline;
								pend2+=1;
								pcur=(ushort *)((int *)pcur+newlinelength);
							}
							pdst+=1;
							psrc=(ushort *)((int *)psrc+NumLineDWords);
							pend1 =(ushort *)((int *)pend1+NumLineDWords);
						}
					}
					catch (Exception ){}
				}//fixed
			}
			this._size=new Size16() {H=Size.W,W=Size.H};
			this.NumLineDWords=newlinelength;
			this.Pixels=pimag;
		}
		/// <summary>
		/// simple method to rotate image 90 degrees counter clockwise.
		/// corrupts the data if image is not suitable for rotation, for example due to dimensions misaligment
		/// </summary>
		unsafe public void Rotate270()
		{
			IsValid("this");
			int i=0;
			ushort newlinelength=(ushort) (((Size.H*NumBytesPerPixel) +3)>>2);
			ushort* psrc, pend, pend1, pdst, pend2;
			fixed(byte* pimgp=Pixels)
			{
				byte[] tmpimage=new byte[HeaderLength + Size.W*newlinelength*4];
				fixed (byte *ptmpbuff=tmpimage)
				{
					byte* psrc2=pimgp + HeaderLength;
					psrc=(ushort *)(psrc2);	
					pend1=(ushort *)(psrc2);							
					pend=(ushort *)(psrc2);				
					pend1+=Size.W;
					pend=(ushort *)((int *)pend+(Size.H*NumLineDWords));								
					byte* tmpbuff=(byte *)((int *)ptmpbuff+((Size.W-1)*newlinelength));
					pdst=(ushort *)tmpbuff;
					try{
						while (psrc<pend)
						{
							pdst=(ushort *)tmpbuff+i++;
							pend2=psrc;										

							while(pend2<pend1)
							{
								*pdst=*pend2;
								pend2+=1;
								__PrevLine16(ref pdst, newlinelength);
							}
							psrc=(ushort *)((int *)psrc+NumLineDWords);
							pend1 =(ushort *)((int *)pend1+NumLineDWords);
						}
					}
					catch (Exception ){}
				}//fixed
				this._size=new Size16() {H=Size.W,W=Size.H};
				this.NumLineDWords=newlinelength;
				this.Pixels=tmpimage;
			}//fixed
		}

		/// <summary>
		/// Simple method which mirrors each line of the image left/right
		/// </summary>
		unsafe public void FlipV()
		{
			IsValid("this");
			byte[] newimage=new byte[this._pixels.Length];
			Array.Copy(this._pixels, newimage, (int)HeaderLength);
			ushort* psrc, pend1, pend, pdst, pend2;
			fixed(byte *ptmp=Pixels,ptmp2=newimage)
			{
				byte *ptmp21=ptmp + HeaderLength;
				psrc=(ushort *)(ptmp21);
				pend1=(ushort *)(ptmp21);
				pend=(ushort *)(ptmp21);			
				pend1+=Size.W;
				pend=(ushort *)((int *)pend+(Size.H*NumLineDWords));
				ushort * pdst1=(ushort*)(ptmp2 + HeaderLength);
				try{
					while (psrc<pend)
					{
						pdst=(ushort *)((ushort *)pdst1 + Size.W - 1);
						pend2=psrc;
						while(pend2<pend1)
						{
							*pdst=*pend2;
							pend2+=1;
							pdst=(ushort *)((ushort *)pdst-1);
						}
						__NextLine16(ref psrc, NumLineDWords);
						__NextLine16(ref pend1, NumLineDWords);
						__NextLine16(ref pdst1, NumLineDWords);
					}
				}
				catch (Exception ){}
			}
			Pixels=newimage;
		}
	
		/// <summary>
		/// Simple method which flips the order of the image lines up/down
		/// </summary>
		unsafe public void FlipH()
		{
			IsValid("this");
			byte[] newimage=new byte[this._pixels.Length];
			Array.Copy(this._pixels, newimage, (int)HeaderLength);
			ushort* psrc, pend1, pend, pdst, pend2;
			fixed(byte *ptmp=Pixels,ptmp2=newimage)
			{
				byte *ptmp21=ptmp + HeaderLength;
				psrc=(ushort *)(ptmp21);
				pend1=(ushort *)(ptmp21);
				pend=(ushort *)(ptmp21);			
				pend1+=Size.W;
				pend=(ushort *)((int *)pend+(Size.H*NumLineDWords));
				ushort*pdst1 =(ushort *)((int *)(ptmp2 + HeaderLength) + (Size.H-1)*NumLineDWords);
				try{					
					while (psrc<pend)
					{
						pend2=psrc;
						pdst=pdst1;
						while(pend2<pend1)
						{
							*pdst=*pend2;
							pend2+=1;
							pdst+=1;
						}
						__NextLine16(ref psrc, NumLineDWords);
						__NextLine16(ref pend1, NumLineDWords);
						__PrevLine16(ref pdst1, NumLineDWords);
					}
				}
				catch (Exception ){}
			}
			Pixels=newimage;
		}

		/// <summary>
		/// Simple method to rotate image 180 degrees. Depending on implementation it may be more convinient to use FlipH and FlipV
		/// </summary>
		unsafe public void Rotate180()
		{
			IsValid("this");
			ushort tmp;
			fixed(byte* t=Pixels)
			{
				ushort* tt=(ushort *)(t + HeaderLength);
				int ncount =Size.H*NumLineDWords*sizeof(ushort);
				tmp=0;
				for (int i=0;i<ncount/2;i++)
				{//swap						
					
					tmp= *(tt+i);
					*(tt+i)=*(tt+ncount-i-1);
					*(tt+ncount-i-1)=tmp;
				}
			}
		}

	

		/// <summary>
		/// Add another image which is presented as image parameter, on to this image
		/// </summary>
		/// <param name="image">the image which should be added to this image</param>
		/// <param name="orientation">corner of this image from which the offsets are measured</param>
		/// <param name="xoffset">X -offset of the added image from that corner</param>
		/// <param name="yoffset">Y -offset of the added image from that corner</param>
		/// <param name="autoinvert">flag to force image inversion. When set to true the average of the destination area is checked
		/// and if it is below half range the sample is inverted so the result is not black; white sample pixels are then left out</param>
		unsafe public void AddImage(PFImage image, ImageOrientation orientation , int xoffset, int yoffset, bool autoinvert)
		{
			int destx=0, desty=0, destyend;
			bool invert=false;
			if (!IsValid("image"))
				throw new InvalidOperationException("image is not valid");
			if (xoffset<0 || yoffset<0)
				throw new ArgumentOutOfRangeException(" image offset is invalid");
			if (image.Size.H+yoffset>Size.H || image.Size.W+xoffset>Size.W)
				throw new ArgumentOutOfRangeException(" image size is invalid");
			// TopLeft
			if (orientation==ImageOrientation.TopLeft)
			{
				destx=xoffset;
				desty=yoffset;
			}
			// TopRight
			if (orientation==ImageOrientation.TopRight)
			{
				destx=Size.W-image.Size.W-xoffset;
				desty=yoffset;
			}
			// BottomRight
			if (orientation==ImageOrientation.BottomRight)
			{
				destx=Size.W-image.Size.W-xoffset;
				desty=Size.H-image.Size.H-yoffset;
			}
			// BottomLeft
			if (orientation==ImageOrientation.BottomLeft)
			{
				destx=xoffset;
				desty=Size.H-image.Size.H-yoffset;
			}
			destyend=desty+image.Size.H;
			fixed (byte* pf=&image.Pixels[0])
			fixed (byte* pt=&Pixels[0])
			{
				ushort* pdst=(ushort *)((short *)(pt+HeaderLength)+destx);
				ushort* psrc=(ushort *)(pf+image.HeaderLength);
				ushort* pend, psrc2;
				uint average=0;
				int yy=desty;
				if (autoinvert)
				{
					__MoveLine16(ref pdst,NumLineDWords , yy);
					while (yy<destyend)
					{	
						ushort *pend2=pdst+image.Size.W;
						pend=pdst;

						while (pend<pend2)
						{
							average+=*pend;
							pend+=1;
						}
						__NextLine16(ref pdst,NumLineDWords);
						yy++;
					}
					average/=(uint)image.Size.W;
					average/=(uint)image.Size.H;
					if (average<32767)
						invert=true;
				}
				pdst=(ushort *)((short *)(pt+HeaderLength)+destx);
				yy=desty;
				__MoveLine16(ref pdst,NumLineDWords , yy);
				while (yy<destyend)
				{	
					ushort *pend2=pdst+image.Size.W;
					pend=pdst;
					psrc2=psrc;
					while (pend<pend2)
					{	
						
						if (*psrc2!=65535 || !autoinvert)
						{
							if (invert)
								*pend=(ushort)(65535-*psrc2);
							else
								*pend=*psrc2;
						}
						pend+=1;
						psrc2+=1;
					}
					__NextLine16(ref psrc, image.NumLineDWords);
					__NextLine16(ref pdst,NumLineDWords);

					yy++;
				}

			}

		}


		/// <summary>
		/// Simple fill method which just sets all pixels value to desired Value
		/// </summary>
		/// <param name="filling"> value to which pixels should be set. may be 0-65535 range</param>
		unsafe public void Fill(ushort filling)
		{
			if (NumBitsPerPixel!=16)
				throw new InvalidOperationException("Fill: only 16bit images supported");
			
			fixed (byte* pt=&Pixels[0])
			{
				byte *pt2=pt + HeaderLength;

				ushort* ptr;
				ushort* ptrend=(ushort *)pt2;
				ptr=(ushort *)pt2;
				ptrend=__MoveLine16(ref ptrend,NumLineDWords , Size.H);
				while (ptr<ptrend)
				{
					*ptr=filling;
					ptr+=1;
				}
			}
		}

		/// <summary>
		/// Simple method which allows to subtract pixel-wise another image from this image and produce a new image.
		/// Takes care of correct overlapping of different image sizes. 
		/// </summary>
		/// <param name="image">PFImage image, an image which is to be subtracted from this image</param>
		/// <param name="offset">value by which the final result should be offset</param>
		/// <returns>new image holding the difference</returns>
		unsafe public PFImage Subtract(ref PFImage image, ushort offset)
		{
			if (NumBitsPerPixel!=16)
				throw new InvalidOperationException("Fill: only 16bit images supported");		
			ushort w=Math.Min(image.Size.W,Size.W);
			ushort h=Math.Min(image.Size.H,Size.H);
			Trimm(0,0,h,w);
			image.Trimm(0,0,h,w);	
			PFImage newimage=new PFImage(this);		
			
			fixed (byte* pt1=&Pixels[0],pt2=&image.Pixels[0],pt3=&newimage.Pixels[0])
			{
				ushort *pts1=(ushort *)(pt1+(int)HeaderLength);
				ushort *pts2=(ushort *)(pt2+(int)HeaderLength);

				byte *pdt=pt3+(int)newimage.HeaderLength;
				ushort* ptrend;
				ushort* ptrend1=(ushort *)pdt;
				ptrend=(ushort *)pdt;
				ptrend1=__MoveLine16(ref ptrend1,newimage.NumLineDWords , newimage.Size.H);
				while (ptrend<ptrend1)
				{
					double val=(double)((double) *pts1+(double) offset- (double) *pts2) ;
					if (val<0) val=0;
					*ptrend=(ushort)(val);
					ptrend+=1;
					pts1+=1;
					pts2+=1;
				}
			}
			return newimage;
		}

		/// <summary>
		/// Another variation of Subtraction method.This is suited for algorithms testing for the Summ per line.
		/// Takes care of correct overlapping of different image sizes. 
		/// </summary>
		/// <param name="image">image which is to be subtracted from this image</param>
		/// <param name="offset">value by which the final result should be offset</param>
		/// <returns>new image holding the difference</returns>
		unsafe public PFImage Shift(ref PFImage image, int offset)
		{
			if (NumBitsPerPixel!=16)
				throw new InvalidOperationException("Fill: only 16bit images supported");		
			ushort w=Math.Min(image.Size.W,Size.W);
			ushort h=Math.Min(image.Size.H,Size.H);

			Trimm(0,0,h,w);
			image.Trimm(0,0,h,w);	
			PFImage newimage=new PFImage(this);
			
			fixed (byte* pt1=&Pixels[0],pt2=&image.Pixels[0],pt3=&newimage.Pixels[0])
			{
				ushort *pts1=(ushort *)(pt1+(int)HeaderLength);
				ushort *pts2=(ushort *)(pt2+(int)HeaderLength);

				byte *pdt=pt3+(int)newimage.HeaderLength;
				ushort* pdst;
				ushort* ptrend1=(ushort *)pdt;
				pdst=(ushort *)pdt;
				ptrend1=__MoveLine16(ref ptrend1,newimage.NumLineDWords , newimage.Size.H);
				while (pdst<ptrend1)
				{
					double val=(double)((double) *pts1+(double) offset- (double) *pts2) ;
					if (val<0) 
						val=0;
					*pdst=(ushort)(val);
					pdst+=1;
					pts1+=1;
					pts2+=1;
				}
			}
			return newimage;
		}


		/// <summary>
		/// Produces a new image where the pixel values of this image are Normalized by another image such as Gain correction.
		/// </summary>
		/// <param name="image">This image is the one which serves as Normalizer</param>
		/// <returns>new gain corrected image</returns>
		unsafe public PFImage ApplyGain(ref PFImage image)
		{
			if (NumBitsPerPixel!=16)
				throw new InvalidOperationException("Fill: only 16bit images supported");					
			
			ushort w=Math.Min(image.Size.W,Size.W);
			ushort h=Math.Min(image.Size.H,Size.H);

			Trimm(0,0,h,w);
			image.Trimm(0,0,h,w);			

			double medianoveroi=image.MedianROI();
			PFImage newimage=new PFImage(this);

			fixed (byte* pt1=&Pixels[0],pt2=&image.Pixels[0],pt3=&newimage.Pixels[0])
			{
				ushort *pts1=(ushort *)(pt1+(int)HeaderLength);
				ushort *pts2=(ushort *)(pt2+(int)HeaderLength);

				byte *pdt=pt3+(int)newimage.HeaderLength;

				ushort* pdst;
				ushort* ptrend1=(ushort *)pdt;
				pdst=(ushort *)pdt;
				ptrend1=__MoveLine16(ref ptrend1,newimage.NumLineDWords , newimage.Size.H);
				double val=0;
				while (pdst<ptrend1)
				{	
					val=((double) *pts1) * (medianoveroi / (double) *pts2);
					if (val>65535)
						val=65535;
					*pdst=(ushort)val;					
					pdst+=1;
					pts1+=1;
					pts2+=1;
				}
			}
			return newimage;
		}

		/// <summary>
		/// Produces a new image which represents the addition of this image and another image.
		/// </summary>
		/// <param name="image">another image which is to be added to this image</param>
		/// <returns>new image holding the sum</returns>
		unsafe public PFImage Add(ref PFImage image)
		{
			if (NumBitsPerPixel!=16)
				throw new InvalidOperationException("Fill: only 16bit images supported");			
			ushort w=Math.Min(image.Size.W,Size.W);
			ushort h=Math.Min(image.Size.H,Size.H);
			Trimm(0,0,h,w);
			image.Trimm(0,0,h,w);

			PFImage newimage=new PFImage(this);
			
			fixed (byte* pt1=&Pixels[0],pt2=&image.Pixels[0],pt3=&newimage.Pixels[0])
			{
				ushort *pts1=(ushort *)(pt1+(int)HeaderLength);
				ushort *pts2=(ushort *)(pt2+(int)HeaderLength);

				byte *pdt=pt3+(int)newimage.HeaderLength;
				ushort* pdst;
				ushort* ptrend1=(ushort *)pdt;
				pdst=(ushort *)pdt;
				ptrend1=__MoveLine16(ref ptrend1,newimage.NumLineDWords , newimage.Size.H);
				while (pdst<ptrend1)
				{
					int val=(int) *pts1+(int) *pts2;
					if (val>65535) val=65535;
					*pdst=(ushort)(val);
					pdst+=1;
					pts1+=1;
					pts2+=1;
				}
			}
			return newimage;
		}

		/// <summary>
		/// Simple filling method which allows to fill just some lines of this image without creation of new image.
		/// It is useful if one acquired a series of noise images and wants to sum different portions to different lines
		/// </summary>
		/// <param name="start">start line number. inclusive</param>
		/// <param name="end">end line number. exclusive</param>
		/// <param name="val">val which is added to the specified lines</param>
		unsafe public void Add(ushort start, ushort end, int val)
		{
			if (NumBitsPerPixel!=16)
				throw new InvalidOperationException("Add: only 16bit images supported");			

			if (val>65535)
				throw new InvalidOperationException("Add: value out of range");
			
			fixed (byte* pt1=&Pixels[0])
			{
				ushort *pts1=(ushort *)(pt1+(int)HeaderLength);				
				ushort *ptrend, ptrend1;
				ushort* index=(ushort *)(pt1+(int)HeaderLength);
				pts1=__MoveLine16(ref pts1,NumLineDWords ,start);
				index=__MoveLine16(ref index,NumLineDWords , end);

				while (pts1<index)
				{
				
					ptrend=pts1;
					ptrend1=ptrend+Size.W;
					while (ptrend<ptrend1)
					{
						int val2=(int)*ptrend+val;
						if (val2>65535) val2=65535;
						if (val2<0) val2=0;
						*ptrend=(ushort)val2;
						ptrend+=1;
					}
					__NextLine16(ref pts1,NumLineDWords);
				}
			}

		}

		/// <summary>
		///  simple white balance. suited for subtracting linear trend from the image.
		///  example : image which was accuired at external parameters t=70 doesnt look good on the background.
		///  call sequence is WhiteBalance(0,image.H ,1), then WhiteBalance(231,10000,1024)
		/// </summary>
		/// <param name="areastart">start line for amount calculation</param>
		/// <param name="areasize">size of calculation area</param>
		/// <param name="floor">value 0-65535 which specifies the lowest burnbkackground value</param>
		unsafe public void WhiteBalance(ushort areastart, ushort areasize, ushort floor)
		{
			if (NumBitsPerPixel!=16)
				throw new InvalidOperationException("WB: only 16bit images supported");			
			if (Size.H<areastart+areasize)
				throw new InvalidOperationException("WB: area size is incorrect");

			fixed (byte* pt=&Pixels[0])
			{
				ushort* psrc, pend, pend2, index;
				ushort *psrc2=(ushort *)(pt+HeaderLength);
				ushort* index2=(ushort *)(pt+HeaderLength);
				ushort *ptrend2;
				ptrend2=psrc2;
				ptrend2=__MoveLine16(ref ptrend2,NumLineDWords , Size.H);
				//find start of summ line
				psrc=index2;
				psrc=__MoveLine16(ref psrc,NumLineDWords , areastart);
				//find end of summ line
				index=psrc;
				index=__MoveLine16(ref index, NumLineDWords , areasize);
				//create array of column sums
				double[] dif=new double[Size.W];
				while (psrc<index)
				{
					//Calculate summ for each column
					pend=psrc;
					pend2=pend+Size.W;
					int count=0;
					// double per column
					while (pend<pend2)
					{
						dif[count]+= (double) *pend;
						pend+=1;
						count+=1;
					}
					__NextLine16(ref psrc,NumLineDWords);
				}
	
				for (int w=0;w<Size.W;w++)
				{
					// calculate average per column
					dif[w]/=(double)areasize;
					// calculate offset per column to align average with background
					dif[w]= (int) (65535-floor-dif[w]);
				}				
				while (psrc2<ptrend2)
				{
					pend=psrc2;
					pend2=psrc2+Size.W;
					double sorcevalue=0;
					int count=0;
					while (pend<pend2)
					{
						// actual add offset
						sorcevalue = (double) *pend+dif[count];
						// to be sure we are in range
						if (sorcevalue>65535)
							sorcevalue=65535;
						if (sorcevalue<0)
							sorcevalue=0;
						*pend=(ushort) sorcevalue;
						pend+=1;
						count+=1;
					}
					__NextLine16(ref psrc2,NumLineDWords);
				}

			}
		}	

		/// <summary>
		/// Equalizes the image lines by a low pass filtered offset per line, which is taken from pixel differences at the start of each line
		/// </summary>
		/// <param name="tiledivider">number of pixels skipped at the start and end of each line</param>

		unsafe public void Equalize(ushort tiledivider)
		{
			fixed (byte* pt=&Pixels[0])
			{
				ushort* pend, pend2;
				ushort *psrc2=(ushort *)((short *)(pt+HeaderLength)+tiledivider);
				ushort *ptrend2;
				ptrend2=psrc2;
				ptrend2=__MoveLine16(ref ptrend2,NumLineDWords , Size.H);
				double[] dif=new double[Size.H];

				int count=0;
				while (psrc2<ptrend2)
				{
					pend=(ushort *)((short *)psrc2+1);
					pend2=psrc2+(Size.W-tiledivider);
					dif[count]=(double) (*(pend-5)-*(pend+2));
					count+=1;
					__NextLine16(ref psrc2,NumLineDWords);
				}
				LPF(dif,100);
				psrc2=(ushort *)((short *)(pt+HeaderLength)+tiledivider);
				ptrend2=psrc2;
				ptrend2=__MoveLine16(ref ptrend2,NumLineDWords , Size.H);
				count=0;
				while (psrc2<ptrend2)
				{
					pend=(ushort *)((short *)psrc2+1);
					pend2=psrc2+(Size.W-tiledivider);
					double sorcevalue=0;
					
					while (pend<pend2)
					{
						sorcevalue = (double) *pend+dif[count];
						if (sorcevalue>65535)
							sorcevalue=65535;
						if (sorcevalue<0)
							sorcevalue=0;
						*pend=(ushort) sorcevalue;
						pend+=1;
					}
					count+=1;
					__NextLine16(ref psrc2,NumLineDWords);
				}
			}

		}

		/// <summary>
		/// simple inversion. 65535 becomes 0, 0 becomes 65535 and other values respecively
		/// </summary>
		unsafe public void Invert()
		{
			if (NumBitsPerPixel!=16)
				throw new InvalidOperationException("Fill: only 16bit images supported");

			fixed (byte* pt=&Pixels[0])
			{
				byte *pt2=pt + HeaderLength;

				ushort* ptr;
				ushort* ptrend=(ushort *)pt2;
				ptr=(ushort *)pt2;
				ptrend=__MoveLine16(ref ptrend,NumLineDWords , Size.H);
				while (ptr<ptrend)
				{
					*ptr=(ushort)(65535-*ptr);
					ptr+=1;
				}
			}
		}

		public static  PFImage LoadFromFile(string filename)
		{
			PFImage image=null;
			string filetype = filename.ToUpper();
			if (filetype.Contains(".TIF") || filetype.Contains(".TIFF"))
			{
				Stream csstream=new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read);
				image=new PFImage(csstream,"TIFF");
				csstream.Close();
			}

			if (filetype.Contains(".JPG"))
			{
				Stream csstream=new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read);
				image=new PFImage(csstream,"JPG");
				csstream.Close();
			}
			return image;
		}

		/// <summary>
		/// Accumulates the image lines into the array, starting at line shift of the array.
		/// mode 0 averages, mode 1 sums, mode 2 sums weighted by a gaussian factor per line
		/// </summary>
		unsafe public void Add(ref int[] arr, int shift, int mode,int numaverows, bool average)
		{
			if (NumBitsPerPixel!=16)
				throw new InvalidOperationException("Fill: only 16bit images supported");

			if ((long)Size.H*NumLineDWords*4 > _pixels.Length)
				throw new InvalidOperationException("Add: image buffer is too small");
			if (shift<0 || (Size.H>0 && (long)(shift+Size.H-1)*NumLineDWords*2+Size.W > arr.Length))
				throw new ArgumentOutOfRangeException("shift");

			fixed (int* parr=&arr[0])
			{
				fixed (byte* pimg=&_pixels[0])
				{
					ushort *ptr;
					int *ptrend2;
					double[] factor= new double [Size.H];
					byte* ptr1=pimg + HeaderLength;
					ushort* psrc=(ushort*) ptr1;
					ushort* ptrend1=(ushort *) ptr1;
					ushort* index=(ushort *) ptr1;
					index=psrc+Size.W;
					ptrend1=__MoveLine16(ref ptrend1,NumLineDWords , Size.H);
					int *akk=parr;
					akk+=shift*NumLineDWords*2;

					int count=0;

					//calculate normal distribution factors, scaled to 1 at the first line
					double sigma=20.0;
					double norm=1.0/sigma;

					for (int i=0;i<Size.H;i++)
					{
						factor[i]=1.0/sigma*Math.Exp(-i*i/(2.0*sigma*sigma));
						factor[i]/=norm;
					}

					while (psrc<ptrend1)
					{
						ptr=psrc;
						ptrend2=akk;
						while (ptr<index)
						{
							if (mode==0)
								*ptrend2=(*ptrend2+*ptr)/2;
							if (mode==1)
								*ptrend2=*ptrend2+*ptr;
							if (mode==2)
								*ptrend2=*ptrend2+(ushort)(*ptr*factor[count]);
							ptr+=1;
							ptrend2+=1;
						}
						__NextLine16(ref psrc,NumLineDWords);
						__NextLine16(ref index,NumLineDWords);
						akk+=NumLineDWords*2;
						count+=1;
					} // while over lines
				}//fixed
			}//fixed
		}		
		
		/// <summary>
		/// Accumulates the image lines into the array, starting at line shift of the array.
		/// mode 0 averages, mode 1 sums, mode 2 sums weighted by a gaussian factor per line
		/// </summary>
		unsafe public void Add(ref double[] arr, int shift, int mode,int numaverows, bool average)
		{
			if (NumBitsPerPixel!=16)
				throw new InvalidOperationException("Fill: only 16bit images supported");

			if ((long)Size.H*NumLineDWords*4 > _pixels.Length)
				throw new InvalidOperationException("Add: image buffer is too small");
			if (shift<0 || (Size.H>0 && (long)(shift+Size.H-1)*NumLineDWords*2+Size.W > arr.Length))
				throw new ArgumentOutOfRangeException("shift");

			fixed (double* parr=&arr[0])
			{
				fixed (byte* pimg=&_pixels[0])
				{
					ushort *ptr;
					double *ptrend2;
					double[] factor= new double [Size.H];
					byte* ptr1=pimg + HeaderLength;
					ushort* psrc=(ushort*) ptr1;
					ushort* ptrend1=(ushort *) ptr1;
					ushort* index=(ushort *) ptr1;
					index=psrc+Size.W;
					ptrend1=__MoveLine16(ref ptrend1,NumLineDWords , Size.H);
					double *akk=parr;
					akk+=shift*NumLineDWords*2;

					int count=0;

					//calculate normal distribution factors, scaled to 1 at the first line
					double sigma=20.0;
					double norm=1.0/sigma;

					for (int i=0;i<Size.H;i++)
					{
						factor[i]=1.0/sigma*Math.Exp(-i*i/(2.0*sigma*sigma));
						factor[i]/=norm;
					}

					while (psrc<ptrend1)
					{
						ptr=psrc;
						ptrend2=akk;
						while (ptr<index)
						{
							if (mode==0)
								*ptrend2=(*ptrend2+*ptr)/2.0;
							if (mode==1)
								*ptrend2=*ptrend2+*ptr;
							if (mode==2)
								*ptrend2=*ptrend2+(ushort)(*ptr*factor[count]);
							ptr+=1;
							ptrend2+=1;
						}
						__NextLine16(ref psrc,NumLineDWords);
						__NextLine16(ref index,NumLineDWords);
						akk+=NumLineDWords*2;
						count+=1;
					} // while over lines
				}//fixed
			}//fixed
		}

	}//eof PFImage class
}//eof namespace
