/*
 * Wraps single interpreter stack values of boolean, character, 8-bit, unsigned 32- and 64-bit,
 * object and pointer kinds behind the shared StackValue and Accessor members. The interpreter can
 * then read any value as another width, box it back with GetValue, clone it with Copy, or
 * overwrite it in place with Assign. Narrowing reads truncate or reinterpret bits, while Assign
 * goes through Convert and so rejects values that do not fit. The static helpers on ObjectValue
 * and PointerValue compare or add two operands and report comparisons as 64 for equal, 2 for less
 * and 1 for greater.
 */
using System;

public partial class ValueSerializer {

    public sealed partial class BoolValue : StackValue {
        private Boolean Flag;

        public BoolValue(Boolean value) {
            Flag = value;
        }

        /// <summary>
        /// True reads as 1 and false as 0.
        /// </summary>
        public override int ToInt32() {
            return Flag ? 1 : 0;
        }

        public override StackValue Copy() {
            return new BoolValue(Flag);
        }

        /// <summary>
        /// Convert.ToBoolean turns a non-zero number into true and parses "True" and "False".
        /// </summary>
        public override void Assign(object value) {
            Flag = Convert.ToBoolean(value);
        }

        /// <summary>
        /// Boolean operands take part in arithmetic as a 32-bit integer built from ToInt32.
        /// </summary>
        public override Accessor AsNumeric() {
            return new Int32Value(ToInt32());
        }

        public override object GetValue() {
            return Flag;
        }

        public override Type GetValueType() {
            return typeof (Boolean);
        }
    }

    public sealed partial class CharValue : StackValue {
        /// <summary>
        /// The UTF-16 code unit held here; every numeric read starts from its 0 to 65535 value.
        /// </summary>
        private Char Character;

        public CharValue(Char value) {
            Character = value;
        }

        public override ushort ToUInt16() {
            return Character;
        }

        /// <summary>
        /// Convert.ToChar throws for input it cannot turn into a character, such as a number above
        /// 65535, and the field then keeps its old value.
        /// </summary>
        public override void Assign(object value) {
            Character = Convert.ToChar(value);
        }

        /// <summary>
        /// Keeps only the low 8 bits in the default unchecked context, so code 321 reads as 65.
        /// </summary>
        public override byte ToByte() {
            return (Byte) Character;
        }

        public override Accessor AsNumeric() {
            return new Int32Value(ToInt32());
        }

        /// <summary>
        /// The same truncation but signed: code 200 reads as -56.
        /// </summary>
        public override sbyte ToSByte() {
            return (SByte) Character;
        }

        /// <summary>
        /// Codes above 32767 wrap to negative numbers, so 65535 reads as -1.
        /// </summary>
        public override short ToInt16() {
            return (Int16) Character;
        }

        /// <summary>
        /// Returns a separate wrapper, so an Assign on the copy leaves this one unchanged.
        /// </summary>
        public override StackValue Copy() {
            return new CharValue(Character);
        }

        public override Type GetValueType() {
            return typeof (Char);
        }

        public override int ToInt32() {
            return Character;
        }

        public override object GetValue() {
            return Character;
        }

        public override uint ToUInt32() {
            return Character;
        }
    }

    /// <summary>
    /// Unsigned 8-bit value; every widening read returns it unchanged, and only ToSByte can change
    /// its sign.
    /// </summary>
    public sealed class ByteValue : StackValue {
        private Byte Octet;

        public override StackValue Copy() {
            return new ByteValue(Octet);
        }

        public override uint ToUInt32() {
            return Octet;
        }

        public override object GetValue() {
            return Octet;
        }

        public override int ToInt32() {
            return Octet;
        }

        public override byte ToByte() {
            return Octet;
        }

        /// <summary>
        /// Convert.ToByte throws OverflowException for numbers outside 0 to 255, such as 256,
        /// instead of wrapping.
        /// </summary>
        public override void Assign(object value) {
            Octet = Convert.ToByte(value);
        }

        public override short ToInt16() {
            return Octet;
        }

        public override Accessor AsNumeric() {
            return new Int32Value(ToInt32());
        }

