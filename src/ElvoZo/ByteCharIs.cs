/*
 * Tests on single bytes of text used while scanning, each inlined and each looking at one byte
 * only.
 */
using System.Runtime.CompilerServices;

namespace ElvoZo;

static class ByteCharIs
{
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool WhitespaceOrComma(byte b) => b <= 32 || b == (byte) ',';
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool Whitespace(byte b) => b <= 32;
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool Digit(byte b) => b >= 0x30 && b <= 0x39;
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool NumericChar(byte b)
    {
        switch (b)
        {
            case >= 0x30 and <= 0x39:
            case (byte) '-':
            case (byte) '+':
            case (byte) '.':
            case (byte) 'e':
            case (byte) 'E':
                return true;
        }
        return false;
    }
}
