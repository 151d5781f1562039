/*
 * Replaces a defect pixel with the integer mean of every pixel inside a list of neighbourhood
 * rectangles, reading 16-bit samples directly from the pinned image buffer at the segment's
 * offset.
 */
using System;
using System.Collections;


namespace SolriDor.Filters
{
    public unsafe class AverageDefectMaskFilter : DefectMaskFilter
    {
        public AverageDefectMaskFilter(Rectangle16 defect, UInt16 radius, ArrayList add, ArrayList remove, Size16 imageSize) : base(defect, radius, add, remove, imageSize)
        { }

        protected override unsafe UInt16 EstimatePixelValue(UInt16 x, UInt16 y, ArrayList neighbourhood, UInt16 lineDWordStep, ArraySegment<byte> imageData)
        {
            int rectCount = neighbourhood.Count;
            Rectangle16 rect;
            UInt16 pixelX, pixelY;
            UInt64 sum = 0;
            
            UInt32 number = 0;

            int rectIndex = 0;
            fixed(byte* image = imageData.Array)
            {
                UInt16* lineStart = (UInt16*)(image + imageData.Offset);
                for (; rectIndex < rectCount; rectIndex++)
                {
                    rect = (Rectangle16)neighbourhood[rectIndex];
                    pixelY = rect.Y1;
                
                    // The row stride is counted in 32-bit words, so the row offset is scaled
                    // through a UInt32 pointer before stepping X1 samples as UInt16.
                    UInt16* mapPointer = (UInt16*)((UInt32*)lineStart + (rect.Y1 * lineDWordStep)) + rect.X1;
                
                    while (pixelY <= rect.Y2)
                    {
                        pixelX = rect.X1;
                        UInt16* tempMapPointer = mapPointer;
                    
                        while (pixelX <= rect.X2)
                        {
                            sum += (UInt64)(*tempMapPointer);
                            pixelX++;
                            tempMapPointer++;
                        }

                        pixelY++;
                        BaseFilter.__NextLine16(ref mapPointer, lineDWordStep);
                    }


                    // Bounds are inclusive, so X1=2..X2=4 and Y1=1..Y2=2 add 3*2=6 pixels. A pixel
                    // covered by two overlapping rectangles is counted in both the sum and the
                    // count.
                    number += ((UInt32)rect.X2 - (UInt32)rect.X1 + 1) * ((UInt32)rect.Y2 - (UInt32)rect.Y1 + 1);                                
                }
            }
            
            // Integer division truncates the mean toward zero.
            return (UInt16)(sum / number);
        }        
    }
}
