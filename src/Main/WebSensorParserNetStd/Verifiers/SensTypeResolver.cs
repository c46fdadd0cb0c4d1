/*
 * Answers questions about a device from one static lookup table keyed by a ushort code, which
 * every instance shares and which is built once on first use of the class. Each public member
 * reads Code2, fetches the matching SensType row (or the shared Unknown row) through the private
 * Type property, and returns one field of it. Nothing is cached, so reassigning Code2 changes
 * every later answer. SensType is private, so callers only ever see single answers, never a row.
 */
using System.Collections.Generic;
using System.Linq;

namespace WebSensorParser.Verifiers
{
	/// <summary>
	/// Resolves a device type code (set in Code2) to the device's kind, family and features.
	/// A code not in the table is an unknown device with no relays, inputs or quantities.
	/// </summary>
	public class SensTypeResolver
	{
		/// <summary>
		/// Row returned for every code missing from the table; its empty quantity list makes
		/// HasOutQuan false for any quantity.
		/// </summary>
		private static readonly SensType Unknown = new SensType(SensKindEnum.skUnknown, SensFamilyEnum.sfUnknown, false, false, false);

		/// <summary>
		/// The collection initializer calls Add for each entry, so a repeated code would throw
		/// during type initialization and leave the class unusable. After that the table is only
		/// read through TryGetValue. Entries need not be in code order (4357 follows 4359), and
		/// each row's arguments follow the SensType constructor order.
		/// </summary>
		private static readonly Dictionary<ushort, SensType> SensTypesByCodes = new Dictionary<ushort, SensType>
		{
			// code, kind, family, relays, binary inputs, dyn, output quantities
			{ 4144, new SensType(SensKindEnum.skT0510, SensFamilyEnum.sfT, false, false, false, QuanKindEnum.qkTemper) },
			{ 4106, new SensType(SensKindEnum.skT4511, SensFamilyEnum.sfT, false, false, false, QuanKindEnum.qkTemper) },
			{ 4145, new SensType(SensKindEnum.skT3510, SensFamilyEnum.sfT, false, false, false, QuanKindEnum.qkTemper, QuanKindEnum.qkRelHum) },
			{ 4107, new SensType(SensKindEnum.skT3511, SensFamilyEnum.sfT, false, false, false, QuanKindEnum.qkTemper, QuanKindEnum.qkRelHum) },
			{ 4146, new SensType(SensKindEnum.skT7510, SensFamilyEnum.sfT, false, false, false, QuanKindEnum.qkTemper, QuanKindEnum.qkRelHum, QuanKindEnum.qkAtmPre) },
			{ 4129, new SensType(SensKindEnum.skT7511, SensFamilyEnum.sfT, false, false, false, QuanKindEnum.qkTemper, QuanKindEnum.qkRelHum, QuanKindEnum.qkAtmPre) },
			{ 4124, new SensType(SensKindEnum.skT2514, SensFamilyEnum.sfT, false, false, false, QuanKindEnum.qkAtmPre) },
			{ 4173, new SensType(SensKindEnum.skT0610, SensFamilyEnum.sfT, false, false, false, QuanKindEnum.qkTemper) },
			{ 4174, new SensType(SensKindEnum.skT4611, SensFamilyEnum.sfT, false, false, false, QuanKindEnum.qkTemper) },
			{ 4175, new SensType(SensKindEnum.skT3610, SensFamilyEnum.sfT, false, false, false, QuanKindEnum.qkTemper, QuanKindEnum.qkRelHum) },
			{ 4176, new SensType(SensKindEnum.skT3611, SensFamilyEnum.sfT, false, false, false, QuanKindEnum.qkTemper, QuanKindEnum.qkRelHum) },
			{ 4177, new SensType(SensKindEnum.skT7610, SensFamilyEnum.sfT, false, false, false, QuanKindEnum.qkTemper, QuanKindEnum.qkRelHum, QuanKindEnum.qkAtmPre) },
			{ 4178, new SensType(SensKindEnum.skT7611, SensFamilyEnum.sfT, false, false, false, QuanKindEnum.qkTemper, QuanKindEnum.qkRelHum, QuanKindEnum.qkAtmPre) },
			{ 4195, new SensType(SensKindEnum.skT7613D, SensFamilyEnum.sfT, false, false, false, QuanKindEnum.qkTemper, QuanKindEnum.qkRelHum, QuanKindEnum.qkAtmPre) },
			{ 4155, new SensType(SensKindEnum.skT5540, SensFamilyEnum.sfT, false, false, false, QuanKindEnum.qkCO2) },
			{ 4158, new SensType(SensKindEnum.skT6540, SensFamilyEnum.sfT, false, false, false, QuanKindEnum.qkTemper, QuanKindEnum.qkRelHum, QuanKindEnum.qkCO2) },
			{ 4161, new SensType(SensKindEnum.skT5541, SensFamilyEnum.sfT, false, false, false, QuanKindEnum.qkCO2) },
			{ 4164, new SensType(SensKindEnum.skT6541, SensFamilyEnum.sfT, false, false, false, QuanKindEnum.qkTemper, QuanKindEnum.qkRelHum, QuanKindEnum.qkCO2) },
			{ 4179, new SensType(SensKindEnum.skT6640, SensFamilyEnum.sfT, false, false, false, QuanKindEnum.qkTemper, QuanKindEnum.qkRelHum, QuanKindEnum.qkCO2) },
			{ 4180, new SensType(SensKindEnum.skT5640, SensFamilyEnum.sfT, false, false, false, QuanKindEnum.qkCO2) },
			{ 4191, new SensType(SensKindEnum.skT5545, SensFamilyEnum.sfT, false, false, false, QuanKindEnum.qkCO2) },
			{ 4194, new SensType(SensKindEnum.skT6545, SensFamilyEnum.sfT, false, false, false, QuanKindEnum.qkTemper, QuanKindEnum.qkRelHum, QuanKindEnum.qkCO2) },
			{ 4199, new SensType(SensKindEnum.skT5641, SensFamilyEnum.sfT, false, false, false, QuanKindEnum.qkCO2) },
			{ 4200, new SensType(SensKindEnum.skT6641, SensFamilyEnum.sfT, false, false, false, QuanKindEnum.qkTemper, QuanKindEnum.qkRelHum, QuanKindEnum.qkCO2) },
			{ 4656, new SensType(SensKindEnum.skH4531, SensFamilyEnum.sfT, true, true, false, QuanKindEnum.qkTemper) },
			{ 4657, new SensType(SensKindEnum.skH0530, SensFamilyEnum.sfT, true, true, false, QuanKindEnum.qkTemper) },
			{ 4658, new SensType(SensKindEnum.skH3531, SensFamilyEnum.sfT, true, true, false, QuanKindEnum.qkTemper, QuanKindEnum.qkRelHum) },
			{ 4659, new SensType(SensKindEnum.skH3530, SensFamilyEnum.sfT, true, true, false, QuanKindEnum.qkTemper, QuanKindEnum.qkRelHum) },
			{ 4660, new SensType(SensKindEnum.skH7530, SensFamilyEnum.sfT, true, true, false, QuanKindEnum.qkTemper, QuanKindEnum.qkRelHum, QuanKindEnum.qkAtmPre) },
			{ 4661, new SensType(SensKindEnum.skH7531, SensFamilyEnum.sfT, true, true, false, QuanKindEnum.qkTemper, QuanKindEnum.qkRelHum, QuanKindEnum.qkAtmPre) },
			{ 4673, new SensType(SensKindEnum.skH3531R, SensFamilyEnum.sfT, true, true, false, QuanKindEnum.qkTemper, QuanKindEnum.qkRelHum) },
			{ 4674, new SensType(SensKindEnum.skH4531R, SensFamilyEnum.sfT, true, true, false, QuanKindEnum.qkTemper) },
			{ 4675, new SensType(SensKindEnum.skH7531R, SensFamilyEnum.sfT, true, true, false, QuanKindEnum.qkTemper, QuanKindEnum.qkRelHum, QuanKindEnum.qkAtmPre) },
			{ 4631, new SensType(SensKindEnum.skH5524, SensFamilyEnum.sfT, true, false, false, QuanKindEnum.qkCO2) },
			{ 4637, new SensType(SensKindEnum.skH6520, SensFamilyEnum.sfT, true, false, false, QuanKindEnum.qkTemper, QuanKindEnum.qkRelHum, QuanKindEnum.qkCO2) },
			{ 4640, new SensType(SensKindEnum.skH5521, SensFamilyEnum.sfT, true, false, false, QuanKindEnum.qkCO2) },
			{ 4643, new SensType(SensKindEnum.skH6521, SensFamilyEnum.sfT, true, false, false, QuanKindEnum.qkTemper, QuanKindEnum.qkRelHum, QuanKindEnum.qkCO2) },
			{ 4352, new SensType(SensKindEnum.skP8511, SensFamilyEnum.sfP, false, false, false) },
			{ 4353, new SensType(SensKindEnum.skP8541, SensFamilyEnum.sfP, false, false, false) },
			{ 4354, new SensType(SensKindEnum.skP8510, SensFamilyEnum.sfP, false, false, false) },
			{ 4355, new SensType(SensKindEnum.skP8610, SensFamilyEnum.sfP, false, false, false) },
			{ 4356, new SensType(SensKindEnum.skP8631, SensFamilyEnum.sfP, false, false, false) },
			{ 4358, new SensType(SensKindEnum.skP8611, SensFamilyEnum.sfP, false, false, false) },
			{ 4359, new SensType(SensKindEnum.skP8641, SensFamilyEnum.sfP, false, false, false) },
			{ 4357, new SensType(SensKindEnum.skP2520, SensFamilyEnum.sfP, false, false, true) },
			{ 4360, new SensType(SensKindEnum.skP8652, SensFamilyEnum.sfP, false, true, true) },
			{ 4361, new SensType(SensKindEnum.skP8552, SensFamilyEnum.sfP, false, true, true) },
			{ 4362, new SensType(SensKindEnum.skP8653, SensFamilyEnum.sfP, false, true, true) },
		};

