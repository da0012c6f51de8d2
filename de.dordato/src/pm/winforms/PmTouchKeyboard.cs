/*
 * Shows an on-screen keyboard that edits one field of a PmEdit through a private copy in
 * textBoxEditField. ActivateFor finds the PmEdit and its selected field, resets the modifier
 * flags, copies the field text and its label into the keyboard, and brings the keyboard to the
 * front. Key buttons write their captions into the copy. RefreshKeys rebuilds the captions from
 * the locale and the shift, shift-lock and symbol flags. Enter writes the copy back and calls
 * NavEnter, while Escape calls NavEscape without writing back. Both end in OnFinished, which
 * raises Finished, sends the control to the back and clears Active.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;


namespace de.dordato.pm.winforms
{
    [ToolboxItem(false)]
    public partial class PmTouchKeyboard : UserControl, de.dordato.interfaces.NonTranslatable, de.dordato.winforms.ITouchInput
    {
		/// <summary>
		/// PmEdit whose selected field is being edited; set by ActivateFor and used by Enter and
		/// Escape to reach that field again.
		/// </summary>
		private PmEdit pmEdit = null;
		/// <summary>
		/// Text box resolved from the activating control: either field 0 of the PmEdit or the
		/// control itself.
		/// </summary>
		private TextBoxBase editField = null;
		/// <summary>
		/// One-shot shift: buttonGeneric_Click clears it after the next key press. The shift
		/// handlers never leave it true at the same time as bShiftLock.
		/// </summary>
		private bool bShift = false;
		/// <summary>
		/// Persistent shift: it stays set across key presses until the shift-lock button is pressed
		/// again or the one-shot shift is pressed.
		/// </summary>
		private bool bShiftLock = false;
        /// <summary>
        /// Symbol mode swaps some unshifted captions for symbols. Shifted layouts ignore it,
        /// although the Sym button stays highlighted.
        /// </summary>
        private bool bSymbol = false;
        /// <summary>
        /// Ctrl toggle; within this class it only drives the highlight of the Ctrl button.
        /// </summary>
        private bool bCtrl = false;

        /// <summary>
        /// Locale name; it is mapped through LocaleLUT before a layout is chosen, and any name
        /// other than de or ru gets the English layout.
        /// </summary>
        private string _Locale = "en";

        /// <summary>
        /// Key captions stay as the designer left them until RefreshKeys first runs, either from
        /// ActivateFor or from a change to Locale.
        /// </summary>
        public PmTouchKeyboard()
        {
            InitializeComponent();
        }


		/// <summary>
		/// Repaints the modifier highlights and sets the caption of every character key. Captions
		/// are the data here: buttonGeneric_Click inserts whatever a button shows, so this method
		/// alone decides what each key types.
		/// </summary>
		private void RefreshKeys()
		{
			// bShift is tested first, so if both shift flags were set only the one-shot key would
			// light up; a grey of 96,96,96 marks an active key and Color.Empty restores the
			// default look.
			if (bShift)
			{
				this.buttonShiftLeft.BackColor = System.Drawing.Color.FromArgb(96, 96, 96);
				this.buttonShiftLock.BackColor = System.Drawing.Color.Empty;
			}
			else if (bShiftLock)
			{
				this.buttonShiftLeft.BackColor = System.Drawing.Color.Empty;
				this.buttonShiftLock.BackColor = System.Drawing.Color.FromArgb(96, 96, 96);
			}
			else
			{
				this.buttonShiftLeft.BackColor = System.Drawing.Color.Empty;
				this.buttonShiftLock.BackColor = System.Drawing.Color.Empty;
			}

            if (this.bCtrl)
            {
                this.buttonCtrl.BackColor = System.Drawing.Color.FromArgb(96, 96, 96);
            }
            else
            {
                this.buttonCtrl.BackColor = System.Drawing.Color.Empty;
            }

            if (this.bSymbol)
            {
                this.buttonSymbol.BackColor = System.Drawing.Color.FromArgb(96, 96, 96);
            }
            else
            {
                this.buttonSymbol.BackColor = System.Drawing.Color.Empty;
            }

            // The space key has no designer caption; a single blank makes buttonGeneric_Click
            // insert one space.
            this.buttonSpace.Text = " ";


            // A LocaleLUT entry wins, so a mapping such as a regional name to de selects the
            // German layout; an unmapped name is compared as it stands.
            string sLocale;
            if (!LocaleLUT.TryGetValue(Locale, out sLocale))
            {
                sLocale = Locale;
            }
            if (sLocale == "de")
            {
                // Either shift flag selects the shifted layout; bSymbol is not consulted anywhere
                // in this branch.
                if (this.bShift || this.bShiftLock)
                {
                    this.buttonRow1Col01.Text = "!";
                    this.buttonRow1Col02.Text = "\"";
                    this.buttonRow1Col03.Text = "§";
                    this.buttonRow1Col04.Text = "$";
                    this.buttonRow1Col05.Text = "%";
                    // A Button treats a single ampersand as a mnemonic marker, so the doubled
                    // ampersand shows one ampersand; buttonGeneric_Click turns it back into one
                    // before inserting.
                    this.buttonRow1Col06.Text = "&&";
                    this.buttonRow1Col07.Text = "/";
                    this.buttonRow1Col08.Text = "(";
                    this.buttonRow1Col09.Text = ")";
                    this.buttonRow1Col10.Text = "=";
                    this.buttonRow1Col11.Text = "?";

                    this.buttonRow2Col01.Text = "Q";
                    this.buttonRow2Col02.Text = "W";
                    this.buttonRow2Col03.Text = "E";
                    this.buttonRow2Col04.Text = "R";
                    this.buttonRow2Col05.Text = "T";
                    this.buttonRow2Col06.Text = "Z";
                    this.buttonRow2Col07.Text = "U";
                    this.buttonRow2Col08.Text = "I";
                    this.buttonRow2Col09.Text = "O";
                    this.buttonRow2Col10.Text = "P";
                    this.buttonRow2Col11.Text = "Ü";
                    this.buttonRow2Col12.Text = "*";

                    this.buttonRow3Col01.Text = "A";
                    this.buttonRow3Col02.Text = "S";
                    this.buttonRow3Col03.Text = "D";
                    this.buttonRow3Col04.Text = "F";
                    this.buttonRow3Col05.Text = "G";
                    this.buttonRow3Col06.Text = "H";
                    this.buttonRow3Col07.Text = "J";
                    this.buttonRow3Col08.Text = "K";
                    this.buttonRow3Col09.Text = "L";
                    this.buttonRow3Col10.Text = "Ö";
                    this.buttonRow3Col11.Text = "Ä";

                    this.buttonRow4Col01.Text = "Y";
                    this.buttonRow4Col02.Text = "X";
                    this.buttonRow4Col03.Text = "C";
                    this.buttonRow4Col04.Text = "V";
                    this.buttonRow4Col05.Text = "B";
                    this.buttonRow4Col06.Text = "N";
                    this.buttonRow4Col07.Text = "M";
                    this.buttonRow4Col08.Text = ";";
                    this.buttonRow4Col09.Text = ":";
                    this.buttonRow4Col10.Text = "_";

                    this.buttonRow5Col01.Text = "°";
                    this.buttonRow5Col02.Text = "'";
                    this.buttonRow5Col03.Text = ">";
                }
                else
                {
                    this.buttonRow1Col01.Text = "1";
                    this.buttonRow1Col02.Text = "2";
                    this.buttonRow1Col03.Text = "3";
                    this.buttonRow1Col04.Text = "4";
                    this.buttonRow1Col05.Text = "5";
                    this.buttonRow1Col06.Text = "6";
                    // Symbol mode only replaces these chosen keys; for example, with de, no shift
                    // and bSymbol set, Row1Col07 shows and types a brace instead of 7.
                    this.buttonRow1Col07.Text = (bSymbol ? "{" : "7");
                    this.buttonRow1Col08.Text = (bSymbol ? "[" : "8");
                    this.buttonRow1Col09.Text = (bSymbol ? "]" : "9");
                    this.buttonRow1Col10.Text = (bSymbol ? "}" : "0");
                    this.buttonRow1Col11.Text = (bSymbol ? "\\" : "ß");

                    this.buttonRow2Col01.Text = (bSymbol ? "@" : "q");
                    this.buttonRow2Col02.Text = "w";
                    this.buttonRow2Col03.Text = (bSymbol ? "€" : "e");
                    this.buttonRow2Col04.Text = "r";
                    this.buttonRow2Col05.Text = "t";
                    this.buttonRow2Col06.Text = "z";
                    this.buttonRow2Col07.Text = "u";
                    this.buttonRow2Col08.Text = "i";
                    this.buttonRow2Col09.Text = "o";
                    this.buttonRow2Col10.Text = "p";
                    this.buttonRow2Col11.Text = "ü";
                    this.buttonRow2Col12.Text = (bSymbol ? "~" : "+");

                    this.buttonRow3Col01.Text = "a";
                    this.buttonRow3Col02.Text = "s";
                    this.buttonRow3Col03.Text = "d";
                    this.buttonRow3Col04.Text = "f";
                    this.buttonRow3Col05.Text = "g";
                    this.buttonRow3Col06.Text = "h";
                    this.buttonRow3Col07.Text = "j";
                    this.buttonRow3Col08.Text = "k";
                    this.buttonRow3Col09.Text = "l";
                    this.buttonRow3Col10.Text = "ö";
                    this.buttonRow3Col11.Text = "ä";

                    this.buttonRow4Col01.Text = "y";
                    this.buttonRow4Col02.Text = "x";
                    this.buttonRow4Col03.Text = "c";
                    this.buttonRow4Col04.Text = "v";
                    this.buttonRow4Col05.Text = "b";
                    this.buttonRow4Col06.Text = "n";
                    this.buttonRow4Col07.Text = "m";
                    this.buttonRow4Col08.Text = ",";
                    this.buttonRow4Col09.Text = ".";
                    this.buttonRow4Col10.Text = "-";

                    this.buttonRow5Col01.Text = "^";
                    this.buttonRow5Col02.Text = (bSymbol ? "|" : "#");
                    this.buttonRow5Col03.Text = "<";
                }
            }
            else if (sLocale == "ru")
            {
                // The Russian layout follows the same shift-then-symbol scheme as the German one,
                // with letters in rows 2 to 4 and punctuation on row 1.
                if (this.bShift || this.bShiftLock)
                {
                    this.buttonRow1Col01.Text = "!";
                    this.buttonRow1Col02.Text = "\"";
                    this.buttonRow1Col03.Text = "№";
                    this.buttonRow1Col04.Text = ";";
                    this.buttonRow1Col05.Text = "%";
                    this.buttonRow1Col06.Text = ":";
                    this.buttonRow1Col07.Text = "?";
                    this.buttonRow1Col08.Text = "*";
                    this.buttonRow1Col09.Text = "(";
                    this.buttonRow1Col10.Text = ")";
                    this.buttonRow1Col11.Text = "_";

                    this.buttonRow2Col01.Text = "Й";
                    this.buttonRow2Col02.Text = "Ц";
                    this.buttonRow2Col03.Text = "У";
                    this.buttonRow2Col04.Text = "К";
                    this.buttonRow2Col05.Text = "Е";
                    this.buttonRow2Col06.Text = "Н";
                    this.buttonRow2Col07.Text = "Г";
                    this.buttonRow2Col08.Text = "Ш";
                    this.buttonRow2Col09.Text = "Щ";
                    this.buttonRow2Col10.Text = "З";
                    this.buttonRow2Col11.Text = "Х";
                    this.buttonRow2Col12.Text = "Ъ";

                    this.buttonRow3Col01.Text = "Ф";
                    this.buttonRow3Col02.Text = "Ы";
                    this.buttonRow3Col03.Text = "В";
                    this.buttonRow3Col04.Text = "А";
                    this.buttonRow3Col05.Text = "П";
                    this.buttonRow3Col06.Text = "Р";
                    this.buttonRow3Col07.Text = "О";
                    this.buttonRow3Col08.Text = "Л";
                    this.buttonRow3Col09.Text = "Д";
                    this.buttonRow3Col10.Text = "Ж";
                    this.buttonRow3Col11.Text = "Э";

                    this.buttonRow4Col01.Text = "Я";
                    this.buttonRow4Col02.Text = "Ч";
                    this.buttonRow4Col03.Text = "С";
                    this.buttonRow4Col04.Text = "М";
                    this.buttonRow4Col05.Text = "И";
                    this.buttonRow4Col06.Text = "Т";
                    this.buttonRow4Col07.Text = "Ь";
                    this.buttonRow4Col08.Text = "Б";
                    this.buttonRow4Col09.Text = "Ю";
                    this.buttonRow4Col10.Text = ",";

                    this.buttonRow5Col01.Text = "+";
                    this.buttonRow5Col02.Text = "/";
                    this.buttonRow5Col03.Text = "Ё";
                }
                else
                {
                    // In this locale symbol mode replaces every key of row 1, while rows 2 to 5
                    // keep their letters.
                    this.buttonRow1Col01.Text = (bSymbol ? "&&" : "1");
                    this.buttonRow1Col02.Text = (bSymbol ? "@" : "2");
                    this.buttonRow1Col03.Text = (bSymbol ? "#" : "3");
                    this.buttonRow1Col04.Text = (bSymbol ? "~" : "4");
                    this.buttonRow1Col05.Text = (bSymbol ? "|" : "5");
                    this.buttonRow1Col06.Text = (bSymbol ? "[" : "6");
                    this.buttonRow1Col07.Text = (bSymbol ? "{" : "7");
                    this.buttonRow1Col08.Text = (bSymbol ? "}" : "8");
                    this.buttonRow1Col09.Text = (bSymbol ? "<" : "9");
                    this.buttonRow1Col10.Text = (bSymbol ? ">" : "0");
                    this.buttonRow1Col11.Text = (bSymbol ? "]" : "-");

                    this.buttonRow2Col01.Text = "й";
                    this.buttonRow2Col02.Text = "ц";
                    this.buttonRow2Col03.Text = "у";
                    this.buttonRow2Col04.Text = "к";
                    this.buttonRow2Col05.Text = "е";
                    this.buttonRow2Col06.Text = "н";
                    this.buttonRow2Col07.Text = "г";
                    this.buttonRow2Col08.Text = "ш";
                    this.buttonRow2Col09.Text = "щ";
                    this.buttonRow2Col10.Text = "з";
                    this.buttonRow2Col11.Text = "х";
                    this.buttonRow2Col12.Text = "ъ";

                    this.buttonRow3Col01.Text = "ф";
                    this.buttonRow3Col02.Text = "ы";
                    this.buttonRow3Col03.Text = "в";
                    this.buttonRow3Col04.Text = "а";
                    this.buttonRow3Col05.Text = "п";
                    this.buttonRow3Col06.Text = "р";
                    this.buttonRow3Col07.Text = "о";
                    this.buttonRow3Col08.Text = "л";
                    this.buttonRow3Col09.Text = "д";
                    this.buttonRow3Col10.Text = "ж";
                    this.buttonRow3Col11.Text = "э";

                    this.buttonRow4Col01.Text = "я";
                    this.buttonRow4Col02.Text = "ч";
                    this.buttonRow4Col03.Text = "с";
                    this.buttonRow4Col04.Text = "м";
                    this.buttonRow4Col05.Text = "и";
                    this.buttonRow4Col06.Text = "т";
                    this.buttonRow4Col07.Text = "ь";
                    this.buttonRow4Col08.Text = "б";
                    this.buttonRow4Col09.Text = "ю";
                    this.buttonRow4Col10.Text = ".";

                    this.buttonRow5Col01.Text = "=";
                    this.buttonRow5Col02.Text = "\\";
                    this.buttonRow5Col03.Text = "ё";
                }
            }
            else // english
            {
                // English shifted captions: capitals plus the shifted punctuation of each key.
                if (this.bShift || this.bShiftLock)
                {
                    this.buttonRow1Col01.Text = "!";
                    this.buttonRow1Col02.Text = "@";
                    this.buttonRow1Col03.Text = "#";
                    this.buttonRow1Col04.Text = "$";
                    this.buttonRow1Col05.Text = "%";
                    this.buttonRow1Col06.Text = "^";
                    this.buttonRow1Col07.Text = "&&";
                    this.buttonRow1Col08.Text = "*";
                    this.buttonRow1Col09.Text = "(";
                    this.buttonRow1Col10.Text = ")";
                    this.buttonRow1Col11.Text = "_";

                    this.buttonRow2Col01.Text = "Q";
                    this.buttonRow2Col02.Text = "W";
                    this.buttonRow2Col03.Text = "E";
                    this.buttonRow2Col04.Text = "R";
                    this.buttonRow2Col05.Text = "T";
                    this.buttonRow2Col06.Text = "Y";
                    this.buttonRow2Col07.Text = "U";
                    this.buttonRow2Col08.Text = "I";
                    this.buttonRow2Col09.Text = "O";
                    this.buttonRow2Col10.Text = "P";
                    this.buttonRow2Col11.Text = "{";
                    this.buttonRow2Col12.Text = "}";

                    this.buttonRow3Col01.Text = "A";
                    this.buttonRow3Col02.Text = "S";
                    this.buttonRow3Col03.Text = "D";
                    this.buttonRow3Col04.Text = "F";
                    this.buttonRow3Col05.Text = "G";
                    this.buttonRow3Col06.Text = "H";
                    this.buttonRow3Col07.Text = "J";
                    this.buttonRow3Col08.Text = "K";
                    this.buttonRow3Col09.Text = "L";
                    this.buttonRow3Col10.Text = ":";
                    this.buttonRow3Col11.Text = "\"";

                    this.buttonRow4Col01.Text = "Z";
                    this.buttonRow4Col02.Text = "X";
                    this.buttonRow4Col03.Text = "C";
                    this.buttonRow4Col04.Text = "V";
                    this.buttonRow4Col05.Text = "B";
                    this.buttonRow4Col06.Text = "N";
                    this.buttonRow4Col07.Text = "M";
                    this.buttonRow4Col08.Text = "<";
                    this.buttonRow4Col09.Text = ">";
                    this.buttonRow4Col10.Text = "?";

                    this.buttonRow5Col01.Text = "+";
                    this.buttonRow5Col02.Text = "|";
                    this.buttonRow5Col03.Text = "~";
                }
                else
                {
                    this.buttonRow1Col01.Text = "1";
                    this.buttonRow1Col02.Text = "2";
                    this.buttonRow1Col03.Text = "3";
                    // In the English layout symbol mode changes only this one key.
                    this.buttonRow1Col04.Text = (bSymbol ? "€" : "4");
                    this.buttonRow1Col05.Text = "5";
                    this.buttonRow1Col06.Text = "6";
                    this.buttonRow1Col07.Text = "7";
                    this.buttonRow1Col08.Text = "8";
                    this.buttonRow1Col09.Text = "9";
                    this.buttonRow1Col10.Text = "0";
                    this.buttonRow1Col11.Text = "-";

                    this.buttonRow2Col01.Text = "q";
                    this.buttonRow2Col02.Text = "w";
                    this.buttonRow2Col03.Text = "e";
                    this.buttonRow2Col04.Text = "r";
                    this.buttonRow2Col05.Text = "t";
                    this.buttonRow2Col06.Text = "y";
                    this.buttonRow2Col07.Text = "u";
                    this.buttonRow2Col08.Text = "i";
                    this.buttonRow2Col09.Text = "o";
                    this.buttonRow2Col10.Text = "p";
                    this.buttonRow2Col11.Text = "[";
                    this.buttonRow2Col12.Text = "]";

                    this.buttonRow3Col01.Text = "a";
                    this.buttonRow3Col02.Text = "s";
                    this.buttonRow3Col03.Text = "d";
                    this.buttonRow3Col04.Text = "f";
                    this.buttonRow3Col05.Text = "g";
                    this.buttonRow3Col06.Text = "h";
                    this.buttonRow3Col07.Text = "j";
                    this.buttonRow3Col08.Text = "k";
                    this.buttonRow3Col09.Text = "l";
                    this.buttonRow3Col10.Text = ";";
                    this.buttonRow3Col11.Text = "'";

                    this.buttonRow4Col01.Text = "z";
                    this.buttonRow4Col02.Text = "x";
                    this.buttonRow4Col03.Text = "c";
                    this.buttonRow4Col04.Text = "v";
                    this.buttonRow4Col05.Text = "b";
                    this.buttonRow4Col06.Text = "n";
                    this.buttonRow4Col07.Text = "m";
                    this.buttonRow4Col08.Text = ",";
                    this.buttonRow4Col09.Text = ".";
                    this.buttonRow4Col10.Text = "/";

                    this.buttonRow5Col01.Text = "=";
                    this.buttonRow5Col02.Text = "\\";
                    this.buttonRow5Col03.Text = "`";
                }
            }
        }

        /// <summary>
        /// Setting the same value again does nothing; a new value relabels the keys at once, even
        /// while the keyboard is shown.
        /// </summary>
        public string Locale
        {
            get
            {
                return _Locale;
            }
            set
            {
                if (value != _Locale)
                {
                    _Locale = value;
                    RefreshKeys();
                }
            }
        }
        /// <summary>
        /// True from the end of ActivateFor until the end of OnFinished.
        /// </summary>
        private bool _Active = false;
        public bool Active
        {
            get
            {
                return _Active;
            }
        }

        /// <summary>
        /// Explicit interface member, so it is only visible through ITouchInput; it reads true only
        /// while ActivateFor runs, which lets other code tell focus changes caused by activation
        /// from user actions.
        /// </summary>
        private bool _IsActivatingTouchInput = false;
        bool de.dordato.winforms.ITouchInput.IsActivatingTouchInput
        {
            get
            {
                return _IsActivatingTouchInput;
            }
        }

        /// <summary>
        /// True only while OnFinished runs, including while Finished handlers execute.
        /// </summary>
        private bool _IsDeActivatingTouchInput = false;
        bool de.dordato.winforms.ITouchInput.IsDeActivatingTouchInput
        {
            get
            {
                return _IsDeActivatingTouchInput;
            }
        }

        /// <summary>
        /// Static, so it is shared by every keyboard instance: ActivateFor sets it when the edited
        /// TextBox masks its input, and OnFinished clears it.
        /// </summary>
        private static bool _IsPasswordInputActive = false;
        public static bool IsPasswordInputActive {
            get {
                return _IsPasswordInputActive;
            }
            private set {
                _IsPasswordInputActive = value;
            }
        }

		/// <summary>
		/// bUsePreferredLocation and ptPreferredLocation are accepted but not read here. The
		/// control must be a PmEdit or a TextBoxBase inside one, otherwise an ApplicationException
		/// is thrown.
		/// </summary>
		public void ActivateFor(Control control, bool bUsePreferredLocation, System.Drawing.Point ptPreferredLocation)
		{
            try {
                _IsActivatingTouchInput = true;

                Control pmCtrl;
                // A PmEdit passed directly uses its field 0; a text box passed directly is used as
                // is, and its PmEdit is looked up among its ancestors.
                if (control is PmEdit)
                {
                    this.pmEdit = (PmEdit)control;
                    this.editField = (TextBoxBase)this.pmEdit.NavEditField(0);
                }
                else if (control is TextBoxBase)
                {
                    this.editField = (TextBoxBase)control;
                    // The loop walks Parent links until it reaches a PmEdit or runs out of
                    // parents, leaving pmCtrl null when no ancestor is a PmEdit.
                    for (pmCtrl = control.Parent; !(pmCtrl is PmEdit) && pmCtrl != null; pmCtrl = pmCtrl.Parent)
                    {
                    }
                    this.pmEdit = (PmEdit)pmCtrl;
                }
                else
                {
                    this.pmEdit = null;
                    this.editField = null;
                }

                // The selected index minus the field index offset gives the field number; for
                // example selected index 5 with offset 2 checks field 3. A combo box or a
                // read-only field is rejected here, before any flag or text is changed.
                if (this.pmEdit == null || this.pmEdit.IsComboBox || !this.pmEdit.NavIsWritable(this.pmEdit.NavGetSelectedIndex() - this.pmEdit.NavGetFieldIndexOffset()))
                {
                    throw new ApplicationException("PmTouchKeyboard operates on PmEdit only.");
                }

                // Each activation starts in plain lowercase, non-symbol mode, whatever was left
                // from the previous session.
                bShift = false;
                bShiftLock = false;
                bCtrl = false;
                bSymbol = false;
                RefreshKeys();

                // The field is fetched again with the same index formula used by the writable
                // check and by buttonEnter_Click, so all three act on the same field.
                Control edit = pmEdit.NavEditField(pmEdit.NavGetSelectedIndex() - pmEdit.NavGetFieldIndexOffset());

                // Handle Password:
                if(edit is System.Windows.Forms.TextBox) {
                    // The mask character is copied so the keyboard echo hides a password just as
                    // the original field does; a zero character means no masking.
                    this.textBoxEditField.PasswordChar = ((TextBox)edit).PasswordChar;
                    if(this.textBoxEditField.PasswordChar != 0) {
                        IsPasswordInputActive = true;
                    }
                }

                // Selecting all of the copied text lets the first key press replace the whole old
                // value.
                this.textBoxEditField.Text = edit.Text;
                this.textBoxEditField.Select();
                this.textBoxEditField.Focus();
                this.textBoxEditField.SelectAll();

                // The label and description come from the node's properties; without a node both
                // texts become question marks.
                if (this.pmEdit.PmNodeDataItem != null)
                {
                    string sEditLabel = "";
                    string sLabel = this.pmEdit.PmNodeDataItem.GetProperty("Label");
                    // An empty Label property skips token parsing; otherwise the value picked by
                    // PmRowsOffset is used as the caption.
                    if (sLabel != "")
                    {
                        sEditLabel = de.dordato.util.Parsing.getValFromTokenString(sLabel, this.pmEdit.PmRowsOffset);
                    }
                    string sDescription = this.pmEdit.PmNodeDataItem.GetProperty("Description");

                    // Translation is optional; with no service set the raw property texts are
                    // shown.
                    if (TranslateService != null)
                    {
                        sEditLabel = TranslateService.Translate(sEditLabel);
                        sDescription = TranslateService.Translate(sDescription);
                    }

                    labelEditField.Text = sEditLabel + ":";
                    labelDescription.Text = sDescription;
                }
                else
                {
                    labelEditField.Text = "???";
                    labelDescription.Text = "???";
                }

                // An empty description hides its label; the question-mark fallback is not empty,
                // so it stays visible.
                if (labelDescription.Text == "")
                {
                    labelDescription.Visible = false;
                }
                else
                {
                    labelDescription.Visible = true;
                }

                // Bringing the control to the front shows it over the form; OnFinished reverses
                // this with SendToBack.
                this.BringToFront();
                this.Focus();
            }
            finally {
                // Runs whether or not the body threw, so Active becomes true and the activating
                // flag clears in both cases.
                _Active = true;
                _IsActivatingTouchInput = false;
            }
		}
        public event EventHandler Finished;
        /// <summary>
        /// The password flag is cleared before Finished is raised, so handlers already see it as
        /// false.
        /// </summary>
        protected virtual void OnFinished(EventArgs e)
        {
            try
            {
                PmTouchKeyboard.IsPasswordInputActive = false;

                // Finished handlers run while IsDeActivatingTouchInput is true, so focus changes
                // they cause can be told apart from user input.
                _IsDeActivatingTouchInput = true;
                if (Finished != null)
                {
                    Finished(this, e);
                }
                // Sent to the back only after every handler has returned; the finally block clears
                // Active even if a handler throws.
                this.SendToBack();
            }
            finally
            {
                _Active = false;
                _IsDeActivatingTouchInput = false;
            }
        }

        /// <summary>
        /// Optional translator for the field label and description shown by ActivateFor.
        /// </summary>
        private de.dordato.interfaces.TranslateService _TranslateService = null;
        public de.dordato.interfaces.TranslateService TranslateService
        {
            get
            {
                return _TranslateService;
            }
            set
            {
                _TranslateService = value;
            }
        }


        /// <summary>
        /// Routes key presses from a physical keyboard into the copy. Enter and Escape act like
        /// their on-screen buttons.
        /// </summary>
        public void ProcessKeyPress(KeyPressEventArgs e)
        {
            e.Handled = true;
            char c = e.KeyChar;
            // Control characters other than Enter and Escape, such as backspace, are marked as not
            // handled so the caller can still process them.
            if (Char.IsControl(c))
            {
                if (c == '\r') // Enter
                {
                    this.buttonEnter.PerformClick();
                }
                else if (c == (char)27) // Escape
                {
                    this.buttonEscape.PerformClick();
                }
                else
                {
                    e.Handled = false;
                }
            }
            else
            {
                // A printable character replaces the current selection, or is inserted at the
                // caret when nothing is selected.
                this.textBoxEditField.SelectedText = e.KeyChar.ToString();
            }
        }

        /// <summary>
        /// Shared handler for every character key and the space bar: it inserts the button caption
        /// at the caret.
        /// </summary>
        private void buttonGeneric_Click(object sender, EventArgs e)
		{
            Button button = (Button)sender;
            // A button carrying a Tag inserts nothing, but the one-shot shift below is still
            // consumed.
            if (button.Tag == null)
            {
                // For example a caption of doubled ampersands inserts a single ampersand.
                string s = button.Text.Replace("&&", "&");
                this.textBoxEditField.SelectedText = s;
            
            }
            // Only the one-shot shift is cleared here; shift lock survives key presses.
            if (this.bShift)
			{
				this.bShift = false;
				RefreshKeys();
			}
			// Focus goes back to the text box after every button press so that the caret and
			// selection stay visible and physical typing continues there.
			this.textBoxEditField.Focus();
		}

        /// <summary>
        /// Static and shared by every instance: it maps a locale name to the layout key that
        /// RefreshKeys compares against, such as de or ru.
        /// </summary>
        public static readonly Dictionary<string, string> LocaleLUT = new Dictionary<string, string>();

		/// <summary>
		/// Commits the edited copy: it writes the text into the selected PmEdit field, advances
		/// with NavEnter, and closes the keyboard.
		/// </summary>
		private void buttonEnter_Click(object sender, EventArgs e)
		{
            try
            {
                if (pmEdit != null)
                {
                    // If the selection moved since activation and no field is found, the exception
                    // below skips both the write-back and OnFinished.
                    Control edit = pmEdit.NavEditField(pmEdit.NavGetSelectedIndex() - pmEdit.NavGetFieldIndexOffset());
                    if (edit == null)
                    {
                        throw new ApplicationException("The edited field is no more selected!");
                    }
                    // Text is written back only at this point; until Enter, the PmEdit field keeps
                    // its old value.
                    edit.Text = this.textBoxEditField.Text;
                    pmEdit.NavEnter();
                }

                OnFinished(EventArgs.Empty);
            }
            catch (Exception ex)
            {
                de.dordato.util.ErrorHandling.Raise(ex);
            }
        }

        /// <summary>
        /// Discards the copy: the PmEdit is told to escape and the keyboard closes without writing
        /// any text back.
        /// </summary>
        private void buttonEscape_Click(object sender, EventArgs e)
        {
            if (pmEdit != null)
            {
                pmEdit.NavEscape();
            }
            OnFinished(EventArgs.Empty);
        }

		/// <summary>
		/// Toggles the one-shot shift and always drops shift lock, so the two states stay
		/// exclusive.
		/// </summary>
		private void buttonShiftLeft_Click(object sender, EventArgs e)
		{
			bShift = !bShift;
			bShiftLock = false;
			RefreshKeys();
			this.textBoxEditField.Focus();
		}

		/// <summary>
		/// Toggles shift lock and drops the one-shot shift; shift lock stays on until it is pressed
		/// again or replaced by the one-shot shift.
		/// </summary>
		private void buttonShiftLock_Click(object sender, EventArgs e)
		{
			bShift = false;
			bShiftLock = !bShiftLock;
			RefreshKeys();
			this.textBoxEditField.Focus();
		}

        /// <summary>
        /// Toggles the Ctrl flag; RefreshKeys only repaints its highlight.
        /// </summary>
        private void buttonCtrl_Click(object sender, EventArgs e)
        {
            bCtrl = !bCtrl;
            RefreshKeys();
            this.textBoxEditField.Focus();
        }
		/// <summary>
		/// Toggles symbol mode; the new captions only appear in unshifted layouts.
		/// </summary>
		private void buttonSymbol_Click(object sender, EventArgs e)
		{
            bSymbol = !bSymbol;
            RefreshKeys();
			this.textBoxEditField.Focus();
		}
 
		/// <summary>
		/// With either shift flag set the selection grows by one character to the left. Setting
		/// SelectionStart keeps SelectionLength, so start 3 and length 2 becomes start 2 and length
		/// 3, with the right edge fixed at index 5.
		/// </summary>
		private void buttonLeft_Click(object sender, EventArgs e)
        {
            if (bShift || bShiftLock)
            {
                int i = this.textBoxEditField.SelectionStart;
                if (i > 0) {
                    this.textBoxEditField.SelectionStart = i - 1;
                    this.textBoxEditField.SelectionLength++;
                }
            }
            else
            {
                // Without shift an existing selection collapses to its start, and otherwise the
                // caret moves one place left, stopping at 0.
                if (this.textBoxEditField.SelectedText != "")
                {
                    this.textBoxEditField.SelectionLength = 0;
                }
                else
                {
                    int i = this.textBoxEditField.SelectionStart;
                    if (i > 0)
                    {
                        this.textBoxEditField.SelectionStart = i - 1;
                    }
                }
            }
            this.textBoxEditField.Focus();
        }

        /// <summary>
        /// With shift the selection grows by one character on the right; without shift the caret
        /// moves one place right.
        /// </summary>
        private void buttonRight_Click(object sender, EventArgs e)
        {
            if (bShift || bShiftLock)
            {
                this.textBoxEditField.SelectionLength++;
            }
            else
            {
                if (this.textBoxEditField.SelectedText != "")
                {
                    // Collapses the selection to its end: start 2 with length 3 becomes a caret at
                    // 5.
                    this.textBoxEditField.SelectionStart += this.textBoxEditField.SelectionLength;
                    this.textBoxEditField.SelectionLength = 0;
                }
                else
                {
                    this.textBoxEditField.SelectionStart++;
                }
            }
            this.textBoxEditField.Focus();
        }

        /// <summary>
        /// Deletes the selection or, without one, the character before the caret. For example, in
        /// abc with the caret at 2, index 1 is selected and replaced, which leaves ac with the
        /// caret at 1.
        /// </summary>
        private void buttonBackspace_Click(object sender, EventArgs e)
        {
            if (this.textBoxEditField.SelectedText != "")
            {
                this.textBoxEditField.SelectedText = "";
            }
            else
            {
                // A caret at 0 has nothing before it, so nothing is deleted.
                int i = this.textBoxEditField.SelectionStart;
                if (i > 0 && this.textBoxEditField.Text.Length > 0)
                {
                    this.textBoxEditField.SelectionStart = i - 1;
                    this.textBoxEditField.SelectionLength = 1;
                    this.textBoxEditField.SelectedText = "";
                }
            }
            this.textBoxEditField.Focus();
        }

        /// <summary>
        /// Physical Return and Escape typed in the copy trigger the same handlers as the on-screen
        /// buttons. KeyData must match exactly, so a combination such as Shift+Return is not
        /// caught.
        /// </summary>
        private void textBoxEditField_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyData == Keys.Return)
            {
                e.Handled = true;
                this.buttonEnter.PerformClick();
            }
            else if (e.KeyData == Keys.Escape)
            {
                e.Handled = true;
                this.buttonEscape.PerformClick();
            }
        }

    }
}
