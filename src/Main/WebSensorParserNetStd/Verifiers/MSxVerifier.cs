/*
 * Validates a sixteen-channel MSx report from XML. MSxParser first stores the raw texts of each
 * child element that CheckNodeIsC maps to a nonzero channel number through SetSoapChanPars. It
 * then calls CheckAll with the header fields. CheckAll checks the header, requires every channel
 * from 1 to 16 to be present, and builds VerifiedChans. For each channel it sets the alarm
 * bitmasks and, when recording is active, the name, unit, binary labels and decoded value. The raw
 * channel store is shared state, so every SetSoapChanPars call has to come before CheckAll.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Comet.Utils.ConvertUtils;

namespace WebSensorParser.Verifiers
{
	public class MSxParser
	{
		public static MSxVerifier Parse(XmlNode methodNode)
		{
			try
			{
				MSxVerifier verifier = new MSxVerifier();

				// Child order does not matter. Elements that are not channels yield 0 and are
				// skipped here, while the header fields are read later by name.
				foreach (XmlNode node in methodNode.ChildNodes)
				{
					var channelNum = ParserBase.CheckNodeIsC(node.LocalName);

					if (channelNum != 0)
					{
						verifier.SetSoapChanPars(
							channelNum,
							ParserBase.GetChildNodeByName(node, "n").InnerText,
							ParserBase.GetChildNodeByName(node, "v").InnerText,
							ParserBase.GetChildNodeByName(node, "f").InnerText,
							ParserBase.GetChildNodeByName(node, "u").InnerText,
							ParserBase.GetChildNodeByName(node, "a").InnerText,
							ParserBase.GetChildNodeByName(node, "b").InnerText,
							ParserBase.GetChildNodeByName(node, "i").InnerText,
							ParserBase.GetChildNodeByName(node, "c").InnerText
							);
					}
				}

				// Runs after the channel loop, because CheckAll reads the channel data stored
				// above.
				verifier.CheckAll(
					ParserBase.GetChildNodeByName(methodNode, "dscr").InnerText,
					ParserBase.GetChildNodeByName(methodNode, "sn").InnerText,
					ParserBase.GetChildNodeByName(methodNode, "type").InnerText,
					ParserBase.GetChildNodeByName(methodNode, "time").InnerText,
					ParserBase.GetChildNodeByName(methodNode, "out").InnerText,
					ParserBase.GetChildNodeByName(methodNode, "timer").InnerText,
					ParserBase.GetChildNodeByName(methodNode, "self").InnerText,
					ParserBase.GetChildNodeByName(methodNode, "acc").InnerText,
					ParserBase.GetChildNodeByName(methodNode, "mem").InnerText
					);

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

	public class MSxVerifier : BaseVerifier
	{
		// constants:
		public const int FIRSTS_CH_NUM = 1;
		/// <summary>
		/// Channels are numbered 1 to 16. LAST_CH_NUM is also reused as the 16-character length
		/// limit for names, units and binary labels.
		/// </summary>
		public const int LAST_CH_NUM = 16;
		// privates:
		private const byte MSXP_MODCLASS_BIN = 5;

		// others:
		public string Name { get; private set; }
		public DateTime Time { get; private set; }
		public bool Out { get; private set; }
		/// <summary>
		/// Raw channel texts keyed by channel number. They are filled by SetSoapChanPars and read
		/// only by CheckAll.
		/// </summary>
		private readonly Dictionary<int, SoapChan> SoapChans = new Dictionary<int, SoapChan>();
		/// <summary>
		/// Filled by CheckAll with Dictionary.Add. A second CheckAll on the same instance would
		/// throw on the already present key 1.
		/// </summary>
		public Dictionary<int, VerifiedChan> VerifiedChans { get; private set; } = new Dictionary<int, VerifiedChan>();
		/// <summary>
		/// Bit i-1 of Alarms1 and Alarms2 mirrors Alarm1 and Alarm2 of channel i.
		/// </summary>
		public ushort Alarms1 { get; private set; }
		public ushort Alarms2 { get; private set; }
		public bool Self { get; set; }
		public bool Acc { get; set; }
		public int Mem { get; set; }

		private void CheckChanNum(int chNum)
		{
			if ((chNum < FIRSTS_CH_NUM) || (chNum > LAST_CH_NUM))
			{
				throw new ParseException($"{nameof(MSxVerifier)}: Channel number out of range: {chNum}");
			}
		}

		public void SetSoapChanPars(int chNum, string n, string v, string f, string u, string a, string b, string i, string c)
		{
			CheckChanNum(chNum);

			// A repeated channel element is rejected rather than overwriting the earlier data.
			if (SoapChans.ContainsKey(chNum))
			{
				throw new ParseException($"{nameof(MSxVerifier)}: Data for channel {chNum} already set.");
			}
			SoapChans.Add(chNum, new SoapChan
			{
				N = n,
				V = v,
				F = f,
				U = u,
				A = a,
				B = b,
				I = i,
				C = c,
			});
		}

		protected override void CheckDevice(string device)
		{
			base.CheckDevice(device);
			// The inherited check runs first so that Device is set. After that, only device codes
			// 6 and 85 are accepted.
			if (Device != 6 && Device != 85)
			{
				throw new ParseException($"Failed to parse device (kind) unkown value: ({Device})");
			}
		}

		public void CheckAll(string adscr, string ASn, string AType, string time,
				string _out, string ATimer, string self, string acc, string mem)
		{
			CheckSnDevTimer(ASn, AType, ATimer);

			// The description is limited to 0 to 16 characters, and the report's 'ß' is replaced
			// with '°'. The same replacement is applied to channel names, units and labels below.
			Name = ParseHelper.String(adscr, "adscr", 0, LAST_CH_NUM).Replace(ParserEncoding.MSxSoapDegreeSign,
				ParserEncoding.DegreeSign);

			// The time must match dd.MM.yyyy HH:mm:ss exactly.
			Time = ParseHelper.StringToDt(time, "time", "dd.MM.yyyy HH:mm:ss");
			Out = ParseHelper.String01ToBool(_out, "_out");
			Self = ParseHelper.String01ToBool(self, "self");
			Acc = ParseHelper.String01ToBool(acc, "acc");
			// Accepts 1 to 3 characters in the range 0 to 100.
			Mem = ParseHelper.StringToInt(mem, "mem", 1, 3, "^([0-9]{1,2})|100$", 0, 100);

			// Every channel 1 to 16 must have been supplied. The first missing channel stops
			// verification with a ParseException.
			for (int i = FIRSTS_CH_NUM; i <= LAST_CH_NUM; i++)
			{
				// existence
				if (!SoapChans.ContainsKey(i))
				{
					throw new ParseException($"Channel ({i}) was not passed for verification.");
				}
				SoapChan soapChan = SoapChans[i];
				VerifiedChan verifChan = new VerifiedChan();
				VerifiedChans.Add(i, verifChan);

				verifChan.Alarm1 = ParseHelper.String01ToBoolStrict(soapChan.A, $"channel[{i}].{nameof(soapChan.A)}");
				verifChan.Alarm2 = ParseHelper.String01ToBoolStrict(soapChan.B, $"channel[{i}].{nameof(soapChan.B)}");
				// The OR sets bit i-1, and the XOR clears it again when the alarm is off. For i=3
				// with Alarm1 false: (A|4)^4 leaves bit 2 at 0. With Alarm1 true: (A|4)^0 leaves
				// bit 2 at 1.
				Alarms1 = (ushort)((Alarms1 | (1 << (i - FIRSTS_CH_NUM))) ^ ((verifChan.Alarm1 ? 0 : 1) << (i - FIRSTS_CH_NUM)));
				Alarms2 = (ushort)((Alarms2 | (1 << (i - FIRSTS_CH_NUM))) ^ ((verifChan.Alarm2 ? 0 : 1) << (i - FIRSTS_CH_NUM)));
				(bool recordActive, bool showInGraph, byte modClassByte, byte decimalPlaces, byte chSuplyInfoFilter) chSuplyInfo;
				// Any failure in the supply-info parser is reported as a ParseException that names
				// the channel and the raw text.
				try
				{
					chSuplyInfo = ParseChSupplyInfo(soapChan.C);
				}
				catch
				{
					throw new ParseException($"Failed to parse channel[{i}].{nameof(soapChan.C)} value: {soapChan.C}");
				}

				verifChan.RecordActive = chSuplyInfo.recordActive;
				// Channels that are not recording keep only their alarms and RecordActive. Name,
				// unit, labels and value stay at their defaults.
				if (verifChan.RecordActive)
				{
					verifChan.DecimalPlaces = chSuplyInfo.decimalPlaces;

					verifChan.ModClass = MS6GetModClass(chSuplyInfo.modClassByte);
					verifChan.IsBinary = verifChan.ModClass == MSXP_MODCLASS_BIN;

					// name
					verifChan.Name = ParseHelper.String(soapChan.N, $"channel[{i}].{nameof(soapChan.N)}", 0, LAST_CH_NUM)
						.Replace(ParserEncoding.MSxSoapDegreeSign, ParserEncoding.DegreeSign);

					// unit
					verifChan.Unit = ParseHelper.String(soapChan.U, $"channel[{i}].{nameof(soapChan.U)}", 0, LAST_CH_NUM)
						.Replace(ParserEncoding.MSxSoapDegreeSign, ParserEncoding.DegreeSign);

					// bin descriptions
					string binDescs = ParseHelper.String(soapChan.I, $"channel[{i}].{nameof(soapChan.I)}", 0, 33)
						.Replace(ParserEncoding.MSxSoapDegreeSign, ParserEncoding.DegreeSign);

					// Splits at the first ';', so "Off;On" gives "Off" and "On". Any later ';'
					// stays in BinDesc1, which is then length-checked.
					int separatorInd = binDescs.IndexOf(";");
					if (separatorInd < 0)
					{
						throw new ParseException($"Failed to parse channel[{i}].{nameof(soapChan.I)} value: {soapChan.I} : Bad format");
					}

					verifChan.BinDesc0 = binDescs.Substring(0, separatorInd);
					verifChan.BinDesc1 = binDescs.Substring(separatorInd + 1);
					if (verifChan.BinDesc0.Length > LAST_CH_NUM || verifChan.BinDesc1.Length > LAST_CH_NUM)
					{
						throw new ParseException($"Failed to parse channel[{i}].{nameof(soapChan.I)} value: {soapChan.I} : Bad format");
					}

					// value
					ParseValue(soapChan.F, $"channel[{i}].{nameof(soapChan.F)}", verifChan.ModClass, chSuplyInfo.chSuplyInfoFilter,
						out float value, out bool state, out bool isValueCorrect, out byte valueError);
					verifChan.Value = value;
					verifChan.State = state;
					verifChan.IsValueCorrect = isValueCorrect;
					verifChan.ValueError = valueError;
				}
			}
		}

		/// <summary>
		/// Reads "rec;graph;modclass;decimals;filter" with a small state machine. For example,
		/// "1;0;12;2;0" gives (true, false, 12, 2, 0). The first two fields must be exactly "0" or
		/// "1". The other three must be 1 to 3 digits within 0 to 255. The last field is everything
		/// after the fourth ';'.
		/// </summary>
		private (bool recordActive, bool showInGraph, byte modClassByte, byte decimalPlaces, byte chSuplyInfoFilter) ParseChSupplyInfo(string input)
		{
			if (input == null)
			{
				throw new ArgumentNullException();
			}

			(bool recordActive, bool showInGraph, byte modClassByte, byte decimalPlaces, byte chSuplyInfoFilter) res =
				(false, false, 0, 0, 0);

			const string DELIMITER = ";";
			const int SEGMENT_MAX_LEN = 3;
			const int NEXT_SEGMENT = 1;
			const int LAST_SEGMENT = 2;
			const int BOOL_VAL = 3;
			const int BYTE_VAL = 4;
			const int END = 5;
			const int FAILED = 6;
			const int RECORD_ACTIVE_POS = 1;
			const int SHOW_IN_GRAPH_POS = 2;
			const int MODCLASS_POS = 3;
			const int DECIMAL_PLACES_POS = 4;
			const int FILTER_POS = 5;

			int state = NEXT_SEGMENT;
			int pos = RECORD_ACTIVE_POS;
			string tmp = "";
			string localInput = input;
			while (state != END && state != FAILED)
			{
				switch (state)
				{
					case NEXT_SEGMENT:
						{
							// A missing ';' before the fifth field fails the parse. For example,
							// "1;0;12" fails while looking for the fourth field.
							int delimIndex = localInput.IndexOf(DELIMITER);
							if (delimIndex < 0)
							{
								state = FAILED;
								break;
							}
							tmp = localInput.Substring(0, delimIndex);
							localInput = localInput.Substring(delimIndex + 1);
							if (pos == RECORD_ACTIVE_POS || pos == SHOW_IN_GRAPH_POS)
							{
								state = BOOL_VAL;
							}
							else if (pos == MODCLASS_POS || pos == DECIMAL_PLACES_POS)
							{
								state = BYTE_VAL;
							}
							else
							{
								state = FAILED;
							}
							break;
						}
					case LAST_SEGMENT:
						{
							// The remainder is taken as the filter field. Any extra ';' in it
							// makes int.Parse fail below.
							tmp = localInput;
							localInput = string.Empty;
							state = BYTE_VAL;
							if (pos != FILTER_POS)
							{
								state = FAILED;
							}
							break;
						}
					case BOOL_VAL:
						{
							bool tmpb;
							if (tmp == "0")
							{
								tmpb = false;
							}
							else if (tmp == "1")
							{
								tmpb = true;
							}
							else
							{
								state = FAILED;
								break;
							}
							state = NEXT_SEGMENT;
							switch (pos)
							{
								case RECORD_ACTIVE_POS:
									res.recordActive = tmpb;
									pos = SHOW_IN_GRAPH_POS;
									break;
								case SHOW_IN_GRAPH_POS:
									res.showInGraph = tmpb;
									pos = MODCLASS_POS;
									break;
								default:
									state = FAILED;
									break;
							}
							break;
						}
					case BYTE_VAL:
						{
							// The three-character limit keeps int.Parse within range. "-1" still
							// parses, but the range check below then rejects it.
							if (string.IsNullOrEmpty(tmp) || tmp.Length > SEGMENT_MAX_LEN)
							{
								state = FAILED;
								break;
							}

							byte tmpb = 0;
							try
							{
								int tmpi = int.Parse(tmp);
								if (tmpi < byte.MinValue || tmpi > byte.MaxValue)
								{
									throw new Exception();
								}
								tmpb = (byte)tmpi;
							}
							catch
							{
								state = FAILED;
								break;
							}

							state = NEXT_SEGMENT;
							switch (pos)
							{
								case MODCLASS_POS:
									res.modClassByte = tmpb;
									pos = DECIMAL_PLACES_POS;
									break;
								case DECIMAL_PLACES_POS:
									res.decimalPlaces = tmpb;
									// After the decimal places, the rest of the text is taken as
									// one field rather than searched for another ';'.
									state = LAST_SEGMENT;
									pos = FILTER_POS;
									break;
								case FILTER_POS:
									res.chSuplyInfoFilter = tmpb;
									state = END;
									break;
								default:
									state = FAILED;
									break;
							}
							break;
						}
					default:
						{
							state = FAILED;
							break;
						}
				}
			}

			if (state == END)
			{
				return res;
			}
			else
			{
				// A plain exception is thrown here. CheckAll turns it into a ParseException that
				// names the channel.
				throw new Exception("Failed to parse ChSuplyInfo");
			}
		}

		/// <summary>
		/// Maps a raw module class byte to the value stored in ModClass: 11→5 (binary), 12→9,
		/// 13→10, 14→6, 15→8, 255→0, and anything else →3.
		/// </summary>
		private byte MS6GetModClass(byte chInput)
		{
			switch (chInput)
			{
				case 11:
					{
						return MSXP_MODCLASS_BIN;
					}
				case 12:
					{
						return 9;
					}
				case 13:
					{
						return 10;
					}
				case 14:
					{
						return 6;
					}
				case 15:
					{
						return 8;
					}
				case 255:
					{
						return 0;
					}
				default:
					{
						return 3;
					}
			}
		}

		private void ParseValue(string input, string inputDesc, byte modClass, byte chSuplyInfoFilter, out float value,
			out bool state, out bool isValueCorrect, out byte errorCode)
		{
			value = 0.0f;
			state = false;
			isValueCorrect = true;
			errorCode = 0;
			try
			{
				// The value must be exactly 8 characters, which the hex conversion turns into 4
				// bytes.
				ParseHelper.CheckString(input, inputDesc, 8, 8);

				byte[] parsedBytes = new byte[0];
				try
				{
					parsedBytes = Hexa.StringToByteArray(input, true);
				}
				catch
				{
					throw new Exception("Bad format");
				}

				if (modClass == MSXP_MODCLASS_BIN)
				{
					float tmpf;
					ParseHelper.DelphiDHStringsByteToFloat(parsedBytes, out tmpf);
					// Binary state is true only if at least one byte is nonzero and the float
					// decoded from them is also nonzero.
					state = ((parsedBytes[0] != 0 || parsedBytes[1] != 0 || parsedBytes[2] != 0 || parsedBytes[3] != 0) && tmpf != 0);
				}
				else if (modClass == 6 && ((chSuplyInfoFilter & 4) == 0))
				{
					// The top bit of the last byte marks an error. The error code is then byte 0,
					// or 255 when byte 0 is zero.
					if ((parsedBytes[3] & 0x80) == 0)  // not error
					{
						value = parsedBytes[0] + (256 * (parsedBytes[1] + 256 * (parsedBytes[2] + 256 * parsedBytes[3])));
					}
					else
					{
						isValueCorrect = false;
						errorCode = parsedBytes[0] != 0 ? parsedBytes[0] : (byte)255;
					}
				}
				else
				{
					// For all other module classes, the helper decodes the value and reports
					// whether it is valid along with an error code.
					isValueCorrect = ParseHelper.MsxBytesToFloat(parsedBytes, out value, out errorCode);
				}
			}
			catch (Exception ex)
			{
				// Every failure, including the "Bad format" thrown above, is reported with the
				// field description and the raw input.
				throw new ParseException("Failed to parse " + inputDesc + " value: " + input + " : " + ex.Message, ex);
			}
		}

		private static class ParserEncoding
		{
			public const char MSxSoapDegreeSign = 'ß';
			public const char DegreeSign = '°';
		}

		public class SoapChan
		{
			public string N { get; set; }
			public string V { get; set; }
			public string F { get; set; }
			public string U { get; set; }
			public string A { get; set; }
			public string B { get; set; }
			public string I { get; set; }
			public string C { get; set; }
		}

		/// <summary>
		/// The checked result for one channel. Fields other than RecordActive and the alarms are
		/// only filled when recording is active.
		/// </summary>
		public class VerifiedChan
		{
			public string Name { get; set; }
			public float Value { get; set; }
			public bool IsValueCorrect { get; set; }
			public byte ValueError { get; set; }
			public bool State { get; set; }
			public string Unit { get; set; }
			public bool RecordActive { get; set; }
			public bool Alarm1 { get; set; }
			public bool Alarm2 { get; set; }
			public byte ModClass { get; set; }
			public byte DecimalPlaces { get; set; }
			public string BinDesc0 { get; set; }
			public string BinDesc1 { get; set; }
			public bool IsBinary { get; set; }
		}
	}
}
