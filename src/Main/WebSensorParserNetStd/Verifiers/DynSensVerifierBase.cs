/*
 * Validates a dynamic sensor's channels in two phases. SetSoapChanPars stores each channel's raw
 * strings keyed by channel number and rejects out-of-range or repeated numbers. CheckAll then
 * validates the header and the serial range, and turns each enabled channel into a typed
 * VerifiedChan. Subclasses supply the channel limit, whether binary channels are allowed and how
 * analog values are decoded. They may also override the unit, state, alarm and serial-range
 * checks.
 */
using System;
using System.Collections.Generic;
using Comet.Utils.ConvertUtils;

namespace WebSensorParser.Verifiers
{
  public abstract class DynSensVerifierBase : BaseVerifier
  {
    public const int FIRSTS_CH_NUM = 1;
    /// <summary>
    /// These strings stay unchecked until CheckAll; only the channel number is validated on entry.
    /// </summary>
    private readonly Dictionary<int, SoapChan> SoapChans = new Dictionary<int, SoapChan>();

    public List<VerifiedChan> VerifiedChans { get; private set; } = new List<VerifiedChan>();

    public abstract int LastChNum { get; }

    protected abstract bool AcceptsBinary { get; }
    protected abstract double CheckValue(string floatVal, string textVal, int chNum);

    private void CheckChanNum(int chNum)
    {
      if (chNum < FIRSTS_CH_NUM || chNum > LastChNum)
        throw new ParseException(string.Format("{0}: Channel number out of range: {1}",
          "MSxVerifier", chNum));
    }

    public void SetSoapChanPars(int chNum, string enabled, string name, string unit, string decPlaces,
      string binDesc0, string binDesc1, string isBinary, string valueFloat, string valueText, string state, string alarm)
    {
      CheckChanNum(chNum);
      // A second call for the same number throws instead of overwriting, for example two nodes
      // both numbered 3.
      if (SoapChans.ContainsKey(chNum))
        throw new ParseException(string.Format("{0}: Data for channel {1} already set.",
          "MSxVerifier", chNum));
      SoapChans.Add(chNum, new SoapChan()
      {
        ChNum = chNum,
        Enabled = enabled,
        Name = name,
        Unit = unit,
        DecPlaces = decPlaces,
        BinDesc0 = binDesc0,
        BinDesc1 = binDesc1,
        IsBinary = isBinary,
        ValueText = valueText,
        ValueFloat = valueFloat,
        State = state,
        Alarm = alarm,
      }
      );
    }

