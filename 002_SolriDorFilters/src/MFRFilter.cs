/*
 * Enhances contrast at several scales in a 16-bit image. ApplyFilter cuts the image to 12 bits and
 * uses ResampleFilter to build an eight-level pyramid of smoothed copies and offset detail layers.
 * It then remaps each detail layer through a gain table for its level, rebuilds the image from the
 * coarsest level up, and scales the result back to 16 bits in the caller's buffer. Both
 * constructors only fill the public fields Threshold0..Threshold7 and Mode, which ApplyFilter
 * reads when it is called, so they can be changed between calls. offsetDifference is a separate
 * helper; ApplyFilter builds its detail layers with PFImage.Subtract instead.
 */
using System;
using System.Xml;

namespace SolriDor.Filters
{
    /// <summary>
    ///   Класс фильтра многомасштабного усиления контраста
    /// </summary>
    public class MFRFilter : BaseFilter
    {
        /// <summary>
        ///   Имя фильтра в xml-описании
        /// </summary>
        public const string XmlFilterName = "MFRFilter";

        /// <summary>
        ///   сила гамма-коррекции: 0 - степенная коррекция gamma = 0.7; иначе линейная коррекция gamma = 1.0 
        /// </summary>
        public int Mode;
        /// <summary>
        /// доля сглаженного изображения при восстановлении верхнего уровня пирамиды
        /// </summary>
        public double Threshold0 = 1.0;
        /// <summary>
        /// коэффициент усиления уровня пирамиды
        /// </summary>
        public double Threshold1 = 1.0;
        /// <summary>
        /// коэффициент усиления уровня пирамиды
        /// </summary>
        public double Threshold2 = 1.0;
        /// <summary>
        /// коэффициент усиления уровня пирамиды
        /// </summary>
        public double Threshold3 = 1.0;
        /// <summary>
        /// коэффициент усиления уровня пирамиды
        /// </summary>
        public double Threshold4 = 1.3;
        /// <summary>
        /// коэффициент усиления уровня пирамиды
        /// </summary>
        public double Threshold5 = 1.6;
        /// <summary>
        /// коэффициент усиления уровня пирамиды
        /// </summary>
        public double Threshold6 = 2.0;
        /// <summary>
        /// коэффициент усиления уровня пирамиды
        /// </summary>
        public double Threshold7 = 2.5;

