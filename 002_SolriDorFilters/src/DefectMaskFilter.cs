/*
 * Replaces each pixel of a fixed defect rectangle with a value that a subclass estimates from a
 * neighbourhood of valid pixels, and builds defect masks from gain and offset calibration maps.
 * The constructor turns the caller's add and remove rectangles into a compact, sorted
 * neighbourhood list through InitNeighbourhood. ApplyFilter then visits every defect pixel, clips
 * that list to a window around the pixel, and hands the window to EstimatePixelValue. The static
 * helpers work on ArrayLists of Rectangle16 and are chained by CalculateDefectMask: single
 * defective pixels are found by thresholds, grouped into full columns, full rows and clusters, and
 * merged into the caller's mask.
 */
using System;
using System.Collections;
using SolriDor.Common;

namespace SolriDor.Filters
{
    /// <summary>
    /// The defect rectangle and radius are fixed at construction; a subclass only has to supply
    /// EstimatePixelValue.
    /// </summary>
    public abstract class DefectMaskFilter : BaseFilter {
        #region class members
        /// <summary>
        /// Inclusive pixel rectangle whose pixels ApplyFilter overwrites; the constructor checks
        /// that it lies inside the image size it was given.
        /// </summary>
        private readonly Rectangle16 _defect;
        /// <summary>
        /// Passed to GetOutside to build the window around each defect pixel; the constructor
        /// requires it to be nonzero and below both image dimensions.
        /// </summary>
        private readonly ushort _radius;
        /// <summary>
        /// Rectangles in image coordinates, built and sorted by InitNeighbourhood; only pixels
        /// inside them are offered to EstimatePixelValue.
        /// </summary>
        private readonly ArrayList _neighbourhood = new ArrayList();
        #endregion

        #region properties
        protected Rectangle16 Defect {
            get { return _defect; }
        }
        protected ushort Radius {
            get { return _radius; }
        }
        /// <summary>
        /// Returns the live list rather than a copy, so a subclass that changes it changes what
        /// later ApplyFilter calls use.
        /// </summary>
        protected ArrayList Neighbourhood {
            get { return _neighbourhood; }
        }
        #endregion

        #region PUBLIC: DefectMaskFilter
        /// <summary>
        /// imageSize is used only to validate defect and radius and to size the default
        /// neighbourhood; CheckApplyFilterInput later checks each neighbourhood rectangle against
        /// the image actually filtered.
        /// </summary>
        public DefectMaskFilter(Rectangle16 defect, ushort radius, ArrayList add, ArrayList remove, Size16 imageSize) {
            if(!imageSize.IsValid("imageSize")) throw new FormatException("Invalid imageSize.");

            Rectangle16 imageRect = new Rectangle16();
            imageRect.X1 = imageRect.Y1 = 0;
            // The image rectangle is inclusive, so a 640 by 480 image gives X2 639 and Y2 479.
            imageRect.X2 = (ushort)(imageSize.W - 1);
            imageRect.Y2 = (ushort)(imageSize.H - 1);
            if(!defect.IsInside(imageRect)) throw new ArgumentOutOfRangeException(
                "defect", defect.ToString(), "The corrected defect must be inside of the image."
            );
            // radius is unsigned, so the first test only rejects zero.
            if(radius <= 0 || radius >= imageSize.W || radius >= imageSize.H) throw new ArgumentOutOfRangeException(
                "radius", radius, string.Format(
                    "The radius must be non-zero and smaller than the image size {0}.", imageSize
                )
            );
            ArrayList intAdd;
            // The caller's lists are cloned because InitNeighbourhood sorts them in place; an
            // ArrayList clone is shallow and holds the same elements.
            if(add != null)
                intAdd = (ArrayList)add.Clone();
            else {
                intAdd = new ArrayList();
                // Without an add list, the neighbourhood defaults to the single rectangle that
                // GetOutside returns for the defect and radius.
                intAdd.Add(defect.GetOutside(radius, imageSize, true));
            }
            ArrayList intRemove;
            if(remove != null)
                intRemove = (ArrayList)remove.Clone();
            else
                intRemove = null;
            // InitNeighbourhood runs before _defect and _radius are assigned, so an override that
            // reads Defect or Radius here sees their default values.
            InitNeighbourhood(intAdd, intRemove);
            _defect = defect;
            _radius = radius;
        }
        #endregion

