/*
 * Reads a third-party device's XML method node into a verified channel set. Parse first stores
 * each "channel" child's raw strings in a _3rdPtyDevVerifier. CheckAll then validates the serial
 * number, device code, timer and every stored channel, and last the device code must pass
 * _3rdPtyDevDiag. This verifier accepts binary channels and numbers channels 1 to 32. It decodes
 * analog values from a 16-character hex string as a double and requires serial numbers from
 * 50000000 to 50999999.
 */
using System;
using System.Xml;
using Comet.Utils.ConvertUtils;

namespace WebSensorParser.Verifiers
{
  public static class _3rdPtyDevParser
  {
    public static _3rdPtyDevVerifier Parse(XmlNode methodNode)
    {
      try
      {
        var verifier = new _3rdPtyDevVerifier ();
        foreach (XmlNode chNode in methodNode.ChildNodes)
        {
          if (chNode.LocalName != "channel")
            continue;

          // The positional arguments skip the length and pattern checks but bound the number to
          // 1..LastChNum, so "33" throws here. SetSoapChanPars repeats the range check and also
          // rejects a second node with the same number.
          int chNum = ParseHelper.StringToInt(ParserBase.GetChildNodeByName(chNode, "number").InnerText, "channel.number", null, null, null, 1, verifier.LastChNum);

          verifier.SetSoapChanPars(chNum,

            ParserBase.GetChildNodeByName(chNode, "enabled").InnerText,
            ParserBase.GetChildNodeByName(chNode, "name").InnerText,
            ParserBase.GetChildNodeByName(chNode, "unit").InnerText,
            ParserBase.GetChildNodeByName(chNode, "decimalPlaces").InnerText,
            ParserBase.GetChildNodeByName(chNode, "binDesc0").InnerText,
            ParserBase.GetChildNodeByName(chNode, "binDesc1").InnerText,
            ParserBase.GetChildNodeByName(chNode, "isBinary").InnerText,
            ParserBase.GetChildNodeByName(chNode, "value").InnerText,
            "", // no "textvalue"
            ParserBase.GetChildNodeByName(chNode, "state").InnerText,
            ParserBase.GetChildNodeByName(chNode, "alarm").InnerText);
        }

        // This must follow the channel loop, because CheckAll validates only channels already
        // stored. It also sets Device, which the next line reads.
        verifier.CheckAll(
          ParserBase.GetChildNodeByName(methodNode, "serialNumber").InnerText,
          ParserBase.GetChildNodeByName(methodNode, "kind").InnerText,
          ParserBase.GetChildNodeByName(methodNode, "timer").InnerText);

        // The ushort cast cannot truncate because CheckDevice limits Device to 1..65535.
        new _3rdPtyDevDiag((ushort)verifier.Device).CheckDeviceIsSupported();

        return verifier;
      }
      catch (ParseException)
      {
        // A ParseException passes through unchanged, so its message is not wrapped twice. Any
        // other exception becomes a ParseException with "Failed to parse:" prefixed and the
        // original kept as the inner exception.
        throw;
      }
      catch (Exception ex)
      {
        throw new ParseException("Failed to parse: " + ex.Message, ex);
      }
    }
  }

  public class _3rdPtyDevVerifier : DynSensVerifierBase
  {
    public override int LastChNum
    {
      get
      {
        return 32;
      }
    }

    protected override bool AcceptsBinary
    {
      get
      {
        return true;
      }
    }
    override protected double CheckValue(string floatVal, string textVal, int chNum)
    {
      try
      {
        ParseHelper.CheckString(floatVal, string.Format("channel[{0}].floatVal", chNum), 16, 16);

        var floatBytes = new byte[0];
        try
        {
          floatBytes = Hexa.StringToByteArray(floatVal, true);
        }
        catch
        {
          throw new Exception("Bad format");
        }

        // The length check above demands exactly 16 characters. BitConverter reads 8 bytes from
        // index 0 in the machine's byte order.
        double tempDouble = BitConverter.ToDouble(floatBytes, 0);

        // Non-finite values map to MS_VAL_ERR_BASE minus 1, 2 or 3. NaN gives -1000000001,
        // positive infinity -1000000002 and negative infinity -1000000003.
        if (double.IsNaN(tempDouble))
          return -1000000001;

        if (double.IsPositiveInfinity(tempDouble))
          return -1000000002;

        if (double.IsNegativeInfinity(tempDouble))
          return -1000000003;

        return tempDouble;
      }
      catch (Exception ex)
      {
        throw new ParseException(string.Format("Failed to parse channel[{0}].FloatVal: {1} : {2}", chNum, floatVal, ex.Message), ex);
      }
    }

    /// <summary>
    /// PassKey is already parsed by CheckPassKey, which CheckAll runs just before this. For
    /// example, 50123456 passes and 51000000 throws.
    /// </summary>
    override protected void CheckSNRange()
    {
      if (PassKey < 50000000 || PassKey > 50999999)
        throw new ParseException(string.Format("3rd party device serial number ({0}) must be in this range: 50000000 <= SerialNumber <= 50999999",
          PassKey));
    }
  }
}
