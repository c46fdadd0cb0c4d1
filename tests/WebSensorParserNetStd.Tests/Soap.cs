/*
 * Builds the XML the tests send. X turns name=value text into child elements. Envelope wraps them
 * in a SOAP envelope whose method element sits in a namespace ending with the schema name. Parse
 * sends that to WebSensorXmlConverter and asserts both the reported method and the verifier type.
 */
using System.Linq;
using WebSensorParserNetStd.Converters;

namespace WebSensorParserNetStd.Tests
{
	/// <summary>
	/// Builds the SOAP messages the tests send.
	/// </summary>
	internal static class Soap
	{
		/// <summary>
		/// Elements from "name=value|name=value".
		/// </summary>
		public static string X(string pairs)
		{
			// Each pair splits on its first '=' only, so a value may contain '='. An empty value
			// gives an empty element, and a pair without '=' throws IndexOutOfRangeException.
			return string.Concat(pairs.Split('|').Select(pair => pair.Split(new[] { '=' }, 2))
				.Select(nv => $"<{nv[0]}>{nv[1]}</{nv[0]}>"));
		}

		/// <summary>
		/// Only the method element declares the default namespace, so the body elements from X
		/// inherit it.
		/// </summary>
		public static string Envelope(string method, string schema, string body)
		{
			return "<?xml version=\"1.0\" encoding=\"utf-8\"?>"
				+ "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>"
				+ $"<{method} xmlns=\"http://meldavia.cz/schemas/{schema}\">{body}</{method}>"
				+ "</soap:Body></soap:Envelope>";
		}

		/// <summary>
		/// IsType requires the exact type, so a verifier of a derived type would fail the test.
		/// </summary>
		public static T Parse<T>(string method, string schema, string body, SoapMethodEnum expected)
		{
			var result = WebSensorXmlConverter.Parse(Envelope(method, schema, body), out SoapMethodEnum found);
			Xunit.Assert.Equal(expected, found);
			return Xunit.Assert.IsType<T>(result);
		}
	}
}
