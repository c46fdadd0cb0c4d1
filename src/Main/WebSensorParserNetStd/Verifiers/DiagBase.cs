/*
 * Checks whether a numeric device code belongs to the family a parser expects, and throws
 * ParseException if not. Most classes hand the code to a SensTypeResolver through Code2 and test
 * its Kind, Family, relay, input and output-quantity flags, while _3rdPtyDevDiag compares the raw
 * code. The T/H classes also answer capability queries. Each such query repeats the support check
 * first, so asking it of the wrong device throws instead of returning false.
 */
using System;

namespace WebSensorParser.Verifiers
{
  public abstract class DiagBase
  {
    public abstract void CheckDeviceIsSupported();
  }

  public abstract class SensDiag : DiagBase
  {
    /// <summary>
    /// Only the constructor that takes a device code sets this field; the parameterless constructor
    /// leaves it null.
    /// </summary>
    protected SensTypeResolver sensType;

    public SensDiag()
    {
    }

    public SensDiag(ushort devCode) : base()
    {
      sensType = new SensTypeResolver();
      sensType.Code2 = devCode;
    }
  }

  public class P2520Diag : SensDiag
  {
    public P2520Diag(ushort devCode) : base(devCode)
    {
    }

    public override void CheckDeviceIsSupported()
    {
      // Both conditions must hold: the kind must be P2520 and IsCDBDynSens must be true.
      if (sensType.Kind != SensKindEnum.skP2520 || !sensType.IsCDBDynSens)
        throw new ParseException(string.Format("P2520 device expected but kind is ({0})", sensType.Kind));
    }
  }

  public class _3rdPtyDevDiag : SensDiag
  {
    private ushort devCode;

    public _3rdPtyDevDiag(ushort devCode)
    {
      this.devCode = devCode;
    }

    public override void CheckDeviceIsSupported()
    {
      // Only the exact code 65501 is accepted. This class builds no resolver and reads only its
      // own copy of the code.
      if(devCode != 65501)
        throw new ParseException(string.Format("3rd party device expected but devCode is ({0})", devCode));
    }
  }

  public class P8xxxBinInVerif : SensDiag
  {
    public P8xxxBinInVerif(ushort devCode) : base(devCode)
    {
    }

    public override void CheckDeviceIsSupported()
    {
      // Any kind in family sfP passes as long as IsCDBDynSens holds.
      if ((sensType.Family != SensFamilyEnum.sfP) || !sensType.IsCDBDynSens)
        throw new ParseException("PxxxBinIn device expected");
    }
  }

  public class P85xxDiag : SensDiag
  {
    public P85xxDiag(ushort devCode) : base(devCode)
    {
    }

    /// <summary>
    /// Returns true only for channels the resolved kind has: channel 1 for P8511, P8510 and P8610,
    /// 1 to 4 for P8541, and 1 to 3 for P8631. Any other kind has none, so channel 2 of a P8511
    /// gives false. Unlike HasQuantity, this method does not run the support check.
    /// </summary>
    public bool HasChannel(int chNum)
    {
      switch (sensType.Kind)
      {
        case SensKindEnum.skP8511:
          return chNum == 1;
        case SensKindEnum.skP8541:
          return chNum >= 1 && chNum <= 4;
        case SensKindEnum.skP8510:
          return chNum == 1;
        case SensKindEnum.skP8610:
          return chNum == 1;
        case SensKindEnum.skP8631:
          return chNum >= 1 && chNum <= 3;
        default:
          return false;
      }
    }

    public override void CheckDeviceIsSupported()
    {
      // Only the family is checked, so an sfP kind missing from HasChannel's list passes here but
      // reports no channels.
      if (sensType.Family != SensFamilyEnum.sfP)
        throw new ParseException("P85xx device expected");
    }
  }

  public abstract class TxHxDiag : SensDiag
  {
    public enum QuantityEnum
    {
      Temp,
      RelHum,
      CompQuant,
      Pressure,
      CO2,
    }

    public TxHxDiag(ushort devCode) : base(devCode)
    {
    }

    public bool HasQuantity(QuantityEnum quantity)
    {
      // The subclass's support check runs first, so a code from the wrong family throws
      // ParseException instead of giving false.
      CheckDeviceIsSupported();
      switch (quantity)
      {
        case QuantityEnum.Temp:
          return sensType.HasOutQuan(QuanKindEnum.qkTemper);
        case QuantityEnum.RelHum:
          return sensType.HasOutQuan(QuanKindEnum.qkRelHum);
        case QuantityEnum.CompQuant:
          // The computed quantity counts as present only when the device outputs both temperature
          // and relative humidity.
          return sensType.HasOutQuan(QuanKindEnum.qkTemper) && sensType.HasOutQuan(QuanKindEnum.qkRelHum);
        case QuantityEnum.Pressure:
          return sensType.HasOutQuan(QuanKindEnum.qkAtmPre);
        case QuantityEnum.CO2:
          return sensType.HasOutQuan(QuanKindEnum.qkCO2);
        default:
          throw new NotImplementedException(string.Format("{0}.{1} Unkown {2} : {3}", "TxHxDiag", "HasQuantity", "quantity", quantity));
      }
    }
  }

  public class TxxxxDiag : TxHxDiag
  {
    public TxxxxDiag(ushort devCode) : base(devCode)
    {
    }

    public override void CheckDeviceIsSupported()
    {
      // Txxxx and Hxxxx share family sfT and differ in HasRelays: no relays here, relays in
      // HxxxxDiag.
      if (sensType.Family != SensFamilyEnum.sfT || sensType.HasRelays)
        throw new ParseException(string.Format("Txxxx device expected but kind is ({0})", sensType.Kind));
    }
  }

  public class HxxxxDiag : TxHxDiag
  {
    public HxxxxDiag(ushort devCode) : base(devCode)
    {
    }

    public override void CheckDeviceIsSupported()
    {
      if (sensType.Family != SensFamilyEnum.sfT || !sensType.HasRelays)
        throw new ParseException(string.Format("Hxxxx device expected but kind is ({0})", sensType.Kind));
    }

    public bool HasBinInputs
    {
      get
      {
        // As in HasQuantity, a code that is not Hxxxx throws before HasInputs is read.
        CheckDeviceIsSupported();
        return sensType.HasInputs;
      }
    }
  }

  public class TxxxxCO2Diag : TxHxDiag
  {
    public TxxxxCO2Diag(ushort devCode) : base(devCode)
    {
    }

    public override void CheckDeviceIsSupported()
    {
      // Beyond the Txxxx rule, the device must also output CO2.
      if (sensType.Family != SensFamilyEnum.sfT || sensType.HasRelays || !sensType.HasOutQuan(QuanKindEnum.qkCO2))
        throw new ParseException(string.Format("Txxxx CO2 device expected but kind is ({0})", sensType.Kind));
    }
  }

  public class HxxxxCO2Diag : TxHxDiag
  {
    public HxxxxCO2Diag(ushort devCode) : base(devCode)
    {
    }

    public override void CheckDeviceIsSupported()
    {
      if (sensType.Family != SensFamilyEnum.sfT || !sensType.HasRelays || !sensType.HasOutQuan(QuanKindEnum.qkCO2))
        throw new ParseException(string.Format("Hxxxx CO2 device expected but kind is ({0})", sensType.Kind));
    }
  }
}