        #region filtering
        /// <summary>
        /// Returns the estimated value of the pixel at <paramref name="x"/>, <paramref name="y"/>
        /// computed from the pixels of the given neighbourhood.
        /// </summary>
        /// <param name="x">0-based X coordinate of the pixel being replaced.</param>
        /// <param name="y">0-based Y coordinate of the pixel being replaced.</param>
        /// <param name="neighbourhood">
        /// The filter neighbourhood rectangles adjusted to final 0-based coordinates.
        /// </param>
        /// <param name="lineDWordStep">The length of a line in 32-bit units.</param>
        /// <param name="imageData">The image data around the pixel.</param>
        protected abstract ushort EstimatePixelValue(
            ushort x, ushort y, ArrayList neighbourhood, ushort lineDWordStep, ArraySegment<byte> imageData
        );

        protected override void CheckApplyFilterInput(PFImage image) {
            base.CheckApplyFilterInput(image);

            Rectangle16 imageRect = new Rectangle16();
            imageRect.X1 = imageRect.Y1 = 0;
            imageRect.X2 = (ushort)(image.Size.W - 1);
            imageRect.Y2 = (ushort)(image.Size.H - 1);
            // A neighbourhood built for a larger image than this one is rejected, so the clipped
            // rectangles used in ApplyFilter stay within the image.
            for(int i = 0; i < Neighbourhood.Count; i++) {
                if(!((Rectangle16)Neighbourhood[i]).IsInside(imageRect))
                    throw new ArgumentOutOfRangeException(
                        "image", "Not compatible with the current calibration data."
                    );
            }
        }

        public override unsafe void ApplyFilter(PFImage image) {
            CheckApplyFilterInput(image);
            // HeaderLength goes into the int offsets of the ArraySegment built below, so it must
            // fit in an int.
            if(image.HeaderLength > (uint)int.MaxValue)
                throw new ArgumentOutOfRangeException(
                    "image.HeaderLength", image.HeaderLength, "Must fit in int type."
                );

            int neighbourCount = Neighbourhood.Count;
            ushort defectX1 = Defect.X1, defectY1 = Defect.Y1, defectX2 = Defect.X2, defectY2 = Defect.Y2;
            Size16 imageSize = image.Size;
            int headerLength = (int)image.HeaderLength;
            ushort lineDWords = image.NumLineDWords;
            // Line length in 16-bit pixels; lineDWords counts 32-bit units, so 640 dwords give
            // 1280 pixels.
            int lineWords = lineDWords << 1;
            ArrayList localNeighbourhood = new ArrayList();
            ushort outX1, outY1, outX2, outY2, outWidth, outHeight, numLines;
            Rectangle16 pixelRect, outside, region;
            int index;

            fixed(byte* pPixels = image.Pixels) {
                // pLine starts at the defect's top-left pixel: the header is skipped in bytes,
                // defectY1 lines in 32-bit units, then defectX1 pixels in 16-bit units.
                ushort* pLine = (ushort*)((short*)((int*)(pPixels + headerLength) + defectY1 * lineDWords) + defectX1);
                for(ushort y = defectY1; y <= defectY2; y++) {
                    ushort* pPixel = pLine;
                    for(ushort x = defectX1; x <= defectX2; x++) {
                        // Each defect pixel is treated as a one-pixel rectangle so that GetOutside
                        // can build its window with Radius.
                        pixelRect = new Rectangle16();
                        pixelRect.X1 = pixelRect.X2 = x;
                        pixelRect.Y1 = pixelRect.Y2 = y;
                        outside = pixelRect.GetOutside(Radius, imageSize, true);
                        outX1 = outside.X1;
                        outY1 = outside.Y1;
                        outX2 = outside.X2;
                        outY2 = outside.Y2;
                        // outWidth and outHeight are the window's last column and row relative to
                        // its own origin, not pixel counts; numLines turns the row offset back
                        // into a count.
                        outWidth = (ushort)(outX2 - outX1);
                        outHeight = (ushort)(outY2 - outY1);
                        numLines = (ushort)(outHeight + 1);

                        // skipping the neighbourhood lines above the area around the pixel
                        for(index = 0; index < neighbourCount; index++) {
                            region = (Rectangle16)Neighbourhood[index];
                            // The search stops at the first rectangle sharing a row with the
                            // window; if none does, index ends at neighbourCount and the local
                            // list stays empty.
                            if(outY1 <= region.Y2 && region.Y1 <= outY2)
                                break;
                        }

                        // The list is reused for every pixel, so it is emptied before each window
                        // is filled.
                        localNeighbourhood.Clear();
                        for(; index < neighbourCount; index++) {
                            region = (Rectangle16)Neighbourhood[index];
                            // Rectangles outside the window's rows are skipped, so the scan does
                            // not depend on how the neighbourhood is sorted.
                            if(outY1 > region.Y2 || region.Y1 > outY2)
                                continue;
                            // Rectangles that share rows but not columns with the window are
                            // dropped; the others are clipped to the window and shifted to its
                            // origin. Example: window columns 10 to 20 and a rectangle spanning 5
                            // to 14 give local columns 0 to 4.
                            if(outX1 <= region.X2 && region.X1 <= outX2) {
                                Rectangle16 local = new Rectangle16();
                                local.X1 = outX1 >= region.X1 ? (ushort)0 : (ushort)(region.X1 - outX1);
                                local.Y1 = outY1 >= region.Y1 ? (ushort)0 : (ushort)(region.Y1 - outY1);
                                local.X2 = outX2 <= region.X2 ? outWidth : (ushort)(region.X2 - outX1);
                                local.Y2 = outY2 <= region.Y2 ? outHeight : (ushort)(region.Y2 - outY1);
                                localNeighbourhood.Add(local);
                            }
                        }

                        *pPixel = EstimatePixelValue(
                            (ushort)(x - outX1), (ushort)(y - outY1), localNeighbourhood, lineDWords,
                            new ArraySegment<byte>(
                                image.Pixels,
                                headerLength + ((outY1 * lineWords + outX1) << 1),
                                (numLines * lineWords - outX1) << 1
                            )
                        );
                        // The estimate is written straight into the image, so the data seen for
                        // later defect pixels already holds estimates for earlier ones. The
                        // segment just passed starts at the window's top-left pixel and ends where
                        // the image line after the window's last row begins.
                        pPixel++;
                    }
                    // Moves pLine on by one image line of lineDWords 32-bit units; pPixel restarts
                    // from it at column defectX1.
                    __NextLine16(ref pLine, lineDWords);
                }
            }
        }

