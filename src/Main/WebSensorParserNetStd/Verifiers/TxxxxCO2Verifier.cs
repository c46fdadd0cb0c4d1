/*
 * Adds a CO2 concentration and three level flags to the TxHx temperature and humidity checks.
 * CheckAll or CheckAllV2 fill the fields, with the inherited part first. VerifyUnitQuantCodes then
 * checks units with pressure switched off and stores the diag.
 */
namespace WebSensorParser.Verifiers
{
    public class TxxxxCO2Verifier : TxHxVerifier
    {
        public int CO2 { get; private set; }

        public bool Lev1 { get; private set; }

        public bool Lev2 { get; private set; }

        public bool Lev3 { get; private set; }

        protected void CheckCO2Value(string value)
        {
            // The pattern accepts an optional sign and 1 to 10 digits, so "450" and "+450" both
            // give 450. Text such as "450.5" does not match the pattern.
            CO2 = ParseHelper.StringToInt(value, "CO2", null, 10, @"^([+-]?[0-9]{1,10})$", null, null, null);
        }

        public TxHxDiag Diag { get; private set; }

        public void VerifyUnitQuantCodes(TxHxDiag diag)
        {
            // This family has no pressure reading, so pressure is passed as false with an empty
            // pressure unit.
            SensVerifier.VerifyTxHxUnitQuantCodes(diag.HasQuantity(TxHxDiag.QuantityEnum.Temp),
                diag.HasQuantity(TxHxDiag.QuantityEnum.RelHum), false,
                TempU, CompTypeCDB, "");

            Diag = diag;
        }

        private void CheckPart(string ACO2, string lev1, string lev2, string lev3)
        {
            CheckCO2Value(ACO2);
            // Each level flag is parsed on its own, and nameof supplies Lev1, Lev2 or Lev3 as the
            // field name.
            Lev1 = CheckBinValue(lev1, nameof(Lev1));
            Lev2 = CheckBinValue(lev2, nameof(Lev2));
            Lev3 = CheckBinValue(lev3, nameof(Lev3));
        }

        /// <summary>
        /// Public overload with the CO2 fields. It runs the inherited checks before CheckPart, so
        /// the CO2 fields are parsed only if those checks pass.
        /// </summary>
        public void CheckAll(string passKey, string device, string alarms, string tempU, string timer,
            string compType, string temp, string relHum, string compQuant, string co2, string lev1, string lev2, string lev3)
        {
            CheckAll(passKey, device, alarms, tempU, timer, compType, temp, relHum, compQuant);
            CheckPart(co2, lev1, lev2, lev3);
        }

        public void CheckAllV2(string passKey, string device, string alarms1, string alarms2, string tempU, string timer,
            string compType, string temp, string relHum, string compQuant, string co2, string lev1, string lev2, string lev3)
        {
            CheckAllV2(passKey, device, alarms1, alarms2, tempU, timer, compType, temp, relHum, compQuant);
            CheckPart(co2, lev1, lev2, lev3);
        }
    }
}
