using System;
using System.Drawing;
using System.Windows.Forms;
using PrileBex.Controls;

namespace LibraryExample
{
    /// <summary>
    /// A host for the PrileBex controls and the ErrorReporter: one form holding each control, a
    /// button that throws and one that saves a report by hand.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            Application.ThreadException += ErrorReporter.Handler.HandleError;
            Application.EnableVisualStyles();

            var form = new Form { Text = "PrileBex example", ClientSize = new Size(560, 360) };
            var rangeBar = new RangeBar { Location = new Point(10, 10), ShowNumbers = true, ScaleOrientation = RangeBar.TopBottomOrientation.Both };
            var verticalLabel = new VerticalLabel { Location = new Point(370, 10), AutoSize = true, Text = "Vertical label" };
            var tabs = new VerticalTabControl { Location = new Point(400, 10), Size = new Size(150, 120) };
            tabs.TabPages.Add("First tab");
            tabs.TabPages.Add("Second");
            var pathLabel = new PathLabel { Location = new Point(10, 90), Size = new Size(340, 20), Prefix = "Path: ", Text = @"C:\Program Files\Example\very\long\folder\name\file.txt" };
            var regExTextBox = new RegExTextBox { Location = new Point(10, 120), Width = 200, Name = "regExTextBox" };
            var licenseKeyTextBox = new LicenseKeyTextBox { Location = new Point(10, 150), Width = 200, GroupSize = 4, MaxLength = 16 };
            var throwButton = new Button { Location = new Point(10, 190), Width = 150, Text = "Throw" };
            throwButton.Click += (sender, e) => { throw new InvalidOperationException("Thrown by the example."); };
            var saveButton = new Button { Location = new Point(170, 190), Width = 150, Text = "Save report" };
            saveButton.Click += (sender, e) => ErrorReporter.Handler.SaveLogExternal();
            var statusStrip = new StatusStrip();
            statusStrip.Items.Add(new ExpandableToolStripLabel { Text = "Left" });
            statusStrip.Items.Add(new ExpandableToolStripLabel { Text = "Right" });
            rangeBar.RangeChanged += (sender, e) => statusStrip.Items[0].Text = "Mark " + e.Index + ": " + rangeBar.GetRangeMinimumValue(Math.Max(e.Index, 0)) + ".." + rangeBar.GetRangeMaximumValue(Math.Max(e.Index, 0));
            licenseKeyTextBox.TextChanged += (sender, e) => statusStrip.Items[1].Text = "Key: " + licenseKeyTextBox.KeyText;

            form.Controls.AddRange(new Control[] { rangeBar, verticalLabel, tabs, pathLabel, regExTextBox, licenseKeyTextBox, throwButton, saveButton, statusStrip });
            Application.Run(form);
        }
    }
}
