using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace PrileBex.Controls
{

    /// <summary>
    /// This class derives from the UserControl class in the .NET frameworks <see cref="System.Windows.Forms.UserControl" />,
    /// specializing it to deal the vertical display of text. The label displays the Text in a vertical orientation, optionally
    /// rotated up (from bottom) or down (from top).
    /// </summary>
    [ToolboxBitmap(typeof(VerticalLabel), "VerticalLabel.ico")]
    internal class VerticalLabel : UserControl
    {
        private readonly Container _components = new Container();
        /// <summary>
        /// New labels read from bottom to top until TextDrawDirection is set.
        /// </summary>
        private DrawDirection _drawDirection = DrawDirection.BottomUp;

        /// <summary>
        /// Delete the user control and all components associated with it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Disposes _components only when disposing is true.
            if (disposing && _components != null)
            {
                _components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Paint Event for the control. Erase the backgound with its set color, then rotate the graphics and
        /// write text to it in the foreground.
        /// </summary>
        /// <param name="pe">gets the PaintEventArgs to draw the text with</param>
        protected override void OnPaint(PaintEventArgs pe)
        {
            var backColor = BackColor;
            var pen = new Pen(backColor, 0);
            var brush = new SolidBrush(backColor);
            var brushFore = new SolidBrush(ForeColor);

            // Draw the region
            base.OnPaint(pe);
            pe.Graphics.DrawRectangle(pen, 0, 0, Width, Height);
            // Fills the whole client area with BackColor before the text is drawn.
            pe.Graphics.FillRectangle(brush, 0, 0, Width, Height);
            if (TextDrawDirection == DrawDirection.BottomUp)
            {
                // Moves the origin to the bottom-left corner and turns the x axis upward, so text
                // at (0,0) reads from the bottom edge up. For example, Height 100 puts the origin
                // at (0,100).
                pe.Graphics.TranslateTransform(0f, Height);
                pe.Graphics.RotateTransform(270);
                pe.Graphics.DrawString(Text, Font, brushFore, 0, 0);
            }
            else
            {
                // Moves the origin to the top-right corner and turns the x axis downward; the
                // glyphs then extend leftward, into the control.
                pe.Graphics.TranslateTransform(Width, 0f);
                pe.Graphics.RotateTransform(90);
                pe.Graphics.DrawString(
                    Text, Font, brushFore, 0, 0, StringFormat.GenericTypographic);
            }
            pen.Dispose();
            brush.Dispose();
            brushFore.Dispose();
        }
        /// <summary>
        /// Returns the size of a rectangular area into which this control is fitted.
        /// </summary>
        /// <param name="proposedSize">The proposedSize.</param>
        /// <returns>
        /// An ordered pair of type <see cref="T:System.Drawing.Size"/> representing the width and height of a rectangle.
        /// </returns>
        public override Size GetPreferredSize(Size proposedSize)
        {
            // Reading Handle creates the window if it does not exist yet.
            using (Graphics g = Graphics.FromHwnd(Handle))
            {
                SizeF textSize = g.MeasureString(Text, Font, new Point(0, 0), StringFormat.GenericTypographic);
                // Width and height are swapped because the text is drawn rotated. For example, a
                // string of 60×14 with no padding gives Size(14, 60).
                return new Size((int)textSize.Height + Padding.Right, (int)textSize.Width + Padding.Top);
            }
        }
        /// <summary>
        /// Gets or sets the text of the label, resizing the control when AutoSize is set
        /// and redrawing it.
        /// </summary>
        /// <value>The <c>Text</c> property displayed in component's background as a string.</value>
        [Category("VerticalLabel")]
        [Description("Text is displayed vertically in container.")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [EditorBrowsable(EditorBrowsableState.Always)]
        public override string Text
        {
            get { return base.Text; }
            set
            {
                base.Text = value;
                // Resizes before invalidating, so the repaint uses the new bounds.
                if (AutoSize) Size = GetPreferredSize(Size);
                Invalidate(); // ensure it is redrawn
            }
        }
        /// <summary>
        /// Property determines if the control resizes itself to fit its text.
        /// </summary>
        /// <value><c>true</c> if [automatic size]; otherwise, <c>false</c>.</value>
        [Browsable(true)]
        public override bool AutoSize
        {
            get { return base.AutoSize; }
            set
            {
                base.AutoSize = value;
                if (value)
                    Size = GetPreferredSize(Size);
            }
        }
        /// <summary>
        /// Event raised on resizing to adjust the preferred size to being displayed.
        /// </summary>
        /// <param name="e"><c>EventData</c> of size and context</param>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // While AutoSize is on, any size set from outside is replaced by the preferred size.
            if (AutoSize)
                Size = GetPreferredSize(Size);
        }
        /// <summary>
        /// Gets or sets the direction in which the text will be drawn within the rectangular
        /// area that surrounds the label
        /// </summary>
        /// <value>The text draw direction.</value>
        [Category("Properties")]
        [Description("Whether the text will be drawn from Bottom or from Top.")]
        public DrawDirection TextDrawDirection
        {
            get { return _drawDirection; }
            set
            {
                // Repaints so the new direction shows at once.
                _drawDirection = value;
                Invalidate(); // ensure it is redrawn
            }
        }
    }
}