        /// <summary>
        /// Builds the union of add minus the union of remove as a small sorted set of rectangles:
        /// it expands add's bounding box into single pixels, keeps those inside add and outside
        /// remove, joins them into row runs and then stacks runs of equal extent. Both lists are
        /// sorted in place.
        /// </summary>
        protected virtual void InitNeighbourhood(ArrayList add, ArrayList remove) {
            int addCount;
            int removeCount = -1;
            if(add == null) throw new ArgumentNullException("add");

            addCount = add.Count;
            bool hasRemove = remove != null;
            // remove, when given, must hold at least one rectangle; an empty add is reported
            // first.
            if(addCount != 0 && hasRemove)
                removeCount = remove.Count;
            if(addCount == 0 || removeCount == 0)
                throw new ArgumentOutOfRangeException(
                    addCount == 0 ? "add.Count" : "remove.Count",
                    addCount == 0 ? add.Count : remove.Count,
                    "The ArrayList should contain at least one rectangle."
                );

            int i;
            Rectangle16 bounds, current, next;
            Rectangle16 firstAdd = (Rectangle16)add[0];
            firstAdd.EnforceOrder();
            bounds = (Rectangle16)add[0];
            for(i = 1; i < addCount; i++) {
                Rectangle16 added = (Rectangle16)add[i];
                added.EnforceOrder();
                bounds = Rectangle16.MergeWith(bounds, (Rectangle16)add[i]);
            }
            add.Sort();

            ushort left = bounds.X1, top = bounds.Y1, right = bounds.X2, bottom = bounds.Y2;
            // Every pixel of the bounding box becomes a one-pixel rectangle, row by row, so the
            // cost grows with the box area: a 100 by 50 box gives 5000 entries.
            ArrayList pixels = new ArrayList((right - left + 1) * (bottom - top + 1));
            for(ushort y = top; y <= bottom; y++) {
                for(ushort x = left; x <= right; x++) {
                    Rectangle16 pixel = new Rectangle16();
                    pixel.X1 = pixel.X2 = x;
                    pixel.Y1 = pixel.Y2 = y;
                    pixels.Add(pixel);
                }
            }

            // pixels of the bounding box not covered by 'add'
            ArrayList uncovered = new ArrayList(addCount);
            // __GetUnknownDefects sorts what it returns, and the row joining below compares
            // consecutive pixels of that sorted list.
            __GetUnknownDefects(ref uncovered, add, pixels);
            // pixels covered by 'add'
            ArrayList covered = new ArrayList(pixels.Count - uncovered.Count);
            __GetUnknownDefects(ref covered, uncovered, pixels);

            if(hasRemove) {
                for(i = 0; i < removeCount; i++)
                    ((Rectangle16)remove[i]).EnforceOrder();
                remove.Sort();
                pixels.Clear();
                // Pixels inside any remove rectangle are dropped from the covered ones; pixels is
                // reused to hold the result.
                __GetUnknownDefects(ref pixels, remove, covered);
            } else {
                pixels = covered;
            }

            int pixelCount = pixels.Count;
            // Raised when remove covers every pixel of add.
            if(pixelCount == 0)
                throw new ArgumentException(
                    "'add' and 'remove' ArrayLists together has to specify at least one pixel in the neighbourhood."
                );

            // joining the pixels into horizontal lines
            current = next = (Rectangle16)pixels[0];
            ushort currentRow = next.Y1;
            ArrayList lines = new ArrayList();
            // current holds the run being extended and lineIndex its slot, so each merge
            // overwrites that slot. Example: pixels at x 3, 4 and 5 of row 7 that IsNeighbour
            // accepts, followed by x 9, become runs 3 to 5 and 9 to 9.
            int lineIndex = lines.Add(current);
            for(i = 1; i < pixelCount; i++) {
                next = (Rectangle16)pixels[i];
                // A run grows only with a pixel of the same row; any other pixel opens a new run
                // and a new current row.
                if(currentRow == next.Y1 && current.IsNeighbour(next)) {
                    lines[lineIndex] = current = Rectangle16.MergeWith(current, next);
                } else {
                    lineIndex = lines.Add(current = next);
                    currentRow = next.Y1;
                }
            }

            // joining lines of equal extent that lie one above the other
            _neighbourhood.Clear();
            int count = 0;
            int lineCount = lines.Count;
            for(i = 0; i < lineCount; i++) {
                current = (Rectangle16)lines[i];
                int mergedIndex = -1;
                // Each run is compared with every entry built so far: it joins an entry that
                // already contains it, or one with the same column span lying directly above or
                // below it.
                for(int j = 0; j < count; j++) {
                    next = (Rectangle16)_neighbourhood[j];
                    if(!current.IsInside(next)) {
                        // Because && binds tighter than ||, the entry is skipped when the columns
                        // differ or when the run touches it neither from above nor from below.
                        if(current.X1 != next.X1 || current.X2 != next.X2 ||
                                current.Y2 + 1 != next.Y1 && current.Y1 != next.Y2 + 1)
                            continue;
                        _neighbourhood[j] = next = Rectangle16.MergeWith(next, current);
                    }

                    // When a second entry also matches, it is folded into the first match and
                    // removed; j steps back so the entry shifted into slot j is still checked.
                    if(mergedIndex >= 0) {
                        _neighbourhood[mergedIndex] =
                            Rectangle16.MergeWith((Rectangle16)_neighbourhood[mergedIndex], next);
                        _neighbourhood.RemoveAt(j);
                        count = _neighbourhood.Count;
                        j--;
                    } else {
                        mergedIndex = j;
                    }
                }
                // A line that matched no entry is merged with a later line of the same extent
                // directly above or below it. A line with no such partner is added on its own.
                if(mergedIndex < 0) {
                    int j;
                    for(j = i + 1; j < lineCount; j++) {
                        next = (Rectangle16)lines[j];
                        if(current.X1 == next.X1 && current.X2 == next.X2 &&
                                (current.Y2 + 1 == next.Y1 || current.Y1 == next.Y2 + 1)) {
                            // The partner line is merged here, so when its own turn comes it
                            // matches this entry by containment instead of being added again.
                            _neighbourhood.Add(Rectangle16.MergeWith(current, next));
                            count = _neighbourhood.Count;
                            break;
                        }
                    }
                    if(j == lineCount) {
                        _neighbourhood.Add(current);
                        count = _neighbourhood.Count;
                    }
                }
            }
            _neighbourhood.Sort();
        }
        #endregion

