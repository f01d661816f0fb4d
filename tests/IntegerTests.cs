/*
 * Checks the Int32Value and Int64Value operators by reading the boxed value of each result. In the
 * four-argument operators, the third flag turns on overflow checking and the fourth reads the
 * operands as unsigned. Divide, Remainder, ShiftRight and CompareTo take only the unsigned flag.
 * The small helpers wrap literals, so each assertion shows the operator, its operands and its
 * flags. The last tests cover narrowing reads, the independence of Copy and Assign, and the range
 * checks in ChangeType.
 */
using System;
using Xunit;
using static ValueSerializer;

public class IntegerTests
{
    private static object Value(StackValue value) => value.GetValue();

    private static Int32Value I32(int value) => new Int32Value(value);

    private static Int64Value I64(long value) => new Int64Value(value);

    [Fact]
    public void Int32OperatorsOnSignedAndUnsignedPaths()
    {
        Assert.Equal(-1, Value(Int32Value.Remainder(I32(-7), I32(2), false)));
        // The unsigned path reads -7 as 4294967289, which is odd, so the remainder is 1. The
        // signed path keeps the dividend's sign and gives -1.
        Assert.Equal(1, Value(Int32Value.Remainder(I32(-7), I32(2), true)));
        Assert.Equal(-3, Value(Int32Value.Divide(I32(-7), I32(2), false)));
        // On the unsigned path, 4294967289 / 2 truncates to 2147483644.
        Assert.Equal(2147483644, Value(Int32Value.Divide(I32(-7), I32(2), true)));
        // 65536 × 32768 is 2^31, one past int.MaxValue, so unchecked it wraps to int.MinValue.
        // With checking on, the next test expects the same product to throw.
        Assert.Equal(int.MinValue, Value(Int32Value.Multiply(I32(65536), I32(32768), false, false)));
        // 65536 × 65536 is 2^32, which wraps to 0 when unsigned and unchecked.
        Assert.Equal(0, Value(Int32Value.Multiply(I32(65536), I32(65536), false, true)));
        Assert.Equal(-6, Value(Int32Value.Multiply(I32(-2), I32(3), true, false)));
    }

    [Fact]
    public void Int32OperatorsRefuseOverflowAndZeroDivisor()
    {
        Assert.Throws<OverflowException>(() => Int32Value.Multiply(I32(65536), I32(32768), true, false));
        Assert.Throws<OverflowException>(() => Int32Value.Multiply(I32(65536), I32(65536), true, true));
        // A zero divisor throws DivideByZeroException whichever way the unsigned flag is set.
        foreach (bool isUnsigned in new[] { false, true })
        {
            Assert.Throws<DivideByZeroException>(() => Int32Value.Divide(I32(1), I32(0), isUnsigned));
            Assert.Throws<DivideByZeroException>(() => Int32Value.Remainder(I32(1), I32(0), isUnsigned));
        }
    }

    [Fact]
    public void Int64ArithmeticOnBothPaths()
    {
        Assert.Equal(long.MinValue, Value(Int64Value.Add(I64(long.MaxValue), I64(1), false, false)));
        Assert.Equal(0L, Value(Int64Value.Add(I64(-1), I64(1), false, true)));
        Assert.Equal(-1L, Value(Int64Value.Subtract(I64(1), I64(2), false, true)));
        Assert.Equal(-3L, Value(Int64Value.Subtract(I64(-2), I64(1), true, false)));
        Assert.Equal(-2L, Value(Int64Value.Multiply(I64(long.MaxValue), I64(2), false, false)));
        // 2^32 × 2^32 is 2^64, which wraps to 0 in 64 unsigned bits.
        Assert.Equal(0L, Value(Int64Value.Multiply(I64(4294967296), I64(4294967296), false, true)));
        Assert.Equal(-3L, Value(Int64Value.Divide(I64(-7), I64(2), false)));
        // -7 read unsigned is 2^64 - 7 = 18446744073709551609, and halving it truncates to
        // 9223372036854775804.
        Assert.Equal(9223372036854775804L, Value(Int64Value.Divide(I64(-7), I64(2), true)));
        Assert.Equal(-1L, Value(Int64Value.Remainder(I64(-7), I64(2), false)));
        Assert.Equal(1L, Value(Int64Value.Remainder(I64(-7), I64(2), true)));
        Assert.Equal(-5L, Value(Int64Value.Negate(I64(5))));
        // long.MinValue has no positive counterpart, so negating it wraps back to itself without
        // an exception.
        Assert.Equal(long.MinValue, Value(Int64Value.Negate(I64(long.MinValue))));
    }

