using System;

namespace SolriDor.Filters {
    /// <summary>
    /// A 16-bit and a 32-bit version of a structure to represent an image size.
    /// </summary>
    [Serializable]
    public struct Size16 : IComparable, IComparable<Size16>,
        IEquatable<Size16> {
            
        /// <summary>width</summary>
        public ushort W;
        /// <summary>height</summary>
        public ushort H;
         
        /// <summary>
        /// Overrides the default ToString to return a friendly result.
        /// </summary>
        /// <returns>The friendly result</returns>
        public override string ToString() {
            return String.Format("(W = {0}, H = {1})", W, H);
        }

        /// <summary>
        /// Validates the current instance and throws an exception if W or H fall out of the range [1, Int16.MaxValue].
        /// </summary>
        /// <param name="variableName">Name of the variable that is being checked.</param>
        /// <returns>True if the current instance is valid, or false otherwise.</returns>
        public bool IsValid(string variableName) {
            // W is checked first, so when both dimensions are bad only the W exception is raised.
            // A null variableName turns the method into a pure test that never throws.
            bool result = 1 <= W && W <= Int16.MaxValue;
            if (!result && variableName != null) {
                throw new ArgumentOutOfRangeException(variableName + ".W", W, "Must be between 1 and Int16.MaxValue.");
            }

            // The &= keeps a failed W result false even when H is in range, so the non-throwing
            // form reports false if either dimension is bad.
            result &= 1 <= H && H <= Int16.MaxValue;
            if (!result && variableName != null) {
                throw new ArgumentOutOfRangeException(variableName + ".H", H, "Must be between 1 and Int16.MaxValue.");
            }

            // For example, (0, 5) returns false when variableName is null. Given "size", it throws
            // for "size.W" instead.
            return result;
        }

        #region  ----------- IComparable
        /// <summary>
        /// Supports sorted collections.
        /// </summary>
        /// <param name="data">Object to compare to this one.</param>
        /// <returns>0 if 'data' is the same as 'this', or -1 if 'data' is null.</returns>
        public Int32 CompareTo(Object data) {
            if (data != null) {
                // Any non-null object that is not a Size16 throws InvalidCastException here
                // instead of being reported as unequal.
                return CompareTo((Size16)data);
            }
            // A null argument sorts before this instance, which is the reverse of the usual rule
            // that null sorts first.
            return -1;
        }//eo CompareTo method

        /// <summary>
        /// Supports sorted collections.
        /// </summary>
        /// <param name="data">Size to compare to this one.</param>
        /// <returns>0 if 'data' is the same as 'this'.</returns>
        public Int32 CompareTo(Size16 data) {
            Int32 result = -1;

            // The ushort fields widen to Int32 before subtracting, so the difference cannot
            // overflow. Width decides the order and height breaks ties, for example (3, 9) sorts
            // before (4, 1).
            if ((result = W - data.W) != 0 || (result = H - data.H) != 0) {
                return result;
            }

            return 0;
        }//eo CompareTo method
        #endregion

        #region  ----------- IEquatable
        /// <summary>
        /// Implements the IEquatable interface.
        /// </summary>
        /// <param name="data">Object to compare to this one.</param>
        /// <returns>True if both object are equal, or false otherwise.</returns>
        public bool Equals(Size16 data) {
            return CompareTo(data) == 0;
        }
        #endregion

        #region  ----------- Overrides of Object and Operators
        /// <summary>
        /// Overrides equal operator.
        /// </summary>
        /// <param name="obj">Object to compare to this one.</param>
        /// <returns>True if both object are equal, or false otherwise.</returns>
        public override bool Equals(Object obj) {
            return (obj is Size16) ? (CompareTo((Size16)obj) == 0) : false;
        }//eo Equals method

        /// <summary>
        /// Overrides GetHashCode.
        /// </summary>
        /// <returns>Returns the HashCode.</returns>
        public override int GetHashCode() {
            // The XOR is symmetric, so (W, H) and (H, W) always share a hash code. Equal values
            // still always hash alike.
            return this.H.GetHashCode() ^ this.W.GetHashCode();
        }//eo GetHashCode method

        /// <summary>
        /// Op equal (==)
        /// </summary>
        /// <param name="a">Object A</param>
        /// <param name="b">Object B</param>
        /// <returns>True if both object are equal, or false otherwise.</returns>
        public static bool operator ==(Size16 a, Size16 b) {
            return a.Equals(b);
        }//eo == operator

        /// <summary>
        /// Op not equal (!=)
        /// </summary>
        /// <param name="a">Object A</param>
        /// <param name="b">Object B</param>
        /// <returns>True if both object are not equal, or false otherwise.</returns>
        public static bool operator !=(Size16 a, Size16 b) {
            return !(a.Equals(b));
        }//eo != operator
        #endregion
    }//eo Size16 struct