        #region static UTIL: AddNewDefects
        /// <summary>
        /// Appends to resultDefects each element of allDefects that lies inside none of
        /// knowDefects, then sorts the whole result, earlier contents included, and returns how
        /// many were appended. An empty knowDefects lets every element through; duplicates in
        /// allDefects are appended each time.
        /// </summary>
        protected static uint __GetUnknownDefects(
            ref ArrayList resultDefects, ArrayList knowDefects, ArrayList allDefects
        ) {
            int numberDefectsKnown = knowDefects.Count, numberDefects = allDefects.Count;
            int j;
            bool inside;
            int i = 0;
            uint resultCnt = 0;
            while(i < numberDefects) {
                j = 0; inside = false;
                // Every known rectangle is tested even after a match, so the cost is the product
                // of both counts.
                while(j < numberDefectsKnown)
                    inside |= ((Rectangle16)allDefects[i]).IsInside((Rectangle16)knowDefects[j++]);
                if(!inside) {
                    resultDefects.Add(allDefects[i]);
                    resultCnt++;
                }

                i++;
            }
            resultDefects.Sort();
            return resultCnt;
        } /// static UTIL: __GetUnknownDefects(...)

        /// <summary>
        /// Marks whole columns as defects: for each column it totals the heights of the rectangles
        /// crossing it, and every column whose total reaches minPixelsInColumnDefect becomes a
        /// full-height rectangle, merged into a containing or neighbouring entry when possible.
        /// Returns the number of rectangles appended, not counting merges.
        /// </summary>
        protected static uint __GetColumnDefects(
            ref ArrayList resultDefects,
            ArrayList allDefects, Size16 imageSize,
            ushort minPixelsInColumnDefect
        ) {
            int numberDefects = allDefects.Count, numberResults = resultDefects.Count;
            ushort maxSize = imageSize.H > imageSize.W ? imageSize.H : imageSize.W;

            // Counters are indexed by column but sized by the larger image side, which lets
            // __GetRowDefects use the same layout for rows.
            uint[] counters = new uint[maxSize];
            Rectangle16 defect, tempDefect;
            bool insert;
            int colNum = 0;
            Array.Clear(counters, 1, maxSize - 1);
            while(colNum < numberDefects) {
                defect = (Rectangle16)allDefects[colNum];
                // Example: with H 480 and a minimum of 100, rectangles covering rows 0 to 59 and
                // 200 to 249 of column 5 give counters[5] 110, so column 5 becomes a defect. Once
                // a counter reaches H, each further rectangle adds H instead of its height.
                for(int i = defect.X1; i <= defect.X2; i++)
                    counters[i] += (
                            counters[i] < imageSize.H ?
                            (uint)defect.Y2 - (uint)defect.Y1 + 1 : imageSize.H
                        );
                colNum++;
            }

            uint resultCnt = 0;
            // numberResults restarts at 0, so the first qualifying column is appended without
            // comparison; after each append it becomes the full count, so later columns are
            // checked against every entry.
            numberResults = 0;
            for(int i = 0; i < maxSize; i++) {
                if(counters[i] >= minPixelsInColumnDefect) {
                    tempDefect = new Rectangle16();
                    tempDefect.X1 = tempDefect.X2 = (ushort)i;
                    tempDefect.Y1 = 0;
                    // A column defect always spans every row, 0 to H-1, whatever rows the counted
                    // rectangles covered.
                    tempDefect.Y2 = (ushort)(imageSize.H - 1);
                    insert = true;
                    for(int j = 0; j < numberResults; j++) {
                        defect = (Rectangle16)resultDefects[j];
                        if(tempDefect.IsInside(defect)) {
                            insert = false;
                            break;
                        } else if(tempDefect.IsNeighbour(defect)) {
                            resultDefects[j] = Rectangle16.MergeWith(defect, tempDefect);
                            insert = false;
                            break;
                        }
                    }
                    if(insert) {
                        resultDefects.Add(tempDefect);
                        numberResults = resultDefects.Count;
                        resultCnt++;
                    }
                }
            }
            resultDefects.Sort();
            return resultCnt;
        } /// static UTIL: __GetColumnDefects(...)

