/*
 * Adds four-channel alarm flags to the shared header checks, one per channel in the low four bits
 * of AlarmsLo and AlarmsHi. CheckAll reads one comma list of no/hi/lo values. CheckAllV2 reads two
 * no/ac lists, the first for low alarms and the second for high alarms.
 */
using Comet.Utils.ConvertUtils;

namespace WebSensorParser.Verifiers
{
  public class EthSensVerifier : SensVerifier
	{
    public byte AlarmsLo { get; protected set; }
    public byte AlarmsHi { get; protected set; }

    protected void CheckAlarms(string alarms)
    {
      ParseHelper.CheckString(alarms, "alarms", 11, 11, "^((no|hi|lo),(no|hi|lo),(no|hi|lo),(no|hi|lo))$");
      // Pair i starts at character i*3. In "lo,no,hi,no", pair 0 sets bit 0 of AlarmsLo and pair 2
      // sets bit 2 of AlarmsHi.
      for (int i = 0; i < 4; i++)
      {
        AlarmsLo = Numerics.SetBit(AlarmsLo, i, alarms.Substring(i * 3, 2) == "lo");
        AlarmsHi = Numerics.SetBit(AlarmsHi, i, alarms.Substring(i * 3, 2) == "hi");
      }
    }

    protected void CheckAlarmsV2(string alarms1, string alarms2)
    {
      ParseHelper.CheckString(alarms1, "alarms1", 11, 11, "^((no|ac),(no|ac),(no|ac),(no|ac))$");
      ParseHelper.CheckString(alarms2, "alarms2", 11, 11, "^((no|ac),(no|ac),(no|ac),(no|ac))$");
      for (int i = 0; i < 4; i++)
      {
        AlarmsLo = Numerics.SetBit(AlarmsLo, i, alarms1.Substring(i * 3, 2) == "ac");
        AlarmsHi = Numerics.SetBit(AlarmsHi, i, alarms2.Substring(i * 3, 2) == "ac");
      }
    }

    protected void CheckAll(string passKey, string device, string timer, string alarms)
    {
      CheckSnDevTimer(passKey, device, timer);
      CheckAlarms(alarms);
    }

    protected void CheckAllV2(string passKey, string device, string timer, string alarms1, string alarms2)
    {
      CheckSnDevTimer(passKey, device, timer);
      CheckAlarmsV2(alarms1, alarms2);
    }
  }
}
