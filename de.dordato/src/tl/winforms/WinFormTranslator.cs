using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

using de.dordato.interfaces;
using de.dordato.util;
using de.dordato.winforms;

namespace de.dordato.tl.winforms
{
	/// <summary>
	/// Extender component that translates the texts of the controls on ParentForm through the
	/// TranslateService registered under TranslateServiceName: the Text of labels, buttons, group
	/// boxes, FlexBoxes and tab pages, the column headers of list views and the items of context
	/// menus (and of the form's main menu). ParentForm itself is not translated, nor anything
	/// inside a NonTranslatable control or a TranslateClient control (those translate themselves),
	/// nor a control whose Translate property is false.
	/// <para>
	/// The text a control has when it is first translated is kept as its native text; every later
	/// translation (language change) starts from that native text. A text that was changed from
	/// outside since the last translation becomes the new native text.
	/// </para>
	/// Translation starts with StartTranslate (or by itself at EndInit when the service is
	/// registered); from then on controls added to the translated controls are translated when
	/// they are added, and a language change of the service translates everything again and
	/// raises AfterLanguageChange.
	/// </summary>
	[ToolboxItem(true),
	ProvideProperty("Translate", typeof(System.ComponentModel.Component))
	]
	public class WinFormTranslator : System.ComponentModel.Component, System.ComponentModel.IExtenderProvider, System.ComponentModel.ISupportInitialize, TranslateClient
	{
		/// <summary>
		/// Native text of a translated item and the text it was given.
		/// </summary>
		private class TextEntry
		{
			public string NativeText;
			public string TranslatedText;

			public TextEntry(string sNativeText)
			{
				NativeText = sNativeText;
				TranslatedText = sNativeText;
			}
		}

		private delegate void TranslateLanguageChangedMethod(TranslateService translateService);

		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Counts nested BeginInit calls; nothing is translated while it is above 0.
		/// </summary>
		private int initializeDepth = 0;

		private Control _ParentForm = null;
		private string _TranslateServiceName = "";
		private bool translationStarted = false;
		/// <summary>
		/// The service this translator is registered with as TranslateClient.
		/// </summary>
		private TranslateService registeredTranslateService = null;

		/// <summary>
		/// Controls and menus whose Translate was set to false.
		/// </summary>
		private ArrayList alNonTranslatedComponents = new ArrayList();
		/// <summary>
		/// Menus that were set to Translate=true; they are translated even when no control holds
		/// them (yet).
		/// </summary>
		private ArrayList alTranslatedMenus = new ArrayList();
		/// <summary>
		/// Control to its replacements ('Key="value";' text) that Translate fills in.
		/// </summary>
		private Hashtable htTextReplacements = new Hashtable();
		/// <summary>
		/// Translated item (Control, ColumnHeader or MenuItem) to its TextEntry.
		/// </summary>
		private Hashtable htTextEntries = new Hashtable();
		/// <summary>
		/// Controls whose ControlAdded/ControlRemoved events this translator handles.
		/// </summary>
		private ArrayList alHookedControls = new ArrayList();

		/// <summary>
		/// Raised after a language change of the service, once the controls are translated again.
		/// </summary>
		public event EventHandler AfterLanguageChange;

		public WinFormTranslator(System.ComponentModel.IContainer container)
		{
			///
			/// Required for Windows.Forms Class Composition Designer support
			///
			container.Add(this);
			InitializeComponent();
		}

		public WinFormTranslator()
		{
			///
			/// This call is required by the Windows.Forms Component Designer.
			///
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
		}

		/// <summary>
		/// Leaves the service and lets go of every control.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				StopTranslate();
				htTextEntries.Clear();
				htTextReplacements.Clear();
				alNonTranslatedComponents.Clear();
				alTranslatedMenus.Clear();
				_ParentForm = null;
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Properties
		/// <summary>
		/// The control whose controls are translated (a form, page or user control). Null
		/// translates no controls; the translator then only follows the language changes
		/// (AfterLanguageChange).
		/// </summary>
		public Control ParentForm
		{
			get
			{
				return _ParentForm;
			}
			set
			{
				if (!Object.Equals(value, _ParentForm))
				{
					UnhookAllControls();
					_ParentForm = value;
					if (translationStarted && initializeDepth < 1)
					{
						TranslateService translateService = GetTranslateService();
						if (translateService != null)
						{
							TranslateAll(translateService);
						}
					}
				}
			}
		}