        /// <summary>
        /// Mirror of __GetColumnDefects for rows: it sums widths per row, uses W where the column
        /// version uses H, and emits full-width rows; minPixelsInColumnDefect serves as the row
        /// threshold.
        /// </summary>
        protected static uint __GetRowDefects(
            ref ArrayList resultDefects,
            ArrayList allDefects, Size16 imageSize,
            ushort minPixelsInColumnDefect
        ) {
            int numberDefects = allDefects.Count, numberResults = resultDefects.Count;
            ushort maxSize = imageSize.H > imageSize.W ? imageSize.H : imageSize.W;

            uint[] counters = new uint[maxSize];
            Rectangle16 defect, tempDefect;
            bool insert;
            int rowNum = 0;
            Array.Clear(counters, 1, maxSize - 1);
            while(rowNum < numberDefects) {
                defect = (Rectangle16)allDefects[rowNum];
                for(int i = defect.Y1; i <= defect.Y2; i++)
                    counters[i] += (
                            counters[i] < imageSize.W ?
                            (uint)defect.X2 - (uint)defect.X1 + 1 : imageSize.W
                        );
                rowNum++;
            }

            uint resultCnt = 0;
            numberResults = 0;
            for(int i = 0; i < maxSize; i++) {
                if(counters[i] >= minPixelsInColumnDefect) {
                    tempDefect = new Rectangle16();
                    tempDefect.X1 = 0;
                    tempDefect.Y1 = tempDefect.Y2 = (ushort)i;
                    tempDefect.X2 = (ushort)(imageSize.W - 1);
                    insert = true;
                    for(int j = 0; j < numberResults; j++) {
                        defect = (Rectangle16)resultDefects[j];
                        if(tempDefect.IsInside(defect)) {
                            insert = false;
                            break;
                        } else if(tempDefect.IsNeighbour(defect)) {
                            resultDefects[j] = Rectangle16.MergeWith(defect, tempDefect);
                            insert = false;
                            break;
                        }
                    }
                    if(insert) {
                        resultDefects.Add(tempDefect);
                        numberResults = resultDefects.Count;
                        resultCnt++;
                    }
                }
            }
            resultDefects.Sort();

            return resultCnt;
        } /// static UTIL: __GetRowDefects(...)

