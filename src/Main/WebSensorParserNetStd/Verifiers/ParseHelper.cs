using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Linq;
using System.Text;
using System.Globalization;
using Comet.Utils.ConvertUtils;

namespace WebSensorParser.Verifiers
{
  public static class ParseHelper
  {
    /// <summary>
    /// Error results are MS_VAL_ERR_BASE minus an error byte from 1 to 255, so they lie from
    /// -1000000001 to -1000000255. Valid values are kept below 1e9 in magnitude so the two ranges
    /// never overlap.
    /// </summary>
    public const int MS_VAL_ERR_BASE = -1000000000;
    private const int MS_VAL_ERR_BASE_POSITIVE = 1000000000;

    /// <summary>
    /// Returns 0 if value is correct float and stored in <paramref name="value"/>.
    /// Returns a non-zero error code if the bytes represent an error value;
    /// <paramref name="value"/> is then set to an error value.
    /// </summary>
    /// <returns>See comment above.</returns>
    public static int DelphiDHStringsByteToFloat(byte[] flbyt, out float value)
    {
      // Needs at least 4 bytes, read in machine byte order. An all-ones exponent, i.e. IEEE 754
      // Inf or NaN, counts as an error. In that case the result is always 65535 and the value is
      // -1e10, whatever the input bytes are.
      if ((flbyt[3] & 0x7F) == 0x7F && (flbyt[2] & 0x80) == 0x80)
      {
        var newFlbyt = new byte[] { 0xFF, 0xFF, 0x7F, flbyt[3] };

        value = -1e10f;
        return newFlbyt[1] * 256 + newFlbyt[0];
      }

      value = BitConverter.ToSingle(flbyt, 0);
      return 0;
    }

    public static double MsxBytesToFlatErrorAsNegativeGiga(byte[] valByteArr)
    {
      // A finite float goes the error path if it matches either listed pattern or has a magnitude
      // of at least 1e9.
      int res = DelphiDHStringsByteToFloat(valByteArr, out float tmpSingle);

      if (res == 0)
      {
        if (!(valByteArr[3] == 0x7F && valByteArr[2] == 0x80 || valByteArr[3] == 0xFF && valByteArr[2] == 0x80) && Math.Abs(tmpSingle) < MS_VAL_ERR_BASE_POSITIVE)
        {
          return tmpSingle;
        }
      }

      // An in-band value of 1e9 or more is forced to error byte 255. Note that this writes into
      // the caller's array.
      if (res == 0 && Math.Abs(tmpSingle) >= MS_VAL_ERR_BASE_POSITIVE)
      {
        valByteArr[0] = 255;
      }

      // A zero error byte becomes 255, so the result is never exactly MS_VAL_ERR_BASE. E.g. byte
      // 0x05 gives -1000000005.
      if (valByteArr[0] == 0)
      {
        valByteArr[0] = 255;
      }

      return MS_VAL_ERR_BASE - valByteArr[0];
    }

    /// <summary>
    /// Makes the same decision as MsxBytesToFlatErrorAsNegativeGiga but returns the error byte
    /// separately. value is NaN on failure, and the caller's array may be modified.
    /// </summary>
    public static bool MsxBytesToFloat(byte[] valByteArr, out float value, out byte errorVal)
    {
      value = float.NaN;
      errorVal = 0;

      int res = ParseHelper.DelphiDHStringsByteToFloat(valByteArr, out float tmpSingle);

      if (res == 0)
      {
        if (!(valByteArr[3] == 0x7F && valByteArr[2] == 0x80 || valByteArr[3] == 0xFF && valByteArr[2] == 0x80) && Math.Abs(tmpSingle) < MS_VAL_ERR_BASE_POSITIVE)
        {
          value = tmpSingle;
          return true;
        }
      }

      if (res == 0 && Math.Abs(tmpSingle) >= MS_VAL_ERR_BASE_POSITIVE)
      {
        valByteArr[0] = 255;
      }

      if (valByteArr[0] == 0)
      {
        valByteArr[0] = 255;
      }

      errorVal = valByteArr[0];
      return false;
    }

