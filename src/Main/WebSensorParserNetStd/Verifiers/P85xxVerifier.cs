/*
 * Extends the base sensor check with a temperature unit and four temperature readings, plus a
 * diagnostic object attached after verification.
 */
namespace WebSensorParser.Verifiers
{
    public class P85xxVerifier : EthSensVerifier
    {
        public P85xxDiag Diag { get; private set; }
        /// <summary>
        /// These defaults stay until CheckAll reaches each assignment, so an exception partway
        /// through leaves the later fields unchanged.
        /// </summary>
        public string TempU { get; private set; } = "n/a";
        public double Temp1 { get; set; } = 999.9;
        public double Temp2 { get; set; } = 999.9;
        public double Temp3 { get; set; } = 999.9;
        public double Temp4 { get; set; } = 999.9;

        public void CheckAll(string passKey, string device, string timer, string alarms, string tempU,
            string temp1, string temp2, string temp3, string temp4)
        {
            CheckAll(passKey, device, timer, alarms);
            TempU = SensVerifier.CheckTempU(tempU);
            // The unit is validated before any reading, so an unknown unit aborts without parsing
            // temp1 to temp4.
            if (TempU == NOT_AVAILABLE_ABBR)
                throw new ParseException("Unknown temperature unit");

            Temp1 = SensVerifier.CheckValue(temp1, "Temp1");
            Temp2 = SensVerifier.CheckValue(temp2, "Temp2");
            Temp3 = SensVerifier.CheckValue(temp3, "Temp3");
            Temp4 = SensVerifier.CheckValue(temp4, "Temp4");
        }

        public void SetDiag(P85xxDiag diag)
        {
            Diag = diag;
        }
    }
}
