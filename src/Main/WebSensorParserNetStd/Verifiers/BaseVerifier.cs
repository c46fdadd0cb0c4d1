/*
 * Parses and stores the header values shared by the verifiers: an eight-digit nonzero pass key,
 * plus a device code and a timer of 1 to 5 digits each within 1..65535. CheckSnDevTimer checks
 * them in that order and stops at the first invalid one.
 */
namespace WebSensorParser.Verifiers
{
  public class BaseVerifier
  {
    public int PassKey { get; private set; }
    public int Device { get; private set; }
    public int Timer { get; protected set; }

    protected void CheckPassKey(string passKey)
    {
      PassKey = ParseHelper.StringToInt(passKey, "passKey", inputLenMin: 8, inputLenMax: 8, regex: "^[0-9]{8}$",
        forbiddenOutputValues: new[] { 0 });
    }

    protected virtual void CheckDevice(string device)
    {
      Device = ParseHelper.StringToInt(device, "device", inputLenMax: 5, regex: "^[0-9]{1,5}$", outputMin: 1, outputMax: 65535);
    }

    protected void CheckTimer(string timer)
    {
      Timer = ParseHelper.StringToInt(timer, "timer", inputLenMax: 5, regex: "^[0-9]{1,5}$", outputMin: 1, outputMax: 65535);
    }

    protected void CheckSnDevTimer(string passKey, string device, string timer)
    {
      CheckPassKey(passKey);
      CheckDevice(device);
      CheckTimer(timer);
    }
  }
}
