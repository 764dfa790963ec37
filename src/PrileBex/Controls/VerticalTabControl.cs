using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace PrileBex.Controls
{
    /// <summary>
    /// This class derives from the TabControl class in the .NET frameworks <see cref="System.Windows.Forms.TabControl" />
    /// extending it to include vertical tabs for the tabs, without the need to draw anything. It also relocates the 
    /// initial render from the constructor to an Overridden OnLayout function avoiding the problem with the vertical
    /// layout with this class added.
    /// </summary>
    internal class VerticalTabControl : TabControl
    {
        /// <summary>
        /// Constructor sets the TabAlignment to Left and the Size mode to Fixed
        /// using OwerDraiwnFixed to suppresses the menu rendering leaving this function
        /// to be performed in OnLayout before the controls layout is complete.
        /// </summary>
        public VerticalTabControl()
        {
            // Left alignment, owner drawing and fixed size work together: OnDrawItem draws the
            // text, and ItemSize from UpdateSize fixes every tab.
            base.Alignment = TabAlignment.Left;
            base.DrawMode = TabDrawMode.OwnerDrawFixed;
            base.SizeMode = TabSizeMode.Fixed;
        }

        /// <summary>
        /// Hide ItemSize from the designer because it is calculated based on the Font specified
        /// for the text of the tabs - there is a fixed function for it 
        /// <see cref="UpdateSize"/>.
        /// </summary>
        [Browsable(false)] // eliminate form showing up in designer
        [EditorBrowsable(EditorBrowsableState.Never)] // force it not to be visible in intellisense (for anyone using)
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)] // don't serialize it at all into the code
        public new Size ItemSize => base.ItemSize;

        /// <summary>
        /// Hide Alignment from the designer - it is enforced here as left, so it cannot be changed!.
        /// </summary>
        [Browsable(false)] // eliminate form showing up in designer
        [EditorBrowsable(EditorBrowsableState.Never)] // force it not to be visible in intellisense (for anyone using)
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)] // don't serialize it at all into the code
        public new TabAlignment Alignment => base.Alignment;

        /// <summary>
        /// Hide DrawMode from designer - it is enforced here as vertical so it cannot be changed!.
        /// </summary>
        [Browsable(false)] // eliminate form showing up in designer
        [EditorBrowsable(EditorBrowsableState.Never)] // force it not to be visible in intellisense
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)] // don't serialize it at all into the code
        public new TabDrawMode DrawMode => base.DrawMode;

        /// <summary>
        /// Hide Multiline from designer - it is enforced here as false, so it cannot be changed!.
        /// </summary>
        [Browsable(false)] // eliminate form showing up in designer
        [EditorBrowsable(EditorBrowsableState.Never)] // force it not to be visible in intellisense (for anyone using)
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)] // don't serialize it at all into the code
        public new bool Multiline => base.Multiline;

        /// <summary>
        /// Hide SizeMode from designer - it is enforced here as fixed, so it cannot be changed!.
        /// </summary>
        [Browsable(false)] // eliminate form showing up in designer
        [EditorBrowsable(EditorBrowsableState.Never)] // force it not to be visible in intellisense (for anyone using)
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)] // don't serialize it at all into the code
        public new TabSizeMode SizeMode => base.SizeMode;

        /// <summary>
        /// <para>Resumes usual layout logic, optionally forcing an immediate layout of pending layout requests. Once the layout is resumed, enforce the
        /// text display as a vertical tab.</para>
        /// </summary>
        /// <param name="performLayout">
        ///  <para>true to execute pending layout requests; otherwise, false.</para>
        /// </param>
        public new void ResumeLayout(bool performLayout)
        {
            // Because this is new rather than override, it runs only when called on a reference
            // typed as VerticalTabControl.
            base.ResumeLayout(performLayout);
            UpdateSize();
        }
        /// <summary>
        /// Raises the <see cref="E:System.Windows.Forms.Control.FontChanged" /> event.
        /// </summary>
        /// <param name="e">An <see cref="T:System.EventArgs" /> that contains the event data.</param>
        protected override void OnFontChanged(EventArgs e)
        {
            base.OnFontChanged(e);
            // A new font changes both the text widths and the tab height, so the size is
            // recalculated.
            UpdateSize();
        }
        /// <summary>
        /// Raises the <see cref="E:System.Windows.Forms.Control.Layout" /> event.
        /// </summary>
        /// <param name="levent">The <see cref="T:System.Windows.Forms.LayoutEventArgs" />  that contains the event data.</param>
        protected override void OnLayout(LayoutEventArgs levent)
        {
            base.OnLayout(levent);
            // Runs after the base layout so tabs that were added or renamed are measured.
            UpdateSize();
        }
        /// <summary>
        /// Raises the <see cref="E:System.Windows.Forms.TabControl.DrawItem" /> event.
        /// </summary>
        /// <param name="e">An <see cref="T:System.Windows.Forms.DrawItemEventArgs" /> that contains the event data.</param>
        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            // Clears the tab area to BackColor first so the earlier text does not show through.
            using (var brush = new SolidBrush(BackColor))
                e.Graphics.FillRectangle(brush, e.Bounds);

            // The text starts at the left edge of the tab and is centred vertically.
            using (var sf = new StringFormat {Alignment = StringAlignment.Near, LineAlignment = StringAlignment.Center})
            {
                // The text is drawn in black whatever ForeColor is set to.
                e.Graphics.DrawString(TabPages[e.Index].Text, e.Font, Brushes.Black, e.Bounds, sf);
            }
        }
        /// <summary>
        /// Makes the vertical tab.
        /// </summary>
        /// <remarks>
        /// The tab size is fitted to the widest tab text in the font of the control.
        /// </remarks>
        private void UpdateSize()
        {
            // look at all the tabs and extablish which is the longest
            var maxwidth = 0;

            // use a copy of the System.Drawing library Graphics functions for the form now
            using (Graphics gfx = CreateGraphics())
            {
                // go through the TabPages collection on this control 
                foreach (TabPage page in TabPages)
                {
                    // measure the initial size of the text in the Font used for this control
                    // even if it is default font it has a font defined in the form.
                    var oneLineSizeF = gfx.MeasureString(page.Text, Font);
                    // Truncates to whole pixels; the +3 below gives a little slack.
                    var oneLineWidth = (int)oneLineSizeF.Width;
                    maxwidth = Math.Max(oneLineWidth, maxwidth);
                }
            }

            // set the inherited ItemSize of tab control from the largest width tab text found.
            base.ItemSize = new Size(Font.Height + 6, maxwidth + 3);
        }
    }
}
