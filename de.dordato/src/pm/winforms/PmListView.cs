/*
 * Lists the selector values of a PmDataSelector as rows of a details-mode ListView and fills the
 * remaining cells lazily. UpdateData rebuilds the items, stores each raw selector value in the
 * item's Tag and resets the remembered top row. A timer running every 200 ms then fetches data
 * only for the rows currently visible, and only after UpdateData has run once. OnResize re-applies
 * column widths from AutoColumnConstraints through a delayed callback whenever the width or the
 * constraints change. The same timer polls the column count and widths and raises
 * ColumnCountChanged and ColumnWidthChanged when they differ from the previous tick.
 */
using System;
using de.dordato.util;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Collections;
using de.dordato.pm.core;
using de.dordato.winforms;

namespace de.dordato.pm.winforms
{
	/// <summary>
	/// A ListView optimized for the purposes of the PM.
	/// </summary>
	public class PmListView : System.Windows.Forms.ListView
	{
		#region Fields

		/// <summary>
		/// Created on the first OnResize that sees a width change, then reused afterwards.
		/// </summary>
		private de.dordato.winforms.DelayedCallback delayedCallback = null;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Timer timerCyclic;
		/// <summary>
		/// Guards the design-time column rebuild in OnResize against running again while it is in
		/// progress.
		/// </summary>
		private bool bOnResizeCalled = false;
		/// <summary>
		/// OnResize recalculates only when the width differs from this value or
		/// bRefreshColumnWidths is set.
		/// </summary>
		private int nOldWidth = 0;

		#endregion

		#region Constructor

		public PmListView()
		{
			this.View = System.Windows.Forms.View.Details;
			this.GridLines = true;
			this.FullRowSelect = true;
			// 
			// InitializeComponent;
			// 
			InitializeComponent();
		}

		#endregion Constructor

