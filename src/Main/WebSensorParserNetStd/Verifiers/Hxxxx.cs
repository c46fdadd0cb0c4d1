/*
 * Validates a Hxxxx-type report read from an XML method node and returns a filled HxxxxVerifier.
 * Parse and ParseV2 read the text of named child elements and pass it to CheckAll or CheckAllV2,
 * which run the inherited checks and then set the relay, input and input-alarm state. Next, a
 * diagnostic object built from the parsed device code checks that the device is supported and that
 * the unit and quantity codes match it. The two entry points differ only in the alarm fields: one
 * alarms string with no/hi/lo input tokens, or two alarm strings with no/ac tokens. Any failure
 * other than ParseException is wrapped in a ParseException, so callers catch one type.
 */
using System;
using Comet.Utils.ConvertUtils;
using System.Xml;

namespace WebSensorParser.Verifiers
{
	public static class HxxxxParser
	{
		public static HxxxxVerifier Parse(XmlNode methodNode)
		{
			try
			{
				HxxxxVerifier verifier = new HxxxxVerifier();
				// CheckAll must run before the diagnostic step below, because verifier.Device is
				// only read after the device text has been checked here.
				verifier.CheckAll(
					ParserBase.GetChildNodeByName(methodNode, "passKey").InnerText,
					ParserBase.GetChildNodeByName(methodNode, "device").InnerText,
					ParserBase.GetChildNodeByName(methodNode, "alarms").InnerText,
					ParserBase.GetChildNodeByName(methodNode, "tempU").InnerText,
					ParserBase.GetChildNodeByName(methodNode, "timer").InnerText,
					ParserBase.GetChildNodeByName(methodNode, "compType").InnerText,
					ParserBase.GetChildNodeByName(methodNode, "pressureU").InnerText,
					ParserBase.GetChildNodeByName(methodNode, "temp").InnerText,
					ParserBase.GetChildNodeByName(methodNode, "relHum").InnerText,
					ParserBase.GetChildNodeByName(methodNode, "compQuant").InnerText,
					ParserBase.GetChildNodeByName(methodNode, "pressure").InnerText,
					ParserBase.GetChildNodeByName(methodNode, "re1").InnerText,
					ParserBase.GetChildNodeByName(methodNode, "re2").InnerText,
					ParserBase.GetChildNodeByName(methodNode, "in1").InnerText,
					ParserBase.GetChildNodeByName(methodNode, "in2").InnerText,
					ParserBase.GetChildNodeByName(methodNode, "in3").InnerText,
					ParserBase.GetChildNodeByName(methodNode, "inAlarms").InnerText);

				// The device code is cast to ushort for the diagnostic object. Support is checked
				// before the unit codes are compared against it.
				HxxxxDiag diag = new HxxxxDiag((ushort)verifier.Device);
				diag.CheckDeviceIsSupported();
				verifier.VerifyUnitQuantCodes(diag);

				return verifier;
			}
			catch (ParseException)
			{
				// A ParseException is rethrown unchanged so that it is not wrapped a second time
				// by the general handler below.
				throw;
			}
			catch (Exception ex)
			{
				// Any other exception, for example one raised while reading a child element,
				// becomes a ParseException. The original message is kept in the text and the
				// exception is kept as the inner exception.
				throw new ParseException("Failed to parse: " + ex.Message, ex);
			}
		}