    [Fact]
    public void Int64ArithmeticRefusesOverflowAndZeroDivisor()
    {
        Assert.Throws<OverflowException>(() => Int64Value.Add(I64(long.MaxValue), I64(1), true, false));
        Assert.Throws<OverflowException>(() => Int64Value.Add(I64(-1), I64(1), true, true));
        Assert.Throws<OverflowException>(() => Int64Value.Subtract(I64(long.MinValue), I64(1), true, false));
        Assert.Throws<OverflowException>(() => Int64Value.Subtract(I64(1), I64(2), true, true));
        Assert.Throws<OverflowException>(() => Int64Value.Multiply(I64(long.MaxValue), I64(2), true, false));
        Assert.Throws<OverflowException>(() => Int64Value.Multiply(I64(4294967296), I64(4294967296), true, true));
        foreach (bool isUnsigned in new[] { false, true })
        {
            Assert.Throws<DivideByZeroException>(() => Int64Value.Divide(I64(1), I64(0), isUnsigned));
            Assert.Throws<DivideByZeroException>(() => Int64Value.Remainder(I64(1), I64(0), isUnsigned));
        }
    }

    [Fact]
    public void Int64BitsAndShifts()
    {
        Assert.Equal(0b1110L, Value(Int64Value.BitwiseOr(I64(0b1100), I64(0b0110))));
        Assert.Equal(0b0100L, Value(Int64Value.BitwiseAnd(I64(0b1100), I64(0b0110))));
        Assert.Equal(0b1010L, Value(Int64Value.ExclusiveOr(I64(0b1100), I64(0b0110))));
        Assert.Equal(-6L, Value(Int64Value.OnesComplement(I64(5))));
        // The shift count keeps only its low six bits, so 63 puts the 1 in the sign bit and 65
        // acts as 1.
        Assert.Equal(long.MinValue, Value(Int64Value.ShiftLeft(I64(1), I64(63))));
        Assert.Equal(2L, Value(Int64Value.ShiftLeft(I64(1), I64(65))));
        Assert.Equal(-4L, Value(Int64Value.ShiftRight(I64(-8), I64(1), false)));
        // The unsigned shift fills with a zero: (2^64 - 8) / 2 = 9223372036854775804. The signed
        // shift keeps the sign and gives -4.
        Assert.Equal(9223372036854775804L, Value(Int64Value.ShiftRight(I64(-8), I64(1), true)));
        Assert.Equal(-4L, Value(Int64Value.ShiftRight(I64(-8), I64(65), false)));
    }

    [Fact]
    public void Int64CompareToGivesEqualLessAndGreaterOnBothPaths()
    {
        // Results are 64 for equal, 2 for less and 1 for greater.
        Assert.Equal(64, Value(Int64Value.CompareTo(I64(3), I64(3), false)));
        Assert.Equal(2, Value(Int64Value.CompareTo(I64(-1), I64(1), false)));
        Assert.Equal(1, Value(Int64Value.CompareTo(I64(2), I64(-7), false)));
        Assert.Equal(64, Value(Int64Value.CompareTo(I64(-1), I64(-1), true)));
        // Read unsigned, -1 is the largest value, so 1 compares as less (2) and -1 as greater (1).
        Assert.Equal(2, Value(Int64Value.CompareTo(I64(1), I64(-1), true)));
        Assert.Equal(1, Value(Int64Value.CompareTo(I64(-1), I64(1), true)));
    }

