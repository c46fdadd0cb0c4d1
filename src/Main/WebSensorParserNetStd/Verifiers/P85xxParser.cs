/*
 * Builds a P85xxVerifier from one XML method node. Nine named child elements are read as text and
 * passed to CheckAll. A P85xxDiag is then built from the resulting Device, checked for support and
 * attached to the verifier. Every failure leaves as a ParseException.
 */
namespace WebSensorParser.Verifiers
{
    /// <summary>
    /// Parser for package hwsp2soap-1.0.1-*.tgz
    /// </summary>
    public static class P85xxParser
    {
        public static P85xxVerifier Parse(System.Xml.XmlNode methodNode)
        {
            try
            {
                var verifier = new P85xxVerifier();
                // GetChildNodeByName throws a plain Exception when a child is absent, so a missing
                // element such as 'temp3' reaches the caller as "Failed to parse: Node 'temp3' not
                // found.".
                verifier.CheckAll(
                    ParserBase.GetChildNodeByName(methodNode, "passKey").InnerText,
                    ParserBase.GetChildNodeByName(methodNode, "device").InnerText,
                    ParserBase.GetChildNodeByName(methodNode, "timer").InnerText,
                    ParserBase.GetChildNodeByName(methodNode, "alarms").InnerText,
                    ParserBase.GetChildNodeByName(methodNode, "tempU").InnerText,
                    ParserBase.GetChildNodeByName(methodNode, "temp1").InnerText,
                    ParserBase.GetChildNodeByName(methodNode, "temp2").InnerText,
                    ParserBase.GetChildNodeByName(methodNode, "temp3").InnerText,
                    ParserBase.GetChildNodeByName(methodNode, "temp4").InnerText
                );

                var diag = new P85xxDiag((ushort)verifier.Device);
                diag.CheckDeviceIsSupported();
                verifier.SetDiag(diag);
                return verifier;
            }
            catch (ParseException)
            {
                throw;
            }
            catch (System.Exception e)
            {
                throw new ParseException("Failed to parse: " + e.Message, e);
            }
        }
    }
}