        /// <summary>
        ///   Конструктор
        /// </summary>
        /// <param name="reader"> 
        ///   XmlNodeReader содержащий XML-представление фильтра. Вызывающий метод 
        ///   сам реализует перебор элементов исходного XML  
        /// </param>
        public MFRFilter(XmlNodeReader reader)
        {
            // Each value is looked up by name under the MFRFilter element, and the last argument
            // repeats the field initializer. Tf0 feeds Threshold0, the blend weight of the
            // coarsest level. Th1..Th7 become the detail gains from the finest level to the
            // coarsest.
            Threshold0 = getXmlParameter(reader, XmlFilterName, "Tf0", 1.0);
            Threshold1 = getXmlParameter(reader, XmlFilterName, "Th1", 1.0);
            Threshold2 = getXmlParameter(reader, XmlFilterName, "Th2", 1.0);
            Threshold3 = getXmlParameter(reader, XmlFilterName, "Th3", 1.0);
            Threshold4 = getXmlParameter(reader, XmlFilterName, "Th4", 1.3);
            Threshold5 = getXmlParameter(reader, XmlFilterName, "Th5", 1.6);
            Threshold6 = getXmlParameter(reader, XmlFilterName, "Th6", 2.0);
            Threshold7 = getXmlParameter(reader, XmlFilterName, "Th7", 2.5);
            // Mode is read through the decimal overload and cast to int, which truncates. A value
            // of 0.5 therefore becomes 0 and selects the power curve, while 1.5 becomes 1 and
            // selects the linear table.
            Mode = (int)getXmlParameter(reader, XmlFilterName, "Mode", 0m);
        }
        /// <summary>
        ///   Конструктор
        /// </summary>
        /// <param name="threshold0">Доля сглаженного изображения верхнего уровня</param>
        /// <param name="threshold1">Коэффициент уровня 0</param>
        /// <param name="threshold2">Коэффициент уровня 1</param>
        /// <param name="threshold3">Коэффициент уровня 2</param>
        /// <param name="threshold4">Коэффициент уровня 3</param>
        /// <param name="threshold5">Коэффициент уровня 4</param>
        /// <param name="threshold6">Коэффициент уровня 5</param>
        /// <param name="threshold7">Коэффициент уровня 6</param>
        /// <param name="mode">
        ///   сила гамма-коррекции: 0 - степенная коррекция gamma = 0.7; 
        ///   другое значение - линейная коррекция gamma = 1.0
        /// </param>
        public MFRFilter(double threshold0, double threshold1, double threshold2,
            double threshold3, double threshold4, double threshold5, double threshold6, double threshold7,
            int mode)
        {
            // The values are stored as given, with no range checks. threshold1 becomes the gain of
            // the finest detail layer and threshold7 the gain of the coarsest.
            Threshold0 = threshold0;
            Threshold1 = threshold1;
            Threshold2 = threshold2;
            Threshold3 = threshold3;
            Threshold4 = threshold4;
            Threshold5 = threshold5;
            Threshold6 = threshold6;
            Threshold7 = threshold7;
            // Any nonzero mode makes ApplyFilter build the linear table.
            Mode = mode;
        }
        /// <summary>
        ///   Метод вычисления разности двух изображений со смещением 4096
        /// </summary>
        /// <param name="ip1">уменьшаемое изображение</param>
        /// <param name="ip2">вычитаемое изображение</param>
        /// <returns>результирующее PFImage</returns>
        public unsafe PFImage offsetDifference(PFImage ip1, PFImage ip2)
        {

            // The result covers only the overlap of the two images; for example, 512x400 and
            // 500x420 give 500x400.
            ushort imgWidth = Math.Min((ushort)ip2.Size.W, (ushort)ip1.Size.W);
            ushort imgHeight = Math.Min((ushort)ip2.Size.H, (ushort)ip1.Size.H);

            // The cropping changes ip1 and ip2 themselves, not copies.
            if (ip1.Size.H > imgHeight)
            {
                // Height is cropped first. The width call then passes the already-cropped Size.H,
                // so both limits hold after the second call.
                ip1.Trimm(0, 0, imgHeight, ip1.Size.W);
            }
            if (ip1.Size.W > imgWidth)
            {
                ip1.Trimm(0, 0, ip1.Size.H, imgWidth);
            }
            if (ip2.Size.H > imgHeight)
            {
                ip2.Trimm(0, 0, imgHeight, ip2.Size.W);
            }
            if (ip2.Size.W > imgWidth)
            {
                ip2.Trimm(0, 0, ip2.Size.H, imgWidth);
            }

            // The result starts as a copy of the cropped ip1, so its header and dimensions come
            // from ip1. Only the words after HeaderLength are overwritten below.
            PFImage retImage = new PFImage(ip1);

            var offset = 4096;
            fixed (byte* p1 = ip1.Pixels)
            {
                fixed (byte* p2 = ip2.Pixels)
                {
                    fixed (byte* pRet = retImage.Pixels)
                    {
                        // All three pointers skip retImage.HeaderLength and then advance in
                        // lockstep. The two inputs must therefore share that header length and the
                        // same line layout after cropping.
                        ushort* ptrIn1 = (ushort*)(p1 + retImage.HeaderLength);
                        ushort* ptrIn2 = (ushort*)(p2 + retImage.HeaderLength);
                        ushort* ptrOut = (ushort*)(pRet + retImage.HeaderLength);

                        ushort* ptr = ptrOut;
                        ushort* lastPixel = ptrOut;
                        // __MoveLine16 gives the end pointer for Size.H lines at this line step.
                        // The loop then walks every word up to that pointer, with no separate line
                        // stride.
                        lastPixel
                            = __MoveLine16(ref lastPixel,
                            retImage.NumLineDWords, retImage.Size.H);

                        while (ptr < lastPixel)
                        {
                            // For example, 1000 and 1500 give 1000 + 4096 - 1500 = 3596. Inputs 0
                            // and 5000 give -904, which is clamped to 0.
                            int value = *(ptrIn1) + offset - *(ptrIn2);

                            if (value < 0)
                            {
                                value = 0;
                            }

                            *ptr = (ushort)value;

                            ptr += 1;
                            ptrIn1 += 1;
                            ptrIn2 += 1;
                        } // while(ptr < lastPixel)
                    } // fixed
                } // fixed
            } // fixed
            return retImage;
        } // offsetDifference()

