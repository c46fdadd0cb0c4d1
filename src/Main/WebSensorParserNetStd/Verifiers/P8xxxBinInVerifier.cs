namespace WebSensorParser.Verifiers
{
    /// <summary>
    /// Base class for verification of package hwsp2soap-2.1.1-bin.tgz
    /// </summary>
    public class P8xxxBinInVerifier : DynSensVerifierBase
    {
        /// <summary>
        /// Channels up to 10 are accepted.
        /// </summary>
        public override int LastChNum
        {
            get
            {
                return 10;
            }
        }

        /// <summary>
        /// Always binary inputs are accepted.
        /// </summary>
        protected override bool AcceptsBinary
        {
            get { return true; }
        }

        /// <summary>
        /// Checks and converts unit for analog channel
        /// </summary>
        /// <param name="input">Unit given as input</param>
        /// <param name="chNum">Channel number</param>
        /// <param name="isBinary">Whether channel is binary or analog</param>
        protected override string CheckUnit(string input, int chNum, bool isBinary)
        {
            // Binary channels carry no unit, so the input is ignored for them.
            if (isBinary)
                return "";

            // Accepts C, F, RH, or n/a with either case of n and a. An empty string fails the
            // regex. C maps to "°C", F to "°F", RH to "%", and n/a to "".
            var unit = ParseHelper.String(input, string.Format("channel[{0}].unit", chNum), 0, 10, @"^(C|F|RH|[nN]/[aA])$");
            if (unit == "C")
                return "°C";
            else if (unit == "F")
                return "°F";
            else if (unit == "RH")
                return "%";
            else
                return "";
        }

        /// <summary>
        /// Checks and converts value for analog channel
        /// </summary>
        /// <param name="floatVal">Value given as float (may be discarded)</param>
        /// <param name="textVal">Value given as text (should be parsed)</param>
        /// <param name="chNum">Channel number</param>
        protected override double CheckValue(string floatVal, string textVal, int chNum)
        {
            // floatVal is ignored. textVal is parsed in invariant culture, e.g. "-12.5"; an empty
            // string passes the regex but fails parsing.
            return ParseHelper.StringToDouble(textVal, string.Format("channel[{0}].textVal", chNum));
        }

        protected override void CheckAlarm(string input, int chNum, bool isBinary, out bool alarmLo, out bool alarmHi)
        {
            if(!isBinary)
            {
                base.CheckAlarm(input, chNum, isBinary, out alarmLo, out alarmHi);
                return;
            }

            // Binary alarms are coded in a different way then analog alarms.
            // There is only one bit "alarm" with values: noalarm, alarm
            ParseHelper.CheckString(input, string.Format("channel[{0}].alarm", chNum), 2, 2, @"^(no|ac)$");
            // A binary alarm never sets alarmLo. Only "ac" sets alarmHi.
            alarmLo = false;
            alarmHi = input == "ac";
        }
    }
}
