/*
 * Collects raw per-channel texts for channels 1 to 5. In CheckAll, each enabled channel with a
 * known unit becomes a VerifiedChan and sets bits in two alarm bytes. SetSoapChanPars must be
 * called for the channels before CheckAll, which rejects the data when no channel survives.
 * Channels are stored by number in a dictionary, so each number can be loaded only once.
 */
using System.Collections.Generic;

namespace WebSensorParser.Verifiers
{
    /// <summary>
    /// Base class for several web sensors.
    /// At now is used by implementation packages hwsp2soap_P83_84_85-*.tgz and hwsp2soap_P87_88-*.tgz
    /// </summary>
    public class P8xxxVerifier : SensVerifier
    {
        public const int FIRSTS_CH_NUM = 1;
        public const int LAST_CH_NUM = 5;
        private readonly Dictionary<int, SoapChan> SoapChans = new Dictionary<int, SoapChan>();
        public List<VerifiedChan> VerifiedChans { get; private set; } = new List<VerifiedChan>();
        /// <summary>
        /// Bit n of AlarmsLo and AlarmsHi belongs to channel n + 1, so the five channels fit in
        /// bits 0 to 4.
        /// </summary>
        public byte AlarmsLo { get; protected set; }
        public byte AlarmsHi { get; protected set; }

        private void CheckChanNum(int chNum)
        {
            // Valid numbers are 1 to 5 inclusive. A 0, a 6, or a negative number from a name like
            // 'c-1' all throw.
            if (chNum < FIRSTS_CH_NUM || chNum > LAST_CH_NUM)
                throw new ParseException(string.Format("{0}: Channel number out of range: {1}", "MSxVerifier", chNum));
        }

        /// <summary>
        /// Load channel parameters from hwsp2soap output
        /// </summary>
        public void SetSoapChanPars(int chNum, string v, string u, string a, string e)
        {
            CheckChanNum(chNum);
            // A second set of data for the same channel is rejected rather than overwriting the
            // first.
            if (SoapChans.ContainsKey(chNum))
                throw new ParseException(string.Format("{0}: Data for channel {1} already set.", nameof(P8xxxVerifier), chNum));

            SoapChans.Add(chNum, new SoapChan()
            {
                ChNum = chNum, V = v, U = u, A = a, E = e
            });
        }

        public virtual void CheckAll(string passKey, string device, string timer)
        {
            CheckSnDevTimer(passKey, device, timer);

            var anyChSet = false;
            // The alarm bytes are reset on every call, but VerifiedChans is not cleared, so
            // entries from an earlier call remain.
            AlarmsLo = 0;
            AlarmsHi = 0;

            foreach (var soapChan in SoapChans.Values)
            {
                // A disabled channel is skipped entirely, before its value, unit or alarm texts
                // are examined.
                if (ParseHelper.String01ToBoolStrict(soapChan.E, string.Format("channel[{0}].Enabled", soapChan.ChNum)))
                {
                    // Analyze channel parameters
                    var vch = new VerifiedChan() { ChNum = soapChan.ChNum };
                    
                    // Value
                    vch.Value = SensVerifier.CheckValue(soapChan.V, string.Format("channel[{0}].Value", soapChan.ChNum));

                    // Unit
                    ParseHelper.CheckString(soapChan.U, string.Format("channel[{0}].Unit", soapChan.ChNum), 1, 3, @"^((C)|(F)|(RH)|(n/a))$");
                    // The unit is lowercased for matching. 'n/a', or anything else, falls to the
                    // default and marks the channel as not available.
                    switch (soapChan.U.ToLowerInvariant())
                    {
                        case "c":
                            vch.QCode = "P8xTemp";
                            vch.UCode = "C";
                            break;
                        case "f":
                            vch.QCode = "P8xTemp";
                            vch.UCode = "F";
                            break;
                        case "rh":
                            vch.QCode = "P8xRelHum";
                            vch.UCode = "percent";
                            break;
                        default:
                            // A not-available unit drops the channel without an error: it adds no
                            // VerifiedChan and no alarm bits, and it does not count toward the
                            // at-least-one-channel rule.
                            vch.QCode = NOT_AVAILABLE_ABBR;
                            vch.UCode = NOT_AVAILABLE_ABBR;
                            break;
                    }

                    // Ready to go if there is no error
                    if (vch.QCode != NOT_AVAILABLE_ABBR && vch.UCode != NOT_AVAILABLE_ABBR)
                    {
                        // Add descriptor
                        VerifiedChans.Add(vch);
                        // Set activity flag
                        anyChSet = true;

                        // Alarms
                        var alarm = ParseHelper.String(soapChan.A, string.Format("channel[{0}].alarm", soapChan.ChNum), 2, 2, @"^(no|hi|lo)$");
                        // The bit index is the channel number minus one. Channel 3 with alarm 'lo'
                        // passes index 2 with true for AlarmsLo and false for AlarmsHi, so one
                        // channel never flags both.
                        AlarmsLo = Comet.Utils.ConvertUtils.Numerics.SetBit(AlarmsLo, soapChan.ChNum - FIRSTS_CH_NUM, alarm == "lo");
                        AlarmsHi = Comet.Utils.ConvertUtils.Numerics.SetBit(AlarmsHi, soapChan.ChNum - FIRSTS_CH_NUM, alarm == "hi");
                    }
                }
            }

            // At least one channel must be set
            if (!anyChSet)
                throw new ParseException("No channel was set");
        }

        /// <summary>
        /// Channel parameters as they are given by hwsp2soap
        /// </summary>
        public class SoapChan
        {
            public int ChNum { get; set; }
            public string V { get; set; }
            public string U { get; set; }
            public string A { get; set; }
            public string E { get; set; }
        }

        /// <summary>
        /// Parsed and checked channel parameters
        /// </summary>
        public class VerifiedChan
        {
            // ChNum is used to sort verified channels.
            // This is needed because soapChannels is Dictionary and does not save insertion order.
            public int ChNum { get; set; }
            public double Value { get; set; }
            public string QCode { get; set; }
            public string UCode { get; set; }
        }
    }
}
