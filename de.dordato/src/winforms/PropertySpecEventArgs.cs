using System;

namespace de.dordato.winforms
{
	/// <summary>
	/// Carries the property of a PropertyBag and its value: a GetValue handler fills in Value, a
	/// SetValue handler receives the new one.
	/// </summary>
	public class PropertySpecEventArgs : EventArgs
	{
		private PropertySpec _Property;
		private object _Value;

		public PropertySpecEventArgs(PropertySpec property, object value)
		{
			_Property = property;
			_Value = value;
		}

		public PropertySpec Property
		{
			get { return _Property; }
		}

		public object Value
		{
			get { return _Value; }
			set { _Value = value; }
		}
	}
}
