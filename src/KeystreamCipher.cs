/// <summary>
/// XORs data in place and returns it. Each byte mixes in seed[1], the previous input byte plus 3
/// (for the first byte, a value from the length and seed[1]) and a key byte. A linear congruential
/// state gives two key bytes per step, low byte first.
/// </summary>
internal static class KeystreamCipher
{
    public static byte[] XorWithKeystream(byte[] seed, byte[] data)
    {
        byte seedByte = seed[1];
        int length = data.Length;
        byte previous = (byte)(length + 11 ^ seedByte + 7);
        uint state = (uint)(seed[0] | seed[2] << 8) + ((uint)previous << 3);
        ushort keyBits = 0;
        for (int i = 0; i < length; i++) {
            if ((i & 1) == 0) {
                state = state * 214013u + 2531011u;
                keyBits = (ushort)(state >> 16);
            }
            byte keyByte = (byte)keyBits;
            keyBits >>= 8;
            byte current = data[i];
            data[i] = (byte)(current ^ seedByte ^ previous + 3 ^ keyByte);
            previous = current;
        }
        return data;
    }
}