    public virtual void CheckAll(string passKey, string device, string timer)
    {
      CheckSnDevTimer(passKey, device, timer);
      CheckSNRange();

      // loop for setting VerifiedChans
      bool anyCh = false;
      // Disabled channels are skipped entirely, so their other fields are never validated. The
      // Enabled field itself must be exactly "0" or "1".
      foreach (var ch in SoapChans.Values)
      {
        if (ParseHelper.String01ToBoolStrict(ch.Enabled, string.Format("channel[{0}].{1}", ch.ChNum, "Enabled")))
        {
          VerifiedChan verifiedChan = new VerifiedChan()
          {
            ChNum = ch.ChNum,
          };

          VerifiedChans.Add(verifiedChan);
          anyCh = true;

          verifiedChan.Name = ParseHelper.String(ch.Name, string.Format("channel[{0}].{1}", ch.ChNum, "Name"), inputLenMin: 0, inputLenMax: 20);
          verifiedChan.IsBinary = ParseHelper.String01ToBoolStrict(ch.IsBinary, string.Format("channel[{0}].{1}", ch.ChNum, "IsBinary"));
          // Binary channels are refused here in subclasses whose AcceptsBinary is false.
          if(verifiedChan.IsBinary && !AcceptsBinary)
            throw new ParseException(string.Format("Binary data not supported: channel[{0}]", ch.ChNum));
          verifiedChan.Unit = CheckUnit(ch.Unit, ch.ChNum, verifiedChan.IsBinary);
          // Analog channels need one to three digits within 0..10, so "2" gives 2 and "11" throws.
          // Binary channels ignore the input and get 0.
          if (!verifiedChan.IsBinary)
          {
            verifiedChan.DecPlaces = (byte)ParseHelper.StringToInt(ch.DecPlaces, string.Format("channel[{0}].{1}", ch.ChNum, "DecPlaces"), inputLenMin: 0, inputLenMax: 3, regex: "^[0-9]{1,3}$", outputMin: 0, outputMax: 10);
          }
          else
          {
            verifiedChan.DecPlaces = 0;
          }

          // Binary channels validate their two labels up to 16 characters. Analog channels ignore
          // the input and get the fixed labels "0" and "1".
          if (verifiedChan.IsBinary)
          {
            verifiedChan.BinDesc0 = ParseHelper.String(ch.BinDesc0, string.Format("channel[{0}].{1}", ch.ChNum, "BinDesc0"), inputLenMin: 0, inputLenMax: 16);
            verifiedChan.BinDesc1 = ParseHelper.String(ch.BinDesc1, string.Format("channel[{0}].{1}", ch.ChNum, "BinDesc1"), inputLenMin: 0, inputLenMax: 16);
          }
          else
          {
            verifiedChan.BinDesc0 = "0";
            verifiedChan.BinDesc1 = "1";
          }
          CheckAlarm(ch.Alarm, verifiedChan.ChNum, verifiedChan.IsBinary, out bool alarmLo, out bool alarmHi);
          verifiedChan.AlarmLo = alarmLo;
          verifiedChan.AlarmHi = alarmHi;

          // Each channel carries one reading. A binary channel gets a State and Value 0; an analog
          // channel gets a Value from the subclass's CheckValue and State false.
          if (verifiedChan.IsBinary)
          {
            verifiedChan.Value = 0;
            verifiedChan.State = CheckState(ch.State, verifiedChan.ChNum);
          }
          else
          {
            verifiedChan.State = false;
            verifiedChan.Value = CheckValue(ch.ValueFloat, ch.ValueText, verifiedChan.ChNum);
          }
        }
      }

      // A message whose channels are all disabled, or that has no channels at all, fails here.
      if (!anyCh)
        throw new ParseException("No channel was set");
    }

    protected virtual string CheckUnit(string input, int chNum, bool isBinary)
    {
      return ParseHelper.String(input, string.Format("channel[{0}].unit", chNum), inputLenMin: 0, inputLenMax: 10);
    }

    protected virtual bool CheckState(string input, int chNum)
    {
      return ParseHelper.String01ToBoolStrict(input, string.Format("channel[{0}].state", chNum));
    }

    protected virtual void CheckAlarm(string input, int chNum, bool isBinary, out bool alarmLo, out bool alarmHi)
    {
      // The alarm must be exactly "no", "hi" or "lo". "no" leaves both flags false, and at most
      // one flag can be true.
      string alarm = ParseHelper.String(input, string.Format("channel[{0}].alarm", chNum), inputLenMin: 2, inputLenMax: 2, regex: "^(no|hi|lo)$");
      alarmLo = alarm == "lo";
      alarmHi = alarm == "hi";
    }

    /// <summary>
    /// Subclasses override this where the pass key must fall in a device-specific range.
    /// </summary>
    protected virtual void CheckSNRange()
    { // No range check for base class.
    }

    public class SoapChan
    {
      public int ChNum { get; set; }
      public string Enabled { get; set; }
      public string Name { get; set; }
      public string Unit { get; set; }
      public string DecPlaces { get; set; }
      public string BinDesc0 { get; set; }
      public string BinDesc1 { get; set; }
      public string IsBinary { get; set; }
      public string ValueText { get; set; }
      public string ValueFloat { get; set; }
      public string State { get; set; }
      public string Alarm { get; set; }
    }

    public class VerifiedChan
    {
      public int ChNum { get; set; }
      public string Name { get; set; }
      public string Unit { get; set; }
      public byte DecPlaces { get; set; }
      public string BinDesc0 { get; set; }
      public string BinDesc1 { get; set; }
      public bool IsBinary { get; set; }
      public double Value { get; set; }
      public bool State { get; set; }
      public bool AlarmLo { get; set; }
      public bool AlarmHi { get; set; }
    }
  }
}
