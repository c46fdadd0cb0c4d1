/*
 * Turns an XML method node for a binary input module into a P8xxxBinInVerifier. Each child named
 * 'c' (analog) or 'b' (binary) is a channel whose number comes from its 'i' attribute, and its
 * child elements are passed to SetSoapChanPars in a layout that depends on the kind. After all
 * channels are loaded, the 'sn', 'kind' and 'tmr' children go to CheckAll and the device code is
 * checked for support. Failures are rethrown or wrapped as ParseException.
 */
namespace WebSensorParser.Verifiers
{
    /// <summary>
    /// Parser for Binary input module
    /// </summary>
    public static class P8xxxBinInParser
    {
        /// <summary>
        /// Returns false for any other element, so siblings such as 'sn' or 'tmr' are skipped. Only
        /// an exact 'c' or 'b' name, in any case, counts, unlike the 'c#' form that CheckNodeIsC
        /// accepts.
        /// </summary>
        private static bool CheckChNode(System.Xml.XmlNode node, out bool isBin, out int chNum)
        {
            isBin = false;
            chNum = -1;
            var ch = node.LocalName;
            if(!string.Equals(ch, "c", System.StringComparison.OrdinalIgnoreCase)
                && !string.Equals(ch, "b", System.StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            isBin = string.Equals(ch, "b", System.StringComparison.OrdinalIgnoreCase);
            // A channel element without 'i' is an error rather than being skipped, since its
            // number would be unknown.
            if(node.Attributes?["i"] == null)
                throw new ParseException("Channel element must have 'i' attribute");

            chNum = ParseHelper.StringToInt(node.Attributes["i"].Value, "channel node 'i' attribute");
            return true;
        }

        public static P8xxxBinInVerifier Parse(System.Xml.XmlNode methodNode)
        {
            try
            {
                var verifier = new P8xxxBinInVerifier();
                foreach (System.Xml.XmlNode chNode in methodNode.ChildNodes)
                {
                    bool isBin;
                    int chNum;
                    if (CheckChNode(chNode, out isBin, out chNum))
                    {
                        if (!isBin)
                        {
                            // Here the 'v' text fills the ninth argument after chNum, but for
                            // binary channels it fills the tenth. The seventh argument is '0' here
                            // and '1' below.
                            verifier.SetSoapChanPars(chNum,
                                ParserBase.GetChildNodeByName(chNode, "e").InnerText,
                                ParserBase.GetChildNodeByName(chNode, "n").InnerText,
                                ParserBase.GetChildNodeByName(chNode, "u").InnerText,
                                ParserBase.GetChildNodeByName(chNode, "p").InnerText,
                                "", "", "0", "",
                                ParserBase.GetChildNodeByName(chNode, "v").InnerText, // may be analog float or text
                                "0",
                                ParserBase.GetChildNodeByName(chNode, "a").InnerText
                                );
                        }
                        else
                        {
                            verifier.SetSoapChanPars(chNum,
                                ParserBase.GetChildNodeByName(chNode, "e").InnerText,
                                ParserBase.GetChildNodeByName(chNode, "n").InnerText,
                                "",   // unit not provided
                                "0",  // precision not provided
                                ParserBase.GetChildNodeByName(chNode, "b0").InnerText,
                                ParserBase.GetChildNodeByName(chNode, "b1").InnerText,
                                "1",  // Treat as text
                                "",     // no float value
                                "",
                                ParserBase.GetChildNodeByName(chNode, "v").InnerText,
                                ParserBase.GetChildNodeByName(chNode, "a").InnerText
                                );
                        }
                    }
                }

                // Channels are loaded before this call, and verifier.Device is read only after it.
                verifier.CheckAll(
                    ParserBase.GetChildNodeByName(methodNode, "sn").InnerText,
                    ParserBase.GetChildNodeByName(methodNode, "kind").InnerText,
                    ParserBase.GetChildNodeByName(methodNode, "tmr").InnerText
                );

                var diag = new P8xxxBinInVerif((ushort)verifier.Device);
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
