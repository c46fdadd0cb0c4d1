/*
 * Reads a temperature, humidity and CO2 sample from a SOAP method element into a TxxxxCO2Verifier.
 * Both entry points pull each field's text by child name and run the verifier's checks. They then
 * build a TxxxxCO2Diag from the parsed device number, confirm the device is supported and verify
 * units against it. Parse reads a single alarms field and ParseV2 reads alarms1 and alarms2. Every
 * failure reaches the caller as ParseException.
 */
using System;
using System.Xml;

namespace WebSensorParser.Verifiers
{
    public static class TxxxxCO2Parser
    {
        /// <summary>
        /// Returns the populated verifier.
        /// </summary>
        public static TxxxxCO2Verifier Parse(XmlNode methodNode)
        {
            try
            {
                var verifier = new TxxxxCO2Verifier();
                // All thirteen field texts are read before CheckAll runs. CheckAll must finish
                // before the diag is built, because the diag needs verifier.Device.
                verifier.CheckAll(
                    passKey: ParserBase.GetChildNodeByName(methodNode, "passKey").InnerText,
                    device: ParserBase.GetChildNodeByName(methodNode, "device").InnerText,
                    alarms: ParserBase.GetChildNodeByName(methodNode, "alarms").InnerText,
                    tempU: ParserBase.GetChildNodeByName(methodNode, "tempU").InnerText,
                    timer: ParserBase.GetChildNodeByName(methodNode, "timer").InnerText,
                    compType: ParserBase.GetChildNodeByName(methodNode, "compType").InnerText,
                    temp: ParserBase.GetChildNodeByName(methodNode, "temp").InnerText,
                    relHum: ParserBase.GetChildNodeByName(methodNode, "relHum").InnerText,
                    compQuant: ParserBase.GetChildNodeByName(methodNode, "compQuant").InnerText,
                    co2: ParserBase.GetChildNodeByName(methodNode, "co2").InnerText,
                    lev1: ParserBase.GetChildNodeByName(methodNode, "lev1").InnerText,
                    lev2: ParserBase.GetChildNodeByName(methodNode, "lev2").InnerText,
                    lev3: ParserBase.GetChildNodeByName(methodNode, "lev3").InnerText);

                // The device number is narrowed to ushort for the diag. Device support is
                // confirmed before the unit and quantity check, which depends on the diag.
                var diag = new TxxxxCO2Diag((ushort)verifier.Device);
                diag.CheckDeviceIsSupported();
                verifier.VerifyUnitQuantCodes(diag);

                return verifier;
            }
            catch (ParseException)
            {
                // A ParseException is rethrown unchanged so it is not wrapped twice.
                throw;
            }
            catch (Exception e)
            {
                // Any other exception is wrapped with its message prefixed by "Failed to parse: "
                // and kept as InnerException.
                throw new ParseException("Failed to parse: " + e.Message, e);
            }
        }

        /// <summary>
        /// Same flow as Parse for the V2 layout, which carries alarms1 and alarms2 instead of
        /// alarms.
        /// </summary>
        public static TxxxxCO2Verifier ParseV2(XmlNode methodNode)
        {
            try
            {
                var verifier = new TxxxxCO2Verifier();
                // Reads fourteen fields, one more than Parse because the alarms are split in two.
                verifier.CheckAllV2(
                    passKey: ParserBase.GetChildNodeByName(methodNode, "passKey").InnerText,
                    device: ParserBase.GetChildNodeByName(methodNode, "device").InnerText,
                    alarms1: ParserBase.GetChildNodeByName(methodNode, "alarms1").InnerText,
                    alarms2: ParserBase.GetChildNodeByName(methodNode, "alarms2").InnerText,
                    tempU: ParserBase.GetChildNodeByName(methodNode, "tempU").InnerText,
                    timer: ParserBase.GetChildNodeByName(methodNode, "timer").InnerText,
                    compType: ParserBase.GetChildNodeByName(methodNode, "compType").InnerText,
                    temp: ParserBase.GetChildNodeByName(methodNode, "temp").InnerText,
                    relHum: ParserBase.GetChildNodeByName(methodNode, "relHum").InnerText,
                    compQuant: ParserBase.GetChildNodeByName(methodNode, "compQuant").InnerText,
                    co2: ParserBase.GetChildNodeByName(methodNode, "co2").InnerText,
                    lev1: ParserBase.GetChildNodeByName(methodNode, "lev1").InnerText,
                    lev2: ParserBase.GetChildNodeByName(methodNode, "lev2").InnerText,
                    lev3: ParserBase.GetChildNodeByName(methodNode, "lev3").InnerText);

                // Same order as Parse: device support first, then unit verification.
                var diag = new TxxxxCO2Diag((ushort)verifier.Device);
                diag.CheckDeviceIsSupported();
                verifier.VerifyUnitQuantCodes(diag);

                return verifier;
            }
            catch (ParseException)
            {
                // A ParseException passes through as is; anything else is wrapped below.
                throw;
            }
            catch (Exception e)
            {
                throw new ParseException("Failed to parse: " + e.Message, e);
            }
        }
    }
}