		/// <summary>
		/// Key of the TranslateService in TranslateServiceRegistry ("" is the default service).
		/// Changing it while translating moves the translator to the new service and translates
		/// again; null leaves the service.
		/// </summary>
		public string TranslateServiceName
		{
			get
			{
				return _TranslateServiceName;
			}
			set
			{
				if (value != _TranslateServiceName)
				{
					UnregisterFromTranslateService();
					_TranslateServiceName = value;
					if (translationStarted && initializeDepth < 1)
					{
						TranslateService translateService = GetTranslateService();
						if (translateService != null)
						{
							RegisterAtTranslateService(translateService);
							TranslateAll(translateService);
						}
					}
				}
			}
		}
		#endregion Properties

		#region ISupportInitialize Interface
		/// <summary>
		/// Once all nested BeginInit calls are closed, translation starts if the service is
		/// registered (in design environments it is not, and nothing happens).
		/// </summary>
		private void PerformInit()
		{
			if (initializeDepth < 1)
			{
				if (!this.DesignMode)
				{
					StartTranslate();
				}
			}
		}

		void ISupportInitialize.BeginInit()
		{
			initializeDepth++;
		}

		void ISupportInitialize.EndInit()
		{
			initializeDepth--;
			if (initializeDepth < 1)
			{
				PerformInit();
			}
		}
		#endregion

		#region IExtenderProvider Interface
		bool IExtenderProvider.CanExtend(object extendee)
		{
			// Controls that translate themselves get no Translate property.
			if (extendee is NonTranslatable || extendee is TranslateClient)
			{
				return false;
			}
			if (extendee is Menu)
			{
				return true;
			}
			Control control = extendee as Control;
			if (control != null)
			{
				return IsTextTranslatable(control) || (control is ListView);
			}
			return false;
		}

		public bool GetTranslate(System.ComponentModel.Component component)
		{
			return !alNonTranslatedComponents.Contains(component);
		}

		/// <summary>
		/// False leaves the control (with everything inside it) or the menu untranslated; an
		/// already translated text goes back to its native text. True undoes that; a menu set to
		/// true is translated from then on even if no control holds it.
		/// </summary>
		public void SetTranslate(System.ComponentModel.Component component, bool value)
		{
			if (value)
			{
				alNonTranslatedComponents.Remove(component);
				Menu menu = component as Menu;
				if (menu != null)
				{
					if (!alTranslatedMenus.Contains(menu))
					{
						alTranslatedMenus.Add(menu);
					}
					if (translationStarted && initializeDepth < 1)
					{
						TranslateService translateService = GetTranslateService();
						if (translateService != null)
						{
							TranslateMenu(menu, translateService);
						}
					}
				}
			}
			else
			{
				if (!alNonTranslatedComponents.Contains(component))
				{
					alNonTranslatedComponents.Add(component);
				}
				Menu menu = component as Menu;
				if (menu != null)
				{
					alTranslatedMenus.Remove(menu);
					ForgetMenu(menu, true);
				}
				Control control = component as Control;
				if (control != null)
				{
					ForgetControl(control, true, false);
				}
			}
		}
		#endregion

		/// <summary>
		/// Replacements ('Key="value";' text, e.g. a NavNode's TextArgs) that are filled into the
		/// translation of the control's text; null or "" removes them.
		/// </summary>
		public void SetTextReplacements(Control control, string sTextReplacements)
		{
			if (sTextReplacements == null || sTextReplacements == "")
			{
				htTextReplacements.Remove(control);
			}
			else
			{
				htTextReplacements[control] = sTextReplacements;
			}
			// A control that is translated already gets the new replacements at once.
			if (translationStarted && initializeDepth < 1 && htTextEntries.ContainsKey(control))
			{
				TranslateService translateService = GetTranslateService();
				if (translateService != null)
				{
					TranslateControlText(control, translateService);
				}
			}
		}

		#region Start and Stop
		/// <summary>
		/// Registers the translator with its TranslateService and translates the controls of
		/// ParentForm. Calling it again translates again. Without a registered service (design
		/// environments) nothing happens.
		/// </summary>
		public void StartTranslate()
		{
			TranslateService translateService = GetTranslateService();
			if (translateService == null)
			{
				return;
			}
			RegisterAtTranslateService(translateService);
			translationStarted = true;
			TranslateAll(translateService);
		}

