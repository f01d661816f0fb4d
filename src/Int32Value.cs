public partial class ValueSerializer
{
    public sealed partial class Int32Value : Accessor
    {
        /// <summary>
        /// Holds the wrapped 32-bit value, which every read below starts from. Assign replaces it
        /// in place.
        /// </summary>
        private int Signed32;

        /// <summary>
        /// Creates a wrapper around the given 32-bit integer.
        /// </summary>
        public Int32Value(int value)
        {
            // The value is stored as given, and each operator below builds a new Int32Value for
            // its result instead of changing an operand.
            Signed32 = value;
        }

        /// <summary>
        /// Conversion operator, uint32.  Returns the value reinterpreted
        /// as an unsigned 32-bit integer.
        /// </summary>
        public override uint ToUInt32()
        {
            // The bits are kept as they are, so -1 becomes 4294967295. Remainder, Divide and
            // Multiply use this method to read their operands as unsigned.
            return unchecked((uint)Signed32);
        }

        /// <summary>
        /// Remainder operator.  Divides the value of a wrapper instance by
        /// that of another wrapper instance and wraps the remainder in a
        /// new wrapper.
        /// </summary>
        public static StackValue Remainder(StackValue left, StackValue right, bool isUnsigned)
        {
            // The two paths differ for negative operands: -7 and 2 give 1 unsigned (4294967289 %
            // 2) but -1 signed, because a signed remainder takes the sign of the dividend. A zero
            // divisor throws DivideByZeroException on either path.
            if (isUnsigned)
            {
                uint dividend = left.ToUInt32();
                uint divisor = right.ToUInt32();
                return new Int32Value(unchecked((int)(dividend % divisor)));
            }

            int signedDividend = left.ToInt32();
            int signedDivisor = right.ToInt32();
            return new Int32Value(signedDividend % signedDivisor);
        }

        /// <summary>
        /// Division operator.  Divides the value of a wrapper instance by
        /// that of another wrapper instance and wraps the result in a new
        /// wrapper.
        /// </summary>
        public static StackValue Divide(StackValue left, StackValue right, bool isUnsigned)
        {
            // Signed division truncates toward zero, so -7 / 2 is -3. Unsigned division reads -7
            // as 4294967289 and gives 2147483644, which is stored back as int bits. A zero divisor
            // throws DivideByZeroException.
            if (isUnsigned)
            {
                uint dividend = left.ToUInt32();
                uint divisor = right.ToUInt32();
                return new Int32Value(unchecked((int)(dividend / divisor)));
            }

            int signedDividend = left.ToInt32();
            int signedDivisor = right.ToInt32();
            return new Int32Value(signedDividend / signedDivisor);
        }

        /// <summary>
        /// Multiplication operator.  Multiplies the values of two wrapper
        /// instances, optionally checking for overflow, and wraps the
        /// result in a new wrapper instance.
        /// </summary>
        public static StackValue Multiply(StackValue left, StackValue right, bool checkOverflow, bool isUnsigned)
        {
            if (isUnsigned)
            {
                uint first = left.ToUInt32();
                uint second = right.ToUInt32();
                // With checkOverflow set, 65536 * 65536 throws OverflowException; without it the
                // product wraps to 0.
                uint product = checkOverflow ? checked(first * second) : unchecked(first * second);
                return new Int32Value(unchecked((int)product));
            }

            int signedFirst = left.ToInt32();
            int signedSecond = right.ToInt32();
            // The signed check fails whenever the true product leaves the int range, for example
            // 65536 * 32768 = 2147483648.
            int signedProduct = checkOverflow ? checked(signedFirst * signedSecond) : unchecked(signedFirst * signedSecond);
            return new Int32Value(signedProduct);
        }

        /// <summary>
        /// Conversion operator, int32.  Returns the value.
        /// </summary>
        public override int ToInt32()
        {
            return Signed32;
        }

        /// <summary>
        /// Conversion operator, int64.  Returns the value sign-extended to
        /// 64 bits.
        /// </summary>
        public override long ToInt64()
        {
            return Signed32;
        }

        /// <summary>
        /// Type-code property.  Returns the type code of the value.
        /// </summary>
        public override System.TypeCode GetTypeCode()
        {
            return System.TypeCode.Int32;
        }

        /// <summary>
        /// Conversion operator, object.  Returns the value boxed as an int.
        /// </summary>
        public override object GetValue()
        {
            return Signed32;
        }

        /// <summary>
        /// Copy accessor.  Returns a new wrapper holding the same value.
        /// </summary>
        public override StackValue Copy()
        {
            return new Int32Value(Signed32);
        }

        /// <summary>
        /// Assignment.  Stores the given object converted to an int32.
        /// </summary>
        public override void Assign(object value)
        {
            // Convert.ToInt32 throws OverflowException for values outside the int range.
            Signed32 = System.Convert.ToInt32(value);
        }
    }
}