    /// <summary>
    /// Returns 4 bytes for MSX float value.
    /// Throws if the value can not be encoded as a valid MSX float value.
    /// </summary>
    /// <param name="value">This is C# float number to be transformed into MSX 4 bytes.</param>
    /// <returns>4 bytes with MSX float value</returns>
    public static byte[] CSharpFloatToMsxFloatBytes(float value)
    {
      // Rejects every input the decoders would report as an error, so accepted values decode back
      // unchanged.
      if (float.IsNaN(value) || float.IsInfinity(value))
        throw new ArgumentOutOfRangeException(nameof(value), "NaN a Infinity nelze zakódovat jako platnou MSX float hodnotu.");

      if (Math.Abs(value) >= MS_VAL_ERR_BASE_POSITIVE)
        throw new ArgumentOutOfRangeException(nameof(value), $"Platná MSX float hodnota musí mít absolutní hodnotu < {MS_VAL_ERR_BASE_POSITIVE}.");

      // Machine byte order, the same order BitConverter.ToSingle uses when decoding.
      byte[] bytes = BitConverter.GetBytes(value);

      if (bytes[3] == 0x7F && bytes[2] == 0x80 || bytes[3] == 0xFF && bytes[2] == 0x80)
      {
        throw new InvalidOperationException("Tato float hodnota vytváří byte pattern, který dekodér interpretuje jako chybu.");
      }

      return bytes;
    }

    /// <summary>
    /// Converts <paramref name="value"/> to MSX float format and returns it as hexa string.
    /// </summary>
    /// <param name="value"></param>
    /// <returns>Hexa string in MSX float format</returns>
    public static string CSharpFloatToMsxFloatHexString(float value)
    {
      var bytes = CSharpFloatToMsxFloatBytes(value);
      // Hex in array order, byte 0 first. E.g. 1.0f on a little-endian machine gives "0000803F".
      return $"{bytes[0]:X2}{bytes[1]:X2}{bytes[2]:X2}{bytes[3]:X2}";
    }

    /// <summary>
    /// Validates '<paramref name="input"/>' string. If string is not valid, ParseException is thrown.
    /// </summary>
    /// <param name="input">Input text</param>
    /// <param name="name">Text for exception handling.</param>
    /// <param name="inputLenMin">Minimal string length.</param>
    /// <param name="inputLenMax">Maximal string length.</param>
    /// <param name="regex">Regular expression to verify input</param>
    public static void CheckString(string input, string name, int? inputLenMin = null, int? inputLenMax = null, string regex = null)
    {
      // A null name is a caller error and throws ArgumentNullException, not ParseException. The
      // parsers then wrap it as "Failed to parse".
      if (name == null)
        throw new ArgumentNullException("ParseHelper.CheckString Argument name is null.");

      if (input == null)
        throw new ParseException("'" + name + "' is null");

      // Both limits are inclusive, and a null limit is not checked.
      if ((inputLenMin != null && input.Length < inputLenMin) || (inputLenMax != null && input.Length > inputLenMax))
      {
        throw new ParseException(string.Format("Incorrect length of '{0}', length: {1}, min: {2}, max: {3}", name, input.Length, (inputLenMin == null ? "-" : inputLenMin.ToString()), (inputLenMax == null ? "-" : inputLenMax.ToString())));
      }

      // Regex.IsMatch matches anywhere in the string, so patterns must be anchored with ^ and $ to
      // validate the whole input.
      if (regex != null && !Regex.IsMatch(input, regex))
        throw new ParseException("Incorrect format of '" + name + "'");
    }

    /// <summary>
    /// Returns '<paramref name="input"/>' after validation. 
    /// Validates '<paramref name="input"/>' string. If string is not valid, ParseException is thrown.
    /// </summary>
    /// <param name="input">This is returned after it is validated.</param>
    /// <param name="name">Text for exception handling.</param>
    /// <param name="inputLenMin">Minimal string length.</param>
    /// <param name="inputLenMax">Maximal string length.</param>
    /// <param name="regex">Regular expression to verify input</param>
    /// <returns>input.</returns>
    public static string String(string input, string name, int? inputLenMin = null, int? inputLenMax = null, string regex = null)
    {
      CheckString(input, name, inputLenMin, inputLenMax, regex);
      return input;
    }

