using System;
using de.dordato.winforms;

namespace de.dordato.util
{
    #region FlexValue class
    /// <summary>
    ///  A wrapper for a value.
    /// Don't use implicit map to underlying type of TValue, because this allows unwanted (unrecognized) creations of new instances like:
    /// <code>FlexValue&lt;T&gt; flexValue = value; // value of type T</code> 
    /// </summary>
    /// <typeparam name="TValue">Type of wrapped value.</typeparam>
    public class FlexValue<TValue> : FlexValueBase
    {
        #region Member Variables
        TValue _Value = default(TValue);
        #endregion

        #region Overrides
        /// <summary>
        /// Get the encapsulated type.
        /// </summary>
        /// <returns>Type of the wrapped value.</returns>
        public override Type GetEncapsulatedType()
        {
            return typeof(TValue);
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Creates a new instance with the default(<see cref="TValue"/>) as initial value.
        /// </summary>
        public FlexValue()
        {
        }

        /// <summary>
        /// Create a new instance with the specified value.
        /// </summary>
        public FlexValue(TValue value)
        {
            _Value = value;
        }
        #endregion

        #region Implicit type casts
        /// <summary>
        /// A plain assignment of a TValue to a FlexValue variable would silently build a new
        /// instance with no subscribers, so this cast is marked obsolete to warn about it.
        /// </summary>
        [Obsolete("Dangerour implicit cast! Use constructor instead, if creation of new instance is intended.")]        
        [System.Diagnostics.DebuggerStepThrough]
        public static implicit operator FlexValue<TValue>(TValue value)
        {
            return new FlexValue<TValue>(value);
        }

        [System.Diagnostics.DebuggerStepThrough]
        public static implicit operator TValue(FlexValue<TValue> flexValue)
        {
            // A null flexValue throws a NullReferenceException here.
            return flexValue._Value;
        }
        #endregion

        #region Equality Overrides
        public override bool Equals(object obj)
        {
            FlexValue<TValue> other = obj as FlexValue<TValue>;
            if (other == null)
            {
                return false;
            }
            else
            {
                // The static Object.Equals handles a null value, like operator == does.
                return Object.Equals(this.Value, other.Value);
            }
        }
        public override int GetHashCode()
        {
            // A hash code that follows the mutable value changes whenever the value changes, so an
            // instance used as a dictionary key or set member must not be changed while it is
            // stored.
            return this.Value == null ? 0 : this.Value.GetHashCode();
        }
        public static bool operator ==(FlexValue<TValue> flexValue1, FlexValue<TValue> flexValue2)
        {
            // Casting to object makes these checks compare references and avoids calling this
            // operator again recursively.
            if (((object)flexValue1 == null && (object)flexValue2 != null) || ((object)flexValue1 != null && (object)flexValue2 == null))
            {
                return false;
            }
            else if ((object)flexValue1 == null && (object)flexValue2 == null)
            {
                return true;
            }
            else
            {
                // Two instances are equal when their wrapped values are equal, even if they are
                // different objects.
                return Object.Equals(flexValue1.Value, flexValue2.Value);
            }
        }
        public static bool operator !=(FlexValue<TValue> flexValue1, FlexValue<TValue> flexValue2)
        {
            return !(flexValue1 == flexValue2);
        }
        #endregion

        #region Setting value
        /// <summary>
        /// Set the value. This will fire the ValueChanging event.
        /// </summary>
        /// <param name="value">Value to set.</param>
        /// <exception cref="ApplicationException">The value could not be set, because the value change from current value to value <paramref name="value"/> has been cancelled.</exception>
        public void SetValue(TValue value)
        {
            if (!this.TrySetValue(value))
            {
                throw new ApplicationException("Set value has been cancelled.");
            }
        }
        /// <summary>
        /// Try to set the value. This will fire the ValueChanging event. In contrast to <see cref="SetValue"/> this method does not throw Exceptions, 
        /// but indicates returns <c>true</c> if the value has been set and <c>false</c>, if the set operation has been cancelled.
        /// </summary>
        /// <param name="value">Value to set.</param>
        /// <returns>Value was set.</returns>
        public bool TrySetValue(TValue value)
        {
            // Setting a value equal to the current one fires no events and counts as a success.
            if (!Object.Equals(value, _Value))
            {
                FlexValue<TValue>.ValueChangingEventArgs eValueChanging = new FlexValue<TValue>.ValueChangingEventArgs(_Value, value);
                // Handlers may set Cancel. The value is assigned only afterwards, so a cancelled
                // change leaves the old value in place.
                this.OnValueChanging(eValueChanging);
                if (!eValueChanging.Cancel)
                {
                    _Value = value;
                    // ValueChanged fires only after the new value has been stored, so handlers see
                    // it through Value.
                    this.OnValueChanged(EventArgs.Empty);
                    return true;
                }
                else // canceled
                {
                    return false;
                }
            }
            else // no change necessary since already has the specified value
            {
                return true;
            }
        }
        #endregion

        #region public properties
        /// <summary>
        /// Wrapped value.
        /// </summary>
        public TValue Value
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                return _Value;
            }
            set
            {
                // The setter goes through SetValue, so a cancelled change throws an
                // ApplicationException from a plain property assignment.
                this.SetValue(value);
            }
        }
        #endregion

