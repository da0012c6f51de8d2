/*
 * Keeps a PropertyBag's values in a Hashtable keyed by property name, so the indexer and the bag's
 * get and set events read and write one shared store.
 */
using System.Collections;
using System.Drawing.Design;

namespace de.dordato.winforms
{
	public class PropertyTable: PropertyBag
	{
		private Hashtable propValues;
		
		public PropertyTable()
		{
			propValues = new Hashtable();
		}
		
		public object this[string key]
		{
			get { return propValues[key];}
			set { propValues[key] = value; }
		}

		protected override void OnGetValue(PropertySpecEventArgs e)
		{
			// A name never set yields null, because a Hashtable returns null for a missing key.
			e.Value = propValues[e.Property.Name];
			base.OnGetValue(e);
		}

		protected override void OnSetValue(PropertySpecEventArgs e)
		{
			propValues[e.Property.Name] = e.Value;
			base.OnSetValue (e);
		}
	}
}
