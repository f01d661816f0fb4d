/*
 * Checks the small wrapper kinds: what each gives when read at another width, and how Copy and
 * Assign keep state apart. It also checks that a failed Assign keeps the held value. ObjectValue
 * is tested for comparing by reference and refusing numeric reads. PointerValue is tested on a
 * pinned array, for its address reads, its comparisons and its byte-offset arithmetic on signed
 * and unsigned paths.
 */
using System;
using System.Reflection;
using Xunit;
using static ValueSerializer;

public class WrapperTests
{
    [Fact]
    public void BoolValueReadsAsNumberBoxesCopiesAndAssigns()
    {
        StackValue flag = new BoolValue(true);
        // The numeric form of true is an Int32Value holding 1.
        Assert.Equal(1, Assert.IsType<Int32Value>(flag.AsNumeric()).ToInt32());
        Assert.Equal(true, flag.GetValue());
        StackValue copy = flag.Copy();
        // Assigning 0 makes the copy false, while the original stays true.
        copy.Assign(0);
        Assert.Equal(false, copy.GetValue());
        Assert.Equal(0, copy.AsNumeric().ToInt32());
        Assert.Equal(true, flag.GetValue());
    }

    [Fact]
    public void CharValueNarrowsKeepsCopiesApartAndRefusesLargeNumbers()
    {
        // 321 is 256 + 65, which narrows to 65. 200 read as sbyte is 200 - 256 = -56.
        Assert.Equal(65, new CharValue((char)321).ToByte());
        Assert.Equal(-56, new CharValue((char)200).ToSByte());
        StackValue character = new CharValue((char)65535);
        Assert.Equal(-1, character.ToInt16());
        StackValue copy = character.Copy();
        copy.Assign('A');
        Assert.Equal((char)65535, character.GetValue());
        // 65536 is past the char range, so it is refused, and the copy keeps 'A'.
        Assert.Throws<OverflowException>(() => copy.Assign(65536));
        Assert.Equal('A', copy.GetValue());
    }

    [Fact]
    public void ByteValueReadsReinterpretsSignAndRefuses256()
    {
        StackValue octet = new ByteValue(200);
        // ToInt64 widens the byte to 200 with no sign extension, while ToSByte reinterprets the
        // same bits as -56.
        Assert.Equal(200L, octet.ToInt64());
        Assert.Equal(200, octet.ToUInt16());
        Assert.Equal(-56, octet.ToSByte());
        Assert.Throws<OverflowException>(() => octet.Assign(256));
        Assert.Equal((byte)200, octet.GetValue());
    }

    [Fact]
    public void SByteValueSignExtendsAndRefuses200()
    {
        StackValue signed = new SByteValue(-1);
        // -1 sign-extends, so every unsigned width reads as its maximum: 4294967295, 65535, 255.
        Assert.Equal(4294967295u, signed.ToUInt32());
        Assert.Equal(65535, signed.ToUInt16());
        Assert.Equal(255, signed.ToByte());
        // 200 is above sbyte's maximum of 127, so it is refused.
        Assert.Throws<OverflowException>(() => signed.Assign(200));
        Assert.Equal((sbyte)-1, signed.GetValue());
    }

    [Fact]
    public void UInt32ValueKeepsLowBitsAndBecomesInt32()
    {
        // 70000 is 65536 + 4464, so its low 16 bits are 4464. uint.MaxValue has a numeric form of
        // Int32Value -1, with the same 32 bits.
        Assert.Equal(4464, new UInt32Value(70000).ToInt16());
        StackValue max = new UInt32Value(4294967295);
        Assert.Equal(-1, max.ToInt32());
        Assert.Equal(-1, Assert.IsType<Int32Value>(max.AsNumeric()).ToInt32());
    }

    [Fact]
    public void UInt64ValueBecomesInt64TruncatesAndRefusesNegative()
    {
        StackValue max = new UInt64Value(ulong.MaxValue);
        Assert.Equal(-1L, Assert.IsType<Int64Value>(max.AsNumeric()).ToInt64());
        // 2^32 has zero in its low 32 bits.
        Assert.Equal(0u, new UInt64Value(4294967296).ToUInt32());
        Assert.Throws<OverflowException>(() => max.Assign(-1));
        Assert.Equal(ulong.MaxValue, max.GetValue());
    }

