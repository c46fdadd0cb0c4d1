/*
 * Validates a transmitter reading that a modem reports for one bus address. The parser passes
 * sixteen child texts to CheckAll, which stores measured values, relay and input states with their
 * error codes, and unit and compensation texts. A SensTypeResolver built from the device code must
 * then report family sfT. VerifyParsAccordingToSensType uses the resolver's capabilities to check
 * the unit codes and, where relays or inputs exist, that no error code was recorded. Binary fields
 * accept either 0/1 or a negative error code, so CheckAll can succeed and the error only surfaces
 * in this later step.
 */
using System;
using System.Xml;
using Comet.Utils.ConvertUtils;

namespace WebSensorParser.Verifiers
{
	public static class ModemSensParser
	{
		public static ModemSensVerifier Parse(XmlNode methodNode)
		{
			try
			{
				ModemSensVerifier verifier = new ModemSensVerifier();
				verifier.CheckAll(
					ParserBase.GetChildNodeByName(methodNode, "sn").InnerText,
					ParserBase.GetChildNodeByName(methodNode, "device").InnerText,
					ParserBase.GetChildNodeByName(methodNode, "address").InnerText,
					ParserBase.GetChildNodeByName(methodNode, "temp").InnerText,
					ParserBase.GetChildNodeByName(methodNode, "relHum").InnerText,
					ParserBase.GetChildNodeByName(methodNode, "compQuant").InnerText,
					ParserBase.GetChildNodeByName(methodNode, "pressure").InnerText,
					ParserBase.GetChildNodeByName(methodNode, "re1").InnerText,
					ParserBase.GetChildNodeByName(methodNode, "re2").InnerText,
					ParserBase.GetChildNodeByName(methodNode, "in1").InnerText,
					ParserBase.GetChildNodeByName(methodNode, "in2").InnerText,
					ParserBase.GetChildNodeByName(methodNode, "in3").InnerText,
					ParserBase.GetChildNodeByName(methodNode, "compType").InnerText,
					ParserBase.GetChildNodeByName(methodNode, "tempU").InnerText,
					ParserBase.GetChildNodeByName(methodNode, "pressureU").InnerText,
					ParserBase.GetChildNodeByName(methodNode, "timer").InnerText);

				SensTypeResolver sensType = new SensTypeResolver();
				// Device is read after CheckAll, so the resolver sees the verified code.
				sensType.Code2 = (ushort)verifier.Device;
				if (sensType.Family != SensFamilyEnum.sfT)
					throw new ParseException(string.Format("Txxxx or Hxxxx device expected but kind is ({0})", sensType.Kind));

				// HasRelays is passed as AIsHxxxx, which means the relay and input error checks
				// apply only to types that have relays.
				verifier.VerifyParsAccordingToSensType(sensType.HasRelays, sensType.HasInputs, sensType.HasOutQuan(QuanKindEnum.qkTemper),
					sensType.HasOutQuan(QuanKindEnum.qkRelHum), sensType.HasOutQuan(QuanKindEnum.qkAtmPre));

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

	public class ModemSensVerifier : SensVerifier
	{
		// members:
		public int Address { get; private set; }
		/// <summary>
		/// These placeholders remain only if CheckAll is not called or throws before reaching them.
		/// </summary>
		public double Temp { get; private set; } = 999.9;
		public double RelHum { get; private set; } = 999.9;
		public double CompQuant { get; private set; } = 999.9;
		public double Pressure { get; private set; } = -999.9;

		public bool Re1 { get; private set; }
		public bool Re2 { get; private set; }
		public bool In1 { get; private set; }
		public bool In2 { get; private set; }
		public bool In3 { get; private set; }

		/// <summary>
		/// -10001 means "not yet parsed". CheckAll sets each code to 0 on a valid 0/1, or to the
		/// reported negative code.
		/// </summary>
		public int  Re1ErrCode { get; private set; } = -10001;
		public int  Re2ErrCode { get; private set; } = -10001;
		public int  In1ErrCode { get; private set; } = -10001;
		public int  In2ErrCode { get; private set; } = -10001;
		public int  In3ErrCode { get; private set; } = -10001;

		public string TempU { get; private set; } = "n/a";
		public string CompTypeCDB { get; private set; } = "n/a";
		public string CompType { get; private set; } = "n/a";
		public string PressureU { get; private set; } = "n/a";

		protected void CheckAdr(string address)
		{
			// The bus address must be 1 to 3 digits with a value from 1 to 255.
			Address = ParseHelper.StringToInt(address, "modbus address", 1, 3, "^[0-9]{1,3}$", 1, 255);
		}

		/// <summary>
		/// "0" or "1" returns true with errCode 0. Otherwise the text must be six characters of the
		/// form -1dddd, within -19999 to -10000. For example, "-10005" gives false, checkedValue
		/// false and errCode -10005. Any other text is passed to StringToInt's checks.
		/// </summary>
		protected bool CheckBinValue(string input, string valDesc, out bool checkedValue, out int errCode)
		{
			checkedValue = false;
			errCode = 0;

			try
			{
				checkedValue = ParseHelper.String01ToBoolStrict(input, "Bin value " + valDesc);
				return true;
			}
			catch
			{
				errCode = ParseHelper.StringToInt(input, "Bin value " + valDesc, 6, 6, "^(-1[0-9]{4})$",
					-19999, -10000);
				return false;
			}
		}

		public void CheckAll(string sn, string device, string address,
				string temp, string relHum, string compQuant, string pressure,
				string re1, string re2, string in1, string in2, string in3,
				string compType, string tempU, string pressureU, string timer)
		{
			CheckSnDevTimer(sn, device, timer);

			CheckAdr(address);

			TempU = CheckTempU(tempU);

			Temp = CheckValue(temp, "Temp");
			CompQuant = CheckValue(compQuant, "CompQuant");
			RelHum = CheckValue(relHum, "RelHum");
			Pressure = CheckValue(pressure, "Pressure");

			// The return value is ignored. An errCode of 0 is what marks success, and it is
			// checked later.
			CheckBinValue(re1, "Relay1", out bool tmpB, out int tmpI);
			Re1 = tmpB;
			Re1ErrCode = tmpI;

			CheckBinValue(re2, "Relay2", out tmpB, out tmpI);
			Re2 = tmpB;
			Re2ErrCode = tmpI;

			CheckBinValue(in1, "Input1", out tmpB, out tmpI);
			In1 = tmpB;
			In1ErrCode = tmpI;

			CheckBinValue(in2, "Input2", out tmpB, out tmpI);
			In2 = tmpB;
			In2ErrCode = tmpI;

			CheckBinValue(in3, "Input3", out tmpB, out tmpI);
			In3 = tmpB;
			In3ErrCode = tmpI;

			// Runs after TempU has been checked, because the compensation check takes the unit as
			// input.
			CheckCompType(compType, TempU, out string compTypeCdbLcl, out string compTypeLcl );
			CompTypeCDB = compTypeCdbLcl;
			CompType = compTypeLcl;

			PressureU = CheckPressureU(pressureU);
		}

		public void VerifyParsAccordingToSensType(bool AIsHxxxx, bool AHasBinInputs, bool AHasT, bool AHasCV, bool AHasP)
		{
			// A pass key of 99999999 is rejected before any other check.
			if (PassKey == 99999999)
			{
				throw new ParseException($"SN = 99999999 - modem probably cannot read from transmiter at address {Address}");
			}

			// Unit codes are compared only for the quantities that the resolved sensor type
			// reports it has.
			VerifyTxHxUnitQuantCodes(AHasT, AHasCV, AHasP, TempU, CompTypeCDB, PressureU);

			// Relay error codes matter only for types with relays. Input error codes are checked
			// only when the type also has binary inputs.
			if (AIsHxxxx)
			{
				if (Re1ErrCode != 0)
				{
					throw new ParseException("Relay 1 value error");
				}

				if (Re2ErrCode != 0)
				{
					throw new ParseException("Relay 2 value error");
				}

				if (AHasBinInputs)
				{
					if (In1ErrCode != 0)
					{
						throw new ParseException("Bin input 1 value error");
					}
					if (In2ErrCode != 0)
					{
						throw new ParseException("Bin input 2 value error");
					}
					if (In3ErrCode != 0)
					{
						throw new ParseException("Bin input 3 value error");
					}
				}
			}
		}
	}
}
