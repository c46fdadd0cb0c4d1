/*
 * Validates sensor readings and normalizes unit and quantity strings, turning anything recognized
 * but unusable into "n/a". Values parse as invariant-culture decimals. Units and computed-quantity
 * names are checked against fixed lists and shortened. VerifyTxHxUnitQuantCodes then rejects an
 * "n/a" unit for a quantity the device reports. Timer holds 10 until CheckTimer replaces it.
 */
namespace WebSensorParser.Verifiers
{
  public class SensVerifier : BaseVerifier
  {
    public const string NOT_AVAILABLE_ABBR = "n/a";
    public SensVerifier()
    {
      Timer = 10;
    }

    protected static double CheckValue(string value, string valDesc)
    {
      return ParseHelper.StringToDouble(value, valDesc);
    }

    protected static string CheckTempU(string tempU)
    {
      ParseHelper.CheckString(tempU, "tempU", inputLenMin: 0, inputLenMax: 17, regex: "^((C)|(F)|(n/a))$");
      // The pattern already limits the input to "C", "F" or "n/a", so only "n/a" reaches the
      // fallback, and an empty string fails the pattern.
      return tempU == "C" || tempU == "F" ? tempU : NOT_AVAILABLE_ABBR;
    }

    protected static void CheckCompType(string compType, string tempU, out string _compTypeCDB, out string _compType)
    {
      ParseHelper.CheckString(compType, "compType", inputLenMin: 0, inputLenMax: 17, regex: "^((Absolute humidity)|(Specific humidity)|(Mixing proportion)|(Specific enthalpy)|(Dew point)|(n/a))$");

      switch (compType)
      {
        case "Absolute humidity":
          _compTypeCDB = "AbsHum";
          _compType = _compTypeCDB;
          break;
        case "Specific humidity":
          _compTypeCDB = "SpecHum";
          _compType = _compTypeCDB;
          break;
        case "Mixing proportion":
          _compTypeCDB = "MixPro";
          _compType = _compTypeCDB;
          break;
        case "Specific enthalpy":
          _compTypeCDB = "SpecEnt";
          _compType = _compTypeCDB;
          break;
        // Dew point gets its short name only with a known temperature unit. "Dew point" with "F"
        // gives DewPoint and DewPointF, but with "n/a" both outputs become "n/a".
        case "Dew point":
          _compType = "DewPoint";
          switch (tempU)
          {
            case "C": _compTypeCDB = "DewPointC"; break;
            case "F": _compTypeCDB = "DewPointF"; break;
            default:
              _compTypeCDB = NOT_AVAILABLE_ABBR;
              _compType = _compTypeCDB;
              break;
          }
          break;
        default:
          _compTypeCDB = NOT_AVAILABLE_ABBR;
          _compType = _compTypeCDB;
          break;
      }
    }

    protected static string CheckPressureU(string pressureU)
    {
      ParseHelper.CheckString(pressureU, "pressureU", inputLenMin: 0, inputLenMax: 17, regex: "^((hPa)|(PSI)|(inHg)|(mBar)|(oz/in\\^2)|(mmHg)|(inH2O)|(kPa)|(n/a))$");
      switch (pressureU)
      {
        case "hPa": return "hPa";
        case "PSI": return "PSI";
        case "inHg": return "inHg";
        case "mBar": return "mBar";
        // This is the only renamed unit: the slash and caret are dropped. The regex escapes the
        // caret so it matches literally.
        case "oz/in^2": return "ozin2";
        case "mmHg": return "mmHg";
        case "inH2O": return "inH2O";
        case "kPa": return "kPa";
        default: return NOT_AVAILABLE_ABBR;
      }
    }

    protected static void VerifyTxHxUnitQuantCodes(bool hasT, bool hasCV, bool hasP, string tempU, string compType, string pressureU)
    {
      // The checks compare against "n/a", so the arguments must be the normalized results of the
      // Check methods above. A temperature unit is required for both temperature and computed
      // values.
      if ((hasT || hasCV) && tempU == NOT_AVAILABLE_ABBR)
        throw new ParseException("VerifyTxHxUnitQuantCodes: Unknown temperature unit");

      if (hasCV && compType == NOT_AVAILABLE_ABBR)
        throw new ParseException("VerifyTxHxUnitQuantCodes: Unknown computed value quantity");

      if (hasP && pressureU == NOT_AVAILABLE_ABBR)
        throw new ParseException("VerifyTxHxUnitQuantCodes: Unknown pressure unit");
    }
  }
}