        /// <summary>
        /// Groups touching defects into merged rectangles: each element of allDefects is absorbed
        /// into every entry that contains it or is its neighbour, and entries it links are merged
        /// into one. An element matching no entry starts a new entry only together with the first
        /// later element that IsNeighbour accepts; otherwise it adds nothing, so lone defects are
        /// left out. Returns the change in the entry count.
        /// </summary>
        protected static uint __GetClusterDefects(ref ArrayList resultDefects, ArrayList allDefects) {
            int numberDefects = allDefects.Count, numberResults = resultDefects.Count;
            int maxDefectsNumber = numberResults;

            {
                int i = 0;
                int newIndex;
                Rectangle16 newDefect, resultDefect;
                while(i < numberDefects) {
                    newDefect = (Rectangle16)allDefects[i];
                    int resIndex = 0;
                    newIndex = -1;
                    while(resIndex < numberResults) {
                        resultDefect = (Rectangle16)resultDefects[resIndex];
                        if(!newDefect.IsInside(resultDefect)) {
                            if(!newDefect.IsNeighbour(resultDefect)) {
                                resIndex++;
                                continue;
                            }
                            resultDefects[resIndex] =
                                resultDefect = Rectangle16.MergeWith(resultDefect, newDefect);
                        }

                        // If this defect already joined an earlier entry, the current entry is
                        // merged into that one and removed, since the defect connects them;
                        // resIndex steps back to recheck the slot that shifted in.
                        if(newIndex >= 0) {
                            resultDefects[newIndex] =
                                Rectangle16.MergeWith((Rectangle16)resultDefects[newIndex], resultDefect);

                            resultDefects.RemoveAt(resIndex);
                            numberResults = resultDefects.Count;
                            resIndex--;
                        } else {
                            newIndex = resIndex;
                        }
                        resIndex++;
                    }
                    if(newIndex < 0) {
                        resIndex = i + 1;
                        while(resIndex < numberDefects) {
                            resultDefect = (Rectangle16)allDefects[resIndex];
                            if(newDefect.IsNeighbour(resultDefect)) {
                                resultDefects.Add(Rectangle16.MergeWith(newDefect, resultDefect));
                                numberResults = resultDefects.Count;

                                break;
                            }
                            resIndex++;
                        }
                    }
                    i++;
                }
            }
            resultDefects.Sort();

            return (uint)(numberResults - maxDefectsNumber);
        }
        #endregion /// UTIL

