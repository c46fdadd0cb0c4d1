/*
 * Feeds hand-built SOAP messages for each device family through WebSensorXmlConverter.Parse, then
 * checks the verifier's fields, the reported SoapMethodEnum and the refusals of malformed input.
 * Each body is built with Soap.X from name=value pairs. Soap.Parse wraps it in an envelope whose
 * method element and schema name pick the parser, and asserts the expected method and exact
 * verifier type. Several bodies put fields or channels out of order, so the tests expect parsing
 * not to depend on element order. The four constants are shared messages that tests extend with
 * alarm lists or alter with Replace.
 */
using System.Linq;
using System.Xml;
using WebSensorParser.Verifiers;
using WebSensorParserNetStd.Converters;
using Xunit;
using static WebSensorParserNetStd.Tests.Soap;

namespace WebSensorParserNetStd.Tests
{
	public class ConverterTests
	{
		private const string Tx5xx = "passKey=17961032|device=4146|temp=21.5|relHum=40.2|compQuant=7.6|pressure=1013.2"
			+ "|alarms=no,hi,lo,no|compType=Dew point|tempU=C|pressureU=hPa|timer=60";

		private const string Tx5xxCO2 = "passKey=17961033|device=4158|temp=22.0|relHum=35.5|compQuant=6.1|co2=850"
			+ "|alarms=no,no,no,hi|lev1=1|lev2=0|lev3=1|compType=Absolute humidity|tempU=F|timer=30";

		/// <summary>
		/// Starts with in3 and inAlarms and has no alarms element, so each test appends alarms, or
		/// alarms1 and alarms2, itself; a Replace of "no,hi,no" touches only the inAlarms list.
		/// </summary>
		private const string Hx5xx = "in3=1|inAlarms=no,hi,no|passKey=17961034|device=4661|temp=19.0|relHum=55.0|compQuant=9.9"
			+ "|pressure=29.92|compType=Specific humidity|tempU=C|pressureU=inHg|timer=120|re1=1|re2=0|in1=0|in2=1";

		private const string Hx5xxCO2 = "passKey=17961035|device=4637|temp=23.5|relHum=38.0|compQuant=12.0|co2=1210"
			+ "|lev1=0|lev2=1|lev3=0|compType=Mixing proportion|tempU=C|timer=60|re1=0|re2=1";

		[Fact]
		public void ParsesTx5xx()
		{
			var v = Parse<TxxxxVerifier>("InsertTx5xxSample", "soapTx5xx_v2.xsd", X(Tx5xx), SoapMethodEnum.Txxxx);
			Assert.Equal((17961032, 4146, 60), (v.PassKey, v.Device, v.Timer));
			Assert.Equal((21.5, 40.2, 7.6, 1013.2), (v.Temp, v.RelHum, v.CompQuant, v.Pressure));
			// With alarms=no,hi,lo,no the hi in the second position is expected as AlarmsHi 2 and
			// the lo in the third as AlarmsLo 4. compType "Dew point" with tempU=C becomes
			// "DewPointC".
			Assert.Equal(("DewPointC", "hPa", 4, 2), (v.CompTypeCDB, v.PressureU, (int)v.AlarmsLo, (int)v.AlarmsHi));
		}

		[Fact]
		public void ParsesTx5xxCO2()
		{
			var v = Parse<TxxxxCO2Verifier>("InsertTx5xxCO2Sample", "soapTx5xxCO2.xsd", X(Tx5xxCO2), SoapMethodEnum.TxxxxCo2);
			Assert.Equal((850, true, false, true), (v.CO2, v.Lev1, v.Lev2, v.Lev3));
			Assert.Equal(("F", "AbsHum", 8), (v.TempU, v.CompTypeCDB, (int)v.AlarmsHi));
		}

		[Fact]
		public void ParseV2OfTxxxxCO2ReadsTwoAlarmLists()
		{
			var doc = new XmlDocument();
			// ParseV2 is called directly on an element with no namespace, so no envelope or schema
			// lookup takes part. alarms1 is expected to fill AlarmsLo and alarms2 AlarmsHi: ac in
			// the first position gives 1, in the second gives 2.
			doc.LoadXml("<InsertTx5xxCO2Sample>" + X(Tx5xxCO2.Replace("alarms=no,no,no,hi", "alarms1=ac,no,no,no|alarms2=no,ac,no,no")) + "</InsertTx5xxCO2Sample>");
			var v = TxxxxCO2Parser.ParseV2(doc.DocumentElement);
			Assert.Equal((850, 1, 2), (v.CO2, (int)v.AlarmsLo, (int)v.AlarmsHi));
		}

