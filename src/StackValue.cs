/*
 * The two base types behind every wrapper. StackValue is any stack value: reads that a small kind
 * does not override answer through its numeric AsNumeric form. Accessor is a value that is already
 * numeric: reads that it does not override come from its 64-bit value with unchecked truncation,
 * and a kind that holds no number refuses them with InvalidCastException.
 */
using System;

public partial class ValueSerializer {

    public abstract class StackValue {

        /// <summary>
        /// Returns the numeric form that this value takes part in arithmetic as.
        /// </summary>
        public abstract Accessor AsNumeric();

        /// <summary>
        /// Returns the held value boxed.
        /// </summary>
        public abstract object GetValue();

        /// <summary>
        /// Returns a separate wrapper holding the same value.
        /// </summary>
        public abstract StackValue Copy();

        /// <summary>
        /// Overwrites the held value in place with the given object, converted to this kind.
        /// </summary>
        public abstract void Assign(object value);

        /// <summary>
        /// Returns the type of the held value; a null reference reports Object.
        /// </summary>
        public virtual Type GetValueType() {
            object value = GetValue();
            return value == null ? typeof (Object) : value.GetType();
        }

        /// <summary>
        /// Returns the type code of the type that GetValueType reports.
        /// </summary>
        public virtual TypeCode GetTypeCode() {
            return Type.GetTypeCode(GetValueType());
        }

        /// <summary>
        /// Returns true when the value is non-zero.
        /// </summary>
        public virtual Boolean ToBoolean() {
            return AsNumeric().ToBoolean();
        }

        /// <summary>
        /// Returns the value as a UTF-16 code unit.
        /// </summary>
        public virtual char ToChar() {
            return AsNumeric().ToChar();
        }

        /// <summary>
        /// Returns the value as an unsigned 8-bit integer.
        /// </summary>
        public virtual byte ToByte() {
            return AsNumeric().ToByte();
        }

        /// <summary>
        /// Returns the value as a signed 8-bit integer.
        /// </summary>
        public virtual sbyte ToSByte() {
            return AsNumeric().ToSByte();
        }

        /// <summary>
        /// Returns the value as a signed 16-bit integer.
        /// </summary>
        public virtual short ToInt16() {
            return AsNumeric().ToInt16();
        }

        /// <summary>
        /// Returns the value as an unsigned 16-bit integer.
        /// </summary>
        public virtual ushort ToUInt16() {
            return AsNumeric().ToUInt16();
        }

        /// <summary>
        /// Returns the value as a signed 32-bit integer.
        /// </summary>
        public virtual int ToInt32() {
            return AsNumeric().ToInt32();
        }

        /// <summary>
        /// Returns the value as an unsigned 32-bit integer.
        /// </summary>
        public virtual uint ToUInt32() {
            return AsNumeric().ToUInt32();
        }

        /// <summary>
        /// Returns the value as a signed 64-bit integer.
        /// </summary>
        public virtual long ToInt64() {
            return AsNumeric().ToInt64();
        }

        /// <summary>
        /// Returns the value as an unsigned 64-bit integer.
        /// </summary>
        public virtual ulong ToUInt64() {
            return AsNumeric().ToUInt64();
        }

        /// <summary>
        /// Returns the value as a single floating point value.
        /// </summary>
        public virtual float ToSingle() {
            return AsNumeric().ToSingle();
        }

        /// <summary>
        /// Returns the value as a double floating point value.
        /// </summary>
        public virtual double ToDouble() {
            return AsNumeric().ToDouble();
        }

        /// <summary>
        /// Returns the value as a native-size integer.
        /// </summary>
        public virtual nint ToIntPtr() {
            return AsNumeric().ToIntPtr();
        }

        /// <summary>
        /// Returns the value as a native-size unsigned integer.
        /// </summary>
        public virtual nuint ToUIntPtr() {
            return AsNumeric().ToUIntPtr();
        }

        /// <summary>
        /// Returns the value as a native-size unsigned number, such as an address.
        /// </summary>
        public virtual nuint ToNativeUInt() {
            return AsNumeric().ToNativeUInt();
        }

        /// <summary>
        /// Returns the value as a void pointer.
        /// </summary>
        public virtual unsafe void* ToPointer() {
            return AsNumeric().ToPointer();
        }

        /// <summary>
        /// Returns an unsigned wrapper holding the same bits.
        /// </summary>
        public virtual StackValue ToUnsigned() {
            return AsNumeric().ToUnsigned();
        }

        /// <summary>
        /// Returns the value converted to the given type, read as unsigned when asked.
        /// </summary>
        public virtual object ChangeType(Type type, Boolean isUnsigned) {
            return AsNumeric().ChangeType(type, isUnsigned);
        }
    }

    public abstract class Accessor : StackValue {

        /// <summary>
        /// An Accessor is already numeric.
        /// </summary>
        public override Accessor AsNumeric() {
            return this;
        }

        /// <summary>
        /// Every other read starts from this one; a kind that holds no number refuses it.
        /// </summary>
        public override long ToInt64() {
            throw new InvalidCastException();
        }

        /// <summary>
        /// The reads below derive from ToInt64, keeping the low bits unchecked.
        /// </summary>
        public override Boolean ToBoolean() {
            return ToInt64() != 0;
        }

        public override char ToChar() {
            return unchecked((Char) ToInt64());
        }

        public override byte ToByte() {
            return unchecked((Byte) ToInt64());
        }

        public override sbyte ToSByte() {
            return unchecked((SByte) ToInt64());
        }

        public override short ToInt16() {
            return unchecked((Int16) ToInt64());
        }

        public override ushort ToUInt16() {
            return unchecked((UInt16) ToInt64());
        }

        public override int ToInt32() {
            return unchecked((Int32) ToInt64());
        }

        public override uint ToUInt32() {
            return unchecked((UInt32) ToInt64());
        }

        public override ulong ToUInt64() {
            return unchecked((UInt64) ToInt64());
        }

        public override float ToSingle() {
            return ToInt64();
        }

        public override double ToDouble() {
            return ToInt64();
        }

        /// <summary>
        /// Native-width reads keep only the low 32 bits in a 32-bit process.
        /// </summary>
        public override nint ToIntPtr() {
            return unchecked((nint) ToInt64());
        }

        public override nuint ToUIntPtr() {
            return unchecked((nuint) ToInt64());
        }

        public override nuint ToNativeUInt() {
            return unchecked((nuint) ToInt64());
        }

        public override unsafe void* ToPointer() {
            return (void*) ToIntPtr();
        }

        public override StackValue ToUnsigned() {
            return new UInt64Value(ToUInt64());
        }

        /// <summary>
        /// Converts as Int64Value.ChangeType does for the same 64-bit value.
        /// </summary>
        public override object ChangeType(Type type, Boolean isUnsigned) {
            return new Int64Value(ToInt64()).ChangeType(type, isUnsigned);
        }
    }
}
