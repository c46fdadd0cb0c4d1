/*
 * Validates an incoming SOAP envelope against embedded XSD schemas, finds the sensor sample method
 * inside its body, and hands that method element to the matching device parser, returning the
 * parser's result as object. The schema set is built lazily, once, from assembly resources and is
 * shared by every Parse call. Parse walks envelope, then body, then the body's first child. It
 * looks up the child's local name in methodsIndex, checks its namespace against methods, and
 * switches on the resulting enum value. Separate lookup tables link quantity codes to allowed unit
 * codes, so GetQU can return display names, binary-state labels and decimal places.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Schema;

namespace WebSensorParserNetStd.Converters
{
	public static class WebSensorXmlConverter
	{
		/// <summary>
		/// Quantity codes. Each is a key in both QuantitiesByCodes and QUs, and GetQU needs these
		/// exact strings because those dictionaries use the default case-sensitive comparer.
		/// </summary>
		public const string QCODE_Temp = "Temp";
		public const string QCODE_RelHum = "RelHum";
		public const string QCODE_AbsHum = "AbsHum";
		public const string QCODE_SpecHum = "SpecHum";
		public const string QCODE_MixPro = "MixPro";
		public const string QCODE_SpecEnt = "SpecEnt";
		public const string QCODE_DewPoint = "DewPoint";
		public const string QCODE_Press = "Press";
		public const string QCODE_RelayOut = "RelayOut";
		public const string QCODE_BinIn = "BinIn";
		public const string QCODE_CO2 = "CO2";
		public const string QCODE_CO2Level = "CO2Level";
		public const string QCODE_P8xTemp = "P8xTemp";
		public const string QCODE_P8xRelHum = "P8xRelHum";
		public const string QCODE_Humidex = "Humidex";

		/// <summary>
		/// Unit codes. Each one is a key in UnitsByCodes.
		/// </summary>
		public const string UCODE_C = "C";
		public const string UCODE_F = "F";
		public const string UCODE_percent = "percent";
		public const string UCODE_gm3 = "gm3";
		public const string UCODE_gkg = "gkg";
		public const string UCODE_kjkg = "kjkg";
		public const string UCODE_hPa = "hPa";
		public const string UCODE_PSI = "PSI";
		public const string UCODE_inHg = "inHg";
		public const string UCODE_mBar = "mBar";
		public const string UCODE_ozin2 = "ozin2";
		public const string UCODE_mmHg = "mmHg";
		public const string UCODE_inH2O = "inH2O";
		public const string UCODE_kPa = "kPa";
		public const string UCODE_state = "state";
		public const string UCODE_none = "none";
		public const string UCODE_ppm = "ppm";

		/// <summary>
		/// A thread-safe Lazy runs CreateSchemas only once, even under concurrent Parse calls. If
		/// CreateSchemas throws, the Lazy caches the exception and every later access to Schemas
		/// rethrows it.
		/// </summary>
		private static readonly Lazy<XmlSchemaSet> _schemas = new Lazy<XmlSchemaSet>(CreateSchemas, true);

		private static XmlSchemaSet Schemas => _schemas.Value;

		private static XmlSchemaSet CreateSchemas()
		{
			string[] expected = new[]
			{
				"soap3rdPartyDevice.xsd", "soapHx5xx.xsd", "soapHx5xxCO2.xsd", "soapHx5xxCO2_v2.xsd",
				"soapHx5xx_v2.xsd", "soapModemTxHx.xsd", "soapMSx.xsd", "soapP2520.xsd", "soapP85xx_v2.xsd",
				"soapP8xxx.xsd", "soapP8xxxBinIn.xsd", "soapTx5xxCO2.xsd", "soapTx5xx_v2.xsd", "soap_1_1_envelope.xsd"
			};

			// With a null resolver, includes and imports are not fetched from outside, so schemas
			// resolve only against the files added below.
			var set = new XmlSchemaSet
			{
				XmlResolver = null
			};

			var asm = System.Reflection.Assembly.GetExecutingAssembly();

			foreach (var name in expected)
			{
				using (var stream = asm.GetManifestResourceStream($"WebSensorParserNetStd.Schemas.{name}")
					 ?? throw new InvalidOperationException($"Embedded XSD resource not found: {name}"))
				{
					using (var reader = XmlReader.Create(stream))
					{
						// A null target namespace makes the set use the targetNamespace declared
						// inside each schema.
						set.Add(null, reader);
					}
				}
			}

			// Compile resolves cross-schema references before the set is handed to the reader
			// settings of any Parse call.
			set.Compile();
			return set;
		}

		/// <summary>
		/// Returns the device-specific parser result and reports the detected SOAP method through
		/// method. It throws XmlException for schema violations, a wrong envelope or body
		/// structure, an unknown method name or a mismatched namespace. Exceptions from the device
		/// parsers propagate from them.
		/// </summary>
		public static object Parse(string xml, out SoapMethodEnum method)
		{
			// Validation runs while the document loads, using the shared compiled set. Identity
			// constraints are processed and warnings are reported as well as errors.
			var settings = new XmlReaderSettings
			{
				Schemas = Schemas,
				ValidationType = ValidationType.Schema,
				ValidationFlags = XmlSchemaValidationFlags.ProcessIdentityConstraints | XmlSchemaValidationFlags.ReportValidationWarnings,
				XmlResolver = null
			};

			// Every validation event becomes an XmlException, including warnings because of
			// ReportValidationWarnings. A document with any schema issue therefore never reaches
			// the structural checks below.
			settings.ValidationEventHandler += (s, e) =>
			{
				throw new XmlException("Schema validation error:  " + e.Message, e.Exception);
			};

			bool IsElement(XmlNode node)
			{
				return node != null && node.NodeType == XmlNodeType.Element;
			}

			// Compares the local name case-insensitively, so 'Envelope' passes for 'envelope'.
			// This check does not look at the namespace.
			void VerifyNode(XmlNode node, string locName)
			{
				if (!IsElement(node) || !string.Equals(node.LocalName, locName, StringComparison.OrdinalIgnoreCase))
				{
					throw new XmlException($"Missing element node '{locName}'");
				}
			}

			var doc = new XmlDocument();

			using (var stringReader = new StringReader(xml))
			using (var reader = XmlReader.Create(stringReader, settings))
			{
				// Load reads the whole document through the validating reader, so validation
				// finishes before any node is inspected.
				doc.Load(reader);
			}

			var root = doc.DocumentElement;
			VerifyNode(root, "envelope");

			// This takes FirstChild, not the first element child. If a comment or processing
			// instruction came before the body, IsElement would be false and VerifyNode would
			// throw.
			var body = root.FirstChild;
			VerifyNode(body, "body");

			// Only the body's first child is treated as the method call; later siblings are not
			// examined here.
			var methodNode = body.FirstChild;
			if (!IsElement(methodNode))
			{
				throw new XmlException("Mising element 'soap method'");
			}

			var methodName = methodNode.LocalName;
			// The lookup is case-insensitive, so 'inserttx5xxsample' resolves to
			// SoapMethodEnum.Txxxx. On a miss, TryGetValue leaves method at its default value
			// before the throw.
			if (!methodsIndex.TryGetValue(methodName, out method))
			{
				throw new XmlException("Unknown method name found: " + methodName);
			}

			// The method element's namespace URI must match, ignoring case, the URI registered for
			// the resolved enum value. This ties each method name to one schema namespace.
			if (!string.Equals(methods[method].NameSpace, methodNode.NamespaceURI, StringComparison.OrdinalIgnoreCase))
			{
				throw new XmlException("Bad xmlns found for method");
			}

			// Each case hands the method element to one device parser; the versioned enum values
			// call ParseV2. The parsers return different types, so the result is typed as object.
			switch (method)
			{
				case SoapMethodEnum.Hxxxx:
					return WebSensorParser.Verifiers.HxxxxParser.Parse(methodNode);
				case SoapMethodEnum.Hxxxx_V2:
					return WebSensorParser.Verifiers.HxxxxParser.ParseV2(methodNode);
				case SoapMethodEnum.Txxxx:
					return WebSensorParser.Verifiers.TxxxxParser.Parse(methodNode);
				case SoapMethodEnum.P85xx:
					return WebSensorParser.Verifiers.P85xxParser.Parse(methodNode);
				case SoapMethodEnum.P8xxx:
					return WebSensorParser.Verifiers.P8xxxParser.Parse(methodNode);
				case SoapMethodEnum.ModemSens:
					return WebSensorParser.Verifiers.ModemSensParser.Parse(methodNode);
				case SoapMethodEnum.MSx:
					return WebSensorParser.Verifiers.MSxParser.Parse(methodNode);
				case SoapMethodEnum.P2520:
					return WebSensorParser.Verifiers.P2520Parser.Parse(methodNode);
				case SoapMethodEnum.HxxxxCo2:
					return WebSensorParser.Verifiers.HxxxxCO2Parser.Parse(methodNode);
				case SoapMethodEnum.HxxxxCo2_V2:
					return WebSensorParser.Verifiers.HxxxxCO2Parser.ParseV2(methodNode);
				case SoapMethodEnum.TxxxxCo2:
					return WebSensorParser.Verifiers.TxxxxCO2Parser.Parse(methodNode);
				case SoapMethodEnum.ThirdPartyDev:
					return WebSensorParser.Verifiers._3rdPtyDevParser.Parse(methodNode);
				case SoapMethodEnum.P8xxxBinIn:
					return WebSensorParser.Verifiers.P8xxxBinInParser.Parse(methodNode);

				// Reached by any enum value without a case above.
				default:
					throw new NotImplementedException($"Not implemented for SOAP method {method}");
			}
		}

		/// <summary>
		/// Maps method element local names to enum values with a case-insensitive comparer. Each
		/// key equals the MethodName of the matching entry in methods.
		/// </summary>
		private static readonly IReadOnlyDictionary<string, SoapMethodEnum> methodsIndex =
			new Dictionary<string, SoapMethodEnum>(StringComparer.OrdinalIgnoreCase)
		{
			{ "InsertHx5xxSample", SoapMethodEnum.Hxxxx },
			{ "InsertHx5xxSampleV2", SoapMethodEnum.Hxxxx_V2 },
			{ "InsertTx5xxSample", SoapMethodEnum.Txxxx },
			{ "InsertP85xxSample", SoapMethodEnum.P85xx },
			{ "InsertP8xxxSample", SoapMethodEnum.P8xxx },
			{ "InsertModemTxHxSample", SoapMethodEnum.ModemSens },
			{ "InsertMSxSample", SoapMethodEnum.MSx },
			{ "InsertP2520Sample", SoapMethodEnum.P2520 },
			{ "Insert3rdPartyDeviceSample", SoapMethodEnum.ThirdPartyDev },
			{ "InsertHx5xxCO2Sample", SoapMethodEnum.HxxxxCo2 },
			{ "InsertHx5xxCO2SampleV2", SoapMethodEnum.HxxxxCo2_V2 },
			{ "InsertTx5xxCO2Sample", SoapMethodEnum.TxxxxCo2 },
			{ "InsertP8xxxBinInSample", SoapMethodEnum.P8xxxBinIn }
		};

		/// <summary>
		/// Gives each enum value its method name and the namespace URI that the method element must
		/// carry. Parse reads only NameSpace from these entries.
		/// </summary>
		private static readonly IReadOnlyDictionary<SoapMethodEnum, SoapMethod> methods =
			new Dictionary<SoapMethodEnum, SoapMethod>
		{
			{ SoapMethodEnum.Hxxxx, new SoapMethod { MethodName = "InsertHx5xxSample", NameSpace = "http://meldavia.cz/schemas/soapHx5xx.xsd" } },
			{ SoapMethodEnum.Hxxxx_V2, new SoapMethod { MethodName = "InsertHx5xxSampleV2", NameSpace = "http://meldavia.cz/schemas/soapHx5xx_v2.xsd" } },
			{ SoapMethodEnum.Txxxx, new SoapMethod { MethodName = "InsertTx5xxSample", NameSpace = "http://meldavia.cz/schemas/soapTx5xx_v2.xsd" } },
			{ SoapMethodEnum.P85xx, new SoapMethod { MethodName = "InsertP85xxSample", NameSpace = "http://meldavia.cz/schemas/soapP85xx_v2.xsd" } },
			{ SoapMethodEnum.P8xxx, new SoapMethod { MethodName = "InsertP8xxxSample", NameSpace = "http://meldavia.cz/schemas/soapP8xxx.xsd" } },
			{ SoapMethodEnum.ModemSens, new SoapMethod { MethodName = "InsertModemTxHxSample", NameSpace = "http://meldavia.cz/schemas/soapTxHx.xsd" } },
			{ SoapMethodEnum.MSx, new SoapMethod { MethodName = "InsertMSxSample", NameSpace = "http://meldavia.cz/schemas/soapMSx.xsd" } },
			{ SoapMethodEnum.P2520, new SoapMethod { MethodName = "InsertP2520Sample", NameSpace = "http://meldavia.cz/schemas/soapP2520.xsd" } },
			{ SoapMethodEnum.ThirdPartyDev, new SoapMethod { MethodName = "Insert3rdPartyDeviceSample", NameSpace = "http://meldavia.cz/schemas/soap3rdPartyDevice.xsd" } },
			{ SoapMethodEnum.HxxxxCo2, new SoapMethod { MethodName = "InsertHx5xxCO2Sample", NameSpace = "http://meldavia.cz/schemas/soapHx5xxCO2.xsd" } },
			{ SoapMethodEnum.HxxxxCo2_V2, new SoapMethod { MethodName = "InsertHx5xxCO2SampleV2", NameSpace = "http://meldavia.cz/schemas/soapHx5xxCO2_v2.xsd" } },
			{ SoapMethodEnum.TxxxxCo2, new SoapMethod { MethodName = "InsertTx5xxCO2Sample", NameSpace = "http://meldavia.cz/schemas/soapTx5xxCO2.xsd" } },
			{ SoapMethodEnum.P8xxxBinIn, new SoapMethod { MethodName = "InsertP8xxxBinInSample", NameSpace = "http://meldavia.cz/schemas/soapP8xxxBinIn.xsd" } },
		};

		/// <summary>
		/// Display data per quantity code; BinDesc0 and BinDesc1 label the 0 and 1 states of a
		/// binary value. The labels differ by quantity: RelayOut reads 0 as Open, BinIn reads 0 as
		/// Closed, and analog quantities just echo the digits.
		/// </summary>
		private static readonly Dictionary<string, Q> QuantitiesByCodes = new Dictionary<string, Q>
		{
			{ QCODE_Temp,     new Q { Name = "Temperature",           BinDesc0 = "0",       BinDesc1 = "1" } },
			{ QCODE_RelHum,   new Q { Name = "Relative humidity",     BinDesc0 = "0",       BinDesc1 = "1" } },
			{ QCODE_AbsHum,   new Q { Name = "Absolute humidity",     BinDesc0 = "0",       BinDesc1 = "1" } },
			{ QCODE_SpecHum,  new Q { Name = "Specific humidity",     BinDesc0 = "0",       BinDesc1 = "1" } },
			{ QCODE_MixPro,   new Q { Name = "Mixing proportion",     BinDesc0 = "0",       BinDesc1 = "1" } },
			{ QCODE_SpecEnt,  new Q { Name = "Specific enthalpy",     BinDesc0 = "0",       BinDesc1 = "1" } },
			{ QCODE_DewPoint, new Q { Name = "Dew point",             BinDesc0 = "0",       BinDesc1 = "1" } },
			{ QCODE_Press,    new Q { Name = "Pressure",              BinDesc0 = "0",       BinDesc1 = "1" } },
			{ QCODE_RelayOut, new Q { Name = "Relay output",          BinDesc0 = "Open",    BinDesc1 = "Closed" } },
			{ QCODE_BinIn,    new Q { Name = "Binary intput",         BinDesc0 = "Closed",  BinDesc1 = "Open" } },
			{ QCODE_CO2,      new Q { Name = "CO2",                   BinDesc0 = "0",       BinDesc1 = "1" } },
			{ QCODE_CO2Level, new Q { Name = "CO2 Level",             BinDesc0 = "Inactive",BinDesc1 = "Active" } },
			{ QCODE_P8xTemp,  new Q { Name = "Temperature",           BinDesc0 = "0",       BinDesc1 = "1" } },
			{ QCODE_P8xRelHum,new Q { Name = "Relative humidity",     BinDesc0 = "0",       BinDesc1 = "1" } },
			{ QCODE_Humidex,  new Q { Name = "Humidex",               BinDesc0 = "0",       BinDesc1 = "1" } },
		};

		/// <summary>
		/// Display symbol and decimal places per unit code, and public, unlike the other tables.
		/// For example, PSI uses 3 decimals, inHg and kPa use 2, and ppm and state use 0.
		/// </summary>
		public static readonly Dictionary<string, U> UnitsByCodes = new Dictionary<string, U>
		{
			{ UCODE_C,       new U { Name = "°C",    DecimalPlaces = 1 } },
			{ UCODE_F,       new U { Name = "°F",    DecimalPlaces = 1 } },
			{ UCODE_percent, new U { Name = "%",     DecimalPlaces = 1 } },
			{ UCODE_gm3,     new U { Name = "g/m^3", DecimalPlaces = 1 } },
			{ UCODE_gkg,     new U { Name = "g/kg",  DecimalPlaces = 1 } },
			{ UCODE_kjkg,    new U { Name = "kJ/kg", DecimalPlaces = 1 } },
			{ UCODE_hPa,     new U { Name = "hPa",   DecimalPlaces = 1 } },
			{ UCODE_PSI,     new U { Name = "PSI",   DecimalPlaces = 3 } },
			{ UCODE_inHg,    new U { Name = "inHg",  DecimalPlaces = 2 } },
			{ UCODE_mBar,    new U { Name = "mBar",  DecimalPlaces = 1 } },
			{ UCODE_ozin2,   new U { Name = "oz/in^2",DecimalPlaces = 1 } },
			{ UCODE_mmHg,    new U { Name = "mmHg",  DecimalPlaces = 1 } },
			{ UCODE_inH2O,   new U { Name = "inH2O", DecimalPlaces = 1 } },
			{ UCODE_kPa,     new U { Name = "kPa",   DecimalPlaces = 2 } },
			{ UCODE_state,   new U { Name = "state", DecimalPlaces = 0 } },
			{ UCODE_none,    new U { Name = "",      DecimalPlaces = 0 } },
			{ UCODE_ppm,     new U { Name = "ppm",   DecimalPlaces = 0 } },
		};

		/// <summary>
		/// Allowed unit codes per quantity code. A single entry, such as RelHum with percent, fixes
		/// the unit. Several entries, such as Temp with C and F or Press with eight units, need a
		/// unit code in GetQU to pick one.
		/// </summary>
		private static readonly Dictionary<string, QuantUnitsCode> QUs = new Dictionary<string, QuantUnitsCode>
		{
			{ QCODE_Temp,     new QuantUnitsCode(QCODE_Temp, new[] { UCODE_C, UCODE_F }) },
			{ QCODE_RelHum,   new QuantUnitsCode(QCODE_RelHum, new[] { UCODE_percent }) },
			{ QCODE_AbsHum,   new QuantUnitsCode(QCODE_AbsHum, new[] { UCODE_gm3 }) },
			{ QCODE_SpecHum,  new QuantUnitsCode(QCODE_SpecHum, new[] { UCODE_gkg }) },
			{ QCODE_MixPro,   new QuantUnitsCode(QCODE_MixPro, new[] { UCODE_gkg }) },
			{ QCODE_SpecEnt,  new QuantUnitsCode(QCODE_SpecEnt, new[] { UCODE_kjkg }) },
			{ QCODE_DewPoint, new QuantUnitsCode(QCODE_DewPoint, new[] { UCODE_C, UCODE_F }) },
			{ QCODE_Press,    new QuantUnitsCode(QCODE_Press, new[] { UCODE_hPa, UCODE_PSI, UCODE_inHg, UCODE_mBar, UCODE_ozin2, UCODE_mmHg, UCODE_inH2O, UCODE_kPa }) },
			{ QCODE_RelayOut, new QuantUnitsCode(QCODE_RelayOut, new[] { UCODE_state }) },
			{ QCODE_BinIn,    new QuantUnitsCode(QCODE_BinIn, new[] { UCODE_state }) },
			{ QCODE_CO2,      new QuantUnitsCode(QCODE_CO2, new[] { UCODE_ppm }) },
			{ QCODE_CO2Level, new QuantUnitsCode(QCODE_CO2Level, new[] { UCODE_state }) },
			{ QCODE_P8xTemp,  new QuantUnitsCode(QCODE_P8xTemp, new[] { UCODE_C, UCODE_F }) },
			{ QCODE_P8xRelHum,new QuantUnitsCode(QCODE_P8xRelHum, new[] { UCODE_percent }) },
			{ QCODE_Humidex,  new QuantUnitsCode(QCODE_Humidex, new[] { UCODE_C }) },
		};

		/// <summary>
		/// Pairs a SOAP method name with the namespace URI its element must use.
		/// </summary>
		public class SoapMethod
		{
			public string MethodName { get; set; }
			public string NameSpace { get; set; }
		}

		/// <summary>
		/// Quantity display name plus labels for the 0 and 1 states of binary values.
		/// </summary>
		public class Q
		{
			public string Name { get; set; }
			public string BinDesc0 { get; set; }
			public string BinDesc1 { get; set; }
		}

		/// <summary>
		/// Unit display symbol and the decimal places for formatting values in that unit.
		/// </summary>
		public class U
		{
			public string Name { get; set; }
			public int DecimalPlaces { get; set; }
		}

		/// <summary>
		/// Value type of QUs, linking one quantity code to its allowed unit codes.
		/// </summary>
		private class QuantUnitsCode
		{
			public string qCode;
			public string[] uCodes;
			public QuantUnitsCode(string qCode, string[] uCodes)
			{
				this.qCode = qCode;
				this.uCodes = uCodes;
			}
		}

		/// <summary>
		/// Result of GetQU, pairing the quantity and unit records looked up from the tables.
		/// </summary>
		public class QUInfo
		{
			public Q Quantity { get; set; }
			public U Unit { get; set; }
		}

		/// <summary>
		/// Resolves a quantity and unit pair. An unknown qCode throws KeyNotFoundException from the
		/// QUs indexer. When the quantity allows only one unit, uCode is ignored, so
		/// GetQU("RelHum", "F") returns Relative humidity with %.
		/// </summary>
		public static QUInfo GetQU(string qCode, string uCode)
		{
			var qu = QUs[qCode];

			if (qu.uCodes.Count() == 1)
				return new QUInfo
				{
					Quantity = QuantitiesByCodes[qCode],
					Unit = UnitsByCodes[qu.uCodes[0]]
				};

			// For multi-unit quantities, uCode must be one of the allowed codes, compared
			// case-sensitively. GetQU("Temp", "F") gives °F with 1 decimal, while GetQU("Temp",
			// "K") or GetQU("Temp", "f") throws KeyNotFoundException.
			if (!QUs[qCode].uCodes.Contains(uCode))
				throw new KeyNotFoundException();

			return new QUInfo
			{
				Quantity = QuantitiesByCodes[qCode],
				Unit = UnitsByCodes[uCode]
			};
		}

		/// <summary>
		/// Resolves a quantity whose unit is fixed. A quantity with several allowed units throws
		/// KeyNotFoundException, so GetQU("Press") fails, while GetQU("CO2") returns CO2 with ppm
		/// and 0 decimals.
		/// </summary>
		public static QUInfo GetQU(string qCode)
		{
			var qu = QUs[qCode];

			if (qu.uCodes.Count() != 1)
				throw new KeyNotFoundException();

			return new QUInfo
			{
				Quantity = QuantitiesByCodes[qCode],
				Unit = UnitsByCodes[qu.uCodes[0]]
			};
		}
	}
}
