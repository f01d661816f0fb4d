// Wraps a few stack values, reads them as other widths, runs a few operators and prints the results.
using System;
using System.Reflection;
using static ValueSerializer;

internal static class Program
{
    private static unsafe void Main()
    {
        // 321 is 0x141, so a byte read keeps the low 0x41, which is 65.
        StackValue character = new CharValue((char)321);
        // 70000 − 65536 leaves 4464 in the low 16 bits.
        StackValue unsigned = new UInt32Value(70000);
        // -1 sign-extends, so it reads as 4294967295 at 32 bits.
        StackValue negative = new SByteValue(-1);
        Console.WriteLine($"char 321 as byte: {character.ToByte()}");
        Console.WriteLine($"uint 70000 as short: {unsigned.ToInt16()}");
        Console.WriteLine($"sbyte -1 as uint: {negative.ToUInt32()}");

        // false chooses the signed path, which truncates toward zero to -3. The unsigned path
        // would read -7 as 4294967289.
        StackValue quotient = Int32Value.Divide(new Int32Value(-7), new Int32Value(2), false);
        Console.WriteLine($"Int32 -7 / 2: {quotient.GetValue()}");
        // Overflow checking is off, so the sum wraps to long.MinValue.
        StackValue sum = Int64Value.Add(new Int64Value(long.MaxValue), new Int64Value(1), false, false);
        Console.WriteLine($"Int64 long.MaxValue + 1 unchecked: {sum.GetValue()}");
        StackValue order = Int64Value.CompareTo(new Int64Value(2), new Int64Value(-7), false);
        Console.WriteLine($"compare 2 with -7 (64 equal, 2 less, 1 greater): {order.GetValue()}");

        int[] numbers = { 10, 20, 30 };
        // The array must stay pinned while its address sits inside the wrapper.
        fixed (int* first = numbers)
        {
            StackValue pointer = new PointerValue(Pointer.Box(first, typeof(int*)), typeof(int*));
            // The added value counts bytes, not elements, so sizeof(int) moves to numbers[1] and
            // the read prints 20.
            StackValue next = PointerValue.AddValues(pointer, new Int32Value(sizeof(int)), false, false);
            Console.WriteLine($"int* + 4 points at: {*(int*)next.ToPointer()}");
        }
    }
}