    /// <summary>
    /// A 16-bit and a 32-bit version of a structure to represent an image size.
    /// </summary>
    [Serializable]
    public struct Size32 : IComparable, IComparable<Size32>,
        IEquatable<Size32> {
            
        /// <summary>width</summary>
        public UInt32 W;
        /// <summary>height</summary>
        public UInt32 H;

        /// <summary>
        /// Overrides the default ToString to return a friendly result.
        /// </summary>
        /// <returns>The friendly result</returns>
        public override string ToString() {
            // This prints only "(W, H)" without the labels used by Size16.ToString.
            return String.Format("({0}, {1})", W, H);
        }

        #region  ----------- IComparable
        /// <summary>
        /// Supports sorted collections.
        /// </summary>
        /// <param name="data">Object to compare to this one.</param>
        /// <returns>0 if 'data' is the same as 'this', or -1 if 'data' is null.</returns>
        public Int32 CompareTo(Object data) {
            if (data != null) {
                return CompareTo((Size32)data);
            }
            return -1;
        }//eo CompareTo method

        /// <summary>
        /// Supports sorted collections.
        /// </summary>
        /// <param name="data">Size to compare to this one.</param>
        /// <returns>0 if 'data' is the same as 'this'.</returns>
        public Int32 CompareTo(Size32 data) {
            Int32 result = -1;

            const Int32 kEqual = 0;
            // The halved values are compared first and the full values only after. The Int32 casts
            // keep the differences in range, but the resulting order is not plain
            // width-then-height. For example, W 3 against 2 halves to 1 and 1, so H decides before
            // W.
            if ((result = (Int32)((W >> 1) - (data.W >> 1))) != kEqual
                || (result = (Int32)((H >> 1) - (data.H >> 1))) != kEqual
                || (result = (Int32)(W - data.W)) != kEqual
                || (result = (Int32)(H - data.H)) != kEqual) {
                    return result;
                }

            return kEqual;
        }//eo CompareTo method
        #endregion

        #region  ----------- IEquatable
        /// <summary>
        /// Implements the IEquatable interface.
        /// </summary>
        /// <param name="data">Object to compare to this one.</param>
        /// <returns>True if both object are equal, or false otherwise.</returns>
        public bool Equals(Size32 data) {
            return CompareTo(data) == 0;
        }//eo Equals method
        #endregion

        #region  ----------- Overrides of Object and Operators
        /// <summary>
        /// Overrides equal operator.
        /// </summary>
        /// <param name="obj">Object to compare to this one.</param>
        /// <returns>True if both object are equal, or false otherwise.</returns>
        public override bool Equals(Object obj) {
            return (obj is Size32) ? (CompareTo((Size32)obj) == 0) : false;
        }//eo Equals method

        /// <summary>
        /// Overrides GetHashCode.
        /// </summary>
        /// <returns>Returns the HashCode.</returns>
        public override int GetHashCode() {
            // As with Size16, swapping W and H gives the same hash.
            return this.H.GetHashCode() ^ this.W.GetHashCode();
        }//eo GetHashCode method

        /// <summary>
        /// Op equal (==)
        /// </summary>
        /// <param name="a">Object A</param>
        /// <param name="b">Object B</param>
        /// <returns>True if both object are equal, or false otherwise.</returns>
        public static bool operator ==(Size32 a, Size32 b) {
            return a.Equals(b);
        }//eo == operator

        /// <summary>
        /// Op not equal (!=)
        /// </summary>
        /// <param name="a">Object A</param>
        /// <param name="b">Object B</param>
        /// <returns>True if both object are not equal, or false otherwise.</returns>
        public static bool operator !=(Size32 a, Size32 b) {
            return !(a.Equals(b));
        }//eo != operator
        #endregion
    }//eo Size32 struct