    /// <summary>
    /// Parses an int from '<paramref name="input"/>' string. If string is not valid, ParseException is thrown.
    /// </summary>
    /// <param name="input">Input text</param>
    /// <param name="name">Text for exception handling.</param>
    /// <param name="inputLenMin">Minimal string length.</param>
    /// <param name="inputLenMax">Maximal string length.</param>
    /// <param name="regex">Regular expression to verify input</param>
    /// <param name="outputMin">Minimal valid output int value</param>
    /// <param name="outputMax">Maximal valid output int value</param>
    /// <param name="forbiddenOutputValues">Forbidden valid output values.</param>
    /// <returns>Parsed int value.</returns>
    public static int StringToInt(string input, string name, int? inputLenMin = null, int? inputLenMax = null, string regex = null, int? outputMin = null, int? outputMax = null, IEnumerable<int> forbiddenOutputValues = null)
    {
      CheckString(input, name, inputLenMin, inputLenMax, regex);
      // TryParse uses the current culture. Overflowing input fails here with ParseException.
      if (!Int32.TryParse(input, out int tmpOutput))
        throw new ParseException("Failed to parse '" + name + "' to int");

      // Both output limits are inclusive.
      if ((outputMin != null && tmpOutput < outputMin) || (outputMax != null && tmpOutput > outputMax))
      {
        throw new ParseException(string.Format("Parsed '{0}' is out of range, value: {1}, min: {2}, max: {3}", name, tmpOutput, (outputMin == null ? "-" : outputMin.ToString()), (outputMax == null ? "-" : outputMax.ToString())));
      }

      if (forbiddenOutputValues != null && forbiddenOutputValues.Any(x => x == tmpOutput))
        throw new ParseException(string.Format("Parsed '{0}' ", name) + "can not have this value, value: " + $"{tmpOutput}, forbidden values: " + string.Join(",", forbiddenOutputValues));

      return tmpOutput;
    }

    /// <summary>
    /// Parses a double from '<paramref name="input"/>' string. If string is not valid, ParseException is thrown.
    /// </summary>
    /// <param name="input">Input text</param>
    /// <param name="name">Text for exception handling.</param>
    /// <returns>Parsed double value.</returns>
    public static double StringToDouble(string input, string name)
    {
      // Allows an optional sign, up to 10 integer digits and an optional 1–10 digit fraction, with
      // no exponent. "", "-" and "." pass the regex but fail TryParse.
      CheckString(input, name, inputLenMin: 0, inputLenMax: 22, regex: "^([+-]?[0-9]{0,10})(\\.[0-9]{1,10}|())$");
      if (!double.TryParse(input, NumberStyles.Float, CultureInfo.InvariantCulture, out double res))
        throw new ParseException("Converting " + name + " (" + input + ") to double failed");

      return res;
    }

    /// <summary>
    /// Parses a DateTime from '<paramref name="input"/>' string using '<paramref name="format"/>'. If string is not valid, ParseException is thrown.
    /// </summary>
    /// <param name="input">Input text</param>
    /// <param name="name">Text for exception handling.</param>
    /// <param name="format">Format to be used for.</param>
    /// <returns>Parsed DateTime.</returns>
    public static DateTime StringToDt(string input, string name, string format)
    {
      // Input length must equal the format length, e.g. "yyyyMMddHHmmss" requires exactly 14
      // characters.
      CheckString(input, name, inputLenMin: format.Length, inputLenMax: format.Length);

      try
      {
        return DateTime.ParseExact(input, format, CultureInfo.InvariantCulture);
      }
      catch (Exception ex)
      {
        throw new ParseException("Failed to convert '" + name + "' value (" + input + ") to datetime. Message: " + ex.Message, ex);
      }
    }

    /// <summary>
    /// Parse boolean value from this one-character string. According to string values 1 => true, else false.
    /// </summary>
    /// <param name="input">Input text</param>
    /// <param name="name">Text for exception handling.</param>
    /// <returns>Parsed boolean value.</returns>
    public static bool String01ToBool(string input, string name)
    {
      // Any single character other than "1" yields false.
      ParseHelper.CheckString(input, name, 1, 1);
      return input == "1";
    }

    /// <summary>
    /// Parse boolean value from this string. According to string values 0 => false, 1 => true else throws exception.
    /// </summary>
    /// <param name="input">Input text</param>
    /// <param name="name">Text for exception handling.</param>
    /// <returns>Parsed boolean value.</returns>
    public static bool String01ToBoolStrict(string input, string name)
    {
      ParseHelper.CheckString(input, name, 1, 1, "^((0)|(1))$");
      return input == "1";
    }
  }
}
