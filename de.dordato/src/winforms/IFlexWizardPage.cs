using System;

namespace de.dordato.winforms
{
	/// <summary>	
	/// Used by <see cref="FlexWizard"/> to control if a page has user input complete.
	/// <seealso cref="FlexWizard"/>
	/// <seealso cref="FlexWizardPage"/>
	/// </summary>
    public interface IFlexWizardPage : Navigatable
    {
        /// <summary>
        /// FlexWizardPage will implement this method so the flex wizard can reset user inputs of his pages even
        /// if a user clicked back. So user is always forced to enter inputs when he wants to finish the wizard.
        /// </summary>
        void ResetUserInput();

        /// <summary>
        /// This property indicates if user input on this <see cref="IFlexWizardPage"/> has completed. If user
        /// input is not complete, it is not allowed to exit the page.
        /// <seealso cref="UserInputIsCompleteChanged"/>
        /// </summary>
        bool UserInputIsComplete { get; }

        /// <summary>
        /// This property indicates if this page can be skipped while navigating through the pages of 
        /// <see cref="FlexWizard"/>.
        /// </summary>
        bool SkipThisPage { get; }

        /// <summary>
        /// This event will be fired if <see cref="UserInputIsComplete"/> has changed from true to false.
        /// <seealso cref="UserInputIsComplete"/>
        /// </summary>
        event EventHandler UserInputIsCompleteChanged;

        /// <summary>
        /// This gets the title text of the wizard page.
        /// </summary>
        string TitleText
        {
            // Read only; the wizard reads this for the page title and never sets it.
            get;
        }
    }
}
