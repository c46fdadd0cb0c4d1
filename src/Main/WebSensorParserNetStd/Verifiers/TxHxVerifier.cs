/*
 * Validates the fields shared by temperature and humidity devices: the temperature unit, the
 * compType code and the temp, relHum and compQuant readings. These sit on top of the common checks
 * inherited from EthSensVerifier. CheckAll and CheckAllV2 differ only in passing one alarms string
 * or two to the base.
 */
namespace WebSensorParser.Verifiers
{
    public class TxHxVerifier : EthSensVerifier
    {
        /// <summary>
        /// The 999.9 and "n/a" defaults remain until CheckPart assigns each field.
        /// </summary>
        public double Temp { get; private set; } = 999.9;

        public double RelHum { get; private set; } = 999.9;

        public double CompQuant { get; private set; } = 999.9;

        public string TempU { get; private set; } = "n/a";

        public string CompTypeCDB { get; private set; } = "n/a";

        public string CompType { get; private set; } = "n/a";

        private void CheckPart(string tempU, string compType, string temp, string relHum, string compQuant)
        {
            // TempU is validated first because CheckCompType takes the checked unit to derive both
            // CompTypeCDB and CompType.
            TempU = SensVerifier.CheckTempU(tempU);
            string compTypeCDB, _compType;
            SensVerifier.CheckCompType(compType, TempU, out compTypeCDB, out _compType);
            CompTypeCDB = compTypeCDB;
            CompType = _compType;
            Temp = SensVerifier.CheckValue(temp, "Temp");
            RelHum = SensVerifier.CheckValue(relHum, "RelHum");
            CompQuant = SensVerifier.CheckValue(compQuant, "CompQuant");
        }

        /// <summary>
        /// Lets derived verifiers convert flag fields to bool through ParseHelper.String01ToBool,
        /// passing name along.
        /// </summary>
        protected static bool CheckBinValue(string input, string name)
        {
            return ParseHelper.String01ToBool(input, name);
        }

        protected void CheckAll(string passKey, string device, string alarms, string tempU, string timer,
            string compType, string temp, string relHum, string compQuant)
        {
            // The base fields are checked before the temperature and humidity part, so errors in
            // them surface first.
            CheckAll(passKey, device, timer, alarms);
            CheckPart(tempU, compType, temp, relHum, compQuant);
        }

        protected void CheckAllV2(string passKey, string device, string alarms1, string alarms2, string tempU, string timer,
            string compType, string temp, string relHum, string compQuant)
        {
            CheckAllV2(passKey, device, timer, alarms1, alarms2);
            CheckPart(tempU, compType, temp, relHum, compQuant);
        }
    }
}