    [Fact]
    public void Int64ReadsTruncateAndStateStaysApart()
    {
        // 4294967301 is 2^32 + 5, so its low 32 bits and its low 8 bits are both 5.
        StackValue value = I64(4294967301);
        Assert.Equal(5, value.ToInt32());
        Assert.Equal(5, value.ToByte());
        // 65601 is 65536 + 65, so its low 16 bits are 65, 'A'. 40000 - 65536 gives -25536 as a
        // short.
        Assert.Equal('A', I64(65601).ToChar());
        Assert.Equal(-25536, I64(40000).ToInt16());
        StackValue minusOne = I64(-1);
        Assert.Equal(ulong.MaxValue, minusOne.ToUInt64());
        // ToUnsigned returns a new UInt64Value with the same bits, and minusOne still holds -1.
        Assert.Equal(ulong.MaxValue, Assert.IsType<UInt64Value>(minusOne.ToUnsigned()).GetValue());
        Assert.Equal(-1L, minusOne.GetValue());

        // Assigning to the copy leaves the original alone. A string is parsed into the number.
        // Assigns that throw keep the last good value, 42.
        StackValue copy = minusOne.Copy();
        copy.Assign("42");
        Assert.Equal(42L, copy.GetValue());
        Assert.Equal(-1L, minusOne.GetValue());
        Assert.Throws<OverflowException>(() => copy.Assign(ulong.MaxValue));
        Assert.Throws<InvalidCastException>(() => copy.Assign(new object()));
        Assert.Equal(42L, copy.GetValue());
    }

    [Fact]
    public void Int64ChangeTypeChecksEachTargetRange()
    {
        // Each Fits value lies in the target's range, and each TooBig value is one past the
        // target's maximum.
        var cases = new (Type Target, long Fits, object Expected, long TooBig)[]
        {
            (typeof(sbyte), -1, (sbyte)-1, 128),
            (typeof(byte), 200, (byte)200, 300),
            (typeof(short), -1, (short)-1, 32768),
            (typeof(ushort), 65535, (ushort)65535, 65536),
            (typeof(int), -1, -1, 2147483648),
            (typeof(uint), 4294967295, 4294967295u, 4294967296),
        };
        foreach (var (target, fits, expected, tooBig) in cases)
        {
            Assert.Equal(expected, I64(fits).ChangeType(target, false));
            Assert.Throws<OverflowException>(() => I64(tooBig).ChangeType(target, false));
        }
        // With the unsigned flag, -1 is read as ulong.MaxValue before the range check, so byte and
        // long reject it while ulong and double accept it.
        Assert.Throws<OverflowException>(() => I64(-1).ChangeType(typeof(byte), true));
        Assert.Equal(-1L, I64(-1).ChangeType(typeof(long), false));
        Assert.Throws<OverflowException>(() => I64(-1).ChangeType(typeof(long), true));
        Assert.Equal(ulong.MaxValue, I64(-1).ChangeType(typeof(ulong), true));
        Assert.Throws<OverflowException>(() => I64(-1).ChangeType(typeof(ulong), false));
        Assert.Equal(18446744073709551615d, I64(-1).ChangeType(typeof(double), true));
        Assert.Equal(-1d, I64(-1).ChangeType(typeof(double), false));
        Assert.Equal((nint)(-1), I64(-1).ChangeType(typeof(nint), false));
        Assert.Throws<OverflowException>(() => I64(-1).ChangeType(typeof(nint), true));
        Assert.Throws<OverflowException>(() => I64(-1).ChangeType(typeof(nuint), false));
        Assert.Throws<ArgumentException>(() => I64(1).ChangeType(typeof(float), false));
        // nuint.MaxValue equals ulong.MaxValue only when native width is 64 bits, so this check
        // runs only there.
        if (UIntPtr.Size == 8)
        {
            Assert.Equal(nuint.MaxValue, I64(-1).ChangeType(typeof(nuint), true));
        }
    }
}
