using System.Xml;

namespace de.dordato.util
{
    /// <summary>
    /// Reads settings from XML documents by path.
    /// </summary>
    public class XmlUtils
    {
        /// <summary>
        /// Follows sPath from xnRoot: every part but the last names a child element (the first one
        /// of that name), the last part names an attribute. "UserInterface/DisableAltKey" reads
        /// DisableAltKey of &lt;UserInterface&gt; below xnRoot; "ChangeLogRetentionPeriod" reads
        /// an attribute of xnRoot itself. Returns sDefaultValue when xnRoot is null (no document
        /// loaded) or an element or the attribute is missing.
        /// </summary>
        public static string GetAttribute(XmlNode xnRoot, string sPath, string sDefaultValue)
        {
            if (xnRoot == null)
            {
                return sDefaultValue;
            }
            string[] saParts = sPath.Split('/');
            XmlNode xn = xnRoot;
            for (int i = 0; i < saParts.Length - 1; i++)
            {
                XmlNode xnChild = null;
                foreach (XmlNode xnCandidate in xn.ChildNodes)
                {
                    if (xnCandidate.NodeType == XmlNodeType.Element && xnCandidate.Name == saParts[i])
                    {
                        xnChild = xnCandidate;
                        break;
                    }
                }
                if (xnChild == null)
                {
                    return sDefaultValue;
                }
                xn = xnChild;
            }
            if (xn.Attributes == null)
            {
                return sDefaultValue;
            }
            XmlAttribute xa = xn.Attributes[saParts[saParts.Length - 1]];
            if (xa == null)
            {
                return sDefaultValue;
            }
            return xa.Value;
        }
    }
}
