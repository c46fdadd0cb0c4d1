/*
 * Reads a temperature, humidity and pressure sample from a SOAP method element into a
 * TxxxxVerifier. It then builds a TxxxxDiag from the device number, confirms the device is
 * supported and checks units against it. Any failure reaches the caller as ParseException.
 */
using System;
using System.Xml;

namespace WebSensorParser.Verifiers
{
    public static class TxxxxParser
    {
        public static TxxxxVerifier Parse(XmlNode methodNode)
        {
            try
            {
                var verifier = new TxxxxVerifier();
                // Eleven field texts are read, including pressureU and pressure. CheckAll must run
                // first so verifier.Device is set before the diag is built.
                verifier.CheckAll(
                    passKey: ParserBase.GetChildNodeByName(methodNode, "passKey").InnerText,
                    device: ParserBase.GetChildNodeByName(methodNode, "device").InnerText,
                    alarms: ParserBase.GetChildNodeByName(methodNode, "alarms").InnerText,
                    tempU: ParserBase.GetChildNodeByName(methodNode, "tempU").InnerText,
                    timer: ParserBase.GetChildNodeByName(methodNode, "timer").InnerText,
                    compType: ParserBase.GetChildNodeByName(methodNode, "compType").InnerText,
                    pressureU: ParserBase.GetChildNodeByName(methodNode, "pressureU").InnerText,
                    temp: ParserBase.GetChildNodeByName(methodNode, "temp").InnerText,
                    relHum: ParserBase.GetChildNodeByName(methodNode, "relHum").InnerText,
                    compQuant: ParserBase.GetChildNodeByName(methodNode, "compQuant").InnerText,
                    pressure: ParserBase.GetChildNodeByName(methodNode, "pressure").InnerText);

                // The device number is narrowed to ushort for the diag constructor.
                var diag = new TxxxxDiag((ushort)verifier.Device);
                diag.CheckDeviceIsSupported();
                verifier.VerifyUnitQuantCodes(diag);

                return verifier;
            }
            catch (ParseException)
            {
                // A ParseException is rethrown as is; other exceptions are wrapped below with the
                // original as InnerException.
                throw;
            }
            catch (Exception e)
            {
                throw new ParseException("Failed to parse: " + e.Message, e);
            }
        }
    }
}