		public static HxxxxVerifier ParseV2(XmlNode methodNode)
		{
			try
			{
				HxxxxVerifier verifier = new HxxxxVerifier();
				// Same flow as Parse, but with two alarm strings and the V2 input-alarm token set.
				verifier.CheckAllV2(
					ParserBase.GetChildNodeByName(methodNode, "passKey").InnerText,
					ParserBase.GetChildNodeByName(methodNode, "device").InnerText,
					ParserBase.GetChildNodeByName(methodNode, "alarms1").InnerText,
					ParserBase.GetChildNodeByName(methodNode, "alarms2").InnerText,
					ParserBase.GetChildNodeByName(methodNode, "tempU").InnerText,
					ParserBase.GetChildNodeByName(methodNode, "timer").InnerText,
					ParserBase.GetChildNodeByName(methodNode, "compType").InnerText,
					ParserBase.GetChildNodeByName(methodNode, "pressureU").InnerText,
					ParserBase.GetChildNodeByName(methodNode, "temp").InnerText,
					ParserBase.GetChildNodeByName(methodNode, "relHum").InnerText,
					ParserBase.GetChildNodeByName(methodNode, "compQuant").InnerText,
					ParserBase.GetChildNodeByName(methodNode, "pressure").InnerText,
					ParserBase.GetChildNodeByName(methodNode, "re1").InnerText,
					ParserBase.GetChildNodeByName(methodNode, "re2").InnerText,
					ParserBase.GetChildNodeByName(methodNode, "in1").InnerText,
					ParserBase.GetChildNodeByName(methodNode, "in2").InnerText,
					ParserBase.GetChildNodeByName(methodNode, "in3").InnerText,
					ParserBase.GetChildNodeByName(methodNode, "inAlarms").InnerText);

				HxxxxDiag diag = new HxxxxDiag((ushort)verifier.Device);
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

	public class HxxxxVerifier : TxHxNoCO2Verifier
	{
		/// <summary>
		/// The three input alarms go into bits 4, 5 and 6 of AlarmsLo and AlarmsHi.
		/// </summary>
		private const int IN_ALARMS_OFFSET = 4;

		/// <summary>
		/// Hides the inherited Diag with a typed view. The 'as' cast yields null when the stored
		/// diagnostic is not a HxxxxDiag.
		/// </summary>
		public new HxxxxDiag Diag => base.Diag as HxxxxDiag;
		public bool Re1 { get; private set; }
		public bool Re2 { get; private set; }
		public bool In1 { get; private set; }
		public bool In2 { get; private set; }
		public bool In3 { get; private set; }

		private void CheckPart(string re1, string re2, string in1, string in2, string in3)
		{
			Re1 = CheckBinValue(re1, "Re1");
			Re2 = CheckBinValue(re2, "Re2");

			In1 = CheckBinValue(in1, "In1");
			In2 = CheckBinValue(in2, "In2");
			In3 = CheckBinValue(in3, "In3");
		}

		private void CheckInAlarms(string inAlarms)
		{
			// Requires exactly 8 characters: three two-letter tokens joined by commas, for example
			// "no,hi,lo".
			ParseHelper.CheckString(inAlarms, "inAlarms", 8, 8, "^((no|hi|lo),(no|hi|lo),(no|hi|lo))$");
			for (int i = 0; i < 3; i++)
			{
				// For "no,hi,lo": i=0 reads "no" and passes false for bit 4 of both masks. i=1
				// reads "hi", so bit 5 gets true in AlarmsHi. i=2 reads "lo", so bit 6 gets true
				// in AlarmsLo.
				AlarmsLo = Numerics.SetBit(AlarmsLo, i + IN_ALARMS_OFFSET, inAlarms.Substring(i * 3, 2) == "lo");
				AlarmsHi = Numerics.SetBit(AlarmsHi, i + IN_ALARMS_OFFSET, inAlarms.Substring(i * 3, 2) == "hi");
			}
		}

		private void CheckInAlarmsV2(string inAlarms)
		{
			// The V2 tokens are "no" or "ac", for example "ac,no,ac". Only AlarmsHi bits 4 to 6
			// are written, and AlarmsLo is left as the inherited checks set it.
			ParseHelper.CheckString(inAlarms, "inAlarms", 8, 8, "^((no|ac),(no|ac),(no|ac))$");
			for (int i = 0; i < 3; i++)
			{
				AlarmsHi = Numerics.SetBit(AlarmsHi, i + IN_ALARMS_OFFSET, inAlarms.Substring(i * 3, 2) == "ac");
			}
		}

		/// <summary>
		/// Runs the eleven-argument inherited CheckAll first, then the relays and inputs, then the
		/// input alarms. The input alarms are written into AlarmsLo and AlarmsHi after the
		/// inherited step has run.
		/// </summary>
		public void CheckAll(string passKey, string device, string alarms, string tempU, string timer, string compType, string pressureU,
			string temp, string relHum, string compQuant, string pressure, string re1, string re2, string in1, string in2, string in3, string inAlarms)
		{
			CheckAll(passKey, device, alarms, tempU, timer, compType, pressureU, temp, relHum, compQuant, pressure);
			CheckPart(re1, re2, in1, in2, in3);
			CheckInAlarms(inAlarms);
		}

		/// <summary>
		/// The V2 counterpart: the inherited CheckAllV2 handles both alarm strings, then the same
		/// relay and input parsing runs, followed by the ac-style input alarms.
		/// </summary>
		public void CheckAllV2(string passKey, string device, string alarms1, string alarms2, string tempU, string timer, string compType, string pressureU,
			string temp, string relHum, string compQuant, string pressure, string re1, string re2, string in1, string in2, string in3, string inAlarms)
		{
			CheckAllV2(passKey, device, alarms1, alarms2, tempU, timer, compType, pressureU, temp, relHum, compQuant, pressure);
			CheckPart(re1, re2, in1, in2, in3);
			CheckInAlarmsV2(inAlarms);
		}
	}
}
