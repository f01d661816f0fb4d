public partial class ValueSerializer
{
    public sealed partial class Int64Value : Accessor
    {
        /// <summary>
        /// Holds the wrapped 64-bit value, and every conversion below reads it. Assign replaces it
        /// in place, so two wrappers that must stay independent need Copy.
        /// </summary>
        private long Signed64;

        /// <summary>
        /// Creates a wrapper around the given 64-bit integer.
        /// </summary>
        public Int64Value(long value)
        {
            Signed64 = value;
        }

        /// <summary>
        /// Address-of operator.  Returns the value as a void pointer.
        /// </summary>
        public override unsafe void* ToPointer()
        {
            // Going through ToIntPtr first cuts the value to 32 bits in a 32-bit process, so there
            // the pointer comes from the low half of the value.
            return ToIntPtr().ToPointer();
        }

        /// <summary>
        /// Remainder operator.  Divides the value of a wrapper instance by
        /// that of another wrapper instance and wraps the remainder in a
        /// new wrapper.
        /// </summary>
        public static StackValue Remainder(StackValue left, StackValue right, bool isUnsigned)
        {
            // This works like the 32-bit remainder: unsigned reads both operands as ulong, so -7 %
            // 2 gives 1 instead of the signed -1, and a zero divisor throws DivideByZeroException.
            if (isUnsigned)
            {
                ulong dividend = left.ToUInt64();
                ulong divisor = right.ToUInt64();
                return new Int64Value(unchecked((long)(dividend % divisor)));
            }

            long signedDividend = left.ToInt64();
            long signedDivisor = right.ToInt64();
            return new Int64Value(signedDividend % signedDivisor);
        }

        /// <summary>
        /// Property accessor.  Returns an unsigned wrapper instance holding
        /// the same bits.
        /// </summary>
        public override StackValue ToUnsigned()
        {
            // The bits are reinterpreted with no range check, so -1 becomes 18446744073709551615.
            return new UInt64Value(unchecked((ulong)Signed64));
        }

        /// <summary>
        /// Conversion operator, single.  Returns the value converted to a
        /// single floating point value.
        /// </summary>
        public override float ToSingle()
        {
            // Converting long to float rounds to a 24-bit significand, so 16777217 comes back as
            // 16777216.
            return Signed64;
        }

        /// <summary>
        /// Comparison operator.  Returns a wrapper holding the code for
        /// equal, less than or greater than.
        /// </summary>
        public static StackValue CompareTo(StackValue left, StackValue right, bool isUnsigned)
        {
            int result;

            // Equality is tested first, so the <= branch only sees a left operand that is strictly
            // smaller. The same bits can land in different branches: -1 against 1 takes the
            // greater branch when unsigned, since -1 reads as 18446744073709551615, but the less
            // branch when signed. The code is always wrapped as an Int32Value.
            if (isUnsigned)
            {
                ulong first = left.ToUInt64();
                ulong second = right.ToUInt64();

                if (first == second)
                {
                    result = 64;
                }
                else if (first <= second)
                {
                    result = 2;
                }
                else
                {
                    result = 1;
                }
            }
            else
            {
                long signedFirst = left.ToInt64();
                long signedSecond = right.ToInt64();

                if (signedFirst == signedSecond)
                {
                    result = 64;
                }
                else if (signedFirst <= signedSecond)
                {
                    result = 2;
                }
                else
                {
                    result = 1;
                }
            }

            return new Int32Value(result);
        }

        /// <summary>
        /// Conversion operator, int16.  Returns the value truncated to a
        /// short signed integer.
        /// </summary>
        public override short ToInt16()
        {
            // Only the low 16 bits are kept, so 65537 becomes 1 and 40000 becomes -25536.
            return unchecked((short)Signed64);
        }

        /// <summary>
        /// Bitwise-or operator.  Returns bitwise a OR b.
        /// </summary>
        public static StackValue BitwiseOr(StackValue left, StackValue right)
        {
            // OR, AND and XOR produce the same bits whether the operands are read as signed or
            // unsigned. That is why these methods take no isUnsigned flag and always read through
            // ToInt64.
            long first = left.ToInt64();
            long second = right.ToInt64();
            return new Int64Value(first | second);
        }

        /// <summary>
        /// Boolean conversion.  Returns true if the value is non-zero.
        /// </summary>
        public override bool ToBoolean()
        {
            return Signed64 != 0;
        }

        /// <summary>
        /// Conversion operator, int64.  Returns the value.
        /// </summary>
        public override long ToInt64()
        {
            return Signed64;
        }

        /// <summary>
        /// Conversion operator, char.  Returns the value truncated to a
        /// character.
        /// </summary>
        public override char ToChar()
        {
            // The low 16 bits are kept as a UTF-16 code unit, so 65601 becomes 'A' (65601 - 65536
            // = 65).
            return unchecked((char)Signed64);
        }

        /// <summary>
        /// Right-shift operator.  Shifts the first wrapper instance right by
        /// the count in the second one, logically when unsigned, and wraps
        /// the result in a new wrapper instance.
        /// </summary>
        public static StackValue ShiftRight(StackValue left, StackValue right, bool isUnsigned)
        {
            if (isUnsigned)
            {
                ulong value = left.ToUInt64();
                // Masking with 63 keeps the count in 0..63, so a count of 65 shifts by 1. An
                // unsigned shift fills with zeros: -8 read as ulong and shifted by 1 gives
                // 9223372036854775804.
                int count = right.ToInt32() & 63;
                return new Int64Value(unchecked((long)(value >> count)));
            }

            long signedValue = left.ToInt64();
            int signedCount = right.ToInt32() & 63;
            // A signed shift copies the sign bit in, so -8 >> 1 is -4.
            return new Int64Value(signedValue >> signedCount);
        }

        /// <summary>
        /// Copy accessor.  Returns a new wrapper holding the same value.
        /// </summary>
        public override StackValue Copy()
        {
            // A separate instance is needed because Assign changes Signed64 in place; if two
            // holders shared one wrapper, a later Assign would change both.
            return new Int64Value(Signed64);
        }

        /// <summary>
        /// Conversion operator, native-size unsigned integer.  Returns the
        /// value as a native-size unsigned integer, truncated to 32 bits on
        /// 32-bit processes.
        /// </summary>
        public override nuint ToUIntPtr()
        {
            // In a 32-bit process new UIntPtr(ulong) throws OverflowException for values wider
            // than 32 bits. So the value is first cut to its low 32 bits and zero-extended: -1
            // becomes 4294967295 instead of throwing. In a 64-bit process -1 becomes
            // 18446744073709551615.
            long value = System.UIntPtr.Size != 4 ? Signed64 : unchecked((uint)Signed64);
            return new System.UIntPtr(unchecked((ulong)value));
        }

        /// <summary>
        /// Bitwise-and operator.  Returns bitwise a AND b.
        /// </summary>
        public static StackValue BitwiseAnd(StackValue left, StackValue right)
        {
            long first = left.ToInt64();
            long second = right.ToInt64();
            return new Int64Value(first & second);
        }

        /// <summary>
        /// Conversion operator, uint16.  Returns the value truncated to a
        /// short unsigned integer.
        /// </summary>
        public override ushort ToUInt16()
        {
            // Only the low 16 bits are kept, so 65537 becomes 1 and -1 becomes 65535.
            return unchecked((ushort)Signed64);
        }

        /// <summary>
        /// Conversion operator, double.  Returns the value converted to a
        /// double floating point value.
        /// </summary>
        public override double ToDouble()
        {
            // A double holds integers exactly only up to 2^53 in magnitude; larger values are
            // rounded.
            return Signed64;
        }

        /// <summary>
        /// Left-shift operator.  Shifts the first wrapper instance left by
        /// the count in the second one and wraps the result in a new
        /// wrapper instance.
        /// </summary>
        public static StackValue ShiftLeft(StackValue left, StackValue right)
        {
            long value = left.ToInt64();
            // A left shift gives the same bits for signed and unsigned operands, so there is no
            // isUnsigned flag. The count is masked to 0..63 as in ShiftRight, and bits pushed past
            // bit 63 are lost: 1 << 63 is long.MinValue.
            int count = right.ToInt32() & 63;
            return new Int64Value(value << count);
        }

        /// <summary>
        /// Division operator.  Divides the value of a wrapper instance by
        /// that of another wrapper instance and wraps the result in a new
        /// wrapper.
        /// </summary>
        public static StackValue Divide(StackValue left, StackValue right, bool isUnsigned)
        {
            // Unsigned division reads -7 as 18446744073709551609, so -7 / 2 gives
            // 9223372036854775804. Signed division truncates toward zero, giving -3. A zero
            // divisor throws DivideByZeroException.
            if (isUnsigned)
            {
                ulong dividend = left.ToUInt64();
                ulong divisor = right.ToUInt64();
                return new Int64Value(unchecked((long)(dividend / divisor)));
            }

            long signedDividend = left.ToInt64();
            long signedDivisor = right.ToInt64();
            return new Int64Value(signedDividend / signedDivisor);
        }

        /// <summary>
        /// Conversion operator, object.  Returns the value boxed.
        /// </summary>
        public override object GetValue()
        {
            // The value is boxed as a long whatever type the caller expects, which matches what
            // GetTypeCode reports.
            return Signed64;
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
                ulong first = left.ToUInt64();
                ulong second = right.ToUInt64();
                // A checked ulong multiply throws OverflowException once the product passes
                // 18446744073709551615, for example 4294967296 * 4294967296. The unchecked
                // multiply keeps only the low 64 bits, which here are 0.
                ulong product = checkOverflow ? checked(first * second) : unchecked(first * second);
                return new Int64Value(unchecked((long)product));
            }

            long signedFirst = left.ToInt64();
            long signedSecond = right.ToInt64();
            // With the check on, long.MaxValue * 2 throws OverflowException; without it the result
            // wraps to -2.
            long signedProduct = checkOverflow ? checked(signedFirst * signedSecond) : unchecked(signedFirst * signedSecond);
            return new Int64Value(signedProduct);
        }

        /// <summary>
        /// Type-code property.  Returns the type code of the value.
        /// </summary>
        public override System.TypeCode GetTypeCode()
        {
            return System.TypeCode.Int64;
        }

        /// <summary>
        /// Bitwise-xor operator.  Returns bitwise a XOR b.
        /// </summary>
        public static StackValue ExclusiveOr(StackValue left, StackValue right)
        {
            long first = left.ToInt64();
            long second = right.ToInt64();
            return new Int64Value(first ^ second);
        }

        /// <summary>
        /// Conversion operator, uint32.  Returns the value truncated to an
        /// unsigned integer.
        /// </summary>
        public override uint ToUInt32()
        {
            return unchecked((uint)Signed64);
        }

        /// <summary>
        /// Negation operator.  Returns the arithmetic negation of a.
        /// </summary>
        public static StackValue Negate(StackValue operand)
        {
            long value = operand.ToInt64();
            // Because this is unchecked, negating long.MinValue returns long.MinValue again
            // instead of throwing.
            return new Int64Value(unchecked(-value));
        }

        /// <summary>
        /// Addition operator.  Adds the values of two wrapper instances,
        /// optionally checking for overflow, and wraps the result in a new
        /// wrapper instance.
        /// </summary>
        public static StackValue Add(StackValue left, StackValue right, bool checkOverflow, bool isUnsigned)
        {
            if (isUnsigned)
            {
                ulong first = left.ToUInt64();
                ulong second = right.ToUInt64();
                // With checkOverflow set, 18446744073709551615 + 1 throws OverflowException;
                // otherwise the sum wraps to 0.
                ulong sum = checkOverflow ? checked(first + second) : unchecked(first + second);
                return new Int64Value(unchecked((long)sum));
            }

            long signedFirst = left.ToInt64();
            long signedSecond = right.ToInt64();
            // Without the check, long.MaxValue + 1 wraps to long.MinValue.
            long signedSum = checkOverflow ? checked(signedFirst + signedSecond) : unchecked(signedFirst + signedSecond);
            return new Int64Value(signedSum);
        }

        /// <summary>
        /// Conversion operator, int8.  Returns the value truncated to a
        /// signed byte.
        /// </summary>
        public override sbyte ToSByte()
        {
            // Only the low 8 bits are kept, so 200 becomes -56.
            return unchecked((sbyte)Signed64);
        }

        /// <summary>
        /// Ones-complement operator.  Returns bitwise NOT a.
        /// </summary>
        public static StackValue OnesComplement(StackValue operand)
        {
            long value = operand.ToInt64();
            // Every bit is flipped, so 0 becomes -1 and 5 becomes -6.
            return new Int64Value(~value);
        }

        /// <summary>
        /// Assignment.  Stores the given object converted to an int64.
        /// </summary>
        public override void Assign(object value)
        {
            // Convert.ToInt64 parses strings and returns 0 for null. It rounds doubles to the
            // nearest even integer, so 2.5 becomes 2. It throws OverflowException for out-of-range
            // values and InvalidCastException for types it cannot convert.
            Signed64 = System.Convert.ToInt64(value);
        }

        /// <summary>
        /// Conversion operator, uint8.  Returns the value truncated to a
        /// byte.
        /// </summary>
        public override byte ToByte()
        {
            // Only the low 8 bits are kept, so 257 becomes 1.
            return unchecked((byte)Signed64);
        }

        /// <summary>
        /// Conversion operator, int32.  Returns the value truncated to a
        /// signed integer.
        /// </summary>
        public override int ToInt32()
        {
            // Only the low 32 bits are kept, so 4294967301 (2^32 + 5) becomes 5.
            return unchecked((int)Signed64);
        }

        /// <summary>
        /// Conversion operator, native-size integer.  Returns the value as a
        /// native-size integer, truncated to 32 bits on 32-bit processes.
        /// </summary>
        public override nint ToIntPtr()
        {
            // In a 32-bit process new IntPtr(long) throws OverflowException outside the int range.
            // So the value is first truncated to int and sign-extended back: 4294967301 becomes 5
            // and -1 stays -1.
            long value = System.IntPtr.Size != 4 ? Signed64 : unchecked((int)Signed64);
            return new System.IntPtr(value);
        }

        /// <summary>
        /// Subtraction operator.  Subtracts the value of the second wrapper
        /// instance from the first, optionally checking for overflow, and
        /// wraps the result in a new wrapper instance.
        /// </summary>
        public static StackValue Subtract(StackValue left, StackValue right, bool checkOverflow, bool isUnsigned)
        {
            if (isUnsigned)
            {
                ulong first = left.ToUInt64();
                ulong second = right.ToUInt64();
                // With checkOverflow set, 1 - 2 throws OverflowException; without it the result
                // wraps to 18446744073709551615, stored as -1.
                ulong difference = checkOverflow ? checked(first - second) : unchecked(first - second);
                return new Int64Value(unchecked((long)difference));
            }

            long signedFirst = left.ToInt64();
            long signedSecond = right.ToInt64();
            // With the check on, long.MinValue - 1 throws OverflowException.
            long signedDifference = checkOverflow ? checked(signedFirst - signedSecond) : unchecked(signedFirst - signedSecond);
            return new Int64Value(signedDifference);
        }

        /// <summary>
        /// Type conversion.  Returns the value converted to the requested
        /// integral, pointer-size or double type, treating the value as
        /// unsigned when asked and checking for overflow where the target
        /// cannot hold it.
        /// </summary>
        public override object ChangeType(System.Type type, bool isUnsigned)
        {
            // IntPtr and UIntPtr report TypeCode.Object, so they must be matched by type before
            // the switch. Because checked covers the whole expression, the inner cast to ulong is
            // checked too. With isUnsigned set, a negative value therefore throws
            // OverflowException, while a non-negative one always fits in a long.
            if (type == typeof(nint))
            {
                long pointerValue = isUnsigned ? checked((long)(ulong)Signed64) : Signed64;
                return new System.IntPtr(pointerValue);
            }

            if (type == typeof(nuint))
            {
                // Here isUnsigned reinterprets the bits, so -1 gives 18446744073709551615, and the
                // signed path throws for negative values. The UIntPtr constructor can still throw
                // in a 32-bit process for values wider than 32 bits.
                ulong unsignedPointerValue = isUnsigned ? unchecked((ulong)Signed64) : checked((ulong)Signed64);
                return new System.UIntPtr(unsignedPointerValue);
            }

            // In each unsigned case the inner (ulong) cast, or (uint) for UInt16, is also checked,
            // so a negative value throws before narrowing. The narrowing then throws when the
            // value exceeds the target: 300 to Byte throws, 200 to Byte succeeds.
            switch (System.Type.GetTypeCode(type))
            {
                case System.TypeCode.SByte:
                    // On the signed path -1 converts to SByte as -1, while -1 to Byte throws
                    // OverflowException.
                    return isUnsigned ? checked((sbyte)(ulong)Signed64) : checked((sbyte)Signed64);
                case System.TypeCode.Byte:
                    return isUnsigned ? checked((byte)(ulong)Signed64) : checked((byte)Signed64);
                case System.TypeCode.Int16:
                    return isUnsigned ? checked((short)(ulong)Signed64) : checked((short)Signed64);
                case System.TypeCode.UInt16:
                    return isUnsigned ? checked((ushort)(uint)Signed64) : checked((ushort)Signed64);
                case System.TypeCode.Int32:
                    return isUnsigned ? checked((int)(ulong)Signed64) : checked((int)Signed64);
                case System.TypeCode.UInt32:
                    return isUnsigned ? checked((uint)(ulong)Signed64) : checked((uint)Signed64);
                case System.TypeCode.Int64:
                    return isUnsigned ? checked((long)(ulong)Signed64) : Signed64;
                case System.TypeCode.UInt64:
                    // With isUnsigned set this case is an unchecked reinterpretation, so -1 gives
                    // 18446744073709551615; the signed path throws for -1.
                    return isUnsigned ? unchecked((ulong)Signed64) : checked((ulong)Signed64);
                case System.TypeCode.Double:
                    // On the unsigned path -1 becomes about 1.8446744073709552E19.
                    return isUnsigned ? (double)unchecked((ulong)Signed64) : Signed64;
                default:
                    // Every other type code, such as Single, Decimal, Boolean, Char or String, is
                    // rejected with ArgumentException.
                    throw new System.ArgumentException();
            }
        }
    }
}
