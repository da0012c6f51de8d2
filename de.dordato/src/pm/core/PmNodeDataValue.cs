using System;
using de.dordato.util;

namespace de.dordato.pm.core
{
	/// <summary>
	/// The PmNodeDataValue represents an XML element in the PmModel XML
	/// file with the tag DataValue.<br>
	/// 
	/// <p> The following properties do not apply to PmDataItem ojects:<br>
	/// - none
	/// 
	/// <p> This node accepts the following properties:<br>
	/// - none
	/// </summary>
	[Serializable]
	public class PmNodeDataValue : PmNode
	{
		public PmNodeDataValue(NameValueList properties) :  base(properties)
		{
			
			// The PmId property may carry selectors. Its base id becomes the id, and its
			// qualifiers are kept as this value's selectors.
			QualifiedPmId qPmId = new QualifiedPmId(properties.GetProperty("PmId", null));
			this.sId = qPmId.PmId;
			this.sPmId = qPmId.PmId;
			this.nvlSelectors = qPmId.Properties;
			// Values are split at ';' into one string per array slot.
			this.sValues = Parsing.getStringsFromTokenString(properties.GetProperty( "Values", "" ), ';');
		}//ctor


		public string GetValue(int nIdx)
		{
			// Indexes past the stored values read as an empty string instead of throwing.
			if (nIdx < this.sValues.Length)
			{
				return this.sValues[nIdx];
			}
			else
			{
				return "";
			}
		}//GetValue


		public NameValueList GetSelectors()
		{
			return this.nvlSelectors;
		}


		public override PmNode CreateDeepClone()
		{
			PmNodeDataValue clone = new PmNodeDataValue( (NameValueList) this.properties.Clone());

			clone.CopyFrom( this );
			return clone;
		}


		protected override void CopyFrom( PmNode srcPmNode )
		{
			base.CopyFrom( srcPmNode );
			PmNodeDataValue src = srcPmNode as PmNodeDataValue;
			// The selectors and values are cloned so that the clone and the source do not share
			// mutable state.
			this.nvlSelectors = (NameValueList) src.nvlSelectors.Clone();
			this.sValues = (string[]) src.sValues.Clone();
		}


		private string[] sValues;
		private NameValueList nvlSelectors;
	}//class PmNodeDataValue
}
