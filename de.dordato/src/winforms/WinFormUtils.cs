/*
 * Static helpers for Windows Forms code: flattening control and menu trees, converting colours and
 * fonts to and from text, finding the control under a screen point, raising events on the thread
 * each handler belongs to, disposing controls on their own thread, guarding Application.DoEvents,
 * normalising paths and rendering a ListView as padded text. The event helpers share
 * DefaultSynchronizeInvoke as the fallback marshalling target for handlers whose target is not an
 * ISynchronizeInvoke. Each event helper also feeds one high-water mark of invocation-list lengths.
 * The other helpers do not depend on each other.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Reflection;
using System.Text;
using System.IO;


namespace de.dordato.winforms
{
	public static class WinFormUtils
	{
		/// <summary>
		/// The largest invocation list seen by any of the Fire* helpers; it only ever grows.
		/// </summary>
		private static int _FireEventMaxLengthInvocationList = 0;
		private static ISynchronizeInvoke _DefaultSynchronizeInvoke = null;

		private static object DoEventsLock = new object();
		private static bool _DoEventsRunning = false;
		/// <summary>
		/// DoEvents does nothing until this is set to true.
		/// </summary>
		public static bool DoEventsEnabled = false;

		/// <summary>
		/// Flattens the whole tree below container with no types excluded; the container itself is
		/// not in the result.
		/// </summary>
		public static Control[] GetAllControls(Control container) {
            List<Control> alControls = new List<Control>();
			List<Type> vExcludedTypes = new List<Type>();
			alControls.AddRange(GetAllControls(container, vExcludedTypes));
			return alControls.ToArray();
		}

		public static Control[] GetAllControls(Control container, List<Type> alExcludedTypes) {
			return GetAllControls(container, alExcludedTypes, 0);
        }

		/// <summary>
		/// Returns the direct children first, then the descendants of each child in turn. A control
		/// of an excluded type is neither returned nor descended into, because only collected
		/// controls recurse.
		/// </summary>
		private static Control[] GetAllControls(Control container, List<Type> alExcludedTypes, int nRecursionDepth) {
			List<Control> alControls = new List<Control>();
			Control[] vcControls = CollectControls(container, alExcludedTypes, nRecursionDepth);
			alControls.AddRange(vcControls);

			foreach (Control control in vcControls) {
				alControls.AddRange(GetAllControls(control, alExcludedTypes, nRecursionDepth + 1));
			}
			return alControls.ToArray();
		}

		private static Control[] CollectControls(Control container, List<Type> alExcludedTypes, int nRecursionDepth) {
			List<Control> alControls = new List<Control>();
			// An InnerControlsNonCollectable container hides its children unless it is the root of
			// the walk; at depth 0 its children are still collected.
			if (nRecursionDepth > 0 && container is de.dordato.interfaces.InnerControlsNonCollectable) {
				// don't collect these
			} else if (container is de.dordato.winforms.FlexTabControl) {
				FlexTabControl fatcControl = container as FlexTabControl;
				if (fatcControl.TabPageCollectionMode == TabPageCollectionMode.Selected) {
					Navigatable navigatable = fatcControl.GetTabPage(fatcControl.SelectedTabPageId);
					if (navigatable != null && navigatable is Control && !TypeIsExcluded((Control)navigatable, alExcludedTypes)) {
						alControls.Add((Control)navigatable);
					}
				} else if (fatcControl.TabPageCollectionMode == TabPageCollectionMode.All) {
					foreach (string sTabPageId in fatcControl.TabPageIds) {
						Navigatable navigatable = fatcControl.GetTabPage(sTabPageId);
						if (navigatable != null && navigatable is Control && !TypeIsExcluded((Control)navigatable, alExcludedTypes)) {
							alControls.Add((Control)navigatable);
						}
					}
                } else if (fatcControl.TabPageCollectionMode == TabPageCollectionMode.None) {
                    // don't collect anything
				}
			} else {
                foreach (Control ctltemp in container.Controls) {
					if (!TypeIsExcluded(ctltemp, alExcludedTypes)) {
						alControls.Add(ctltemp);
					}
				}
			}
            return alControls.ToArray();
		}

		private static bool TypeIsExcluded(Control control, List<Type> alExcludedTypes) {
			foreach (Type typeExcluded in alExcludedTypes) {
				if (typeExcluded.IsInstanceOfType(control)) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Unlike GetAllControls, a TabControl and its selected TabPage are both left out; only the
		/// controls inside the selected page are walked, and the other pages are skipped entirely.
		/// The order is pre-order: each control directly precedes its descendants.
		/// </summary>
		public static Control[] GetAllControlsExcludeNonSelectedTabPages(Control container) {
			ArrayList arrControls = new ArrayList();
			foreach (Control control in container.Controls) {
				if (control is TabControl) {
					TabControl tabControl = (TabControl)control;
					if (tabControl.SelectedTab != null) {
						arrControls.AddRange(GetAllControlsExcludeNonSelectedTabPages(tabControl.SelectedTab));
					}
                } else {
					arrControls.Add(control);
					arrControls.AddRange(GetAllControlsExcludeNonSelectedTabPages(control));
				}
			}
			Control[] controls = new Control[arrControls.Count];
			arrControls.CopyTo(controls);

			return controls;
		}

		/// <summary>
		/// Collects in pre-order. The root is added only when it is itself a MenuItem, so a
		/// MainMenu or ContextMenu root yields just its items.
		/// </summary>
		private static void GetAllMenuItems(Menu menu, ArrayList vMenuItems) {
			if (menu is MenuItem) {
				vMenuItems.Add(menu);
			}
			foreach (MenuItem menuItem in menu.MenuItems) {
				GetAllMenuItems(menuItem, vMenuItems);
			}
		}

		public static MenuItem[] GetAllMenuItems(Menu menu) {
			ArrayList vMenuItems = new ArrayList();
			GetAllMenuItems(menu, vMenuItems);
			MenuItem[] menuItems = new MenuItem[vMenuItems.Count];
			vMenuItems.CopyTo(menuItems);
			return menuItems;
		}

		/// <summary>
		/// Accepts "r,g,b" or "a,r,g,b" with alpha first, so "128,255,0,0" is half-transparent red.
		/// Any other token count, a non-number, or a value FromArgb rejects (such as 300) falls
		/// through to Color.FromName.
		/// </summary>
		public static Color GetColorFromString(string colorString) {
			try {
				string[] sArray = de.dordato.util.Parsing.getStringsFromTokenString(colorString, ',');
				if (sArray.Length == 3) {
					return Color.FromArgb(int.Parse(sArray[0]), int.Parse(sArray[1]), int.Parse(sArray[2]));
				} else if (sArray.Length == 4) {
					return Color.FromArgb(int.Parse(sArray[0]), int.Parse(sArray[1]), int.Parse(sArray[2]), int.Parse(sArray[3]));
				}
			} catch (Exception) {
			}
			return Color.FromName(colorString);
		}

		public static string GetStringFromColor(Color color) {
			// Inverse of GetColorFromString: alpha is written first, and only when it is not 255,
			// so opaque red gives "255,0,0". A colour's name is not kept.
			if (color.A != 255) {
				string s = color.A.ToString() + ","
					+ color.R.ToString() + ","
					+ color.G.ToString() + ","
					+ color.B.ToString();
				return s;
			} else {
				string s = color.R.ToString() + ","
					+ color.G.ToString() + ","
					+ color.B.ToString();
				return s;
			}
		}

		/// <summary>
		/// Channel averages truncate: R values 255 and 0 give 127.
		/// </summary>
		public static Color GetMixedColor(Color color1, Color color2) {
			return Color.FromArgb(
				(color1.A + color2.A) / 2,
				(color1.R + color2.R) / 2,
				(color1.G + color2.G) / 2,
				(color1.B + color2.B) / 2);
		}

		/// <summary>
		/// Parses "family;size[pt];attributes", for example "Arial;9,75pt;style=bold,italic". A
		/// comma decimal becomes a dot and the size is read in the invariant culture, so both 9,75
		/// and 9.75 give 9.75 points. Returns null when there is no size part; a non-numeric size
		/// throws.
		/// </summary>
		public static Font GetFontFromString(string fontString) {
			Font newFont = null;
			string[] sFontParts = de.dordato.util.Parsing.getStringsFromTokenString(fontString, ';');
			if (sFontParts.Length > 1) {
				string sFontSize = sFontParts[1].Trim();
				if (sFontSize.EndsWith("pt")) {
					sFontSize = sFontSize.Substring(0, sFontSize.Length - 2);
				}
				sFontSize = sFontSize.Replace(',', '.');
				float fPointSize = float.Parse(sFontSize, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);
				if (sFontParts.Length > 2) {
					de.dordato.util.NameValueList vAttributes = new de.dordato.util.NameValueList(sFontParts[2].ToLower());
					string sStyle = vAttributes["style"];
					if (sStyle != null) {
						FontStyle fs = FontStyle.Regular;
						// Style words are matched as substrings of the lower-cased attributes, so
						// their order and case do not matter.
						if (sStyle.IndexOf("bold") >= 0) {
							fs |= FontStyle.Bold;
						}
						if (sStyle.IndexOf("italic") >= 0) {
							fs |= FontStyle.Italic;
						}
						if (sStyle.IndexOf("underline") >= 0) {
							fs |= FontStyle.Underline;
						}
						if (sStyle.IndexOf("strikeout") >= 0) {
							fs |= FontStyle.Strikeout;
						}
						newFont = new Font(sFontParts[0], fPointSize, fs);
					}
				}
				if (newFont == null) {
					newFont = new Font(sFontParts[0], fPointSize);
				}
			}
			return newFont;
		}

		/// <summary>
		/// Produces the format GetFontFromString reads: bold italic 9.75 pt Arial gives
		/// "Arial;9.75pt;style=bold,italic", and with no style the text ends in "pt;".
		/// </summary>
		public static string GetStringFromFont(Font font) {
			string sResult = font.FontFamily.Name + ";" + font.SizeInPoints.ToString(System.Globalization.NumberFormatInfo.InvariantInfo) + "pt;";
			string sStyle = "";
			if (font.Bold) {
				sStyle += "bold,";
			}
			if (font.Italic) {
				sStyle += "italic,";
			}
			if (font.Underline) {
				sStyle += "underline,";
			}
			if (font.Strikeout) {
				sStyle += "strikeout,";
			}
			if (sStyle != "") {
				sResult += "style=" + sStyle;
			}
			// Only the comma after the last style word can end the text here, since the size part
			// always ends in a semicolon.
			if (sResult.EndsWith(",")) {
				sResult = sResult.Substring(0, sResult.Length - 1);
			}
			return sResult;
		}

		/// <summary>
		/// Descends from the form to the deepest visible child under the screen point, converting
		/// the point to each level's client coordinates. Each step runs on the control's own thread
		/// when that is required. Any exception stops the descent and returns the deepest control
		/// found so far; a null form gives null.
		/// </summary>
		public static Control GetControl(Form form, Point ptScreenPos) {
			Control c = form;

			if (c != null) {
				try {
					while (true) {
						Control cNext;
						if (c.InvokeRequired) {
							cNext = (Control)c.Invoke(new GetChildAtPoint_Method(GetChildAtPoint_SyncInternal), c, ptScreenPos);
						} else {
							cNext = c.GetChildAtPoint(c.PointToClient(ptScreenPos), System.Windows.Forms.GetChildAtPointSkip.Invisible);
						}
						if (cNext == null) {
							break;
						}
						c = cNext;
					}
				} catch {
				}
				return c;
			} else return null;
		}
		
		private delegate Control GetChildAtPoint_Method(Control c, Point ptScreenPos);

		private static Control GetChildAtPoint_SyncInternal(Control c, Point ptScreenPos) {
			return c.GetChildAtPoint(c.PointToClient(ptScreenPos), System.Windows.Forms.GetChildAtPointSkip.Invisible);
		}

		/// <summary>
		/// Climbs from the control under the point, itself included, to the first one with a
		/// ContextMenu; returns null when none has one.
		/// </summary>
		public static Control GetControlWithContextMenu(Form form, Point ptScreenPos) {
			Control c = GetControl(form, ptScreenPos);
			while (c != null && c.ContextMenu == null) {
				c = c.Parent;
			}
			return c;
		}

		/// <summary>
		/// Calls each handler in list order on the caller's thread. An exception from one handler
		/// propagates, wrapped by DynamicInvoke in a TargetInvocationException, and the remaining
		/// handlers are not called.
		/// </summary>
		public static void FireEvent(Delegate ev, object sender, EventArgs e) {
			if (ev != null) {
				Delegate[] dlgInvocationList = GetInvocationList(ev);
				foreach (Delegate dlg in dlgInvocationList) {
					dlg.DynamicInvoke(new object[] { sender, e });
				}
			}
		}

		/// <summary>
		/// Same as FireEvent, but a throwing handler does not stop the others and nothing
		/// propagates.
		/// </summary>
		public static void FireEventIgnoreExceptions(Delegate ev, object sender, EventArgs e) {
			if (ev != null) {
				Delegate[] dlgInvocationList = GetInvocationList(ev);
				foreach (Delegate dlg in dlgInvocationList) {
					try {
						dlg.DynamicInvoke(new object[] { sender, e });
					} catch {
					}
				}
			}
		}

		/// <summary>
		/// Each handler is treated on its own: its target, if that implements ISynchronizeInvoke,
		/// otherwise DefaultSynchronizeInvoke, decides the thread. When marshalling is needed,
		/// bBlocking picks Invoke, which waits, or BeginInvoke, which posts; otherwise the handler
		/// runs at once on the caller's thread. A null event does nothing.
		/// </summary>
		public static void FireEventSynchronized(Delegate ev, object sender, EventArgs e, bool bBlocking) {
			if (ev != null) {
				Delegate[] dlgInvocationList = GetInvocationList(ev);
				foreach (Delegate dlg in dlgInvocationList) {
					ISynchronizeInvoke iSynchronizeInvoke = dlg.Target as ISynchronizeInvoke;
					if (iSynchronizeInvoke == null) {
						iSynchronizeInvoke = DefaultSynchronizeInvoke;
					}
					if (iSynchronizeInvoke != null) {
						if (iSynchronizeInvoke.InvokeRequired) {
							if (bBlocking) {
								iSynchronizeInvoke.Invoke(dlg, new object[] { sender, e });
							} else {
								iSynchronizeInvoke.BeginInvoke(dlg, new object[] { sender, e });
							}
						} else {
							dlg.DynamicInvoke(new object[] { sender, e });
						}
					} else {
						dlg.DynamicInvoke(new object[] { sender, e });
					}
				}
			}
		}

		/// <summary>
		/// Also raises the high-water mark: lists of 3, then 5, then 2 handlers leave it at 5.
		/// </summary>
		private static Delegate[] GetInvocationList(Delegate ev) {
			Delegate[] dlgInvocationList = ev.GetInvocationList();
			if (dlgInvocationList.Length > _FireEventMaxLengthInvocationList) {
				_FireEventMaxLengthInvocationList = dlgInvocationList.Length;
            }
			return dlgInvocationList;
		}

		public static int FireEventMaxLengthInvocationList {
			get {
				return _FireEventMaxLengthInvocationList;
			}
		}

		/// <summary>
		/// Extension form that never blocks, so callers do not wait for handlers that must run on
		/// another thread.
		/// </summary>
		public static void FireEventSynchronized(this Delegate ev, object sender, EventArgs e) {
			FireEventSynchronized(ev, sender, e, false);
		}

		public static void FireEventSynchronizedIgnoreExceptions(Delegate ev, object sender, EventArgs e, bool bBlocking) {
			if (ev != null) {
				Delegate[] dlgInvocationList = GetInvocationList(ev);
				foreach (Delegate dlg in dlgInvocationList) {
					try {
						ISynchronizeInvoke iSynchronizeInvoke = dlg.Target as ISynchronizeInvoke;
						if (iSynchronizeInvoke == null) {
							iSynchronizeInvoke = DefaultSynchronizeInvoke;
						}
						if (iSynchronizeInvoke != null) {
							if (iSynchronizeInvoke.InvokeRequired) {
								// Invoke and BeginInvoke need a window handle, so a Control target
								// without one gets CreateControl called first.
								Control c = iSynchronizeInvoke as Control;
								if (c != null && !c.IsHandleCreated) {
									c.CreateControl();
								}
								if (bBlocking) {
									iSynchronizeInvoke.Invoke(dlg, new object[] { sender, e });
								} else {
									iSynchronizeInvoke.BeginInvoke(dlg, new object[] { sender, e });
								}
							} else {
								dlg.DynamicInvoke(new object[] { sender, e });
							}
						} else {
							dlg.DynamicInvoke(new object[] { sender, e });
						}
					} catch {
					}
				}
			}
		}

		/// <summary>
		/// Non-blocking form of the overload above.
		/// </summary>
		public static void FireEventSynchronizedIgnoreExceptions(Delegate ev, object sender, EventArgs e) {
			FireEventSynchronizedIgnoreExceptions(ev, sender, e, false);
		}

		public static ISynchronizeInvoke DefaultSynchronizeInvoke {
			get {
				return _DefaultSynchronizeInvoke;
			}
			set {
				_DefaultSynchronizeInvoke = value;
			}
		}

		/// <summary>
		/// Disposes on the control's own thread when called from another one; any exception,
		/// including one from the marshalled call, is swallowed.
		/// </summary>
		public static void DisposeControlSafely(Control c) {
			try {
				if (c.InvokeRequired) {
					c.Invoke(new DisposeDelegate(DisposeControl), c);
	            } else {
					c.Dispose();
				}
			} catch {
			}
		}

		private delegate void DisposeDelegate(Control c);

		private static void DisposeControl(Control c) {
			try {
				c.Dispose();
			} catch {
			}
		}

		/// <summary>
		/// Runs Application.DoEvents at most once at a time. TryEnter makes other threads skip
		/// instead of wait, and because Monitor is re-entrant, it is the _DoEventsRunning flag that
		/// stops a nested call on the same thread, such as one from a handler that DoEvents itself
		/// dispatched.
		/// </summary>
		public static void DoEvents() {
			if (DoEventsEnabled) {
				if (Monitor.TryEnter(DoEventsLock)) {
					try {
						if (!_DoEventsRunning) {
							_DoEventsRunning = true;
							try {
								Application.DoEvents();
							} finally {
								_DoEventsRunning = false;
							}
						}
					} catch {
					} finally {
						Monitor.Exit(DoEventsLock);
					}
				}
			}
		}

		/// <summary>
		/// Resolves sPath to a full path, with relative paths taken against the current directory,
		/// and upper-cases everything before the first volume separator, so on Windows
		/// "c:\a\..\b.txt" becomes "C:\b.txt". Paths without a separator, or starting with one,
		/// stay as resolved.
		/// </summary>
		public static string GetNormalizedPath(string sPath) {
			FileInfo fiNew = new FileInfo(sPath);
			string sNewPath = fiNew.FullName;
			int nColonPos = sNewPath.IndexOf(Path.VolumeSeparatorChar);
			if (nColonPos > 0) {
				StringBuilder sbNewPath = new StringBuilder(sNewPath);
				for (int i = 0; i < nColonPos; i++) {
					sbNewPath[i] = Char.ToUpperInvariant(sbNewPath[i]);
				}
				sNewPath = sbNewPath.ToString();
			}
			return sNewPath;
        }

        public static string GetTextFromListView(ListView listView, string sColumnSeparator) {
            return GetTextFromListView(listView, sColumnSeparator, false);
        }

        /// <summary>
        /// Renders the header row and one row per item. Each cell is padded with spaces to its
        /// column width and followed by sColumnSeparator, except the last cell, which is neither
        /// padded nor followed. Every item needs at least as many subitems as there are columns. An
        /// empty list returns "" without even the header.
        /// </summary>
        public static string GetTextFromListView(ListView listView, string sColumnSeparator, bool bSmallerColumns) {
            if (listView.Items.Count < 1) {
                return "";
            } else {
				StringBuilder sb = new StringBuilder();

                List<string[]> listResults = new List<string[]>();

                string[] textLine = new string[listView.Columns.Count];
                for (int i = 0; i < textLine.Length; i++) {
                    textLine[i] = listView.Columns[i].Text;
                }
                // textLine is reused for every row, so each row is stored as a clone.
                listResults.Add((string[])textLine.Clone());

				foreach (ListViewItem item in listView.Items) {
                    for (int i = 0; i < textLine.Length; i++) {
                        textLine[i] = item.SubItems[i].Text;
                    }
                    listResults.Add((string[])textLine.Clone());
                }

                int[] iColumnWidths = new int[textLine.Length];

                if (bSmallerColumns) {
                    List<int>[] columnWidths = new List<int>[textLine.Length];
                    // With bSmallerColumns, the longest 1% of cells in each column are ignored.
                    // With 250 rows, header included, 2 lengths are skipped and the width is the
                    // third-longest, so longer cells overrun it and shift the later columns. Under
                    // 100 rows nothing is skipped and the width is the maximum.
                    int maximumAllowedExceeds = listResults.Count / 100;
                    for (int i = 0; i < iColumnWidths.Length; i++) {
                        columnWidths[i] = new List<int>();
                        foreach (string[] array in listResults) {
                            columnWidths[i].Add(array[i].Length);
                        }
                        columnWidths[i].Sort();
                        iColumnWidths[i] = columnWidths[i][columnWidths[i].Count - 1 - maximumAllowedExceeds];
                    }
                } else {
                    foreach (string[] array in listResults) {
                        for (int i = 0; i < array.Length; i++) {
                            iColumnWidths[i] = Math.Max(iColumnWidths[i], array[i].Length);
                        }
                    }
                }
                
                foreach (string[] array in listResults) {
                    for (int i = 0; i < array.Length; i++) {
                        sb.Append(array[i]);
                        if (i < array.Length - 1) {
                            for (int j = array[i].Length; j < iColumnWidths[i]; j++) {
                                sb.Append(" ");
                            }
                            sb.Append(sColumnSeparator);
                        }
                    }
                    sb.Append(Environment.NewLine);
                }
				
				return sb.ToString();
            }           
        }
    }
}
