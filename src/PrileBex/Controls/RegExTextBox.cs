using System;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace PrileBex.Controls
{
    /// <summary>
    /// Restricts the character that may be typed into the TextBox control. It also
    /// rejects a character string forced into the Text property when it contains
    /// a character that is not allowed, showing a message instead.
    /// </summary>
    internal class RegExTextBox : TextBox
    {
        /// <summary>
        /// Disposed in Dispose when disposing is true; null is allowed and skipped.
        /// </summary>
        private IContainer components = null;   // should never use, but must be supplied by InitializeComponent.
        private string validChars;              // the allowable characters

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.KeyPress += new KeyPressEventHandler(this.RegExTextBox_KeyPress);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Constructor - set the allowable characters
        /// </summary>
        public RegExTextBox()
        {
            InitializeComponent();
            // Must keep the "[...\b]" shape, because the ValidCharacters getter strips the first
            // character and the last four.
            validChars = @"[A-Za-z\. \-0-9\b]";  // ie. allow alphanumeric plus hyphen, space, and period
        }

        /// <summary>
        /// Set other allowable characters beyond the defaults (A-Za-z \.\-0-9<br/>to increase the default list
        /// include literal charactes, such as '.' ('.') and 0-9 (<c>0-9</c>) or character listings using the
        /// hyphen (<c>f-j</c>) and to exclude a set of characters use the characters list in standard .Net regular
        /// expression (<c>^3-6</c>).
        /// </summary>
        [Category("Behavior")]
        [Description("Sets the list of valid input characters.")]
        [DefaultValue(@"A-Za-z \.\-0-9")]
        [DisplayName("Valid Characters")]
        public string ValidCharacters
        {
            get
            {
                if (String.IsNullOrEmpty(validChars))
                    return validChars;
                // Strips the leading "[" and the trailing "\b]" added by the setter. For example,
                // the default "[A-Za-z\. \-0-9\b]" reads back as "A-Za-z\. \-0-9".
                return validChars.Substring(1, validChars.Length - 4);
            }
            set
            {
                // An empty value skips the check in the Text setter, and an empty pattern matches
                // every key.
                if (String.IsNullOrEmpty(value))
                {
                    validChars = value;
                    return;
                }
                // Wraps the value in a character class and adds \b, which inside a class means
                // backspace, so backspace stays in the set.
                validChars = "[" + value + "\\b]";
            }
        }
        /// <summary>
        /// Sets the textbox text, if there is a validity RegEx set 
        /// then it also checks the contents to verify they are all valid
        /// </summary>
        public override string Text
        {
            get
            {
                return base.Text;
            }
            set
            {
                if (!String.IsNullOrEmpty(validChars))
                {
                    string val = value ?? String.Empty;
                    foreach (char character in val)
                    {
                        // Each character is tested on its own against a one-character class, so a
                        // match means that character is in the set.
                        if (!Regex.IsMatch(character.ToString(), validChars))
                        {
                            MessageBox.Show(String.Concat("Invalid character '", character,
                                    "' in ", Name, ".  Only the following characters are allowed:\n",
                                    ValidCharacters), Name);
                            // The whole assignment is rejected at the first bad character, and
                            // Text keeps its previous value.
                            return;
                        }
                    }
                }
                base.Text = value;
            }

        }

        /// <summary>
        /// What characters should be classfied as in input characters.
        /// In this case we want a Tab to be seen as an input character
        /// and allow us to deal with its press rather than loose it.
        /// The tab has it own processing, most importantly lets us test the rest of the
        /// contents of the control to see if it is valid first
        /// </summary>
        /// <param name="keyData">The keys that were pressed for this iteration</param>
        /// <returns></returns>
        protected override bool IsInputKey(Keys keyData)
        {
            // Abuse the IsInputKey property to require a Tab character
            // otherwise we miss a tab.
            if (keyData == Keys.Tab) return true;
            return base.IsInputKey(keyData);
        }

        /// <summary>
        /// Default checks done on validating control entries.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RegExTextBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            var keyChar = e.KeyChar;
            var ch = keyChar.ToString();
            // Tab, taken as an input key above, moves the focus on to the next control.
            if (keyChar == '\t')
            {
                e.Handled = true;
                Parent.SelectNextControl(this, true, true, true, true);
                return;
            }
            // A rejected key is replaced with NUL instead of being passed on with its own
            // character. Control characters, such as Ctrl+C, Ctrl+V and Ctrl+A, pass, and so does
            // every key while no valid characters are set.
            if (!Char.IsControl(keyChar) && !String.IsNullOrEmpty(validChars) && !Regex.IsMatch(ch, validChars))
                e.KeyChar = '\0';
        }
    }
}