        /// <summary>
        /// Reinterprets the bits: 200 reads as -56, while 127 stays 127.
        /// </summary>
        public override sbyte ToSByte() {
            return (SByte) Octet;
        }

        public override ushort ToUInt16() {
            return Octet;
        }

        public ByteValue(Byte value) {
            Octet = value;
        }
    }

    public sealed partial class SByteValue : StackValue {
        private SByte Signed8;

        public SByteValue(SByte value) {
            Signed8 = value;
        }

        public override StackValue Copy() {
            return new SByteValue(Signed8);
        }

        public override Accessor AsNumeric() {
            return new Int32Value(ToInt32());
        }

        public override int ToInt32() {
            return Signed8;
        }

        /// <summary>
        /// Convert.ToSByte throws for numbers outside -128 to 127, so the value never wraps on
        /// assignment.
        /// </summary>
        public override void Assign(object value) {
            Signed8 = Convert.ToSByte(value);
        }

        public override Type GetValueType() {
            return typeof (SByte);
        }

        /// <summary>
        /// Sign-extends before reinterpreting, so -1 reads as 4294967295, not 255.
        /// </summary>
        public override uint ToUInt32() {
            return (UInt32) Signed8;
        }

        public override sbyte ToSByte() {
            return Signed8;
        }

        /// <summary>
        /// For the same reason, -1 reads as 65535 here.
        /// </summary>
        public override ushort ToUInt16() {
            return (UInt16) Signed8;
        }

        public override short ToInt16() {
            return Signed8;
        }

        /// <summary>
        /// -1 reads as 255, and non-negative values are unchanged.
        /// </summary>
        public override byte ToByte() {
            return (Byte) Signed8;
        }

        public override object GetValue() {
            return Signed8;
        }
    }

    public sealed partial class UInt32Value : StackValue {
        private UInt32 Unsigned32;

        public UInt32Value(UInt32 value) {
            Unsigned32 = value;
        }

        /// <summary>
        /// Narrowing reads keep only the low bits: 70000 (0x11170) reads as 4464 (0x1170).
        /// </summary>
        public override short ToInt16() {
            return (Int16) Unsigned32;
        }

        public override void Assign(object value) {
            Unsigned32 = Convert.ToUInt32(value);
        }

        public override StackValue Copy() {
            return new UInt32Value(Unsigned32);
        }

        public override ushort ToUInt16() {
            return (UInt16) Unsigned32;
        }

        public override Type GetValueType() {
            return typeof (UInt32);
        }

        public override byte ToByte() {
            return (Byte) Unsigned32;
        }

        public override uint ToUInt32() {
            return Unsigned32;
        }

        /// <summary>
        /// Reinterprets the bits instead of checking the range, so 4294967295 reads as -1.
        /// </summary>
        public override int ToInt32() {
            return (Int32) Unsigned32;
        }

        /// <summary>
        /// The resulting Int32Value therefore holds the two's-complement form of any value above
        /// int.MaxValue.
        /// </summary>
        public override Accessor AsNumeric() {
            return new Int32Value(ToInt32());
        }

        public override sbyte ToSByte() {
            return (SByte) Unsigned32;
        }

        public override object GetValue() {
            return Unsigned32;
        }
    }

    public sealed partial class UInt64Value : StackValue {
        private UInt64 Unsigned64;

        public UInt64Value(UInt64 value) {
            Unsigned64 = value;
        }

        /// <summary>
        /// Promotes to Int64Value rather than Int32Value so that all 64 bits survive;
        /// ulong.MaxValue becomes -1.
        /// </summary>
        public override Accessor AsNumeric() {
            return new Int64Value(ToInt64());
        }

        public override long ToInt64() {
            return (Int64) Unsigned64;
        }

        /// <summary>
        /// Truncates to the low 32 bits, so 4294967296 reads as 0.
        /// </summary>
        public override uint ToUInt32() {
            return (UInt32) Unsigned64;
        }

        public override int ToInt32() {
            return (Int32) Unsigned64;
        }

        public override sbyte ToSByte() {
            return (SByte) Unsigned64;
        }

        public override ushort ToUInt16() {
            return (UInt16) Unsigned64;
        }

        public override StackValue Copy() {
            return new UInt64Value(Unsigned64);
        }

