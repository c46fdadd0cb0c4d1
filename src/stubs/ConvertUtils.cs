// Stand-in for the maker's Comet.Utils.ConvertUtils library, which is not available here:
// it holds only the two members that this library calls.
using System;
using System.Globalization;

namespace Comet.Utils.ConvertUtils
{
  public static class Numerics
  {
    /// <summary>
    /// Returns <paramref name="value"/> with bit number <paramref name="bit"/> set or cleared.
    /// </summary>
    public static byte SetBit(byte value, int bit, bool set)
    {
      return set ? (byte)(value | (1 << bit)) : (byte)(value & ~(1 << bit));
    }
  }

  public static class Hexa
  {
    /// <summary>
    /// Turns each two hex digits of <paramref name="hex"/> into one byte, in string order.
    /// A string that is not whole hex byte pairs throws FormatException, or gives null when <paramref name="throwOnError"/> is false.
    /// </summary>
    public static byte[] StringToByteArray(string hex, bool throwOnError)
    {
      bool ok = hex != null && hex.Length % 2 == 0;
      var bytes = new byte[ok ? hex.Length / 2 : 0];
      for (int i = 0; ok && i < bytes.Length; i++)
      {
        ok = byte.TryParse(hex.Substring(i * 2, 2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out bytes[i]);
      }

      if (ok)
        return bytes;
      if (throwOnError)
        throw new FormatException("Not a string of hex byte pairs: " + hex);
      return null;
    }
  }
}
