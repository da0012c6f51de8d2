using System;

namespace de.dordato.winforms
{
	/// <summary>
	/// A property of a PropertyBag: its name and the type a PropertyGrid edits it as.
	/// </summary>
	public class PropertySpec
	{
		private string _Name;
		private Type _Type;

		public PropertySpec(string name, Type type)
		{
			_Name = name;
			_Type = type;
		}

		public string Name
		{
			get { return _Name; }
		}

		public Type Type
		{
			get { return _Type; }
		}
	}
}
