/*
 * Enumerates kinds of measured quantity with explicit integer values, from qkNone = 0 and
 * qkUnknown = 1 through qkHumidex = 15.
 */
namespace WebSensorParser.Verifiers
{
    public enum QuanKindEnum
    {
        qkNone = 0,
        qkUnknown = 1,
        qkBinIn = 2,
        qkCO2Level = 3,
        qkRelOut = 4,
        qkFarCtrl = 5,
        qkTemper = 6,
        qkRelHum = 7,
        qkAtmPre = 8,
        qkCO2 = 9,
        qkDewPoi = 10,
        qkAbsHum = 11,
        qkSpcHum = 12,
        qkMixPro = 13,
        qkSpcEnt = 14,
        qkHumidex = 15
    }
}
