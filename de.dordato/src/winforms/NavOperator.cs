using System.Windows.Forms;
using de.dordato.util;

namespace de.dordato.winforms
{
    /// <summary>
    /// Condition that is evaluated on the given properties to decide whether a transition is possible.
    /// </summary>
    /// <param name="nvlProperties"></param>
    /// <returns></returns>
    public delegate bool NavCondition_Delegate(NameValueList nvlProperties);

    #region Events-Delegates for NavOperator and NavOperatable

    /// <summary>
    /// Raised to let listeners act before the navigator moves the selection.
    /// </summary>
    public delegate void NavigationEventHandler(object sender, NavigationEventArgs e);

    #endregion // Events-Delegates for NavOperator and NavOperatable

    /// <summary>
    /// Interface for classes that controls navigation on <see cref="NavOperatable"/>s.
    /// </summary>
    public interface NavOperator
    {
        /// <summary>
        /// This method is called by the <see cref="NavDialog"/> when the related <see cref="NavControl"/> receives a
        /// SelectedIndexChanged event.
        /// </summary>
        /// <param name="control">current selected control</param>
        void NavControlWasSelected(Control control);

        /// <summary>
        /// This method is called by the <see cref="NavDialog"/> when one of the related <see cref="NavControl"/> on the
        /// parent gets a KeyDown event.
        /// </summary>
        /// <param name="control">current selected <see cref="NavControl"/></param>
        /// <param name="keyData">the pressed key</param>
        /// <returns></returns>
        bool NavKeyDown(Control control, Keys keyData);

        /// <summary>
        /// This method is called by the <see cref="NavDialog"/> when the related <see cref="NavControl"/> ts a
        /// SelectedIndexChanged event.
        /// </summary>
        /// <param name="control"></param>
        void NavControlSelectedIndexChanged(Control control);


        /// <summary>
        /// This method is called to set the navigation target, which itself needs to implement the
        /// interface <see cref="Navigatable"/>.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="bUsePrevSelectedControl"></param>
        void SetNavigationTarget(Navigatable value, bool bUsePrevSelectedControl);

        /// <summary>
        /// Fired before a move is carried out, so handlers can react to or prepare for the change.
        /// </summary>
        event NavigationEventHandler BeforeMoveIsDone;

        /// <summary>
        /// The touch input the navigator hands key presses and activation to.
        /// </summary>
        ITouchInput TouchInput { get; }

        /// <summary>
        /// Both flags are settable here but read only on ITouchInput, so the navigator can mark a
        /// change while it is still going on.
        /// </summary>
        bool IsActivatingTouchInput { get; set;}

        bool IsDeActivatingTouchInput { get; set; }
    }
}