    /// <summary>
    /// A structure to represent a rectangle.
    /// </summary>
    [Serializable]
    public struct Rectangle16 : IComparable, IComparable<Rectangle16>,
        IEquatable<Rectangle16> {
        /// <summary>X1</summary>
        public ushort X1;
        /// <summary>Y1</summary>
        public ushort Y1;
        /// <summary>X2</summary>
        public ushort X2;
        /// <summary>Y2</summary>
        public ushort Y2;

        /// <summary>
        /// Orders (if needed) between (x1, y1) and (x2, y2).
        /// </summary>
        public void EnforceOrder() {
            // This swaps each axis on its own, so every corner pair ends up with X1 <= X2 and Y1
            // <= Y2. An already ordered rectangle is left unchanged.
            if (X1 > X2) {
                ushort temp = X1;
                X1 = X2;
                X2 = temp;
            }//eo if the two x’s need to be ordered
            if (Y1 > Y2) {
                ushort temp = Y1;
                Y1 = Y2;
                Y2 = temp;
            }//eo if the two y’s need to be ordered
        }//eo EnforceOrder method

        /// <summary>
        /// Checks if the given array ordered in the sense that the corners
        /// (X1, Y1) is always above and to the left of (X2, Y2).
        /// </summary>
        /// <returns>True if it's ordered, or false otherwise.</returns>
        public bool IsOrdered() {
            return X1 <= X2 && Y1 <= Y2;
        }//eo IsOrdered method

        /// <summary>
        /// Checks if all record in the array are ordered in the sense that the corners
        /// (X1, Y1) is always above and to the left of (X2, Y2).
        /// </summary>
        /// <returns>True if it is ordered, or false otherwise.</returns>
        public static bool IsOrdered(Rectangle16[] array) {
            // A null array makes Array.TrueForAll throw ArgumentNullException. An empty array
            // returns true.
            return Array.TrueForAll(array, delegate(Rectangle16 r) { return r.IsOrdered();});
        }//eo IsOrdered method

        /// <summary>
        /// Orders all records in the array in the sense that the corners
        /// (X1, Y1) is always above and to the left of (X2, Y2).
        /// </summary>
        public static void EnforceOrder(Rectangle16[] array) {
            for (int i = 0 ; i < array.Length ; i++) {
                // The element is changed through the array slot. Copying it into a local first
                // would order only the copy.
                array[i].EnforceOrder();
            }//eo loop for all elements
        }//eo EnforceOrder method
        
        /// <summary>
        /// Checks if the given rectangle is entirely contained
        /// inside the input rectangle. However, this function
        /// considers to be TRUE for the 4 corners of the
        /// input rectangle.
        /// </summary>
        /// <param name="rectOut">Rectangle that hopefully contains this one.</param>
        /// <returns>True if this rectangle is contained in "rectOut", or false otherwise.</returns>
        public bool IsInside(Rectangle16 rectOut) {
            // Both rectangles are copied and ordered first, so the test works whatever corner
            // order the caller used. Edges that touch count as inside, so a rectangle is always
            // inside itself.
            Rectangle16 rectIn = this;
            rectIn.EnforceOrder();
            rectOut.EnforceOrder();
            return rectOut.X1 <= rectIn.X1 && rectIn.X2 <= rectOut.X2
                && rectOut.Y1 <= rectIn.Y1 && rectIn.Y2 <= rectOut.Y2;
        }//eo IsInside method
        /// <summary>
        /// Checks if the given rectangle is a neighbor of the one
        /// that called this method, which means that a cropping
        /// operation imposing "this" rectangle trying to preserve
        /// "rect" would not be possible without going out of "this"
        /// rectangle.
        /// </summary>
        /// <param name="rect1">Rectangle to check if is neighbor of this rectangle.</param>
        /// <returns>True if 'rect1' is a neighbor rectangle of this rectangle, or false otherwise.</returns>
        public bool IsNeighbour(Rectangle16 rect1) {
            Rectangle16 rect2 = this;
            // rect1 is the caller's copy passed by value, so ordering it here does not change the
            // caller's value.
            rect1.EnforceOrder();
            rect2.EnforceOrder();
            // Each rectangle is grown by one pixel on every side, clamped at 0 and ushort.MaxValue
            // so the ushort arithmetic cannot wrap. For example, X1 = 0 stays 0 and X2 = 65535
            // stays 65535.
            Rectangle16 rect1Neig = new Rectangle16() {
                X1 = (rect1.X1 > 0) ? (ushort)(rect1.X1 - 1) : (ushort)0,
                Y1 = (rect1.Y1 > 0) ? (ushort)(rect1.Y1 - 1) : (ushort)0,
                X2 = (rect1.X2 < ushort.MaxValue) ? (ushort)(rect1.X2 + 1) : ushort.MaxValue,
                Y2 = (rect1.Y2 < ushort.MaxValue) ? (ushort)(rect1.Y2 + 1) : ushort.MaxValue
            };
            Rectangle16 rect2Neig = new Rectangle16() {
                X1 = (rect2.X1 > 0) ? (ushort)(rect2.X1 - 1) : (ushort)0,
                Y1 = (rect2.Y1 > 0) ? (ushort)(rect2.Y1 - 1) : (ushort)0,
                X2 = (rect2.X2 < ushort.MaxValue) ? (ushort)(rect2.X2 + 1) : ushort.MaxValue,
                Y2 = (rect2.Y2 < ushort.MaxValue) ? (ushort)(rect2.Y2 + 1) : ushort.MaxValue
            };

            // The test is true when any corner of either rectangle falls inside the other
            // rectangle or its one-pixel border, checked both ways. Crossings where no corner
            // lands inside the other rectangle are not detected.
            return rect1Neig.Contains(rect2.X1, rect2.Y1) || rect1Neig.Contains(rect2.X1, rect2.Y2)
                || rect1Neig.Contains(rect2.X2, rect2.Y1) || rect1Neig.Contains(rect2.X2, rect2.Y2)
                || rect1.Contains(rect2.X1, rect2.Y1) || rect1.Contains(rect2.X1, rect2.Y2)
                || rect1.Contains(rect2.X2, rect2.Y1) || rect1.Contains(rect2.X2, rect2.Y2)
                || rect2Neig.Contains(rect1.X1, rect1.Y1) || rect2Neig.Contains(rect1.X1, rect1.Y2)
                || rect2Neig.Contains(rect1.X2, rect1.Y1) || rect2Neig.Contains(rect1.X2, rect1.Y2)
                || rect2.Contains(rect1.X1, rect1.Y1) || rect2.Contains(rect1.X1, rect1.Y2)
                || rect2.Contains(rect1.X2, rect1.Y1) || rect2.Contains(rect1.X2, rect1.Y2);
        }//eo IsNeighbour method
        /// <summary>
        /// Checks if a (x, y) coordinates are contained in this rectangle.
        /// </summary>
        /// <param name="x">The x part of the coordinates.</param>
        /// <param name="y">The y part of the coordinates.</param>
        /// <returns>True if (x, y) are contained in this rectangle, or false otherwise.</returns>
        public bool Contains(ushort x, ushort y) {
            Rectangle16 rectIn = this;
            rectIn.EnforceOrder();
            // Edges count as inside, so every corner of a rectangle is contained in it.
            return rectIn.X1 <= x && x <= rectIn.X2
                && rectIn.Y1 <= y && y <= rectIn.Y2;
        }//eo Contains method

        /// <summary>
        /// Returns a rectangle inside this one, making sure four steps are kept from
        /// each corresponding edge of this rectangle. If it can't be done an exception
        /// is thrown or the saturate is set true.
        /// </summary>
        /// <param name="step">Desired deviation, in pixels, from each one of the 4 sides of this rectangle.</param>
        /// <param name="saturate">Sets the result to be within the right range in case an exception was about to occur.</param>
        /// <returns>A rectangle inside this rectangle and within the desired steps.</returns>
        public Rectangle16 GetInside(ushort step, bool saturate) {
            return GetInside(step, step, step, step, saturate);
        }//eo GetInside method

        /// <summary>
        /// Returns a rectangle inside this one, but making sure an asymetric frame is used around this one.
        /// If it can't be done an exception is thrown or the saturate is set true.
        /// </summary>
        /// <param name="stepLeft">Desired deviation, in pixels, from the left side of this rectangle.</param>
        /// <param name="stepTop">Desired deviation, in pixels, from the top of this rectangle.</param>
        /// <param name="stepRight">Desired deviation, in pixels, from the right side of this rectangle.</param>
        /// <param name="stepBottom">Desired deviation, in pixels, from the bottom of this rectangle.</param>
        /// <param name="saturate">Sets the result to be within the right range in case an exception was about to occur.</param>
        /// <returns>A rectangle inside this rectangle and within the desired steps.</returns>
        public Rectangle16 GetInside(ushort stepLeft, ushort stepTop, ushort stepRight, ushort stepBottom, bool saturate) {
            Rectangle16 rectFrame = this;
            rectFrame.EnforceOrder();

            // The sum of the steps is done in int, so two large ushort steps cannot overflow.
            // Width here means X2 - X1. For example, X 10..20 with steps 3 and 4 becomes 13..16.
            // Steps totaling exactly the width collapse the rectangle to a single column.
            if (rectFrame.X2 - rectFrame.X1 >= stepLeft + stepRight) {
                rectFrame.X1 += stepLeft;
                rectFrame.X2 -= stepRight;
            } else if (saturate) {
                // When saturating, the axis collapses to its integer midpoint, for example 10..13
                // becomes 11..11. The two axes are handled separately, so only the axis that is
                // too small collapses.
                rectFrame.X1 = rectFrame.X2 = (ushort)((rectFrame.X2 + rectFrame.X1) >> 1);
            } else {
                // In the non-saturating case the X axis is checked before Y, so an exception on X
                // leaves Y unchecked. Nothing outside is changed, because the method works on a
                // copy.
                throw new ArgumentOutOfRangeException("The requested steps are too big.");
            }

            if (rectFrame.Y2 - rectFrame.Y1 >= stepTop + stepBottom) {
                rectFrame.Y1 += stepTop;
                rectFrame.Y2 -= stepBottom;
            } else if (saturate) {
                rectFrame.Y1 = rectFrame.Y2 = (ushort)((rectFrame.Y2 + rectFrame.Y1) >> 1);
            } else {
                throw new ArgumentOutOfRangeException("The requested steps are too big.");
            }

            return rectFrame;
        }//eo GetInside method

        /// <summary>
        /// Returns an array of rectangles inside the given rectangles of the source array
        /// one by one, making sure four steps are kept from each corresponding edge of this
        /// rectangle. If it can't be done an exception is thrown or the saturate is set true.
        /// </summary>
        /// <param name="array">Array of source rectangles.</param>
        /// <param name="step">Desired deviation, in pixels, from each one of the 4 sides of the source rectangles.</param>
        /// <param name="saturate">Sets the result to be within the right range in case an exception was about to occur.</param>
        /// <returns>A new array of brand new rectangles inside the source rectangles and within the desired steps.</returns>
        public static Rectangle16[] GetInside(Rectangle16[] array, ushort step, bool saturate) {
            return GetInside(array, step, step, step, step, saturate);
        }//eo GetInside method

        /// <summary>
        /// Returns an array of rectangles inside the given rectangles of the source array
        /// one by one, making sure four steps are kept from each corresponding edge of this
        /// rectangle. If it can't be done an exception is thrown or the saturate is set true.
        /// </summary>
        /// <param name="array">Array of source rectangles.</param>
        /// <param name="stepLeft">Desired deviation, in pixels, from the left side of the source rectangles.</param>
        /// <param name="stepTop">Desired deviation, in pixels, from the top of the source rectangles.</param>
        /// <param name="stepRight">Desired deviation, in pixels, from the right side of the source rectangles.</param>
        /// <param name="stepBottom">Desired deviation, in pixels, from the bottom of the source rectangles.</param>
        /// <param name="saturate">Sets the result to be within the right range in case an exception was about to occur.</param>
        /// <returns>A new array of brand new rectangles inside the source rectangles and within the desired steps.</returns>
        public static Rectangle16[] GetInside(
            Rectangle16[] array,
            ushort stepLeft,
            ushort stepTop,
            ushort stepRight,
            ushort stepBottom,
            bool saturate
        ) {
            int numElements = array.Length;
            // The source array is never modified. A null array throws on Length, and an empty
            // array gives an empty result.
            Rectangle16[] resn = new Rectangle16[numElements];

            for (int i = 0 ; i < numElements ; i++) {
                // If any element throws, the whole call fails and no partial array is returned.
                resn[i] = array[i].GetInside(stepLeft, stepTop, stepRight, stepBottom, saturate);
            }//eo loop for all elements

            return resn;
        }//eo GetInside method

        /// <summary>
        /// Returns a new rectangle around this one, but which contains
        /// this rectangle as center.
        /// </summary>
        /// <param name="step">The distance of the sides of this rectangle to each corresponding boundary.</param>
        /// <param name="imageSize">The boundaries for the resulting rectangle.</param>
        /// <param name="saturate">Sets the result to be within the right range in case an exception was about to occur.</param>
        /// <returns>A new rectangle inside the given imageSize.</returns>
        public Rectangle16 GetOutside(ushort step, Size16 imageSize, bool saturate) {
            return GetOutside(step, step, step, step, imageSize, saturate);
        }//eo GetOutside method

        /// <summary>
        /// Returns a new rectangle around this one, but which contains
        /// this rectangle as center.
        /// </summary>
        /// <param name="stepLeft">Desired deviation, in pixels, from the left side of this rectangle.</param>
        /// <param name="stepTop">Desired deviation, in pixels, from the top of this rectangle.</param>
        /// <param name="stepRight">Desired deviation, in pixels, from the right side of this rectangle.</param>
        /// <param name="stepBottom">Desired deviation, in pixels, from the bottom of this rectangle.</param>
        /// <param name="imageSize">The boundaries for the resulting rectangle.</param>
        /// <param name="saturate">Sets the result to be within the right range in case an exception was about to occur.</param>
        /// <returns>A new rectangle inside the given imageSize.</returns>
        public Rectangle16 GetOutside(ushort stepLeft, ushort stepTop, ushort stepRight, ushort stepBottom, Size16 imageSize, bool saturate) {
            Rectangle16 rectFrame = this;
            rectFrame.EnforceOrder();

            // Each side is checked on its own. A left step larger than X1 either clamps the edge
            // to 0 or throws, depending on saturate.
            if (rectFrame.X1 >= stepLeft) {
                rectFrame.X1 -= stepLeft;
            } else if (saturate) {
                rectFrame.X1 = 0;
            } else {
                throw new ArgumentOutOfRangeException("The requested steps are too big.");
            }

            // The test is done in int, so imageSize.W - stepRight may be negative, and then the
            // saturating branch is taken. For example, W 100, X2 95, step 5 gives 95 < 95, which
            // is false, so X2 becomes 99.
            if (rectFrame.X2 < imageSize.W - stepRight) {
                rectFrame.X2 += stepRight;
            } else if (saturate) {
                // This clamps to the last valid column. If imageSize.W is 0, the result wraps to
                // 65535.
                rectFrame.X2 = (ushort)(imageSize.W - 1);
            } else {
                throw new ArgumentOutOfRangeException("The requested steps are too big.");
            }

            if (rectFrame.Y1 >= stepTop) {
                rectFrame.Y1 -= stepTop;
            } else if (saturate) {
                rectFrame.Y1 = 0;
            } else {
                throw new ArgumentOutOfRangeException("The requested steps are too big.");
            }

            if (rectFrame.Y2 < imageSize.H - stepBottom) {
                rectFrame.Y2 += stepBottom;
            } else if (saturate) {
                // If imageSize.H is 0, this wraps to 65535 in the same way.
                rectFrame.Y2 = (ushort)(imageSize.H - 1);
            } else {
                throw new ArgumentOutOfRangeException("The requested steps are too big.");
            }

            return rectFrame;
        }//eo GetOutside method

        /// <summary>
        /// Returns an array of rectangles around the given rectangles of the source array
        /// one by one, making sure four steps are kept from each corresponding edge of this
        /// rectangle. If it can't be done an exception is thrown or the saturate is set true.
        /// </summary>
        /// <param name="array">Array of source rectangles.</param>
        /// <param name="step">Desired deviation, in pixels, from each one of the 4 sides of the source rectangles.</param>
        /// <param name="imageSize">The boundaries for the resulting rectangle.</param>
        /// <param name="saturate">Sets the result to be within the right range in case an exception was about to occur.</param>
        /// <returns>A new array of brand new rectangles around the source rectangles and within the desired steps.</returns>
        public static Rectangle16[] GetInside(Rectangle16[] array, ushort step, Size16 imageSize, bool saturate) {
            // Despite its name, this overload expands each rectangle by calling GetOutside.
            return GetOutside(array, step, step, step, step, imageSize, saturate);
        }//eo GetInside method

        /// <summary>
        /// Returns an array of rectangles around the given rectangles of the source array
        /// one by one, making sure four steps are kept from each corresponding edge of this
        /// rectangle. If it can't be done an exception is thrown or the saturate is set true.
        /// </summary>
        /// <param name="array">Array of source rectangles.</param>
        /// <param name="stepLeft">Desired deviation, in pixels, from the left side of the source rectangles.</param>
        /// <param name="stepTop">Desired deviation, in pixels, from the top of the source rectangles.</param>
        /// <param name="stepRight">Desired deviation, in pixels, from the right side of the source rectangles.</param>
        /// <param name="stepBottom">Desired deviation, in pixels, from the bottom of the source rectangles.</param>
        /// <param name="imageSize">The boundaries for the resulting rectangle.</param>
        /// <param name="saturate">Sets the result to be within the right range in case an exception was about to occur.</param>
        /// <returns>A new array of brand new rectangles around the source rectangles and within the desired steps.</returns>
        public static Rectangle16[] GetOutside(
            Rectangle16[] array,
            ushort stepLeft,
            ushort stepTop,
            ushort stepRight,
            ushort stepBottom,
            Size16 imageSize,
            bool saturate
        ) {
            int numElements = array.Length;
            Rectangle16[] resn = new Rectangle16[numElements];

            for (int i = 0 ; i < numElements ; i++) {
                // Each rectangle is expanded independently against the same image bounds.
                resn[i] = array[i].GetOutside(stepLeft, stepTop, stepRight, stepBottom, imageSize, saturate);
            }//eo loop for all elements

            return resn;
        }//eo GetOutside method

        /// <summary>
        /// Merges two rectangles generating what would be simply the
        /// imediate outer boundary if then were drawn on a plain plane.
        /// </summary>
        /// <param name="rect1">First rectangle.</param>
        /// <param name="rect2">Second rectangle.</param>
        /// <returns>Immediate outer bounds of both rectangles.</returns>
        public static Rectangle16 MergeWith(Rectangle16 rect1, Rectangle16 rect2) {
            // Both inputs are ordered first, so min and max per axis give the bounding box
            // whatever corner order was used.
            rect1.EnforceOrder();
            rect2.EnforceOrder();
            return new Rectangle16() {
                X1 = rect1.X1 <= rect2.X1 ? rect1.X1 : rect2.X1,
                Y1 = rect1.Y1 <= rect2.Y1 ? rect1.Y1 : rect2.Y1,
                X2 = rect1.X2 >= rect2.X2 ? rect1.X2 : rect2.X2,
                Y2 = rect1.Y2 >= rect2.Y2 ? rect1.Y2 : rect2.Y2
            };
        }//eo MergeWith method

        #region  ----------- Overrides of Object type
        /// <summary>
        /// Overrides equal operator.
        /// </summary>
        /// <param name="obj">The potential Rectangle16 object.</param>
        /// <returns>True if both object are equal, or false otherwise.</returns>
        public override bool Equals(object obj) {
            return (obj is Rectangle16) ? (CompareTo((Rectangle16)obj) == 0) : false;
        }//eo Equals method

        /// <summary>
        /// Overrides GetHashCode.
        /// </summary>
        /// <returns>Returns the HashCode.</returns>
        public override int GetHashCode() {
            // XOR of the four fields means permuted coordinates collide in the hash. Equal
            // rectangles still always hash equal.
            return this.X1.GetHashCode() ^ this.Y1.GetHashCode()
                ^ this.X2.GetHashCode() ^ this.Y2.GetHashCode();
        }

        /// <summary>
        /// Overrides the default ToString to return a friendly result.
        /// </summary>
        /// <returns>The friendly result</returns>
        public override string ToString() {
            return String.Format("({0}, {1}), ({2}, {3})", X1, Y1, X2, Y2);
        }
        #endregion

        #region  ----------- IComparable
        /// <summary>
        /// Supports sorted collections.
        /// </summary>
        /// <param name="data">Object to compare to this one.</param>
        /// <returns>0 if 'data' is the same as 'this', or -1 if 'data' is null.</returns>
        public Int32 CompareTo(Object data) {
            if (data != null) {
                // Casting a non-Rectangle16 object throws InvalidCastException. A null argument
                // sorts first, returning -1.
                return CompareTo((Rectangle16)data);
            }
            return -1;
        }//eo CompareTo method

        /// <summary>
        /// Supports sorted collections.
        /// </summary>
        /// <param name="data">Rect to compare to this one.</param>
        /// <returns>0 if 'data' is the same as 'this'.</returns>
        public Int32 CompareTo(Rectangle16 data) {
            Int32 result = -1;

            // The order is Y1, then X1, then Y2, then X2, giving row-major order by top-left
            // corner. Ushort differences widen to int and cannot overflow. Equality compares the
            // raw fields, so an unordered rectangle differs from its ordered form.
            if ((result = Y1 - data.Y1) != 0
                || (result = X1 - data.X1) != 0
                || (result = Y2 - data.Y2) != 0
                || (result = X2 - data.X2) != 0) {
                    return result;
                }//eo comparison between 'this' and 'data'

            return 0;
        }//eo CompareTo method
        #endregion

        #region  ----------- IEquatable
        /// <summary>
        /// Implements the IEquatable interface.
        /// </summary>
        /// <param name="data">Object to compare to this one.</param>
        /// <returns>True if both object are equal, or false otherwise.</returns>
        public bool Equals(Rectangle16 data) {
            return CompareTo(data) == 0;
        }//eo Equals method
        #endregion

        #region  ----------- Operators
        /// <summary>
        /// Op equal (==)
        /// </summary>
        /// <param name="a">Object A</param>
        /// <param name="b">Object B</param>
        /// <returns>True if both object are equal, or false otherwise.</returns>
        public static bool operator ==(Rectangle16 a, Rectangle16 b) {
            return a.Equals(b);
        }//eo == operator

        /// <summary>
        /// Op not equal (!=)
        /// </summary>
        /// <param name="a">Object A</param>
        /// <param name="b">Object B</param>
        /// <returns>True if both object are not equal, or false otherwise.</returns>
        public static bool operator !=(Rectangle16 a, Rectangle16 b) {
            return !(a.Equals(b));
        }//eo != operator
        #endregion
    }//eo Rectangle16 struct
}//eo SolriDor.Filters namespace