		[Fact]
		public void ParsesHx5xx()
		{
			var v = Parse<HxxxxVerifier>("InsertHx5xxSample", "soapHx5xx.xsd", X(Hx5xx + "|alarms=no,hi,no,no"), SoapMethodEnum.Hxxxx);
			Assert.Equal((29.92, "inHg", "SpecHum"), (v.Pressure, v.PressureU, v.CompTypeCDB));
			Assert.Equal((true, false, false, true, true), (v.Re1, v.Re2, v.In1, v.In2, v.In3));
			// The hi in the second alarms position gives 0x02, as in the Tx5xx case, so 0x20 comes
			// with the hi in the second inAlarms position.
			Assert.Equal(0x20 | 0x02, (int)v.AlarmsHi);
			Assert.True(v.Diag.HasBinInputs);
		}

		[Fact]
		public void ParsesHx5xxV2()
		{
			// inAlarms becomes ac,no,ac, expected to add 0x10 and 0x40 to AlarmsHi next to 0x01
			// from the first alarms2 entry. The third alarms1 entry gives AlarmsLo 4.
			string body = Hx5xx.Replace("no,hi,no", "ac,no,ac") + "|alarms1=no,no,ac,no|alarms2=ac,no,no,no";
			var v = Parse<HxxxxVerifier>("InsertHx5xxSampleV2", "soapHx5xx_v2.xsd", X(body), SoapMethodEnum.Hxxxx_V2);
			Assert.Equal((4, 0x50 | 0x01), ((int)v.AlarmsLo, (int)v.AlarmsHi));
		}

		[Fact]
		public void ParsesHx5xxCO2()
		{
			var v = Parse<HxxxxCO2Verifier>("InsertHx5xxCO2Sample", "soapHx5xxCO2.xsd", X(Hx5xxCO2 + "|alarms=hi,no,no,no"), SoapMethodEnum.HxxxxCo2);
			Assert.Equal((1210, false, true, true), (v.CO2, v.Re1, v.Re2, v.Lev2));
			Assert.Equal(("MixPro", 1), (v.CompTypeCDB, (int)v.AlarmsHi));
		}

		[Fact]
		public void ParsesHx5xxCO2V2()
		{
			var v = Parse<HxxxxCO2Verifier>("InsertHx5xxCO2SampleV2", "soapHx5xxCO2_v2.xsd",
				X(Hx5xxCO2 + "|alarms1=no,ac,no,no|alarms2=no,no,no,ac"), SoapMethodEnum.HxxxxCo2_V2);
			Assert.Equal((1210, 2, 8), (v.CO2, (int)v.AlarmsLo, (int)v.AlarmsHi));
		}

		[Fact]
		public void ParsesP85xx()
		{
			var v = Parse<P85xxVerifier>("InsertP85xxSample", "soapP85xx_v2.xsd",
				X("passKey=20961001|device=4353|timer=60|alarms=no,no,no,lo|tempU=C|temp1=1.5|temp2=-2.5|temp3=3.0|temp4=24.25"), SoapMethodEnum.P85xx);
			// The lo in the fourth alarms position is expected as AlarmsLo 8, and device 4353 as
			// having a fourth channel.
			Assert.Equal((1.5, -2.5, 3.0, 24.25, 8), (v.Temp1, v.Temp2, v.Temp3, v.Temp4, (int)v.AlarmsLo));
			Assert.True(v.Diag.HasChannel(4));
		}