		/// <summary>
		/// Leaves the service and stops following ParentForm; the texts stay as they are.
		/// </summary>
		public void StopTranslate()
		{
			translationStarted = false;
			UnregisterFromTranslateService();
			UnhookAllControls();
		}

		/// <summary>
		/// Lets go of every control that is disposed or no longer inside ParentForm (native texts,
		/// replacements, Translate settings, event handlers). Call it before the controls of a
		/// translated container are replaced.
		/// </summary>
		public void DeInit()
		{
			foreach (object item in new ArrayList(htTextEntries.Keys))
			{
				if (!IsItemAlive(item))
				{
					htTextEntries.Remove(item);
				}
			}
			foreach (object item in new ArrayList(htTextReplacements.Keys))
			{
				if (!IsItemAlive(item))
				{
					htTextReplacements.Remove(item);
				}
			}
			foreach (object item in alNonTranslatedComponents.ToArray())
			{
				if (item is Control && !IsItemAlive(item))
				{
					alNonTranslatedComponents.Remove(item);
				}
			}
			foreach (Control control in alHookedControls.ToArray())
			{
				if (!IsItemAlive(control))
				{
					UnhookControl(control);
				}
			}
		}
		#endregion Start and Stop

		#region TranslateClient Interface
		void TranslateClient.TranslateLanguageChanged(TranslateService translateService)
		{
			// The services call their clients on the thread that changed the language.
			Control parentForm = ParentForm;
			if (parentForm != null && !parentForm.IsDisposed && parentForm.IsHandleCreated && parentForm.InvokeRequired)
			{
				parentForm.BeginInvoke(new TranslateLanguageChangedMethod(OnTranslateLanguageChanged), new object[] { translateService });
			}
			else
			{
				OnTranslateLanguageChanged(translateService);
			}
		}

		string TranslateClient.GetPreferredTranslateServiceName()
		{
			return TranslateServiceName;
		}

		/// <summary>
		/// Every translated item (Control, ColumnHeader, MenuItem) with its native text.
		/// </summary>
		TranslateItem[] TranslateClient.GetTranslateItems()
		{
			ArrayList alItems = new ArrayList();
			foreach (DictionaryEntry entry in htTextEntries)
			{
				TextEntry textEntry = (TextEntry) entry.Value;
				if (textEntry.NativeText != null && textEntry.NativeText != "")
				{
					alItems.Add(new TranslateItem(entry.Key, textEntry.NativeText));
				}
			}
			return (TranslateItem[]) alItems.ToArray(typeof(TranslateItem));
		}
		#endregion

		private void OnTranslateLanguageChanged(TranslateService translateService)
		{
			if (translationStarted)
			{
				TranslateAll(translateService);
			}
			if (AfterLanguageChange != null)
			{
				AfterLanguageChange(this, EventArgs.Empty);
			}
		}

		#region Translation
		private TranslateService GetTranslateService()
		{
			if (_TranslateServiceName == null)
			{
				return null;
			}
			return TranslateServiceRegistry.Instance[_TranslateServiceName];
		}

		private void RegisterAtTranslateService(TranslateService translateService)
		{
			if (registeredTranslateService != translateService)
			{
				UnregisterFromTranslateService();
				translateService.AddTranslateClient(this);
				registeredTranslateService = translateService;
			}
		}

		private void UnregisterFromTranslateService()
		{
			if (registeredTranslateService != null)
			{
				registeredTranslateService.RemoveTranslateClient(this);
				registeredTranslateService = null;
			}
			// The registry moves the clients when a service is replaced, so the translator may
			// sit at the service now registered under its name.
			TranslateService translateService = GetTranslateService();
			if (translateService != null)
			{
				translateService.RemoveTranslateClient(this);
			}
		}

		/// <summary>
		/// Translates the controls of ParentForm and the menus set to Translate=true.
		/// </summary>
		private void TranslateAll(TranslateService translateService)
		{
			if (_ParentForm != null && !_ParentForm.IsDisposed)
			{
				TranslateControl(_ParentForm, translateService, true);
				Form form = _ParentForm as Form;
				if (form != null && form.Menu != null)
				{
					TranslateMenu(form.Menu, translateService);
				}
			}
			foreach (Menu menu in alTranslatedMenus.ToArray())
			{
				TranslateMenu(menu, translateService);
			}
		}

