/*
 * Adds a pressure reading and its unit to the temperature and humidity checks of TxHxVerifier,
 * then verifies that the units fit the quantities the device diag reports. Callers run CheckAll or
 * CheckAllV2 first, then VerifyUnitQuantCodes, which reads TempU, CompTypeCDB and PressureU.
 */
namespace WebSensorParser.Verifiers
{
    public class TxHxNoCO2Verifier : TxHxVerifier
    {
        public TxHxDiag Diag { get; private set; }

        /// <summary>
        /// Pressure and PressureU keep their -999.9 and "n/a" defaults until CheckPart runs.
        /// </summary>
        public double Pressure { get; private set; } = -999.9;

        public string PressureU { get; private set; } = "n/a";

        private void CheckPart(string pressureU, string pressure)
        {
            PressureU = SensVerifier.CheckPressureU(pressureU);
            Pressure = SensVerifier.CheckValue(pressure, "pressure");
        }

        protected void CheckAll(string passKey, string device, string alarms, string tempU, string timer,
            string compType, string pressureU, string temp, string relHum, string compQuant, string pressure)
        {
            CheckAll(passKey, device, alarms, tempU, timer, compType, temp, relHum, compQuant);
            // The base checks run first, so a failure there leaves pressure at its defaults.
            CheckPart(pressureU, pressure);
        }

        protected void CheckAllV2(string passKey, string device, string alarms1, string alarms2, string tempU, string timer,
            string compType, string pressureU, string temp, string relHum, string compQuant, string pressure)
        {
            CheckAllV2(passKey, device, alarms1, alarms2, tempU, timer, compType, temp, relHum, compQuant);
            CheckPart(pressureU, pressure);
        }

        public void VerifyUnitQuantCodes(TxHxDiag diag)
        {
            // Passes whether the diag reports temperature, humidity and pressure, together with
            // the checked unit codes.
            SensVerifier.VerifyTxHxUnitQuantCodes(diag.HasQuantity(TxHxDiag.QuantityEnum.Temp),
                diag.HasQuantity(TxHxDiag.QuantityEnum.RelHum), diag.HasQuantity(TxHxDiag.QuantityEnum.Pressure),
                TempU, CompTypeCDB, PressureU);

            // Diag is stored only after the unit check returns.
            Diag = diag;
        }
    }
}
