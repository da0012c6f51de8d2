/*
 * Lets a PropertyGrid show and edit properties that exist only as entries of a list. GetProperties
 * wraps each PropertySpec of Properties in a new PropertySpecDescriptor. The grid reads and writes
 * through these descriptors, and each access becomes a GetValue or SetValue event of the bag. No
 * value is kept in between, so the grid shows whatever the handlers return.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace de.dordato.winforms
{
	/// <summary>
	/// An object whose properties are listed in Properties instead of being declared, for a
	/// PropertyGrid (SelectedObject). The bag holds no values: reading a property raises GetValue,
	/// writing it raises SetValue.
	/// </summary>
	public class PropertyBag : ICustomTypeDescriptor
	{
		/// <summary>
		/// Read again on every GetProperties call, so added or removed specs show up the next time
		/// the grid asks the bag.
		/// </summary>
		private List<PropertySpec> _Properties = new List<PropertySpec>();

		public PropertyBag()
		{
		}

		/// <summary>
		/// Callers edit this list in place; the list object itself cannot be replaced.
		/// </summary>
		public List<PropertySpec> Properties
		{
			get { return _Properties; }
		}

		public event PropertySpecEventHandler GetValue;
		public event PropertySpecEventHandler SetValue;

		/// <summary>
		/// With no GetValue handler the args keep the null they were built with, so the property
		/// reads as null.
		/// </summary>
		protected virtual void OnGetValue(PropertySpecEventArgs e)
		{
			if (GetValue != null)
			{
				GetValue(this, e);
			}
		}

		/// <summary>
		/// With no SetValue handler the written value is dropped.
		/// </summary>
		protected virtual void OnSetValue(PropertySpecEventArgs e)
		{
			if (SetValue != null)
			{
				SetValue(this, e);
			}
		}

		/// <summary>
		/// Reads and writes one PropertySpec through the events of its bag.
		/// </summary>
		private class PropertySpecDescriptor : PropertyDescriptor
		{
			private PropertyBag bag;
			private PropertySpec spec;

			/// <summary>
			/// No attributes are passed, so the properties carry no category or description.
			/// </summary>
			public PropertySpecDescriptor(PropertySpec spec, PropertyBag bag)
				: base(spec.Name, new Attribute[0])
			{
				this.bag = bag;
				this.spec = spec;
			}

			public override Type ComponentType
			{
				get { return bag.GetType(); }
			}

			public override bool IsReadOnly
			{
				get { return false; }
			}

			public override Type PropertyType
			{
				get { return spec.Type; }
			}

			public override bool CanResetValue(object component)
			{
				return false;
			}

			/// <summary>
			/// Each read builds new args with a null Value and returns what the handlers left in
			/// it. The component argument is ignored because the bag is the only component.
			/// </summary>
			public override object GetValue(object component)
			{
				PropertySpecEventArgs e = new PropertySpecEventArgs(spec, null);
				bag.OnGetValue(e);
				return e.Value;
			}

			public override void ResetValue(object component)
			{
			}

			/// <summary>
			/// Only the value goes out; anything a handler changes in the args is not read back.
			/// </summary>
			public override void SetValue(object component, object value)
			{
				PropertySpecEventArgs e = new PropertySpecEventArgs(spec, value);
				bag.OnSetValue(e);
			}

			/// <summary>
			/// False means the grid never shows a value in bold as changed from its default.
			/// </summary>
			public override bool ShouldSerializeValue(object component)
			{
				return false;
			}
		}

		#region ICustomTypeDescriptor

		/// <summary>
		/// The true argument makes TypeDescriptor skip this ICustomTypeDescriptor and use the
		/// type's own metadata, so these calls do not recurse back into the bag.
		/// </summary>
		AttributeCollection ICustomTypeDescriptor.GetAttributes()
		{
			return TypeDescriptor.GetAttributes(this, true);
		}

		string ICustomTypeDescriptor.GetClassName()
		{
			return TypeDescriptor.GetClassName(this, true);
		}

		string ICustomTypeDescriptor.GetComponentName()
		{
			return TypeDescriptor.GetComponentName(this, true);
		}

		TypeConverter ICustomTypeDescriptor.GetConverter()
		{
			return TypeDescriptor.GetConverter(this, true);
		}

		EventDescriptor ICustomTypeDescriptor.GetDefaultEvent()
		{
			return TypeDescriptor.GetDefaultEvent(this, true);
		}

		PropertyDescriptor ICustomTypeDescriptor.GetDefaultProperty()
		{
			return null;
		}

		object ICustomTypeDescriptor.GetEditor(Type editorBaseType)
		{
			return TypeDescriptor.GetEditor(this, editorBaseType, true);
		}

		EventDescriptorCollection ICustomTypeDescriptor.GetEvents()
		{
			return TypeDescriptor.GetEvents(this, true);
		}

		EventDescriptorCollection ICustomTypeDescriptor.GetEvents(Attribute[] attributes)
		{
			return TypeDescriptor.GetEvents(this, attributes, true);
		}

		PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties()
		{
			return ((ICustomTypeDescriptor)this).GetProperties(new Attribute[0]);
		}

		/// <summary>
		/// The attributes filter is ignored: every spec is returned, in list order, wrapped in a
		/// new descriptor on each call.
		/// </summary>
		PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties(Attribute[] attributes)
		{
			List<PropertyDescriptor> descriptors = new List<PropertyDescriptor>();
			foreach (PropertySpec spec in Properties)
			{
				descriptors.Add(new PropertySpecDescriptor(spec, this));
			}
			return new PropertyDescriptorCollection(descriptors.ToArray());
		}

		object ICustomTypeDescriptor.GetPropertyOwner(PropertyDescriptor pd)
		{
			// Every descriptor's component is the bag itself, which is why the descriptors can
			// ignore their component argument.
			return this;
		}

		#endregion
	}
}
