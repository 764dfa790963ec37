using System;
using System.ComponentModel;

namespace PrileBex.Controls
{
    /// <summary>
    /// A RegExTextBox for licence keys: the text is shown in groups of GroupSize characters
    /// joined by '-', and KeyText gives the key without the separators.
    /// </summary>
    internal class LicenseKeyTextBox : RegExTextBox
    {
        private const char Separator = '-';
        private int _groupSize = 4;

        [Category("Behavior")]
        [Description("Number of characters in each group.")]
        [DefaultValue(4)]
        public int GroupSize
        {
            get { return _groupSize; }
            set
            {
                _groupSize = value;
                OnTextChanged(EventArgs.Empty);
            }
        }

        [Browsable(false)]
        public string KeyText
        {
            get { return Text.Replace(Separator.ToString(), ""); }
        }

        /// <summary>
        /// Regroups the text; setting the grouped text raises TextChanged once, with the new text.
        /// </summary>
        protected override void OnTextChanged(EventArgs e)
        {
            string key = KeyText;
            string grouped = key;
            if (_groupSize > 0)
                for (int i = (key.Length - 1) / _groupSize * _groupSize; i > 0; i -= _groupSize)
                    grouped = grouped.Insert(i, Separator.ToString());

            if (grouped != Text)
            {
                Text = grouped;
                SelectionStart = Text.Length;
                return;
            }
            base.OnTextChanged(e);
        }
    }
}