		/// <summary>
		/// Setting this is the only input. The default 0 matches no row, so a new resolver reports
		/// skUnknown, sfUnknown and false everywhere until a listed code is assigned.
		/// </summary>
		public ushort Code2 { get; set; }

		/// <summary>
		/// Looks up the current Code2 on every access and falls back to Unknown instead of
		/// throwing. For example, 4145 gives skT3510 in sfT with no relays, inputs or dyn flag and
		/// quantities qkTemper and qkRelHum; 4353 gives skP8541 in sfP with no quantities.
		/// </summary>
		private SensType Type => SensTypesByCodes.TryGetValue(Code2, out SensType sensType) ? sensType : Unknown;

		public SensKindEnum Kind => Type.Kind;

		public SensFamilyEnum Family => Type.Family;

		/// <summary>
		/// True for the table codes 4631 to 4675 and false for all others, every sfP row included,
		/// so Family alone does not separate these from the relay-less sfT rows.
		/// </summary>
		public bool HasRelays => Type.HasRelays;

		/// <summary>
		/// True for codes 4656 to 4675 and for 4360, 4361 and 4362. Codes 4631, 4637, 4640 and 4643
		/// have relays but no inputs.
		/// </summary>
		public bool HasInputs => Type.HasInputs;

		/// <summary>
		/// True only for 4357, 4360, 4361 and 4362, and 4357 is the only one of these without
		/// inputs.
		/// </summary>
		public bool IsCDBDynSens => Type.IsCDBDynSens;

		public bool HasOutQuan(QuanKindEnum quantity)
		{
			// Linear search over a short array. A row built with no quantities holds an empty
			// array, not null, so this returns false instead of throwing; 4155 answers true only
			// for qkCO2.
			return Type.OutQuans.Contains(quantity);
		}

		/// <summary>
		/// One immutable table row. Its instances live in static fields and are shared by every
		/// resolver.
		/// </summary>
		private class SensType
		{
			public SensKindEnum Kind { get; }
			public SensFamilyEnum Family { get; }
			public bool HasRelays { get; }
			public bool HasInputs { get; }
			public bool IsCDBDynSens { get; }
			public QuanKindEnum[] OutQuans { get; }

			/// <summary>
			/// With no quantities given, the params array arrives empty. It is stored without
			/// copying, and stays unchanged only because no code here writes to it.
			/// </summary>
			public SensType(SensKindEnum kind, SensFamilyEnum family, bool hasRelays, bool hasInputs, bool isCDBDynSens, params QuanKindEnum[] outQuans)
			{
				Kind = kind;
				Family = family;
				HasRelays = hasRelays;
				HasInputs = hasInputs;
				IsCDBDynSens = isCDBDynSens;
				OutQuans = outQuans;
			}
		}
	}
}
