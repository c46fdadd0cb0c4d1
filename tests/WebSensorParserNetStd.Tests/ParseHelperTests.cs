/*
 * Tests the low-level helpers directly: integer and decimal parsing with its length, range and
 * value checks, reading and writing the MSx four-byte float format, and the lookup of quantity and
 * unit pairs.
 */
using System;
using System.Collections.Generic;
using Comet.Utils.ConvertUtils;
using WebSensorParser.Verifiers;
using WebSensorParserNetStd.Converters;
using Xunit;

namespace WebSensorParserNetStd.Tests
{
	public class ParseHelperTests
	{
		[Fact]
		public void StringToIntChecksLengthRangeAndForbiddenValues()
		{
			// Positional arguments are the text, the field name, length bounds 1 to 3, a pattern,
			// output bounds 1 to 100 and forbidden values; 42 meets every check.
			Assert.Equal(42, ParseHelper.StringToInt("42", "x", 1, 3, "^[0-9]+$", 1, 100, new[] { 0 }));
			Assert.StartsWith("Incorrect length of 'x'", Assert.Throws<ParseException>(() => ParseHelper.StringToInt("1234", "x", inputLenMax: 3)).Message);
			Assert.StartsWith("Parsed 'x' is out of range", Assert.Throws<ParseException>(() => ParseHelper.StringToInt("101", "x", outputMin: 1, outputMax: 100)).Message);
			// "00000000" parses to 0 and hits the forbidden list, so the leading zeros alone do
			// not cause the refusal.
			Assert.Contains("can not have this value", Assert.Throws<ParseException>(() => ParseHelper.StringToInt("00000000", "passKey", forbiddenOutputValues: new[] { 0 })).Message);
			// With only defaults, text holding a letter is still refused.
			Assert.Throws<ParseException>(() => ParseHelper.StringToInt("4x", "x"));
		}

		[Fact]
		public void StringToDoubleReadsOnlyPlainDecimals()
		{
			Assert.Equal(-12.5, ParseHelper.StringToDouble("-12.5", "x"));
			// A comma is not taken as the decimal separator.
			Assert.Throws<ParseException>(() => ParseHelper.StringToDouble("12,5", "x"));
		}

		[Fact]
		public void MsxBytesToFloatReadsAValueOrAnErrorCode()
		{
			Assert.True(ParseHelper.MsxBytesToFloat(new byte[] { 0x00, 0x00, 0x50, 0x40 }, out float value, out _));
			Assert.Equal(3.25f, value);

			// These bytes are read as an error, so false comes back with code 3 in place of a
			// value.
			Assert.False(ParseHelper.MsxBytesToFloat(new byte[] { 0x03, 0x00, 0x80, 0x7F }, out _, out byte error));
			Assert.Equal(3, error);
		}

		[Fact]
		public void MsxFloatHexRefusesNaNAndReadsBack()
		{
			Assert.Throws<ArgumentOutOfRangeException>(() => ParseHelper.CSharpFloatToMsxFloatHexString(float.NaN));
			// The string lists the same bytes, in the same order, that MsxBytesToFloat read as
			// 3.25 above.
			Assert.Equal("00005040", ParseHelper.CSharpFloatToMsxFloatHexString(3.25f));

			// Writing, then reading back through Hexa.StringToByteArray, has to give the same
			// value.
			string hex = ParseHelper.CSharpFloatToMsxFloatHexString(-18.5f);
			Assert.True(ParseHelper.MsxBytesToFloat(Hexa.StringToByteArray(hex, true), out float value, out _));
			Assert.Equal(-18.5f, value);
		}

		[Fact]
		public void GetQUGivesTheQuantityWithItsUnit()
		{
			// Relative humidity yields a unit without one being named.
			Assert.Equal("%", WebSensorXmlConverter.GetQU(WebSensorXmlConverter.QCODE_RelHum).Unit.Name);

			var temp = WebSensorXmlConverter.GetQU(WebSensorXmlConverter.QCODE_Temp, WebSensorXmlConverter.UCODE_F);
			Assert.Equal("Temperature", temp.Quantity.Name);
			Assert.Equal("°F", temp.Unit.Name);
			// Temperature needs a unit code, so the lookup without one throws; pairing it with a
			// pressure unit throws as well.
			Assert.Throws<KeyNotFoundException>(() => WebSensorXmlConverter.GetQU(WebSensorXmlConverter.QCODE_Temp));

			Assert.Throws<KeyNotFoundException>(() => WebSensorXmlConverter.GetQU(WebSensorXmlConverter.QCODE_Temp, WebSensorXmlConverter.UCODE_hPa));
		}
	}
}
