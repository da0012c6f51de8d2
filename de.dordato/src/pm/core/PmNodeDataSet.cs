using System;
using de.dordato.util;

namespace de.dordato.pm.core
{
	/// <summary>
	/// The PmNodeDataSet represents an XML element in the PmModel XML
	/// file with the tag DataSet.<br>
	/// It serves as a bookmark for further information or as an
	/// unspecified many:1 relation for datalines.
	/// 
	/// <p> The following properties do not apply to PmNodeEnumerationItem:<br>
	/// - none
	/// 
	/// <p> This node accepts the following properties:<br>
	/// - none
	/// </summary>
	[Serializable]
	public class PmNodeDataSet : PmNode
	{
		public PmNodeDataSet(de.dordato.util.NameValueList properties) : base(properties)
		{
			// A data set node has an empty id and PmId, whatever its properties contain.
			this.sId = "";
			this.sPmId = "";
		}
		
		public override PmNode CreateDeepClone()
		{
			PmNodeDataSet clone = new PmNodeDataSet( (NameValueList) this.properties.Clone());

			clone.CopyFrom( this );
			return clone;
		}//CreateDeepClone

	}//PmNodeDataSet
}
