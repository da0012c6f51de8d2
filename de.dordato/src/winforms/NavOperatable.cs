using System.Windows.Forms;

namespace de.dordato.winforms
{
    /// <summary>
    /// Interface for a composite control that should be navigatable using a
    /// <see cref="NavOperator"/>
    /// </summary>
    public interface NavOperatable
    {
        /// <summary>
        /// Gets/Sets the name of a group. If a composite control can navigate cursor between
        /// several field groups (which are controlled by <see cref="FlexButtonGroup"/>) then
        /// the composite control need to know in which group the current selected control is in.
        /// </summary>
        string NavGroupId
        {
            // Holds the group of the selected control, so the navigator can tell which field group
            // the cursor is in.
            get;
            set;
        }

        /// <summary>
        /// This gets the <see cref="NavOperator"/> of this <see cref="NavOperatable"/>.
        /// </summary>
        NavOperator NavOperator
        {
            // The navigator and its composite refer to each other, so setting this wires the
            // control to its operator.
            get;
            set;
        }

        /// <summary>
        /// This requests a activate of a navigation point (focusable child control with its status).
        /// </summary>
        /// <param name="nIdx">the index of the navigation point</param>
        void NavSelect(int nIdx);

        /// <summary>
        /// This requests a deactivate of current selected navigation point (focusable child control with its status).
        /// Commonly it only means that some ui changes of focusable child control will be taken to the not selected style.
        /// </summary>
        void NavDeSelect();

        /// <summary>
        /// This requests entering of current activate navigation point (focusable child control with its status).
        /// Commonly it means that some focusable child control will be focused, selected or put into edit mode.
        /// </summary>
        void NavEnter();

        /// <summary>
        /// This requests escape of current activate navigation point (focusable child control with its status).
        /// Commonly it means that focusable child control will be left without canceling his value and
        /// returns false.
        /// </summary>
        /// <returns></returns>
        bool NavEscape();

        /// <summary>
        /// This requests a focusable and navigatable control that this composite control holds at the time
        /// of calling.
        /// </summary>
        /// <param name="nIdx">index of desired field</param>
        /// <returns></returns>
        Control NavEditField(int nIdx);

        /// <summary>
        /// This gets the indication if current navigation scope is read only.
        /// Useful for replacing only amount of navigation points (avoid invisibility of navigation point
        /// and force js to scroll accumulated pixels if just one navigation point not exists, in other words
        /// we have a transparent pushbutton on non existing variable).
        /// </summary>
        /// <returns></returns>
        bool NavIsReadOnly();

        /// <summary>
        /// This gets the indication if a navigation point is a writable focusable.
        /// </summary>
        /// <param name="nIdx"></param>
        /// <returns></returns>
        bool NavIsWritable(int nIdx);

        /// <summary>
        /// This gets the indication that a navigation point (focusable with status) is in edit mode.
        /// </summary>
        /// <returns></returns>
        bool NavIsEditing();

        /// <summary>
        /// This gets the selected index of all navigation points (focusable with status) that this
        /// composite control holds.
        /// </summary>
        /// <returns></returns>
        int NavGetSelectedIndex();

        /// <summary>
        /// This forces the composite to invalidate if a navigation point has changed because of navigation.
        /// This is useful for
        /// situations where composite is the parent and painting of a navigation point (control) is not managed
        /// by default. Sure you could paint it aswell in handling <see cref="NavControlSelectedIndexChanged"/> yourself
        /// but with call to NavInvalidate you save some code ;-).
        /// </summary>
        void NavInvalidate();

        /// <summary>
        /// This gets a offset value of all navigation points (focusable with status).
        /// <seealso cref="NavOperator"/>
        /// </summary>
        /// <returns></returns>
        int NavGetFieldIndexOffset();
    }
}