		/// <summary>
		/// Translates the control (not the root) with its column headers and context menu, then
		/// its child controls, and follows controls added to it.
		/// </summary>
		private void TranslateControl(Control control, TranslateService translateService, bool bRoot)
		{
			if (!bRoot && !IsControlTranslated(control))
			{
				return;
			}
			HookControl(control);
			if (!bRoot)
			{
				TranslateControlText(control, translateService);
				ListView listView = control as ListView;
				if (listView != null)
				{
					foreach (ColumnHeader columnHeader in listView.Columns)
					{
						string sText = TranslateText(columnHeader, columnHeader.Text, translateService, null);
						if (columnHeader.Text != sText)
						{
							columnHeader.Text = sText;
						}
					}
				}
			}
			if (control.ContextMenu != null)
			{
				TranslateMenu(control.ContextMenu, translateService);
			}
			Control[] children = new Control[control.Controls.Count];
			control.Controls.CopyTo(children, 0);
			foreach (Control child in children)
			{
				TranslateControl(child, translateService, false);
			}
		}

		private void TranslateControlText(Control control, TranslateService translateService)
		{
			if (IsTextTranslatable(control))
			{
				string sText = TranslateText(control, control.Text, translateService, (string) htTextReplacements[control]);
				if (control.Text != sText)
				{
					control.Text = sText;
				}
			}
		}

		private void TranslateMenu(Menu menu, TranslateService translateService)
		{
			if (alNonTranslatedComponents.Contains(menu))
			{
				return;
			}
			foreach (MenuItem menuItem in WinFormUtils.GetAllMenuItems(menu))
			{
				// "-" is a separator line.
				if (menuItem.Text != "-")
				{
					string sText = TranslateText(menuItem, menuItem.Text, translateService, null);
					if (menuItem.Text != sText)
					{
						menuItem.Text = sText;
					}
				}
			}
		}

		/// <summary>
		/// The translation of an item's text. The native text is the text the item had when it
		/// was first seen, or the current text if that differs from the last translation (it was
		/// changed from outside).
		/// </summary>
		private string TranslateText(object item, string sCurrentText, TranslateService translateService, string sTextReplacements)
		{
			TextEntry textEntry = (TextEntry) htTextEntries[item];
			if (textEntry == null || sCurrentText != textEntry.TranslatedText)
			{
				textEntry = new TextEntry(sCurrentText);
				htTextEntries[item] = textEntry;
			}
			string sNativeText = textEntry.NativeText;
			string sTranslatedText = sNativeText;
			if (sNativeText != null && sNativeText.Trim() != "")
			{
				if (sTextReplacements != null)
				{
					sTranslatedText = translateService.Translate(sNativeText, new NameValueList(sTextReplacements));
				}
				else
				{
					sTranslatedText = translateService.Translate(sNativeText);
				}
				if (sTranslatedText == null)
				{
					sTranslatedText = sNativeText;
				}
			}
			textEntry.TranslatedText = sTranslatedText;
			return sTranslatedText;
		}

		/// <summary>
		/// The controls whose Text is a caption to translate.
		/// </summary>
		private static bool IsTextTranslatable(Control control)
		{
			return (control is Label) || (control is ButtonBase) || (control is GroupBox) ||
				(control is TabPage) || (control is FlexBox);
		}

		/// <summary>
		/// False for NonTranslatable and TranslateClient controls and for controls set to
		/// Translate=false: they and everything inside them are left alone.
		/// </summary>
		private bool IsControlTranslated(Control control)
		{
			return !(control is NonTranslatable) && !(control is TranslateClient) &&
				!alNonTranslatedComponents.Contains(control);
		}
		#endregion Translation

		#region Following the controls
		private void HookControl(Control control)
		{
			if (!alHookedControls.Contains(control))
			{
				alHookedControls.Add(control);
				control.ControlAdded += new ControlEventHandler(control_ControlAdded);
				control.ControlRemoved += new ControlEventHandler(control_ControlRemoved);
			}
		}

