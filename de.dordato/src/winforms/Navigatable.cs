namespace de.dordato.winforms
{
	/// <summary>
	/// Interface for class that can be navigated by <see cref="NavOperator"/> using a state machine
	/// <see cref="StateMachine"/>. Implementations of this class are <see cref="Navigatable"/> and
	/// <see cref="FlexWizard"/>.
	/// <seealso cref="NavOperator"/>
	/// <seealso cref="StateMachine"/>
	/// <seealso cref="State"/>
	/// </summary>
    public interface Navigatable
    {
        /// <summary>
        /// Every navigable class, wizard pages included, exposes its helper here.
        /// </summary>
        NavigationHelper NavigationHelper { get; }
    }
}
