using System.Drawing;
using System.Windows.Forms;

namespace PrileBex.Controls
{
    /// <summary>
    /// This class derives from the ToolStripLabel class in the .NET frameworks <see cref="ToolStripLabel" />.
    /// It is designed to display text in status strip and it has the ability to overwrite <see cref="GetPreferredSize"/>
    /// and reserve more space when in a status strip.
    /// </summary>
    /// <seealso cref="PrileBex.Controls.ExpandableToolStripLabel" />
    internal class ExpandableToolStripLabel : ToolStripLabel
    {
        /// <summary>
        /// Calculates the preferred size, sharing the width left over by the other items
        /// between all expandable labels of the owning strip.
        /// </summary>
        public override Size GetPreferredSize(Size constrainingSize)
        {
            //if label is the only item or if overflow
            if (IsOnOverflow || Owner.Orientation == Orientation.Vertical)
            {
                // Vertical strips and overflow menus get no share of the free space.
                return DefaultSize;
            }

            int width = Owner.DisplayRectangle.Width;
            if (Owner.OverflowButton.Visible)
            {
                // Keeps room for the overflow button so the labels do not cover it.
                width = width - Owner.OverflowButton.Width - Owner.OverflowButton.Margin.Horizontal;
            }

            //loop items to see how many other labels are there, let other items take up the space they should first
            int labelCount = 0;
            // This label is itself in Items, so it is counted too.
            foreach (ToolStripItem item in Owner.Items)
            {
                if (!item.IsOnOverflow)
                {
                    if (item is ExpandableToolStripLabel)
                    {
                        labelCount++;
                        // Expandable labels give up only their margins, because their widths are
                        // what is being shared out.
                        width -= item.Margin.Horizontal;
                    }
                    else
                    {
                        width = width - item.Width - item.Margin.Horizontal;
                    }
                }
            }

            //divide the remaining width between labels
            if (labelCount > 1)
            {
                // Integer division drops the remainder. For example, 301 px and 2 labels give 150
                // each.
                width = width / labelCount;
            }

            //make sure width is not less than default width
            if (width < DefaultSize.Width)
            {
                // Never below the default width, even when the strip is already full.
                width = DefaultSize.Width;
            }

            //get preferred size and then change width
            Size retSize = base.GetPreferredSize(constrainingSize);
            // Keeps the base height and replaces only the width.
            retSize.Width = width;
            return retSize;
        }
    }
}
