/*
 * Estimates how much of its space a text would fill in a WinForms control, list column or tree
 * view, as the measured text width over the available width. The font used is returned through the
 * out parameter. A value above 1 means the text does not fit. Items that are not created, are
 * being disposed or are of an unsupported type give 0 with a null font.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace de.dordato.tl.winforms
{
	public class TranslateHelpers
	{
	    /// <summary>
	    /// Calculate the number of text lines (e.g. by measuring the texts length and the 
	    /// control size )
	    /// </summary>
		public static float GetRelativeTextLength(string sText, object oTranslateItem, out System.Drawing.Font font)
		{
            font = null;
            if (oTranslateItem is Control)
            {
                Control c = (Control) oTranslateItem;
                if (!c.Disposing && c.Created)
                {
                    Graphics graphics = c.CreateGraphics();
                    font = c.Font;
                    SizeF size = graphics.MeasureString(sText, font);
                    graphics.Dispose();
                    Size clientSize = c.ClientSize;
                    // Sets the height to one text line, rounded up, so the line count used below
                    // becomes 1.
                    if (c is GroupBox)
                    {
                        // the width of the GroupBox is smaller than its text always, 
                        // so we use the special .Height property instead
                        clientSize.Height = (int) Math.Ceiling(size.Height);
                    }
                    else if (c is de.dordato.winforms.FlexBox)
                    {
                        clientSize.Height = (int) Math.Ceiling(size.Height);
                    }
                    else if (c is TabPage)
                    {
                        // the width of the TabPage strip is TabPage.Width/TabControl.TabPages.Count
                        TabPage tp = (TabPage) c;
                        // With one text line and the width split across the tabs, a 300-pixel
                        // control with 3 tabs allows 100 pixels per caption.
                        clientSize.Height = (int) Math.Ceiling(size.Height);
                        
                        TabControl tc = c.Parent as TabControl;
                        if (tc != null)
                        {
                            // calculate real with of tab caption
                            clientSize.Width /= tc.TabPages.Count;
                        }
                         
                    }
                    // The width is multiplied by the number of whole text lines that fit. For a
                    // 200x40 client area and 13-pixel-high text, 40/13 truncates to 3, giving 600.
                    // A 300-pixel-wide text then gives 0.5. If even one line does not fit, the
                    // product is 0 and the float division gives infinity.
                    int totalSize = clientSize.Width*(int) (clientSize.Height/size.Height);
                    float fRel = size.Width/totalSize;
                    return fRel;
                }
            }
             else if (oTranslateItem is MenuItem)
             {
                // Menu items are not measured and fall through to the final return of 0.
                MenuItem m =  (MenuItem) oTranslateItem;
             }
            else if (oTranslateItem is ColumnHeader)
            {
                ColumnHeader lv =  (ColumnHeader) oTranslateItem;
                if (lv.ListView != null && !lv.ListView.Disposing && lv.ListView.Created)
                {
                    Graphics graphics = lv.ListView.CreateGraphics();
                    font = lv.ListView.Font;
                    SizeF size = graphics.MeasureString(sText, font);
                    graphics.Dispose();
                    // The measure is against the column's own width, with no line count.
                    int itemSize = lv.Width;
                    float fRel = size.Width/itemSize;
                    return fRel;
                }
            }
            else if (oTranslateItem is TreeNode)
            {
                TreeNode lv =  (TreeNode) oTranslateItem;
                if (lv.TreeView != null && !lv.TreeView.Disposing && lv.TreeView.Created)
                {
                    Graphics graphics = lv.TreeView.CreateGraphics();
                    font = lv.TreeView.Font;
                    SizeF size = graphics.MeasureString(sText, font);
                    graphics.Dispose();
                    // The measure is against the width of the whole tree view, not counting the
                    // node's indent.
                    int itemSize = lv.TreeView.Width;
                    float fRel = size.Width/itemSize;
                    return fRel;
                }
            }
		    // Also reached by a control, column or node whose owner is not created or is being
		    // disposed. In those cases font stays null.
		    return 0f;
	    }
	}
}
