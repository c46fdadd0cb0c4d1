/*
 * Validates a HxxxxCO2 report from an XML method node in the same way as the Hxxxx parser, but
 * with a co2 value and lev1 to lev3 instead of pressure and binary inputs. Parse and ParseV2 pass
 * child element texts to CheckAll or CheckAllV2. These forward most fields to the TxxxxCO2Verifier
 * checks and then parse the two relays themselves. A HxxxxCO2Diag built from the verified device
 * code then checks device support and unit and quantity codes. Failures other than ParseException
 * are wrapped in a ParseException.
 */
using System;
using System.Xml;

namespace WebSensorParser.Verifiers
{
	public static class HxxxxCO2Parser
	{
		public static HxxxxCO2Verifier Parse(XmlNode methodNode)
		{
			try
			{
				HxxxxCO2Verifier verifier = new HxxxxCO2Verifier();
				// Arguments follow this class's CheckAll signature, with re1 and re2 placed before
				// lev1 to lev3. The overload reorders them for the inherited call.
				verifier.CheckAll(
					ParserBase.GetChildNodeByName(methodNode, "passKey").InnerText,
					ParserBase.GetChildNodeByName(methodNode, "device").InnerText,
					ParserBase.GetChildNodeByName(methodNode, "alarms").InnerText,
					ParserBase.GetChildNodeByName(methodNode, "tempU").InnerText,
					ParserBase.GetChildNodeByName(methodNode, "timer").InnerText,
					ParserBase.GetChildNodeByName(methodNode, "compType").InnerText,
					ParserBase.GetChildNodeByName(methodNode, "temp").InnerText,
					ParserBase.GetChildNodeByName(methodNode, "relHum").InnerText,
					ParserBase.GetChildNodeByName(methodNode, "compQuant").InnerText,
					ParserBase.GetChildNodeByName(methodNode, "co2").InnerText,
					ParserBase.GetChildNodeByName(methodNode, "re1").InnerText,
					ParserBase.GetChildNodeByName(methodNode, "re2").InnerText,
					ParserBase.GetChildNodeByName(methodNode, "lev1").InnerText,
					ParserBase.GetChildNodeByName(methodNode, "lev2").InnerText,
					ParserBase.GetChildNodeByName(methodNode, "lev3").InnerText);

				// Built only after CheckAll, because verifier.Device is read from the checked
				// device text.
				var diag = new HxxxxCO2Diag((ushort)verifier.Device);
				diag.CheckDeviceIsSupported();
				verifier.VerifyUnitQuantCodes(diag);

				return verifier;
			}
			catch (ParseException)
			{
				// Keeps ParseException from being wrapped again.
				throw;
			}
			catch (Exception ex)
			{
				// Any other failure becomes a ParseException, with the cause kept as the inner
				// exception.
				throw new ParseException("Failed to parse: " + ex.Message, ex);
			}
		}

		public static HxxxxCO2Verifier ParseV2(XmlNode methodNode)
		{
			try
			{
				HxxxxCO2Verifier verifier = new HxxxxCO2Verifier();
				// The V2 form differs only in taking alarms1 and alarms2 in place of a single
				// alarms string.
				verifier.CheckAllV2(
					ParserBase.GetChildNodeByName(methodNode, "passKey").InnerText,
					ParserBase.GetChildNodeByName(methodNode, "device").InnerText,
					ParserBase.GetChildNodeByName(methodNode, "alarms1").InnerText,
					ParserBase.GetChildNodeByName(methodNode, "alarms2").InnerText,
					ParserBase.GetChildNodeByName(methodNode, "tempU").InnerText,
					ParserBase.GetChildNodeByName(methodNode, "timer").InnerText,
					ParserBase.GetChildNodeByName(methodNode, "compType").InnerText,
					ParserBase.GetChildNodeByName(methodNode, "temp").InnerText,
					ParserBase.GetChildNodeByName(methodNode, "relHum").InnerText,
					ParserBase.GetChildNodeByName(methodNode, "compQuant").InnerText,
					ParserBase.GetChildNodeByName(methodNode, "co2").InnerText,
					ParserBase.GetChildNodeByName(methodNode, "re1").InnerText,
					ParserBase.GetChildNodeByName(methodNode, "re2").InnerText,
					ParserBase.GetChildNodeByName(methodNode, "lev1").InnerText,
					ParserBase.GetChildNodeByName(methodNode, "lev2").InnerText,
					ParserBase.GetChildNodeByName(methodNode, "lev3").InnerText);

				var diag = new HxxxxCO2Diag((ushort)verifier.Device);
				diag.CheckDeviceIsSupported();
				verifier.VerifyUnitQuantCodes(diag);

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

	public class HxxxxCO2Verifier : TxxxxCO2Verifier
	{
		public bool Re1 { get; private set; }
		public bool Re2 { get; private set; }

		/// <summary>
		/// The relay flags are the only fields this class adds. They are parsed by the inherited
		/// CheckBinValue.
		/// </summary>
		private void CheckPart(string re1, string re2)
		{
			Re1 = CheckBinValue(re1, "Re1");
			Re2 = CheckBinValue(re2, "Re2");
		}

		/// <summary>
		/// Forwards thirteen arguments without re1 and re2, which resolves to the inherited
		/// CheckAll. The relays are parsed afterwards.
		/// </summary>
		public void CheckAll(string passKey, string device, string alarms, string tempU, string timer, string compType,
			string temp, string relHum, string compQuant, string co2, string re1, string re2, string lev1, string lev2, string lev3)
		{
			CheckAll(passKey, device, alarms, tempU, timer, compType, temp, relHum, compQuant, co2, lev1, lev2, lev3);
			CheckPart(re1, re2);
		}

		/// <summary>
		/// Same as CheckAll, but calls the inherited CheckAllV2 with both alarm strings.
		/// </summary>
		public void CheckAllV2(string passKey, string device, string alarms1, string alarms2, string tempU, string timer, string compType,
			string temp, string relHum, string compQuant, string co2, string re1, string re2, string lev1, string lev2, string lev3)
		{
			CheckAllV2(passKey, device, alarms1, alarms2, tempU, timer, compType, temp, relHum, compQuant, co2, lev1, lev2, lev3);
			CheckPart(re1, re2);
		}
	}
}
