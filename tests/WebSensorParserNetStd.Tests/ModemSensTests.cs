/*
 * Runs modem TxHx messages through the converter and checks the ModemSensVerifier fields and three
 * refusals. Parse wraps a body in the InsertModemTxHxSample envelope and asserts the ModemSens
 * method; H7531 is the shared message that tests vary with Replace.
 */
using WebSensorParser.Verifiers;
using WebSensorParserNetStd.Converters;
using Xunit;
using static WebSensorParserNetStd.Tests.Soap;

namespace WebSensorParserNetStd.Tests
{
	public class ModemSensTests
	{
		/// <summary>
		/// Uses sn rather than passKey, and sn is expected to fill PassKey; address is expected as
		/// Address 12.
		/// </summary>
		private const string H7531 = "sn=17961040|device=4661|address=12|temp=20.5|relHum=48.0|compQuant=9.1|pressure=1001.6"
			+ "|re1=1|re2=0|in1=0|in2=1|in3=0|compType=Dew point|tempU=C|pressureU=hPa|timer=60";

		private static ModemSensVerifier Parse(string body)
		{
			return Soap.Parse<ModemSensVerifier>("InsertModemTxHxSample", "soapTxHx.xsd", X(body), SoapMethodEnum.ModemSens);
		}

		[Fact]
		public void ParsesModemMessage()
		{
			var v = Parse(H7531);
			Assert.Equal((17961040, 4661, 12), (v.PassKey, v.Device, v.Address));
			Assert.Equal((20.5, 48.0, 9.1, 1001.6, "DewPointC", "hPa"), (v.Temp, v.RelHum, v.CompQuant, v.Pressure, v.CompTypeCDB, v.PressureU));
			// Re1ErrCode stays 0 when re1 holds a plain relay value.
			Assert.Equal((true, false, false, true, false, 0), (v.Re1, v.Re2, v.In1, v.In2, v.In3, v.Re1ErrCode));
		}

		[Fact]
		public void RefusesModemErrors()
		{
			// A relay value of -10001 is refused as a relay error rather than read as a state.
			Assert.Equal("Relay 1 value error", Assert.Throws<ParseException>(() => Parse(H7531.Replace("re1=1", "re1=-10001"))).Message);
			// Serial number 99999999 is refused, with the number quoted in the message.
			Assert.Contains("SN = 99999999", Assert.Throws<ParseException>(() => Parse(H7531.Replace("17961040", "99999999"))).Message);
			// Kind 4352 (skP8511) is neither a T nor an H kind, so the modem parser refuses it.
			Assert.Equal("Txxxx or Hxxxx device expected but kind is (skP8511)", Assert.Throws<ParseException>(() => Parse(H7531.Replace("4661", "4352"))).Message);
		}
	}
}