    [Fact]
    public void ObjectValueReadsCopiesAssignsAndComparesByIdentity()
    {
        object held = "text";
        StackValue value = new ObjectValue(held);
        // ToBoolean is true for a held reference and false once null is assigned to the copy.
        Assert.True(value.ToBoolean());
        Assert.Same(held, value.GetValue());
        StackValue copy = value.Copy();
        copy.Assign(null);
        Assert.False(copy.ToBoolean());
        Assert.Same(held, value.GetValue());

        // The same instance compares as 64. Two separate boxes of 5 do not give 64, so the
        // comparison is by reference. Against the null copy the result is 1.
        Assert.Equal(64, ObjectValue.CompareObjects(value, new ObjectValue(held)).GetValue());
        Assert.Equal(2, ObjectValue.CompareObjects(new ObjectValue(5), new ObjectValue(5)).GetValue());
        Assert.Equal(1, ObjectValue.CompareObjects(value, copy).GetValue());
    }

    [Fact]
    public void ObjectValueRefusesNumericReads()
    {
        StackValue value = new ObjectValue(7);
        // A boxed int held in an ObjectValue still refuses each numeric read with
        // InvalidCastException.
        Assert.Throws<InvalidCastException>(() => value.ToInt64());
        Assert.Throws<InvalidCastException>(() => value.ToInt32());
        Assert.Throws<InvalidCastException>(() => value.ToDouble());
    }

    [Fact]
    public unsafe void PointerValueReadsAddressComparesAndAdds()
    {
        int[] numbers = { 10, 20 };
        // Pinning keeps the array's address fixed, so the wrapped pointer and the addresses
        // recorded from it stay valid inside this block.
        fixed (int* first = numbers)
        {
            long address = (long)first;
            StackValue pointer = new PointerValue(Pointer.Box(first, typeof(int*)), typeof(int*));
            Assert.Equal(address, pointer.ToInt64());
            Assert.Equal((nuint)first, pointer.ToNativeUInt());
            Assert.Equal(10, *(int*)pointer.ToPointer());
            // The type code is that of native unsigned width: UInt32 in a 32-bit process, UInt64
            // in a 64-bit one.
            Assert.Equal(IntPtr.Size == 4 ? TypeCode.UInt32 : TypeCode.UInt64, pointer.GetTypeCode());
            StackValue copy = pointer.Copy();
            Assert.Equal(64, PointerValue.CompareNumeric(pointer, copy, false).GetValue());

            // Adding sizeof(int) moves the address on 4 bytes to the second element. The result
            // keeps the int* type.
            StackValue next = PointerValue.AddValues(pointer, new Int32Value(sizeof(int)), false, false);
            Assert.Equal(typeof(int*), next.GetValueType());
            Assert.Equal(address + sizeof(int), next.ToInt64());
            Assert.Equal(20, *(int*)next.ToPointer());

            // Assigning the moved pointer into the copy changes only the copy. The original still
            // holds the first address.
            copy.Assign(next.GetValue());
            Assert.Equal(address + sizeof(int), copy.ToInt64());
            Assert.Equal(address, pointer.ToInt64());
        }
    }

    [Fact]
    public unsafe void PointerValueSignedAndUnsignedPathsAndOverflow()
    {
        int local = 1;
        StackValue pointer = new PointerValue(Pointer.Box(&local, typeof(int*)), typeof(int*));
        StackValue minusOne = new Int64Value(-1);
        // On the unsigned path, -1 is the largest value, so the address is less (2). On the signed
        // path, the address compares greater than -1 (1), and swapping the operands gives 2.
        Assert.Equal(2, PointerValue.CompareNumeric(pointer, minusOne, true).GetValue());
        Assert.Equal(1, PointerValue.CompareNumeric(pointer, minusOne, false).GetValue());
        Assert.Equal(2, PointerValue.CompareNumeric(minusOne, pointer, false).GetValue());

        // Read unsigned, -1 is the largest value, so the checked add overflows. The unchecked add
        // wraps to one byte below the address.
        Assert.Throws<OverflowException>(() => PointerValue.AddValues(pointer, minusOne, true, true));
        Assert.Equal((long)&local - 1, PointerValue.AddValues(pointer, minusOne, false, true).ToInt64());
    }
}