		[Fact]
		public void ParsesP8xxx()
		{
			// Channels arrive as c2, c1, c3. c3 has u=n/a and is expected to yield neither a
			// verified channel nor an alarm bit, even though it is enabled and alarmed lo.
			string body = X("sn=20961002|kind=4355|tmr=10") + "<c2>" + X("v=45.5|u=RH|a=hi|e=1") + "</c2>"
				+ "<c1>" + X("v=-3.1|u=F|a=no|e=1") + "</c1>" + "<c3>" + X("v=0|u=n/a|a=lo|e=1") + "</c3>";
			var v = Parse<P8xxxVerifier>("InsertP8xxxSample", "soapP8xxx.xsd", body, SoapMethodEnum.P8xxx);
			// Sorted by channel number because the order of VerifiedChans is not part of what is
			// checked.
			var chans = v.VerifiedChans.OrderBy(c => c.ChNum).Select(c => (c.ChNum, c.Value, c.QCode, c.UCode));
			// u=RH is expected as unit code "percent"; AlarmsHi 2 comes from channel 2's a=hi.
			Assert.Equal(new[] { (1, -3.1, "P8xTemp", "F"), (2, 45.5, "P8xRelHum", "percent") }, chans);
			Assert.Equal((0, 2), ((int)v.AlarmsLo, (int)v.AlarmsHi));
		}

		[Fact]
		public void ParsesP8xxxBinIn()
		{
			string body = X("name=Hall|sn=20961003|tmr=60|kind=4360")
				+ "<c i=\"1\">" + X("e=1|n=Air|u=C|p=1|v=21.7|a=hi") + "</c>"
				+ "<b i=\"2\">" + X("e=1|n=Door|b0=shut|b1=open|v=1|a=ac") + "</b>";
			var v = Parse<P8xxxBinInVerifier>("InsertP8xxxBinInSample", "soapP8xxxBinIn.xsd", body, SoapMethodEnum.P8xxxBinIn);
			var analog = v.VerifiedChans.Single(c => c.ChNum == 1);
			// The analog u=C is expected as "°C" and p=1 as one decimal place. On the binary
			// channel v=1 gives State true, and a=ac sets AlarmHi.
			Assert.Equal((false, "Air", "°C", 21.7, (byte)1, true), (analog.IsBinary, analog.Name, analog.Unit, analog.Value, analog.DecPlaces, analog.AlarmHi));
			var binary = v.VerifiedChans.Single(c => c.ChNum == 2);
			Assert.Equal((true, true, "open", true), (binary.IsBinary, binary.State, binary.BinDesc1, binary.AlarmHi));
		}

		[Fact]
		public void ParsesP2520()
		{
			string body = X("name=Loop|sn=20961004|tmr=60|kind=4357")
				+ "<c1>" + X("n=Current|v=3.25|f=00005040|u=mA|a=no|p=2|e=1") + "</c1>"
				+ "<c2>" + X("n=Level|v=18.00|f=00009041|u=mA|a=no|p=2|e=0") + "</c2>";
			var v = Parse<P2520Verifier>("InsertP2520Sample", "soapP2520.xsd", body, SoapMethodEnum.P2520);
			// Channel 2 has e=0, so only channel 1 is expected in VerifiedChans.
			var ch = Assert.Single(v.VerifiedChans);
			Assert.Equal((1, "Current", "mA", 3.25, (byte)2), (ch.ChNum, ch.Name, ch.Unit, ch.Value, ch.DecPlaces));
		}

		[Fact]
		public void ParsesMSx()
		{
			string body = X("dscr=Store ßC|sn=21961005|type=6|time=10.12.2026 14:30:00|out=0|timer=600|self=1|acc=0|mem=42");
			// Sixteen channels share one default field set. Channel 1 gets a=1, channel 3 gets an
			// f value expected to be flagged as an error with code 7, and channel 16 gets a first
			// c field of 0.
			for (int i = 1; i <= 16; i++)
			{
				string chan = i == 1 ? "f=0000803F|c=1;1;11;0;0|a=1" : i == 16 ? "f=00000000|c=0;0;255;0;0|a=0"
					: i == 3 ? "f=07000080|c=1;1;14;0;0|a=0" : "f=00009041|c=1;1;3;1;0|a=0";
				body += $"<c{i}>" + X($"n=Ch{i} ßC|v=x|u=ßC|b={(i == 2 ? 1 : 0)}|i=off;on|" + chan) + $"</c{i}>";
			}

			var v = Parse<MSxVerifier>("InsertMSxSample", "soapMSx.xsd", body, SoapMethodEnum.MSx);
			// "ßC" in the description is expected to come back as "°C".
			Assert.Equal(("Store °C", 6, 42, 1, 2), (v.Name, v.Device, v.Mem, (int)v.Alarms1, (int)v.Alarms2));
			// VerifiedChans is indexed by channel number, as index 16 for the sixteenth channel
			// shows.
			Assert.Equal((true, true, "on"), (v.VerifiedChans[1].IsBinary, v.VerifiedChans[1].State, v.VerifiedChans[1].BinDesc1));
			Assert.Equal((18.0f, true, "°C", (byte)1), (v.VerifiedChans[2].Value, v.VerifiedChans[2].IsValueCorrect, v.VerifiedChans[2].Unit, v.VerifiedChans[2].DecimalPlaces));
			Assert.Equal((false, (byte)7), (v.VerifiedChans[3].IsValueCorrect, v.VerifiedChans[3].ValueError));
			Assert.False(v.VerifiedChans[16].RecordActive);
		}

