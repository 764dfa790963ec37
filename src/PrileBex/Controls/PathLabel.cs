using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace PrileBex.Controls
{
    /// <summary>
    /// This class derives from the Label class in the .NET frameworks <see cref="System.Windows.Forms.Label" />,
    /// specializing it to deal with the display of paths in the address bar. The label displays the text but
    /// also adds a description prefix to the text.
    /// </summary>
    internal class PathLabel : Label
    {
        private string _prefix;

        /// <summary>
        /// Explicitly make it unavailable to mess with the AutoSize.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override bool AutoSize
        {
            get // override property to make it unavailable
            {
                // Reports false whatever is assigned, so layout never widens the label for a long
                // path; the path is trimmed in OnPaint instead.
                return false;
            }
        }

        /// <summary>
        /// Gets or sets the string to be used as a prefix of description
        /// </summary>
        [Browsable(true)]
        [EditorBrowsable(EditorBrowsableState.Always)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public string Prefix
        {
            get { return _prefix; }
            set
            {
                _prefix = value;
                // Repaints so the new prefix and the shifted text position show at once.
                Invalidate();
            }
        }
        /// <summary>
        /// Displays the text in the display window along with the prefix for the description
        /// of the contents.
        /// </summary>
        /// <param name="e">context for painting</param>
        protected override void OnPaint(PaintEventArgs e)
        {
            Brush brush = new SolidBrush(ForeColor);

            // draw the prefix
            e.Graphics.DrawString(Prefix, Font, brush, 0, 0);
            StringFormat format = StringFormat.GenericTypographic;
            // Counts trailing spaces, so a prefix such as "Path: " pushes the text past its space.
            format.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces;
            SizeF size = e.Graphics.MeasureString(Prefix, Font, Width, format);
            format.Dispose();

            format = new StringFormat();
            // The middle of the path is replaced with an ellipsis so both ends stay visible.
            format.Trimming = StringTrimming.EllipsisPath;
            // The text fills whatever width the prefix leaves. For example, Width 200 with a 60 px
            // prefix gives a box at x 60 that is 140 wide.
            RectangleF rect = new RectangleF(size.Width, 0, Width - size.Width, Height);

            // draw the text
            e.Graphics.DrawString(Text, Font, brush, rect, format);
            format.Dispose();
            brush.Dispose();
        }
    }
}