		#region Methods

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				try
				{
					// The timer is stopped first so that no more ticks reach a control being
					// disposed; any error while doing so is ignored.
					timerCyclic.Enabled = false;
				}
				catch
				{
				}
			}
			base.Dispose (disposing);
		}

		#endregion

		#region Properties

		private PmDataSelector pmDataSelector = null;
		[Description("The PmDataSelector; insert a de.dordato.pm.winforms.PmDataSelector component into your form and select it in this property.")]
		[DefaultValue(null)]
		public de.dordato.pm.winforms.PmDataSelector PmDataSelector
		{
			get
			{
				return this.pmDataSelector;
			}
			set
			{
				// A new selector calls OnResize, which only does work if the width changed or a
				// column refresh is pending.
				if ((object)this.pmDataSelector != (object)value)
				{
					this.pmDataSelector = value;
					this.OnResize(new System.EventArgs());
				}
			}
		}
		private void delayedCallback_Elapsed(object sender, System.EventArgs e)
		{
			try
			{
				// If GetFieldWidthsFromConstraints returns more widths than there are columns, the
				// extra ones are ignored; if it returns fewer, the remaining columns keep their
				// width.
				if (!this.Disposing)
				{
					int nClientWidth = this.ClientSize.Width;
					int nColumnCount = this.Columns.Count;
					int[] larrWidths = Parsing.GetFieldWidthsFromConstraints(nClientWidth, nColumnCount, this.AutoColumnConstraints);
					for (int i = 0; i < larrWidths.Length && i < nColumnCount; ++i)
					{
						this.Columns[i].Width = larrWidths[i];
					}
				}
			}
			catch (Exception exc)
			{
				de.dordato.util.ErrorHandling.Raise(exc);
			}
		}
		private bool _AutoColumns = false;
		[Description("If true, the columns are set automatically from data content.")]
		[DefaultValue(false)]
		public bool AutoColumns
		{
			get
			{
				return this._AutoColumns;
			}
			set
			{
				// A change re-runs OnResize; in the designer this rebuilds the columns from the
				// selector.
				bool bChanged = !this._AutoColumns.Equals(value);
				this._AutoColumns = value;
				if (bChanged)
				{
					this.OnResize(new System.EventArgs());
				}
			}
		}

		private string _AutoColumnConstraints = "";
		[Description("Sizing constraints of columns; zero or more absolute or relative (% appendix) width values separated by semicolons.")]
		[DefaultValue("")]
		public string AutoColumnConstraints
		{
			get
			{
				return this._AutoColumnConstraints;
			}
			set
			{
				bool bChanged = !this._AutoColumnConstraints.Equals(value);
				this._AutoColumnConstraints = value;
				if (bChanged)
				{
					// Forces OnResize to apply the new constraints even though the width is
					// unchanged.
					this.bRefreshColumnWidths = true;
					this.OnResize(new System.EventArgs());
				}
			}
		}

		private bool _UseCountingNumberInsteadOfSelector = false;
		[Description("If true, the first column is filled with a counting number starting with 1 instead of the selector value.")]
		[DefaultValue(false)]
		public bool UseCountingNumberInsteadOfSelector
		{
			get
			{
				return this._UseCountingNumberInsteadOfSelector;
			}
			set
			{
				// Only stored here; it takes effect on the next UpdateData, which writes the first
				// column.
				if (!value.Equals(this._UseCountingNumberInsteadOfSelector))
				{
					this._UseCountingNumberInsteadOfSelector = value;
				}
			}
		}
		private int _SelectorValueDenominator = 0;
		[Description("If greater than zero, the selector values will be handled as integers and divided by this value when being displayed.")]
		[DefaultValue(0)]
		public int SelectorValueDenominator
		{
			get
			{
				return this._SelectorValueDenominator;
			}
			set
			{
				// Only stored here as well; UpdateData reads it when it writes the first column.
				if (value != this._SelectorValueDenominator)
				{
					this._SelectorValueDenominator = value;
				}
			}
		}

		#endregion Properties

		#region Overrides

		/// <summary>
		/// called on resize
		/// </summary>
		/// <param name="e"></param>
		protected override void OnResize(System.EventArgs e)
		{
			base.OnResize(e);
			if (this.Width != this.nOldWidth  || bRefreshColumnWidths)
			{
				bRefreshColumnWidths = false;
				this.nOldWidth = this.Width;
				if (this.AutoColumns)
				{
					// At design time, with AutoColumns and a selector, the columns are rebuilt as
					// the selector column followed by one column per PmId with its index removed,
					// each 10 wide.
					if (this.DesignMode)
					{
						if (this.pmDataSelector != null)
						{
							if (!this.bOnResizeCalled)
							{
								this.bOnResizeCalled = true;
								this.Columns.Clear();
								this.Columns.Add(this.PmDataSelector.Selector, 10, HorizontalAlignment.Left);
								for (int i = 0; i < this.pmDataSelector.PmIds.Length; ++i)
								{
									this.Columns.Add(this.pmDataSelector.GetPmIdWithoutIndex(this.PmDataSelector.PmIds[i]), 10, HorizontalAlignment.Left);
								}
								this.bOnResizeCalled = false;
							}
						}
					}
				}
				// With an empty AutoColumnConstraints the callback is never triggered, so column
				// widths are left as they are.
				if (this.delayedCallback == null)
				{
					this.delayedCallback = new DelayedCallback();
					this.delayedCallback.Delay = 100;
					this.delayedCallback.Elapsed += new EventHandler(delayedCallback_Elapsed);
				}
				if (!this.AutoColumnConstraints.Equals(""))
				{
					this.delayedCallback.Trigger();
				}
			}
		}

		/// <summary>
		/// Labels of the current auto columns; UpdateData rebuilds the headers only when
		/// GetColumnLabels returns something different.
		/// </summary>
		private string[] saCurrentColumnLabels = new string[0];
		/// <summary>
		/// True at start so that the first OnResize applies the constraints.
		/// </summary>
		private bool bRefreshColumnWidths = true;
		/// <summary>
		/// -1 means no rows have been filled yet, so the next tick fills the visible rows.
		/// </summary>
		private int nTopItemIndex = -1;
		/// <summary>
		/// The timer fills rows only after UpdateData has run once.
		/// </summary>
		private bool bUpdateDataInitiallyCalled = false;
		/// <summary>
		/// Set after a fill so that the next tick invalidates the control.
		/// </summary>
		private bool bInvalidatePending = false;

		/// <summary>
		/// 
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.timerCyclic = new System.Windows.Forms.Timer(this.components);
			// 
			// timerCyclic
			// 
			this.timerCyclic.Enabled = true;
			this.timerCyclic.Interval = 200;
			this.timerCyclic.Tick += new System.EventHandler(this.timerCyclic_Tick);
		}

		/// <summary>
		/// contents refresh based on the definitions of pmDataSelector
		/// </summary>
		public void UpdateData()
		{
			// BeginUpdate is paired with EndUpdate in the finally block, so painting resumes even
			// if filling fails.
			this.BeginUpdate();
			try
			{
				// clear all items
				this.Items.Clear();

				// auto columns
				if (this.AutoColumns)
				{
					// get column names
					string[] larrLabels = new string[0];
					if (this.pmDataSelector != null)
					{
						larrLabels = this.pmDataSelector.GetColumnLabels();
					}
					// if changed
					if (!de.dordato.util.Utils.ArraysEquals(larrLabels, this.saCurrentColumnLabels))
					{
						// set column headers
						this.Columns.Clear();
						// Headers are replaced only when the labels changed, so existing column
						// widths survive otherwise. A rebuild sets bRefreshColumnWidths, so the
						// OnResize call below reapplies the constraints.
						for (int i = 0; i < larrLabels.Length; ++i)
						{
							string sLabel = larrLabels[i];
							ColumnHeader color = new ColumnHeader();
							color.Text = sLabel;
							Columns.Add(color);
						}
						// cache column labels
						this.saCurrentColumnLabels = larrLabels;
						// refresh column widths
						this.bRefreshColumnWidths = true;
					}
				}

				// if there is a datasource
				if (this.pmDataSelector != null)
				{
					// get the selector values
					string[] selvalues = this.PmDataSelector.GetSelectorValues();
					// sort
					if (this.Sorting == System.Windows.Forms.SortOrder.Ascending)
					{
						Array.Sort(selvalues, System.Collections.CaseInsensitiveComparer.DefaultInvariant);
					}
					else if (this.Sorting == System.Windows.Forms.SortOrder.Descending)
					{
						// Descending order sorts ascending and then reverses in place: {"b", "A",
						// "c"} becomes {"A", "b", "c"} and then {"c", "b", "A"}.
						Array.Sort(selvalues, System.Collections.CaseInsensitiveComparer.DefaultInvariant);
						int nCount = selvalues.Length;
						for (int i = 0; i < (nCount/2); ++i)
						{
							string sKeep = selvalues[i];
							selvalues[i] = selvalues[nCount-1-i];
							selvalues[nCount-1-i] = sKeep;
						}
					}
					// if there are columns
					if (Columns.Count > 0)
					{
						// create subitem array (initialize after first item)
						string[] larrSubitems = new string[Columns.Count];
						// Only the first cell is set for each item here; the other cells start
						// empty and are filled by the timer for visible rows.
						for (int i = 1; i < larrSubitems.Length; ++i)
						{
							larrSubitems[i] = string.Empty;
						}

						// set items
						int nCounter = 1;
						foreach (string sItemValue in selvalues)
						{
							// first sub item
							if (this.SelectorValueDenominator >= 1)
							{
								// This is integer division, so "2599" with a denominator of 100
								// shows 25. A denominator of 1 or more takes precedence over
								// UseCountingNumberInsteadOfSelector.
								larrSubitems[0] = de.dordato.pm.core.PmConversion.ToString(de.dordato.pm.core.PmConversion.ToInt(sItemValue) / this.SelectorValueDenominator);
							}
							else
							{
								larrSubitems[0] = this.UseCountingNumberInsteadOfSelector ? nCounter.ToString() : sItemValue;
							}
							// create list item
							ListViewItem dgritem = new ListViewItem(larrSubitems);
							// The timer reads the raw selector value back from Tag to fetch the
							// row's data.
							dgritem.Tag = sItemValue;
							// add list item
							this.Items.Add(dgritem);
							// Every 1000 items, pending window messages are processed so the UI
							// keeps responding during long fills.
							if (nCounter % 1000 == 0)
							{
								// do some cmd events to release UI
								WinFormUtils.DoEvents();
							}
							nCounter++;
						}
					}
				}
				this.OnResize(new System.EventArgs());
			}
			catch (Exception exc)
			{
				de.dordato.util.ErrorHandling.Raise(exc);
			}
			finally
			{
				this.EndUpdate();
				// Runs even after a failure: SelectedIndexChanged is raised, the top row is reset
				// so the next tick refills the visible rows, and the timer is allowed to start
				// filling.
				OnSelectedIndexChanged(EventArgs.Empty);
				this.nTopItemIndex = -1;
				bUpdateDataInitiallyCalled = true;
			}
		}

		private void timerCyclic_Tick(object sender, EventArgs e)
		{
			if (this.bUpdateDataInitiallyCalled)
			{
				if (pmDataSelector != null)
				{
					if (bInvalidatePending)
					{
						bInvalidatePending = false;
						this.Invalidate();
					}
					ListViewItem topItem = base.TopItem;
					if (topItem != null)
					{
						int nTopItemIndexNew = topItem.Index;
						// Rows are refilled only when the top visible row changed or UpdateData
						// reset it, so the shown values do not change on their own while the list
						// is not scrolled.
						if (nTopItemIndexNew != this.nTopItemIndex && this.Visible)
						{
							this.nTopItemIndex = nTopItemIndexNew;
							this.BeginUpdate();
							try
							{
								// The timer stays off during the fill and is re-enabled in the
								// finally block.
								this.timerCyclic.Enabled = false;
								// Without a data view name or a matching view, cells get the raw
								// values from GetData without formatting.
								PmDataView pmDataView = this.pmDataSelector.PmDataViewName == null ? null : PmDataView.GetPmDataViewByName(this.pmDataSelector.PmDataViewName);
								PmNode[] larrPmNodes = new PmNode[this.pmDataSelector.PmIds.Length];
								if (pmDataView != null)
								{
									for (int i = 0; i < larrPmNodes.Length; ++i)
									{
										larrPmNodes[i] = pmDataView.GetPmNode(this.pmDataSelector.GetPmIdWithoutIndex(this.pmDataSelector.PmIds[i]));
									}
								}
								// determine update limit
								int nItemHeight = topItem.Bounds.Height;
								// For example, top row 10, client height 200 and row height 20
								// give 10 + 1 + 10 = 21, capped at the last item index, so a
								// partly visible bottom row is filled too. A row height of 0 or
								// less fills only the top row and the one after it.
								int nToIndex = nTopItemIndexNew + 1 + (nItemHeight <= 0 ? 0 : this.ClientSize.Height / nItemHeight);
								nToIndex = Math.Min(nToIndex, this.Items.Count - 1);
								for (int nItemIndex = nTopItemIndexNew; nItemIndex <= nToIndex; ++nItemIndex)
								{
									ListViewItem dgritem = this.Items[nItemIndex];
									string subscriptedSelectorValue = (string)dgritem.Tag;
									string[] larrValues = this.PmDataSelector.GetData(subscriptedSelectorValue);
									for (int nColumnIndex = 0; nColumnIndex < larrValues.Length; ++nColumnIndex)
									{
										if (pmDataView != null)
										{
											// Data column n belongs to PmIds[n] and is shown in
											// subitem n + 1, since subitem 0 holds the selector
											// value. A node with Items shows the raw value. With
											// PasswordChar, each character is masked, so "abc"
											// with "*" shows "***". Otherwise the view formats the
											// value.
											NameValueList uiProperties = larrPmNodes[nColumnIndex].GetProperties();
											if (uiProperties["Items"] != null)
											{
												dgritem.SubItems[nColumnIndex+1].Text = larrValues[nColumnIndex];
											}
											else if (uiProperties["PasswordChar"] != null)
											{
												string sPasswordChar = uiProperties["PasswordChar"];
												string sNewText = "";
												for (int i = 0; i < larrValues[nColumnIndex].Length; ++i)
												{
													sNewText += sPasswordChar;
												}
												dgritem.SubItems[nColumnIndex + 1].Text = sNewText;
											}
											else
											{
												dgritem.SubItems[nColumnIndex+1].Text = pmDataView.PmConversion.ToFormattedString(larrValues[nColumnIndex], 0, uiProperties);
											}
										}
										else
										{
											dgritem.SubItems[nColumnIndex+1].Text = larrValues[nColumnIndex];
										}
									}
								}
							}
							finally
							{
								this.EndUpdate();
								this.timerCyclic.Enabled = true;
							}
							// Invalidation is left to the next tick.
							this.bInvalidatePending = true;
						}
					}
				}
			}
			// column count
			int nColumnCount = this.Columns.Count;
			// nColumnCountPrev starts at -1, so the first tick always raises ColumnCountChanged,
			// even with zero columns.
			if (nColumnCount != this.nColumnCountPrev)
			{
				this.nColumnCountPrev = nColumnCount;
				this.OnColumnCountChanged(EventArgs.Empty);
			}
			// column widths
			bool bWidthChanged = false;
			int[] larrWidths = new int[nColumnCount];
			for (int i = 0; i < nColumnCount; ++i)
			{
				larrWidths[i] = this.Columns[i].Width;
				// A column counts as changed when its width differs or it had no previous width; a
				// change in column count alone also raises the event.
				if (!(i < this.naColumnWidthPrev.Length && larrWidths[i] == this.naColumnWidthPrev[i]))
				{
					bWidthChanged = true;
				}
			}
			if (bWidthChanged || larrWidths.Length != this.naColumnWidthPrev.Length)
			{
				this.naColumnWidthPrev = larrWidths;
				this.OnColumnWidthChanged(EventArgs.Empty);
			}
		}

		#endregion

		#region Column Events

		private int nColumnCountPrev = -1;
		private int[] naColumnWidthPrev = new int[0];

		public event EventHandler ColumnCountChanged;
		protected virtual void OnColumnCountChanged(EventArgs e)
		{
			if (this.ColumnCountChanged != null)
			{
				this.ColumnCountChanged(this, e);
			}
		}

		public event EventHandler ColumnWidthChanged;
		protected virtual void OnColumnWidthChanged(EventArgs e)
		{
			if (this.ColumnWidthChanged != null)
			{
				this.ColumnWidthChanged(this, e);
			}
		}

		#endregion

		#region Font refresh workaround

		protected override void OnFontChanged(EventArgs e)
		{
			base.OnFontChanged (e);

			this.BeginUpdate();
			try
			{
				// Clearing the items drops the selection, so the top item and the selected items
				// are saved first and restored after the same items are re-added.
				ListViewItem itemTop = this.TopItem;
				System.Collections.ArrayList selectedItems = new ArrayList(this.SelectedItems);
				ListViewItem[] itemArray = new ListViewItem[this.Items.Count];
				this.Items.CopyTo(itemArray, 0);
				this.Items.Clear();
				this.Items.AddRange(itemArray);
				this.TopItem = itemTop;
				foreach (ListViewItem item in selectedItems)
				{
					item.Selected = true;
				}
			}
			catch
			{
			}
			// EndUpdate sits outside the swallowed catch, so painting resumes even if re-adding
			// fails.
			this.EndUpdate();
		}

		#endregion
	}
}
