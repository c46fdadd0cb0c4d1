/*
 * Builds a P8xxxVerifier from an XML method node. Every child named 'c' followed by a number
 * becomes a channel holding its 'v', 'u', 'a' and 'e' texts. The 'sn', 'kind' and 'tmr' children
 * then go to CheckAll, and the device code is checked through P85xxDiag. Errors leave as
 * ParseException.
 */
namespace WebSensorParser.Verifiers
{
    /// <summary>
    /// Parser for packages:
    /// hwsp2soap_p87_88-1.2.2-2.1.1.tgz
    /// hwsp2soap_p83_84_85-1.2.3-2.1.1.tgz
    /// </summary>
    public class P8xxxParser
    {
        public static P8xxxVerifier Parse(System.Xml.XmlNode methodNode)
        {
            try
            {
                var verifier = new P8xxxVerifier();
                foreach (System.Xml.XmlNode node in methodNode.ChildNodes)
                {
                    var ch = ParserBase.CheckNodeIsC(node.LocalName);
                    // CheckNodeIsC returns 0 for names that are not 'c' plus a number, so 'sn',
                    // 'kind' and 'tmr' are skipped here. A name like 'c9' still reaches
                    // SetSoapChanPars and fails its 1 to 5 range check.
                    if (ch != 0)
                    {
                        verifier.SetSoapChanPars(ch,
                            ParserBase.GetChildNodeByName(node, "v").InnerText,
                            ParserBase.GetChildNodeByName(node, "u").InnerText,
                            ParserBase.GetChildNodeByName(node, "a").InnerText,
                            ParserBase.GetChildNodeByName(node, "e").InnerText
                        );
                    }
                }

                verifier.CheckAll(
                    ParserBase.GetChildNodeByName(methodNode, "sn").InnerText,
                    ParserBase.GetChildNodeByName(methodNode, "kind").InnerText,
                    ParserBase.GetChildNodeByName(methodNode, "tmr").InnerText
                );

                var diag = new P85xxDiag((ushort)verifier.Device);
                diag.CheckDeviceIsSupported();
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