		[Fact]
		public void Parses3rdPartyDevice()
		{
			// A channel comes before the header fields, and the valve has an empty unit and value.
			// The flow value is a hex string that the test expects to read as 21.5.
			string body = "<channel>" + X("number=2|enabled=1|name=Valve|unit=|decimalPlaces=0|binDesc0=closed|binDesc1=open|isBinary=1|value=|state=1|alarm=hi") + "</channel>"
				+ X("serialNumber=50000001|kind=65501|timer=60")
				+ "<channel>" + X("number=1|enabled=1|name=Flow|unit=l/s|decimalPlaces=2|binDesc0=|binDesc1=|isBinary=0|value=0000000000803540|state=0|alarm=no") + "</channel>";
			var v = Parse<_3rdPtyDevVerifier>("Insert3rdPartyDeviceSample", "soap3rdPartyDevice.xsd", body, SoapMethodEnum.ThirdPartyDev);
			var flow = v.VerifiedChans.Single(c => c.ChNum == 1);
			Assert.Equal(("Flow", "l/s", 21.5, (byte)2), (flow.Name, flow.Unit, flow.Value, flow.DecPlaces));
			var valve = v.VerifiedChans.Single(c => c.ChNum == 2);
			Assert.Equal((true, true, "open", true), (valve.IsBinary, valve.State, valve.BinDesc1, valve.AlarmHi));
		}

		[Fact]
		public void RefusesBadMessages()
		{
			// Dropping timer is refused with an XmlException whose message names the element.
			Assert.Contains("'timer'", Assert.Throws<XmlException>(() =>
				WebSensorXmlConverter.Parse(Envelope("InsertTx5xxSample", "soapTx5xx_v2.xsd", X(Tx5xx.Replace("|timer=60", ""))), out _)).Message);
			// The third-party header lacks kind, and the message names the schema's header.
			Assert.Contains("soap3rdPartyDevice.xsd:header", Assert.Throws<XmlException>(() =>
				WebSensorXmlConverter.Parse(Envelope("Insert3rdPartyDeviceSample", "soap3rdPartyDevice.xsd", X("serialNumber=50000001|timer=60")), out _)).Message);
			// A method and schema pair with no parser is refused.
			Assert.Throws<XmlException>(() =>
				WebSensorXmlConverter.Parse(Envelope("InsertTx9xxSample", "soapTx9xx.xsd", X(Tx5xx)), out _));
			// Device 4661 sent under the Tx5xx method fails the kind check and is named skH7531.
			Assert.Equal("Txxxx device expected but kind is (skH7531)", Assert.Throws<ParseException>(() =>
				WebSensorXmlConverter.Parse(Envelope("InsertTx5xxSample", "soapTx5xx_v2.xsd", X(Tx5xx.Replace("4146", "4661"))), out _)).Message);
			// The G makes the first channel's f field non-hex, which is refused with a message
			// ending "Bad format".
			string badHex = X("name=Loop|sn=20961004|tmr=60|kind=4357") + "<c1>" + X("n=Current|v=3.25|f=0000504G|u=mA|a=no|p=2|e=1") + "</c1>"
				+ "<c2>" + X("n=Level|v=18.00|f=00009041|u=mA|a=no|p=2|e=1") + "</c2>";
			Assert.EndsWith("Bad format", Assert.Throws<ParseException>(() =>
				WebSensorXmlConverter.Parse(Envelope("InsertP2520Sample", "soapP2520.xsd", badHex), out _)).Message);
		}
	}
}