        public override short ToInt16() {
            return (Int16) Unsigned64;
        }

        public override object GetValue() {
            return Unsigned64;
        }

        public override byte ToByte() {
            return (Byte) Unsigned64;
        }

        /// <summary>
        /// Convert.ToUInt64 throws OverflowException for negative numbers, so -1 cannot be
        /// assigned.
        /// </summary>
        public override void Assign(object value) {
            Unsigned64 = Convert.ToUInt64(value);
        }

        public override ulong ToUInt64() {
            return Unsigned64;
        }
    }

    /// <summary>
    /// Holds any reference, null included, and reports TypeCode.Object whatever the held value is.
    /// </summary>
    public sealed class ObjectValue : Accessor {
        private Object Reference;

        public override TypeCode GetTypeCode() {
            return TypeCode.Object;
        }

        /// <summary>
        /// A non-null reference reads as true and null as false.
        /// </summary>
        public override Boolean ToBoolean() {
            return Reference != null;
        }

        public override object GetValue() {
            return Reference;
        }

        public override StackValue Copy() {
            return new ObjectValue(Reference);
        }

        /// <summary>
        /// Uses reference identity on the values from GetValue, so two numbers boxed separately
        /// compare unequal even when equal. Unequal pairs are ordered only by null: 2 (less)
        /// whenever the right side is non-null, and 1 (greater) only when the right is null and the
        /// left is not.
        /// </summary>
        public static StackValue CompareObjects(StackValue left, StackValue right) {
            Object first = left.GetValue();
            Object second = right.GetValue();
            int result;
            if (first == second) {
                result = 64;
            } else if (second != null) {
                result = 2;
            } else {
                result = 1;
            }
            return new Int32Value(result);
        }

        public override void Assign(object value) {
            Reference = value;
        }

        public ObjectValue(Object value) {
            Reference = value;
        }
    }

    public sealed partial class PointerValue : Accessor {
        /// <summary>
        /// ClrType is the type reported by GetValueType, and AddValues reboxes its result with it;
        /// Inner answers the numeric reads; Pointer is the boxed pointer that ToPointer unboxes.
        /// </summary>
        private Type ClrType;
        private StackValue Inner;
        private Object Pointer;

        /// <summary>
        /// Wraps a boxed pointer of the given pointer type; Inner holds its address number.
        /// </summary>
        public PointerValue(Object boxed, Type type) {
            Pointer = boxed;
            ClrType = type;
            Inner = FromNativeInt(boxed);
        }

        public override object GetValue() {
            return Pointer;
        }

        /// <summary>
        /// Stores another boxed pointer and rebuilds Inner from it, so the numeric reads follow.
        /// </summary>
        public override void Assign(object value) {
            Pointer = value;
            Inner = FromNativeInt(value);
        }

        /// <summary>
        /// Numeric reads forward to Inner, so in arithmetic and comparisons a pointer acts as its
        /// address number.
        /// </summary>
        public override long ToInt64() {
            return Inner.ToInt64();
        }

        public override float ToSingle() {
            return Inner.ToSingle();
        }

        public override nint ToIntPtr() {
            return Inner.ToIntPtr();
        }

        public override short ToInt16() {
            return Inner.ToInt16();
        }

        public override byte ToByte() {
            return Inner.ToByte();
        }

        /// <summary>
        /// One operand is expected to be a PointerValue: if left is not, right is cast to one. The
        /// width comes from that pointer's type code, so both operands are compared at that width.
        /// For example, 0xFFFFFFFF against 1 at 32 bits gives 1 (greater) unsigned but 2 (less)
        /// signed, since it reads as -1.
        /// </summary>
        public static StackValue CompareNumeric(StackValue left, StackValue right, Boolean isUnsigned) {
            PointerValue pointer = left as PointerValue;
            if (pointer == null) {
                pointer = (PointerValue) right;
            }
            int result;
            if (pointer.GetTypeCode() == TypeCode.UInt32) {
                if (isUnsigned) {
                    uint first = left.ToUInt32();
                    uint second = right.ToUInt32();
                    // After the equality test, <= can only hold for a strictly smaller left
                    // operand.
                    result = first == second ? 64 : (first <= second ? 2 : 1);
                } else {
                    int first = left.ToInt32();
                    int second = right.ToInt32();
                    result = first == second ? 64 : (first <= second ? 2 : 1);
                }
            } else {
                if (isUnsigned) {
                    ulong first = left.ToUInt64();
                    ulong second = right.ToUInt64();
                    result = first == second ? 64 : (first <= second ? 2 : 1);
                } else {
                    long first = left.ToInt64();
                    long second = right.ToInt64();
                    result = first == second ? 64 : (first <= second ? 2 : 1);
                }
            }
            return new Int32Value(result);
        }