		private void UnhookControl(Control control)
		{
			if (alHookedControls.Contains(control))
			{
				alHookedControls.Remove(control);
				control.ControlAdded -= new ControlEventHandler(control_ControlAdded);
				control.ControlRemoved -= new ControlEventHandler(control_ControlRemoved);
			}
		}

		private void UnhookAllControls()
		{
			foreach (Control control in alHookedControls.ToArray())
			{
				UnhookControl(control);
			}
		}

		private void control_ControlAdded(object sender, ControlEventArgs e)
		{
			// While a batch of initialisation runs, EndInit translates everything at its end.
			if (translationStarted && initializeDepth < 1)
			{
				TranslateService translateService = GetTranslateService();
				if (translateService != null)
				{
					TranslateControl(e.Control, translateService, false);
				}
			}
		}

		private void control_ControlRemoved(object sender, ControlEventArgs e)
		{
			// A disposed control is forgotten completely; a control that is only taken out keeps
			// its native texts, in case it comes back.
			bool bDisposed = e.Control.IsDisposed || e.Control.Disposing;
			ForgetControl(e.Control, false, bDisposed);
		}

		/// <summary>
		/// Stops following the control and everything inside it. bRestoreNative gives translated
		/// texts their native text back and forgets them; bForgetAll also drops the stored texts,
		/// replacements and Translate settings.
		/// </summary>
		private void ForgetControl(Control control, bool bRestoreNative, bool bForgetAll)
		{
			UnhookControl(control);
			if (bRestoreNative)
			{
				RestoreNativeText(control);
				ListView listView = control as ListView;
				if (listView != null)
				{
					foreach (ColumnHeader columnHeader in listView.Columns)
					{
						RestoreNativeText(columnHeader);
					}
				}
				if (control.ContextMenu != null && !alTranslatedMenus.Contains(control.ContextMenu))
				{
					ForgetMenu(control.ContextMenu, true);
				}
			}
			if (bForgetAll)
			{
				htTextEntries.Remove(control);
				htTextReplacements.Remove(control);
				alNonTranslatedComponents.Remove(control);
				ListView listView = control as ListView;
				if (listView != null)
				{
					foreach (ColumnHeader columnHeader in listView.Columns)
					{
						htTextEntries.Remove(columnHeader);
					}
				}
			}
			foreach (Control child in control.Controls)
			{
				ForgetControl(child, bRestoreNative, bForgetAll);
			}
		}

		private void ForgetMenu(Menu menu, bool bRestoreNative)
		{
			foreach (MenuItem menuItem in WinFormUtils.GetAllMenuItems(menu))
			{
				if (bRestoreNative)
				{
					RestoreNativeText(menuItem);
				}
				htTextEntries.Remove(menuItem);
			}
		}

		/// <summary>
		/// Gives a translated item its native text back (unless its text was changed from outside)
		/// and forgets it.
		/// </summary>
		private void RestoreNativeText(object item)
		{
			TextEntry textEntry = (TextEntry) htTextEntries[item];
			if (textEntry != null)
			{
				htTextEntries.Remove(item);
				Control control = item as Control;
				ColumnHeader columnHeader = item as ColumnHeader;
				MenuItem menuItem = item as MenuItem;
				if (control != null && control.Text == textEntry.TranslatedText)
				{
					control.Text = textEntry.NativeText;
				}
				else if (columnHeader != null && columnHeader.Text == textEntry.TranslatedText)
				{
					columnHeader.Text = textEntry.NativeText;
				}
				else if (menuItem != null && menuItem.Text == textEntry.TranslatedText)
				{
					menuItem.Text = textEntry.NativeText;
				}
			}
		}

		/// <summary>
		/// True for items that are not disposed and still inside ParentForm (menu items are kept).
		/// </summary>
		private bool IsItemAlive(object item)
		{
			ColumnHeader columnHeader = item as ColumnHeader;
			if (columnHeader != null)
			{
				return columnHeader.ListView != null && IsItemAlive(columnHeader.ListView);
			}
			Control control = item as Control;
			if (control != null)
			{
				if (control.IsDisposed || _ParentForm == null)
				{
					return false;
				}
				while (control != null && control != _ParentForm)
				{
					control = control.Parent;
				}
				return control != null;
			}
			return true;
		}
		#endregion Following the controls
	}
}
