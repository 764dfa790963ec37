/*
 * Exercises the PrileBex controls by hosting each one on a 600 by 400 form on an STA thread
 * through OnForm. Each test then drives the control through protected handlers that small
 * subclasses expose, or through public members. It checks either the values the control reports or
 * the pixels it draws. Draw renders a control into a bitmap and Ink counts its dark pixels in a
 * rectangle, so drawing tests ask only whether a region has ink at all. Pixel maps a range value
 * to a coordinate on the default bar, which lets the drag test aim at the ends of a mark.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using PrileBex.Controls;
using Xunit;

namespace JalreVia.Tests
{
    /// <summary>
    /// Jobs 9 to 15: the PrileBex controls, shown on a form as the example holds them.
    /// </summary>
    public class ControlTests
    {
        /// <summary>
        /// Subclasses RangeBar only to reach its protected mouse and key handlers, so tests can
        /// feed input without real window messages.
        /// </summary>
        private class Bar : RangeBar
        {
            /// <summary>
            /// Sends a left-button press at from, one move to to, and a release at to, in that
            /// order, so the bar sees a single gesture. Only the press point decides which end of
            /// which mark is grabbed.
            /// </summary>
            public void Drag(Point from, Point to)
            {
                OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, from.X, from.Y, 0));
                OnMouseMove(new MouseEventArgs(MouseButtons.Left, 0, to.X, to.Y, 0));
                OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, to.X, to.Y, 0));
            }

            /// <summary>
            /// Feeds one character through OnKeyPress, such as '+' or '-', to step the end that was
            /// last moved.
            /// </summary>
            public void Key(char key)
            {
                OnKeyPress(new KeyPressEventArgs(key));
            }
        }

        /// <summary>
        /// Exposes RegExTextBox's OnKeyPress and reports what the handler left in the event.
        /// </summary>
        private class KeyBox : RegExTextBox
        {
            public char Press(char key)
            {
                // Returns e.KeyChar after the handler has run, not a bool, so a test can tell a
                // passed key from one the handler changed; the tests read '\0' as a dropped key.
                var e = new KeyPressEventArgs(key);
                OnKeyPress(e);
                return e.KeyChar;
            }
        }

        /// <summary>
        /// Creates, shows and disposes the form inside Ui.Run, so the window handle, the control
        /// and the test body share one STA thread, and a failed assert is rethrown by Ui.Run. The
        /// control is added before Show, then 100 ms of pumping and a Refresh let the first layout
        /// and paint finish before test runs. Disposing the form also disposes the control.
        /// </summary>
        private static void OnForm(Control control, Action test)
        {
            Ui.Run(() =>
            {
                using (var form = new Form { ClientSize = new Size(600, 400) })
                {
                    form.Controls.Add(control);
                    form.Show();
                    Ui.Pump(100);
                    control.Refresh();
                    test();
                }
            });
        }

        /// <summary>
        /// Sizes the bitmap to the control's current size, so it picks up any resize made before
        /// the call.
        /// </summary>
        private static Bitmap Draw(Control control)
        {
            var bitmap = new Bitmap(control.Width, control.Height);
            control.DrawToBitmap(bitmap, new Rectangle(Point.Empty, control.Size));
            return bitmap;
        }

        /// <summary>
        /// Counts pixels with brightness below 0.5 inside area; area must lie within the bitmap or
        /// GetPixel throws. A 4 by 6 tick area gives at most 24.
        /// </summary>
        private static int Ink(Bitmap bitmap, Rectangle area)
        {
            int ink = 0;
            for (int x = area.Left; x < area.Right; x++)
                for (int y = area.Top; y < area.Bottom; y++)
                    if (bitmap.GetPixel(x, y).GetBrightness() < 0.5) ink++;
            return ink;
        }

        // Value v lies at pixel 16 + 312 * v / 10 of the default 344-pixel bar over 0..10.
        private static int Pixel(double value)
        {
            // Math.Round rounds half to even. Examples: value 5 gives 16 + 156 = 172, and value 8
            // gives 16 + round(249.6) = 266.
            return 16 + (int)Math.Round(31.2 * value);
        }

        [Fact]
        public void DraggingAndKeysMoveTheActiveEndByItsInterval()
        {
            var bar = new Bar();
            var events = new List<string>();
            bar.RangeChanging += (sender, e) => events.Add("changing");
            bar.RangeChanged += (sender, e) => events.Add("changed " + e.Index);
            OnForm(bar, () =>
            {
                // Both marks start at 3..5; the later mark wins the hit, and the right end of a
                // horizontal mark is the triangle right of its value, from y 20 to 36.
                bar.Drag(new Point(Pixel(5) + 3, 30), new Point(Pixel(8), 30));
                // Only the maximum of mark 1 moved, from 5 to 8, and the events show one
                // RangeChanging followed by one RangeChanged carrying index 1.
                Assert.Equal(8, bar.GetRangeMaximumValue(1));
                Assert.Equal(new[] { "changing", "changed 1" }, events);

                // After the drag, the maximum of mark 1 is the active end, so '+' raises it by one
                // step, from 8 to 9.
                bar.Key('+');
                Assert.Equal(9, bar.GetRangeMaximumValue(1));
                // Two more steps would reach 11, but the value stops at the Maximum of 10.
                bar.Key('+');
                bar.Key('+');
                Assert.Equal(10, bar.GetRangeMaximumValue(1));
                // The interval is set for mark 1 only; '-' then moves the maximum from 10 to 7.5.
                bar.SetInterval(1, 2.5);
                bar.Key('-');
                Assert.Equal(7.5, bar.GetRangeMaximumValue(1));

                // The bar turns vertical at 64 by 344, so Pixel now gives y coordinates along the
                // same scale.
                bar.Orientation = RangeBar.RangeBarOrientation.Vertical;
                bar.Size = new Size(64, 344);
                bar.Refresh();
                // Presses 3 pixels above value 3, the minimum of mark 1, and drags to value 1; the
                // assert shows that this grabs the minimum end.
                bar.Drag(new Point(30, Pixel(3) - 3), new Point(30, Pixel(1)));
                Assert.Equal(1, bar.GetRangeMinimumValue(1));
            });
        }

        [Fact]
        public void ValuesClampAndTheOuterMarksArePushedAside()
        {
            // The constructor argument gives three marks, indices 0 to 2, and no form is needed
            // for value checks.
            var bar = new RangeBar(3);
            bar.SelectRangeValue(1, 4, 6);
            // 20 is clamped to 10, and mark 2, the outer mark above, is pushed up to 10 as well.
            bar.SetRangeMaximumValue(1, 20);
            Assert.Equal(10, bar.GetRangeMaximumValue(1));
            Assert.Equal(10, bar.GetRangeMaximumValue(2));

            // -5 is clamped to 0, and mark 0 below is pushed down to 0.
            bar.SetRangeMinimumValue(1, -5);
            Assert.Equal(0, bar.GetRangeMinimumValue(1));
            Assert.Equal(0, bar.GetRangeMinimumValue(0));

            // With an external gap of 2, setting mark 2's maximum to 5 leaves mark 0's maximum at
            // 3, which is 2 below it.
            bar.MinRangeLimitExternal = 2;
            bar.SetRangeMaximumValue(2, 5);
            Assert.Equal(3, bar.GetRangeMaximumValue(0));

            // With an internal gap of 2, a minimum of 9 cannot stand because the maximum is
            // already at the limit of 10; the mark ends as 8..10.
            bar.MinRangeLimitInternal = 2;
            bar.SetRangeMinimumValue(2, 9);
            Assert.Equal(10, bar.GetRangeMaximumValue(2));
            Assert.Equal(8, bar.GetRangeMinimumValue(2));

            // Limits wholly above the old Maximum take the marks along.
            var moved = new RangeBar();
            // The default bar has two marks at 3..5; after the limits move to 20..30 they read
            // 20..20 and 21..21.
            moved.SetRangeLimit(20, 30);
            Assert.Equal(30, moved.Maximum);
            Assert.Equal(new[] { 20.0, 20, 21, 21 }, new[] { moved.GetRangeMinimumValue(0), moved.GetRangeMaximumValue(0),
                                                        moved.GetRangeMinimumValue(1), moved.GetRangeMaximumValue(1) });
        }

        [Fact]
        public void TheScaleIsDrawnOnTheChosenSidesWithNumbersOnRequest()
        {
            var bar = new RangeBar();
            OnForm(bar, () =>
            {
                // The bar spans y 28 to 36; ticks lie 2 below it or 4 above it, 6 high.
                var below = new Rectangle(14, 38, 4, 6);
                var above = new Rectangle(14, 18, 4, 6);
                // A 20-pixel box centred on Pixel(3) = 110, below the lower ticks, where a number
                // would be drawn.
                var numbers = new Rectangle(Pixel(3) - 10, 46, 20, 14);
                var drawn = new Dictionary<RangeBar.TopBottomOrientation, Bitmap>();
                // Each side is set and drawn in turn on the same bar, so every bitmap shows only
                // that side's scale.
                foreach (RangeBar.TopBottomOrientation side in Enum.GetValues(typeof(RangeBar.TopBottomOrientation)))
                {
                    bar.ScaleOrientation = side;
                    drawn[side] = Draw(bar);
                }
                Assert.True(Ink(drawn[RangeBar.TopBottomOrientation.Bottom], below) > 0);
                Assert.Equal(0, Ink(drawn[RangeBar.TopBottomOrientation.Bottom], above));
                Assert.Equal(0, Ink(drawn[RangeBar.TopBottomOrientation.Top], below));
                Assert.True(Ink(drawn[RangeBar.TopBottomOrientation.Top], above) > 0);
                Assert.True(Ink(drawn[RangeBar.TopBottomOrientation.Both], below) > 0 && Ink(drawn[RangeBar.TopBottomOrientation.Both], above) > 0);

                // Numbers are off by default, so the box stays blank until ShowNumbers is set.
                Assert.Equal(0, Ink(drawn[RangeBar.TopBottomOrientation.Both], numbers));
                bar.ShowNumbers = true;
                Assert.True(Ink(Draw(bar), numbers) > 0);
            });
        }

        [Fact]
        public void VerticalLabelDrawsUpOrDownAndFitsTheRotatedText()
        {
            var label = new VerticalLabel { Text = "Vertical text", Size = new Size(30, 300) };
            OnForm(label, () =>
            {
                Bitmap up = Draw(label);
                // The default direction runs bottom-up, so the text starts at the bottom and the
                // top 100 pixels stay blank.
                Assert.True(Ink(up, new Rectangle(0, 200, 30, 100)) > 0);
                Assert.Equal(0, Ink(up, new Rectangle(0, 0, 30, 100)));
                // TopDown mirrors this: ink at the top, none in the bottom 100 pixels.
                label.TextDrawDirection = DrawDirection.TopDown;
                Bitmap down = Draw(label);
                Assert.Equal(0, Ink(down, new Rectangle(0, 200, 30, 100)));
                Assert.True(Ink(down, new Rectangle(0, 0, 30, 100)) > 0);

                // AutoSize shrinks the label to the rotated text: about one line wide and 40 to
                // 200 pixels tall.
                label.AutoSize = true;
                Assert.InRange(label.Width, 8, 30);
                Assert.InRange(label.Height, 40, 200);
            });
        }

        [Fact]
        public void VerticalTabsSitLeftSizedToTheWidestText()
        {
            var tabs = new VerticalTabControl { Size = new Size(300, 200) };
            // One page is added before the form is shown and one after, so the tab size must
            // follow pages added at run time.
            tabs.TabPages.Add("A");
            OnForm(tabs, () =>
            {
                tabs.TabPages.Add("A much longer tab text");
                tabs.PerformLayout();
                using (Graphics graphics = tabs.CreateGraphics())
                    Assert.Equal((int)graphics.MeasureString("A much longer tab text", tabs.Font).Width + 3, tabs.ItemSize.Height);
                // ItemSize.Width is the font's line height plus 6.
                Assert.Equal(tabs.Font.Height + 6, tabs.ItemSize.Width);
                Assert.Equal(TabAlignment.Left, tabs.Alignment);
                // The second tab lies below the first.
                Assert.True(tabs.GetTabRect(1).Top > tabs.GetTabRect(0).Top);
            });
        }

        [Fact]
        public void PathLabelShowsThePrefixThenThePathWithItsMiddleElided()
        {
            var label = new PathLabel { Prefix = "Path: ", Size = new Size(200, 20), Text = @"C:\first\second\third\fourth\fifth\sixth\file.txt" };
            OnForm(label, () =>
            {
                Assert.False(label.AutoSize);
                Bitmap drawn = Draw(label);
                // The prefix is drawn from the left edge.
                Assert.True(Ink(drawn, new Rectangle(0, 0, 20, 20)) > 0);
                // "file.txt" stays at the end, so the text reaches the right edge.
                Assert.True(Ink(drawn, new Rectangle(170, 0, 30, 20)) > 0);
                // A short path ends before x 170, so the right strip stays blank.
                label.Text = "C:\\short";
                Assert.Equal(0, Ink(Draw(label), new Rectangle(170, 0, 30, 20)));
            });
        }

        [Fact]
        public void ExpandableLabelsShareTheWidthTheStripLeaves()
        {
            // Dock is None with a width of 500, so the strip keeps a known width on the form.
            var strip = new StatusStrip { Dock = DockStyle.None, Width = 500 };
            var fixedLabel = new ToolStripStatusLabel("Fixed");
            var first = new ExpandableToolStripLabel { Text = "First" };
            var second = new ExpandableToolStripLabel { Text = "Second" };
            strip.Items.AddRange(new ToolStripItem[] { first, fixedLabel, second });
            OnForm(strip, () =>
            {
                strip.PerformLayout();
                // Both expandable labels get the same width, and with the fixed label and all
                // margins they fill the display width to within 2 pixels.
                Assert.Equal(first.Width, second.Width);
                int used = strip.Items.Cast<ToolStripItem>().Sum(item => item.Width + item.Margin.Horizontal);
                Assert.InRange(strip.DisplayRectangle.Width - used, 0, 2);
            });
        }

        [Fact]
        public void RegExTextBoxDropsAndRefusesCharactersOutsideItsSet()
        {
            var box = new KeyBox { Name = "box" };
            OnForm(box, () =>
            {
                // A letter and backspace pass under the default set, while '!' comes back as '\0'.
                Assert.Equal('a', box.Press('a'));
                Assert.Equal('\b', box.Press('\b'));
                Assert.Equal('\0', box.Press('!'));

                // Assigning text with a refused character brings up a message box titled with the
                // control's Name; after OK, the text is still "abc".
                box.Text = "abc";
                string message = null;
                using (Ui.Answer(form =>
                {
                    message = form.Text;
                    Ui.Button(form, "OK").PerformClick();
                }))
                    box.Text = "ab!c";
                Assert.Equal("abc", box.Text);
                Assert.Equal("box", message);

                // The set is written in regex range syntax and read back as given; 'd' lies
                // outside a-c.
                box.ValidCharacters = "a-c";
                Assert.Equal("a-c", box.ValidCharacters);
                Assert.Equal('\0', box.Press('d'));

                // Control keys such as Ctrl+C pass, Tab moves on, and no set lets every key pass.
                Assert.Equal('\x03', box.Press('\x03'));
                var next = new TextBox();
                // A second box on the same parent gives Tab a control to move to.
                box.Parent.Controls.Add(next);
                box.Focus();
                box.Press('\t');
                Assert.Same(next, box.FindForm().ActiveControl);
                // With no set, '!' passes unchanged.
                box.ValidCharacters = null;
                Assert.Equal('!', box.Press('!'));
            });
        }

        [Fact]
        public void LicenseKeyTextBoxGroupsTheKey()
        {
            var box = new LicenseKeyTextBox { GroupSize = 4, MaxLength = 16 };
            var seen = new List<string>();
            box.TextChanged += (sender, e) => seen.Add(box.Text);
            OnForm(box, () =>
            {
                // Nine characters in groups of 4 read "abcd-efgh-i", KeyText drops the dashes, and
                // TextChanged fires once, with the grouped text only.
                box.Text = "abcdefghi";
                Assert.Equal("abcd-efgh-i", box.Text);
                Assert.Equal("abcdefghi", box.KeyText);
                Assert.Equal(new[] { "abcd-efgh-i" }, seen);
                // Text that is already grouped stays as it is.
                box.Text = "abcd-e";
                Assert.Equal("abcd-e", box.Text);
                // Changing GroupSize regroups the present key at once: groups of 2 give "ab-cd-e".
                box.GroupSize = 2;
                Assert.Equal("ab-cd-e", box.Text);
            });
        }
    }
}