        /// <summary>
        ///   Применение фильтра
        /// </summary>
        /// <param name="image"> обрабатываемое изображение </param>
        public override unsafe void ApplyFilter(SolriDor.Filters.PFImage image)
        {
            // LUT treats index Offset as zero detail, so Offset must match the value passed to
            // Subtract. ls is the number of pyramid levels, numbered 0..7.
            ushort Offset = 4096;
            int ls = 8;

            BaseFilter resampDown = new ResampleFilter(0, 0);   // размазать 2:1
            BaseFilter resampUp = new ResampleFilter(0, 1);     // размазать 1:2
            PFImage img = new PFImage(image);

            // The code fills mask[0..7] and blured[1..7]; blured[0] stays null because img plays
            // its part.
            PFImage[] mask = new PFImage[ls];   // масштабируемое зашумленное изображение
            PFImage[] blured = new PFImage[ls]; // масштабируемое размазанное изображение

            int CH = 65535; // max
            int ch = 4095;
            double SCALE = 2048.0;

            double Offsetn = -SCALE * (Math.Log10(CH) - ch / SCALE);

            int[] lutLog10 = new Int32[CH + 1];
            lutLog10[0] = 0;
            int i;

            // Создание таблицы преобразования 
            for (i = 1; i < CH + 1; i++)
            {
                lutLog10[i] = (Int32)(SCALE * Math.Log10(i) + Offsetn + 0.5);    // стандартная коррекция

                if (lutLog10[i] < 0)
                {
                    lutLog10[i] = 0;
                }
            }
            // Создание специальной таблицы коррекции
            double gamma = Threshold0;
            // threshold[j] is the gain for level j. Threshold1 scales the finest detail layer,
            // mask[0], and Threshold7 scales mask[6].
            double[] threshold = {
						 Threshold1
						,Threshold2
						,Threshold3
						,Threshold4
						,Threshold5
						,Threshold6
						,Threshold7
					   };

            // The table has one row per detail level and one column for each stored detail value
            // from 0 to 8191.
            float[,] lutMask = new float[7, 8192];  // размер коэффициентов маски

            fixed (byte* pA = img.Pixels)
            {
                // Every 16-bit word of the working copy is reduced to 12 bits, header words
                // included, because the pointer starts at pA. The arithmetic shift on a short
                // brings in sign bits, and the mask removes them. For example, 40000 is stored as
                // -25536; shifting right by 4 gives -1596, and & 0xfff gives 2500, the same as
                // 40000 / 16.
                short* shPtrA = (short*)pA;
                for (i = 0; i < img.Pixels.Length / 2; i++)
                {
                    *shPtrA = (short)((*shPtrA) >> 4 & 0xfff); // обрезка младших 4 бит 
                    shPtrA++;
                }
                // The median is taken from the reduced image, so it is on the same 0..4095 scale
                // as the values it is later blended with.
                int valMedian = img.MedianROI(); // вычисление медианы 

                // размазывание изображения, получение сглаженного изображения
                blured[1] = new PFImage(img);
                // Level 1 is the reduced image resampled down, and the next steps build level 0's
                // detail from it.
                resampDown.ApplyFilter(blured[1]);

                // выделение шума
                mask[0] = new PFImage(blured[1]);
                // mask[0] first holds an up-sampled copy of level 1. It is then replaced by the
                // result of img.Subtract with Offset, which is the finest detail layer.
                resampUp.ApplyFilter(mask[0]);
                mask[0] = img.Subtract(ref mask[0], Offset);

                // This loop fills blured[2..6] and mask[1..5]. Each level is the previous one
                // resampled down, and its detail layer pairs the previous level with the
                // up-sampled next one.
                for (i = 1; i < ls - 2; i++)
                {
                    // повторения для следующих масштабов, скейл - пирамида 
                    blured[i + 1] = new PFImage(blured[i]);
                    resampDown.ApplyFilter(blured[i + 1]);
                    // шум
                    mask[i] = new PFImage(blured[i + 1]);
                    resampUp.ApplyFilter(mask[i]);
                    mask[i] = blured[i].Subtract(ref mask[i], Offset);
                }

                // The last step differs from the loop. mask[7] keeps the up-sampled coarsest level
                // itself, which is the base reconstruction starts from, while the detail of level
                // 6 goes into mask[6].
                blured[ls - 1] = new PFImage(blured[ls - 2]);
                resampDown.ApplyFilter(blured[ls - 1]);
                mask[ls - 1] = new PFImage(blured[ls - 1]);
                resampUp.ApplyFilter(mask[ls - 1]);
                mask[ls - 2] = blured[ls - 2].Subtract(ref mask[ls - 1], Offset);

                //******************************************************
                // Cоздание коррекции 
                float[] LUT = new float[8192];

                // Mode 0 builds a power curve that is symmetric around Offset: a detail d maps to
                // plus or minus 20·(|d|/20)^0.7. So d = 20 stays 20, d = 200 becomes about 100,
                // and d = 10 rises to about 12.3. Small details are lifted and large ones
                // compressed.
                if (Mode == 0)// степенная коррекция gamma = 0.7
                {
                    int lk;
                    for (lk = 0; lk < (int)Offset; lk++)
                    {
                        double val = Offset - lk;
                        LUT[lk] = -20f * (float)Math.Pow(val / 20.0, 0.7);
                    }

                    int hk;
                    for (hk = Offset; hk < 8192; hk++)
                    {
                        double val = hk - Offset;
                        LUT[hk] = 20f * (float)Math.Pow(val / 20.0, 0.7);
                    }
                }
                else // линейная коррекция
                {
                    // In linear mode, index i maps to its signed detail i - 4096, so each level's
                    // gain applies directly.
                    for (i = 0; i < 8192; i++)
                    {
                        LUT[i] = i - Offset;
                    }
                }

                // Создание таблицы коэффициентов маски 
                int j;
                // Each level's row is the shared curve multiplied by that level's gain. For
                // example, with Threshold5 = 1.6, detail index 4296 in Mode 0 gives about
                // 1.6·100.2 ≈ 160 in row 4.
                for (j = 0; j < 7; j++)
                {
                    for (i = 0; i < 8192; i++)
                    {
                        lutMask[j, i] = (float)((threshold[j] * LUT[i]));
                    }
                }
                double valtmp = 0;
                //************************************************************
                //Коррекция
                //*****************************************************************

                // размасштабирование
                PFImage tmpM = new PFImage(mask[ls - 2]);
                // Reconstruction starts with the coarsest pair: tmpM takes the size of mask[6] and
                // receives its mapped detail plus the base held in mask[7].
                fixed (byte* pM0 = mask[ls - 1].Pixels)
                {
                    fixed (byte* pB0 = mask[ls - 2].Pixels)
                    {
                        fixed (byte* pTemp = tmpM.Pixels)
                        {
                            short* ptrShort0 = (short*)pB0;
                            short* ptrShortM0 = (short*)pM0;
                            short* ptrShortTemp = (short*)pTemp;

                            for (int j0 = 0; j0 < mask[ls - 2].Pixels.Length / 2; j0++)
                            {

                                // The stored detail indexes lutMask, so every mask word must lie
                                // in 0..8191, and mask[7] must have at least as many words as
                                // mask[6]. gamma (Threshold0) blends the base with the median.
                                // With gamma 1 the median term vanishes. With gamma 0.8, base
                                // 2000, median 1500 and a mapped detail of 0, the result is
                                // 0.8·2000 + 0.2·1500 = 1900.
                                valtmp = (int)(lutMask[ls - 2, ptrShort0[j0]] + gamma * ptrShortM0[j0] + (1.0 - gamma) * valMedian);
                                // The (int) cast truncates toward zero before this range check, so
                                // -0.7 becomes 0 and 4095.9 becomes 4095. Values still outside
                                // 0..4095 are pinned to the nearer end.
                                if (valtmp >= 0 & valtmp <= 4095)
                                {
                                    ptrShortTemp[j0] = (short)valtmp;
                                }
                                else
                                {
                                    if (valtmp < 0.0)
                                        ptrShortTemp[j0] = 0;
                                    else
                                        ptrShortTemp[j0] = 4095;
                                }
                            }
                            // Up-sampling brings the rebuilt level to the size of the next finer
                            // detail layer, which the following block adds to it.
                            resampUp.ApplyFilter(tmpM);
                        }
                    }
                }

                // From here the same step repeats for mask[5] down to mask[1]. Each pass adds that
                // level's mapped detail to the up-sampled running result, clamps to 12 bits and
                // up-samples again. The mask index and its lutMask row must stay equal in each
                // block; this pass uses Threshold6.
                PFImage tmpMask = new PFImage(mask[ls - 3]);
                fixed (byte* pStart = mask[ls - 3].Pixels)
                {
                    fixed (byte* pSrc = tmpM.Pixels)
                    {
                        fixed (byte* pTmp = tmpMask.Pixels)
                        {
                            short* ptrShort = (short*)pStart;
                            short* ptrStart = (short*)pSrc;
                            short* ptrTmp = (short*)pTmp;

                            // Both buffers are read at the same word index, so the up-sampled tmpM
                            // needs at least as many words as mask[ls - 3].
                            for (int j0 = 0; j0 < mask[ls - 3].Pixels.Length / 2; j0++)
                            {
                                valtmp = (int)(ptrStart[j0] + lutMask[ls - 3, ptrShort[j0]]);
                                if (valtmp >= 0 & valtmp <= 4095)
                                {
                                    ptrTmp[j0] = (short)valtmp;
                                }
                                else
                                {
                                    if (valtmp < 0.0)
                                        ptrTmp[j0] = 0;
                                    else
                                        ptrTmp[j0] = 4095;
                                }
                            }

                            resampUp.ApplyFilter(tmpMask);
                        }
                    }
                }
                // tmpM now refers to the rebuilt level, which is the input for the next finer
                // block.
                tmpM = tmpMask;

                // Level 4 is rebuilt here with Threshold5.
                tmpMask = new PFImage(mask[ls - 4]);
                fixed (byte* pStart = mask[ls - 4].Pixels)
                {
                    fixed (byte* pSrc = tmpM.Pixels)
                    {
                        fixed (byte* pTmp = tmpMask.Pixels)
                        {
                            short* ptrShort = (short*)pStart;
                            short* ptrStart = (short*)pSrc;
                            short* ptrTmp = (short*)pTmp;

                            for (int j0 = 0; j0 < mask[ls - 4].Pixels.Length / 2; j0++)
                            {
                                valtmp = (int)(ptrStart[j0] + lutMask[ls - 4, ptrShort[j0]]);
                                if (valtmp >= 0 & valtmp <= 4095)
                                {
                                    ptrTmp[j0] = (short)valtmp;
                                }
                                else
                                {
                                    if (valtmp < 0.0)
                                        ptrTmp[j0] = 0;
                                    else
                                        ptrTmp[j0] = 4095;
                                }
                            }

                            resampUp.ApplyFilter(tmpMask);
                        }
                    }
                }
                tmpM = tmpMask;

                // Level 3 is rebuilt here with Threshold4.
                tmpMask = new PFImage(mask[ls - 5]);
                fixed (byte* pStart = mask[ls - 5].Pixels)
                {
                    fixed (byte* pSrc = tmpM.Pixels)
                    {
                        fixed (byte* pTmp = tmpMask.Pixels)
                        {
                            short* ptrShort = (short*)pStart;
                            short* ptrStart = (short*)pSrc;
                            short* ptrTmp = (short*)pTmp;

                            for (int j0 = 0; j0 < mask[ls - 5].Pixels.Length / 2; j0++)
                            {
                                valtmp = (int)(ptrStart[j0] + lutMask[ls - 5, ptrShort[j0]]);
                                if (valtmp >= 0 & valtmp <= 4095)
                                {
                                    ptrTmp[j0] = (short)valtmp;
                                }
                                else
                                {
                                    if (valtmp < 0.0)
                                        ptrTmp[j0] = 0;
                                    else
                                        ptrTmp[j0] = 4095;
                                }
                            }

                            resampUp.ApplyFilter(tmpMask);
                        }
                    }
                }
                tmpM = tmpMask;

                // Level 2 is rebuilt here with Threshold3.
                tmpMask = new PFImage(mask[ls - 6]);
                fixed (byte* pStart = mask[ls - 6].Pixels)
                {
                    fixed (byte* pSrc = tmpM.Pixels)
                    {
                        fixed (byte* pTmp = tmpMask.Pixels)
                        {
                            short* ptrShort = (short*)pStart;
                            short* ptrStart = (short*)pSrc;
                            short* ptrTmp = (short*)pTmp;

                            for (int j0 = 0; j0 < mask[ls - 6].Pixels.Length / 2; j0++)
                            {
                                valtmp = (int)(ptrStart[j0] + lutMask[ls - 6, ptrShort[j0]]);
                                if (valtmp >= 0 & valtmp <= 4095)
                                {
                                    ptrTmp[j0] = (short)valtmp;
                                }
                                else
                                {
                                    if (valtmp < 0.0)
                                        ptrTmp[j0] = 0;
                                    else
                                        ptrTmp[j0] = 4095;
                                }
                            }

                            resampUp.ApplyFilter(tmpMask);
                        }
                    }
                }
                tmpM = tmpMask;

                // Level 1 is rebuilt here with Threshold2. Its up-sampled result is the size of
                // mask[0].
                tmpMask = new PFImage(mask[ls - 7]);
                fixed (byte* pStart = mask[ls - 7].Pixels)
                {
                    fixed (byte* pSrc = tmpM.Pixels)
                    {
                        fixed (byte* pTmp = tmpMask.Pixels)
                        {
                            short* ptrShort = (short*)pStart;
                            short* ptrStart = (short*)pSrc;
                            short* ptrTmp = (short*)pTmp;

                            for (int j0 = 0; j0 < mask[ls - 7].Pixels.Length / 2; j0++)
                            {
                                valtmp = (int)(ptrStart[j0] + lutMask[ls - 7, ptrShort[j0]]);
                                if (valtmp >= 0 & valtmp <= 4095)
                                {
                                    ptrTmp[j0] = (short)valtmp;
                                }
                                else
                                {
                                    if (valtmp < 0.0)
                                        ptrTmp[j0] = 0;
                                    else
                                        ptrTmp[j0] = 4095;
                                }
                            }

                            resampUp.ApplyFilter(tmpMask);
                        }
                    }
                }
                tmpM = tmpMask;

                //////////////////////////////////////////////////////////////////////
                fixed (byte* pStart = mask[0].Pixels)
                {
                    fixed (byte* pSrc = tmpM.Pixels)
                    {
                        // The finest level writes straight into the caller's image, replacing its
                        // pixels in place. The loop walks only as many words as mask[0] has,
                        // starting from the beginning of each buffer.
                        fixed (byte* pFillet = image.Pixels)
                        {
                            short* ptrShort = (short*)pStart;
                            short* ptrStart = (short*)pSrc;
                            ushort* ptrMTmp = (ushort*)pFillet;

                            for (int j0 = 0; j0 < mask[0].Pixels.Length / 2; j0++)
                            {
                                // Level 0 uses row 0 of lutMask, which is scaled by Threshold1,
                                // the finest gain.
                                valtmp = (int)(ptrStart[j0] + lutMask[0, ptrShort[j0]]);
                                if (valtmp >= 0 & valtmp <= 4095)
                                {
                                    // Multiplying by 16 reverses the earlier >> 4, so 2500 returns
                                    // as 40000. The four low bits dropped at the start are not
                                    // restored.
                                    ptrMTmp[j0] = (ushort)(valtmp * 16);
                                }
                                else
                                {
                                    // Values outside the 12-bit range become 0, or 65520, which is
                                    // 4095·16 and the largest value this path can write.
                                    if (valtmp < 0.0)
                                        ptrMTmp[j0] = 0;
                                    else
                                        ptrMTmp[j0] = 65520;
                                }
                            }
                        }
                    }
                }
            }
        } // ApplyFilter()
    } // class MFRFilter
} // namespace SolriDor.Filters
