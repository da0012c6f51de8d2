/*
 * Records one change to a value (time, user, id, category, type, array index, old and new value)
 * in readonly fields. It renders the record on demand as a single XML element string with one
 * attribute per field.
 */
using System;
using System.Xml;
using de.dordato.util;

namespace de.dordato.pm.core
{
	[Serializable]
	public class PmDataChange
	{
		public readonly IsoDate Time;
		public readonly string  User;
		public readonly string  PmId;
		public readonly string  Cat;
		public readonly string  Type;
		public readonly int     Idx;
		public readonly string  OldVal;
		public readonly string  NewVal;
		private string _XmlTag = null;

		public PmDataChange(IsoDate a_isoDate, string a_sUser, string a_sPmId, string a_sCat, string a_sType, int a_nIdx, string a_sOldVal, string a_sNewVal)
		{
			Time   = a_isoDate;
			User   = a_sUser;
			PmId   = a_sPmId;
			Cat    = a_sCat;
			Type   = a_sType;
			Idx    = a_nIdx;
			OldVal = a_sOldVal;
			NewVal = a_sNewVal;
		}

		public string GetXmlTag()
		{
			// The XML is built on the first call and cached in _XmlTag. The cache stays valid
			// because every field it reads is readonly. For example, Idx 3 becomes Index="3" via
			// String.Concat.
			if (_XmlTag == null)
			{
				// The XmlDocument serves only to create the element. Only the element's OuterXml
				// text is kept.
				XmlDocument doc         = new XmlDocument();
				XmlElement  xmlRoot     = doc.CreateElement("PmDataChange");

				Utils.SetXmlAttribute(xmlRoot, "Date",     Time.ToString());
				Utils.SetXmlAttribute(xmlRoot, "User",     User);
				Utils.SetXmlAttribute(xmlRoot, "PmId",     PmId);
				Utils.SetXmlAttribute(xmlRoot, "Category", Cat);
				Utils.SetXmlAttribute(xmlRoot, "Type",     Type);
				Utils.SetXmlAttribute(xmlRoot, "Index",    String.Concat(Idx));
				Utils.SetXmlAttribute(xmlRoot, "OldVal",   OldVal);
				Utils.SetXmlAttribute(xmlRoot, "NewVal",   NewVal);
				_XmlTag = xmlRoot.OuterXml;
			}
			return _XmlTag;
		}
	}
}
