/*
 * Validates a two-channel P2520 report. Each channel element's texts go through the inherited
 * SetSoapChanPars, with fixed literals for positions the XML does not carry. CheckAll then checks
 * sn, kind and tmr. A P2520Diag built from the verified device code checks that the device is
 * supported. The overrides limit channels to 2, reject binary channels and decode each value from
 * an 8-character hex string.
 */
using System;
using System.Xml;
using Comet.Utils.ConvertUtils;

namespace WebSensorParser.Verifiers
{
	public static class P2520Parser
	{
		public static P2520Verifier Parse(XmlNode methodNode)
		{
			try
			{
				P2520Verifier verifier = new P2520Verifier();
				foreach (XmlNode node in methodNode.ChildNodes)
				{
					var channelNum = ParserBase.CheckNodeIsC(node.LocalName);

					if (channelNum != 0)
					{
						// The literals "0", "1", "0" and "0" fill parameter positions that have no
						// element in this report format.
						verifier.SetSoapChanPars(
							channelNum,
							ParserBase.GetChildNodeByName(node, "e").InnerText,
							ParserBase.GetChildNodeByName(node, "n").InnerText,
							ParserBase.GetChildNodeByName(node, "u").InnerText,
							ParserBase.GetChildNodeByName(node, "p").InnerText,
							"0",
							"1",
							"0",
							ParserBase.GetChildNodeByName(node, "f").InnerText,
							ParserBase.GetChildNodeByName(node, "v").InnerText,
							"0",
							ParserBase.GetChildNodeByName(node, "a").InnerText
						);
					}
				}

				verifier.CheckAll(
					ParserBase.GetChildNodeByName(methodNode, "sn").InnerText,
					ParserBase.GetChildNodeByName(methodNode, "kind").InnerText,
					ParserBase.GetChildNodeByName(methodNode, "tmr").InnerText
				);

				// Built after CheckAll, so Device holds the verified kind code.
				var diag = new P2520Diag((ushort)verifier.Device);
				diag.CheckDeviceIsSupported();

				return verifier;
			}
			catch (ParseException)
			{
				throw;
			}
			catch (Exception ex)
			{
				throw new ParseException("Failed to parse: " + ex.Message, ex);
			}
		}
	}

	public class P2520Verifier : DynSensVerifierBase
	{
		/// <summary>
		/// Channel numbers above 2 are outside the accepted range for this device.
		/// </summary>
		public override int LastChNum => 2;

		protected override bool AcceptsBinary => false;

		protected override double CheckValue(string floatVal, string textVal, int chNum)
		{
			try
			{
				// The value must be 8 characters, which the hex conversion turns into 4 bytes.
				ParseHelper.CheckString(floatVal, $"channel[{chNum}].floatVal", 8, 8);

				byte[] parsedBytes = new byte[0];
				try
				{
					parsedBytes = Hexa.StringToByteArray(floatVal, true);
				}
				catch
				{
					throw new Exception("Bad format");
				}

				// Turning the four bytes into a number, including any error encoding, is left
				// entirely to this helper.
				return ParseHelper.MsxBytesToFlatErrorAsNegativeGiga(parsedBytes);
			}
			catch (Exception ex)
			{
				// Both hex failures and helper failures are reported with the channel number and
				// the raw text.
				throw new ParseException($"Failed to parse channel[{chNum}].FloatVal: " + floatVal + " : " + ex.Message, ex);
			}
		}
	}
}