        /// <summary>
        /// It generates a defect mask based on a gain, an offset and their respective
        /// header lengths and widths. Gain defects are defined relative to the
        /// average value. Offset defects are a fixed range around the average value.
        /// </summary>
        /// <param name="gainData"></param>
        /// <param name="offsetData"></param>
        /// <param name="gainHeaderLength"></param>
        /// <param name="offsetHeaderLength"></param>
        /// <param name="avgGain">
        /// The average gain of the whole image. The gain threshold is twice this value.
        /// The gain map defects are the pixels with values higher than the gain threshold.
        /// </param>
        /// <param name="avgOffset">
        /// The average offset of the whole image. The offset thresholds are derived from avgGain and gainFactor.
        /// The offset map defects are the pixels with values out of the offset thresholds.
        /// </param>
        /// <param name="correctedImageSize"></param>
        /// <returns>The ArrayList reference for chaining.</returns>
        [CLSCompliant(false)]
        internal static unsafe ArrayList CalculateDefectMask(
            byte[] gainData, byte[] offsetData,
            uint gainHeaderLength, uint offsetHeaderLength,
            ushort gainDwordWidth, ushort offsetDwordWidth,
            ushort avgGain, short avgOffset,
            Rectangle16[] imageSegments, Size16 correctedImageSize,
            ushort[] outLineStart,
            ArrayList mask, byte gainFactor
        ) {
            /// checking input
            if(gainData == null || offsetData == null || imageSegments == null || outLineStart == null || mask == null)
                throw new ArgumentNullException(
                    gainData == null ? "gainData" : offsetData == null ? "offsetData" :
                    imageSegments == null ? "imageSegments" : outLineStart == null ? "outLineStart" : "mask"
                );

            // imageSegments are the map regions to scan; their count must fit the ushort segment
            // index used below.
            if(imageSegments.Length > ushort.MaxValue || imageSegments.Length == 0)
                throw new ArgumentOutOfRangeException(
                    "imageSegments.Length", imageSegments.Length, String.Format(
                    "The number of image segments should be between 1 and {0}", ushort.MaxValue
                ));
            ushort numSegments = (ushort)imageSegments.Length;
            if(!Rectangle16.IsOrdered(imageSegments))
                throw new ArgumentException(
                    "All image segments has to be ordered thre Rectangle16.EnforceOrder().", "imageSegments"
                );

            // The maps must reach the last segment's bottom row: header bytes plus (Y2 + 1) lines
            // of dwordWidth 32-bit units, the multiply binding before the shift. Width 320 and Y2
            // 479 need the header plus 614400 bytes.
            if((long)gainHeaderLength +
                    ((imageSegments[numSegments - 1].Y2 + 1) * gainDwordWidth << 2) > gainData.Length)
                throw new ArgumentOutOfRangeException(
                    "gainData.Length", gainData.Length, "The gainData byte array is too small."
                );
            if((long)offsetHeaderLength +
                    ((imageSegments[numSegments - 1].Y2 + 1) * offsetDwordWidth << 2) > offsetData.Length)
                throw new ArgumentOutOfRangeException(
                    "offsetData.Length", offsetData.Length, "The offsetData byte array is too small."
                );

            // checking and initializing the thresholds
            ushort gainThreshold;
            int temporary_for_checking;
            // At 32767 or more the gain threshold is set to 65535; otherwise it is twice avgGain,
            // so 1000 gives 2000.
            if(avgGain >= short.MaxValue) {
                temporary_for_checking = ushort.MaxValue;
            } else {
                temporary_for_checking = (ushort)(avgGain * 2);
            }
            gainThreshold = (ushort)temporary_for_checking;
            // A zero avgGain is rejected here, which also keeps the division for the offset band
            // from dividing by zero.
            if(temporary_for_checking == 0)
                throw new ArgumentOutOfRangeException(
                    "avgGain", avgGain, "avgGain is too small and couses gainThreshold to be 0."
                );

            short offsetThreshold;
            // The offset band half-width is 8191 shifted left by gainFactor, divided by avgGain:
            // gainFactor 4 and avgGain 1000 give 131056 / 1000 = 131.
            if((offsetThreshold = (short)((uint)(8191 << gainFactor) / avgGain)) == 0)
            {
                throw new ArgumentOutOfRangeException(
                    "gainFactor", gainFactor, "gainFactor is too small and couses ofsetThreshold to be 0."
                );
            }
            // avgOffset minus and plus the half-width must both stay within short, so the
            // thresholds computed below cannot wrap.
            if(
                short.MinValue + offsetThreshold > avgOffset || avgOffset > short.MaxValue - offsetThreshold
            )
                throw new ArgumentOutOfRangeException(
                    "avgOffset", avgOffset, String.Format(
                    "avgOffset causes one of the offset thresholds to become out of the {0} to {1} range.",
                    short.MinValue, short.MaxValue
                ));
            if(!correctedImageSize.IsValid("correctedImageSize"))
                throw new FormatException("Invalid correctedImageSize.");
            if(outLineStart.Length != numSegments)
                throw new ArgumentOutOfRangeException(
                    "outLineStart.Length", outLineStart.Length,
                    "The number of elements should match the number of image segments"
                );

            // Scanning stops once more than one percent of the corrected image's pixels are
            // defects; a 1000 by 1000 image allows 10000.
            int maxDefectsAllowed = (correctedImageSize.W * correctedImageSize.H) / 100;
            short offsetLowerThreshold = (short)(avgOffset - offsetThreshold);
            short offsetHigherThreshold = (short)(avgOffset + offsetThreshold);
            ushort[] headerDWords = new ushort[numSegments];
            ArrayList foundDefects = new ArrayList(), tempResult = new ArrayList(), resultDefects = new ArrayList();
            Rectangle16 segment, tempDefect;


            // it will need to work with the 0 based image gain and offset coordinates
            for(ushort i = 0; i < imageSegments.Length; i++) {
                if(imageSegments[i].X1 < outLineStart[i])
                    throw new ArgumentOutOfRangeException(
                        string.Format("outLineStart[{0}] value is too big.", i)
                    );
                // Subtracting this from map columns gives 0-based output columns: X1 40 with
                // outLineStart 8 gives 32, so map column 40 is reported as column 8.
                headerDWords[i] = (ushort)(imageSegments[i].X1 - outLineStart[i]);
            }

            ushort segmentL, seg_at, seg_bt, indL, L, limit_A;
            int fdefCountTemp;
            ushort header;
            bool continueCalc = true;
            fixed(byte* pGain = gainData, pOffset = offsetData) {
                ushort* pGainT = (ushort*)(pGain + gainHeaderLength);
                short* pOffsetT = (short*)(pOffset + offsetHeaderLength);

                //using only the valid image segments to determine the defect mask
                for(segmentL = 0; continueCalc && segmentL < numSegments; segmentL++) {
                    segment = imageSegments[segmentL];
                    // seg_at is the segment's last row offset, so L covers Y2 - Y1 + 1 rows;
                    // seg_bt and limit_A become the output column range once shifted below.
                    seg_at = (ushort)(segment.Y2 - segment.Y1);
                    seg_bt = segment.X1;
                    limit_A = segment.X2;
                    // Each map steps by its own width, dwordWidth << 1 pixels per line, and starts
                    // after its own header.
                    ushort* pGainL = pGainT + segment.Y1 * (gainDwordWidth << 1) + seg_bt;
                    short* pOffsetL = pOffsetT + segment.Y1 * (offsetDwordWidth << 1) + seg_bt;

                    header = headerDWords[segmentL];
                    // Only the reported coordinates are shifted; the pixel pointers stay on map
                    // column X1.
                    seg_bt -= header;
                    limit_A -= header;

                    for(L = 0; continueCalc && L <= seg_at; L++) {
                        indL = seg_bt;
                        ushort* pGainPixel = pGainL;
                        short* pOffsetPixel = pOffsetL;
                        while(continueCalc && indL <= limit_A) {
                            // outside the acceptable values for gain and offset
                            if(*pGainPixel > gainThreshold || *pOffsetPixel < offsetLowerThreshold || offsetHigherThreshold < *pOffsetPixel) {
                                // A defect's Y is the row offset L within its segment, not Y1 + L,
                                // and its X is the output column.
                                tempDefect = new Rectangle16();
                                tempDefect.X1 = tempDefect.X2 = indL;
                                tempDefect.Y1 = tempDefect.Y2 = L;
                                // BinarySearch skips pixels already recorded; the list is
                                // re-sorted after each insertion so the next search stays valid.
                                if(foundDefects.BinarySearch(tempDefect) < 0) {
                                    foundDefects.Add(tempDefect);
                                    foundDefects.Sort();
                                    // Clearing continueCalc ends all three loops as soon as the
                                    // count passes maxDefectsAllowed.
                                    continueCalc = (foundDefects.Count <= maxDefectsAllowed);
                                }
                            }
                            indL++;
                            pGainPixel++;
                            pOffsetPixel++;
                        }
                        
                        __NextLine16(ref pGainL, gainDwordWidth);
                        __NextLine16(ref pOffsetL, offsetDwordWidth);
                    }
                }
            }

            // With no defects found, the caller's mask is returned as given.
            if((fdefCountTemp = foundDefects.Count) == 0) {
                // leave mask (probably) unchanged
                return mask;
            }
            // Before throwing, the found defects are appended to mask so the caller still receives
            // them; any exception while appending is ignored.
            if(fdefCountTemp > maxDefectsAllowed) {
                try {
                    mask.AddRange(foundDefects);
                }
                catch{}
                throw new OverflowException(
                    String.Format(
                        "The sensor has too many defects (at least {0}) and should not be used!", fdefCountTemp
                    )
                );
            }

            /// completion of the mask	
            tempResult.Clear();
            // Found pixels not already inside a mask rectangle are gathered with the existing mask
            // entries, which then form the input for the stages below.
            __GetUnknownDefects(ref tempResult, mask, foundDefects);
            tempResult.AddRange(mask);

            mask.Clear();
            foundDefects.Clear();
            resultDefects.Clear();

            /// finding column defects
            __GetColumnDefects(ref foundDefects, tempResult, correctedImageSize, 100);
            // Columns and rows where tempResult totals at least 100 defect pixels become full
            // lines in foundDefects; resultDefects keeps the entries those lines do not contain.
            __GetRowDefects(ref foundDefects, tempResult, correctedImageSize, 100);
            __GetUnknownDefects(ref resultDefects, foundDefects, tempResult);


            tempResult.Clear();
            // Touching leftovers are grouped into clusters and added next to the lines, and the
            // lines are then recomputed from lines plus clusters straight into the emptied mask.
            __GetClusterDefects(ref tempResult, resultDefects);
            foundDefects.AddRange(tempResult);

            __GetColumnDefects(ref mask, foundDefects, correctedImageSize, 100);
            __GetRowDefects(ref mask, foundDefects, correctedImageSize, 100);

            foundDefects.Clear();
            // Clusters not inside a recomputed line are added to mask, then remaining entries not
            // inside any mask entry, so the mask ends with lines, clusters and the rest, sorted.
            __GetUnknownDefects(ref foundDefects, mask, tempResult);

            mask.AddRange(foundDefects);
            mask.Sort();
            foundDefects.Clear();
            __GetUnknownDefects(ref foundDefects, mask, resultDefects);

            mask.AddRange(foundDefects);
            mask.Sort();

            return mask;
        } /// static UTIL: CalculateDefectMask(...)
    } /// DefectMaskFilter:Filter
} /// NAMESPACE