        /// <summary>
        /// A null boxed pointer becomes address zero, and the result width follows the process:
        /// Int32Value when IntPtr is 4 bytes, Int64Value otherwise.
        /// </summary>
        private static unsafe StackValue FromNativeInt(object value) {
            IntPtr address = value == null ? IntPtr.Zero : new IntPtr(System.Reflection.Pointer.Unbox(value));
            if (IntPtr.Size == 4) {
                return new Int32Value(address.ToInt32());
            }
            return new Int64Value(address.ToInt64());
        }

        /// <summary>
        /// The width is taken from IntPtr.Size of the running process, not from the type pointed
        /// to.
        /// </summary>
        public override TypeCode GetTypeCode() {
            if (IntPtr.Size != 4) {
                return TypeCode.UInt64;
            }
            return TypeCode.UInt32;
        }

        public override ulong ToUInt64() {
            return Inner.ToUInt64();
        }

        /// <summary>
        /// Reads the Pointer field itself rather than going through Inner.
        /// </summary>
        public override unsafe void* ToPointer() {
            return System.Reflection.Pointer.Unbox(Pointer);
        }

        /// <summary>
        /// Adds at the native width from GetTypeCode, then reboxes the address with the pointer's
        /// own type, so pointer plus offset stays a pointer of the same type. With checkOverflow
        /// the sums throw OverflowException: unsigned 32-bit 4294967295 + 1 throws, while unchecked
        /// it wraps to 0.
        /// </summary>
        public static unsafe StackValue AddValues(StackValue left, StackValue right, Boolean checkOverflow, Boolean isUnsigned) {
            PointerValue pointer = left is PointerValue ? (PointerValue) left : (PointerValue) right;
            IntPtr address;
            if (pointer.GetTypeCode() == TypeCode.UInt32) {
                int sum;
                if (isUnsigned) {
                    uint first = left.ToUInt32();
                    uint second = right.ToUInt32();
                    uint total = checkOverflow ? checked(first + second) : unchecked(first + second);
                    // The unsigned total is reinterpreted as int only to build the IntPtr;
                    // 4294967295 becomes -1, which holds the same 32 bits.
                    sum = unchecked((int) total);
                } else {
                    int first = left.ToInt32();
                    int second = right.ToInt32();
                    sum = checkOverflow ? checked(first + second) : unchecked(first + second);
                }
                address = new IntPtr(sum);
            } else {
                long sum;
                if (isUnsigned) {
                    ulong first = left.ToUInt64();
                    ulong second = right.ToUInt64();
                    ulong total = checkOverflow ? checked(first + second) : unchecked(first + second);
                    // The same reinterpretation at 64 bits before building the IntPtr from the
                    // long.
                    sum = unchecked((long) total);
                } else {
                    long first = left.ToInt64();
                    long second = right.ToInt64();
                    sum = checkOverflow ? checked(first + second) : unchecked(first + second);
                }
                address = new IntPtr(sum);
            }
            object boxed = System.Reflection.Pointer.Box(address.ToPointer(), pointer.GetValueType());
            return new PointerValue(boxed, pointer.GetValueType());
        }

        public override nuint ToNativeUInt() {
            return Inner.ToNativeUInt();
        }

        public override uint ToUInt32() {
            return Inner.ToUInt32();
        }

        /// <summary>
        /// The copy is built from the same boxed Pointer and ClrType.
        /// </summary>
        public override StackValue Copy() {
            return new PointerValue(Pointer, ClrType);
        }

        public override Type GetValueType() {
            return ClrType;
        }

        public override int ToInt32() {
            return Inner.ToInt32();
        }
    }
}