        #region Events

        #region ValueChanging
        /// <summary>
        /// Called when value is being changed. In an event handler the value change can be canceled.
        /// </summary>
        public event EventHandler<ValueChangingEventArgs> ValueChanging;
        /// <summary>
        /// Fires event handlers for <see cref="ValueChanging"/>.
        /// </summary>
        /// <param name="e">Passed arguments.</param>
        protected virtual void OnValueChanging(ValueChangingEventArgs e)
        {
            // Handlers are invoked through WinFormUtils.FireEventSynchronized, which is passed the
            // handler, sender and arguments.
            WinFormUtils.FireEventSynchronized(this.ValueChanging, this, e);
        }
        #endregion
        #region ValueChanged
        /// <summary>
        /// Called when value is has been changed.
        /// </summary>
        public event EventHandler ValueChanged;
        /// <summary>
        /// Fires event handlers for <see cref="ValueChanged"/>.
        /// </summary>
        /// <param name="e">Passed arguments.</param>
        protected virtual void OnValueChanged(EventArgs e)
        {
            WinFormUtils.FireEventSynchronized(this.ValueChanged, this, e);
        }
        #endregion

        #endregion

        #region Misc
        public override string ToString()
        {
            // Returns an empty string when the wrapped value is null.
            return this._Value == null ? string.Empty : this._Value.ToString();
        }
        #endregion

        #region ValueChangingEventArgs class
        /// <summary>
        /// EventArgs for <see cref="ValueChanging"/> event.
        /// </summary>
        public class ValueChangingEventArgs : System.ComponentModel.CancelEventArgs
        {
            #region public properties
            /// <summary>
            /// Value which should be set.
            /// </summary>
            public readonly TValue NewValue;
            /// <summary>
            /// Old value.
            /// </summary>
            public readonly TValue OldValue;
            #endregion

            #region Constructors
            /// <summary>
            /// Create a new instance with the specified old and new value.
            /// </summary>
            /// <param name="oldValue">Old value.</param>
            /// <param name="newValue">New value.</param>
            public ValueChangingEventArgs(TValue oldValue, TValue newValue)
            {
                this.OldValue = oldValue;
                this.NewValue = newValue;
            }
            #endregion
        }
        #endregion
    }

    /// <summary>
    /// A base class for <see cref="FlexValue{TValue}"/> to wrap a value to change notification capabilities.
    /// </summary>
    public abstract class FlexValueBase
    {
        #region Public Abstract methods
        /// <summary>
        /// Get the encapsulated type (TWrapped).
        /// </summary>
        /// <returns>Encapsulated type.</returns>
        public abstract Type GetEncapsulatedType();
        #endregion
    }
    #endregion
}
