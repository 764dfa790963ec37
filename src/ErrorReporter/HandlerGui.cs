namespace ErrorReporter
{
  using System;
  using System.Drawing;
  using System.Windows.Forms;

  using JetBrains.Annotations;

  /// <summary>
  /// The dialog shown for an unhandled exception. It shows the error, takes a message for the
  /// report, asks for the report's file name and lets the user continue or exit.
  /// </summary>
  internal class HandlerGui : Form
  {
    private readonly bool _logRequired;

    private readonly TextBox _messageTextBox = new TextBox();

    private readonly CheckBox _saveCheckBox = new CheckBox();

    public HandlerGui([NotNull] Exception ex, bool logRequired, bool showFullError)
    {
      _logRequired = logRequired;
      Result = HandlerResult.Continue;

      Text = "Unhandled Error";
      ClientSize = new Size(480, 360);
      FormBorderStyle = FormBorderStyle.FixedDialog;
      StartPosition = FormStartPosition.CenterScreen;
      MaximizeBox = false;
      MinimizeBox = false;

      var errorTextBox = new TextBox
      {
        Location = new Point(12, 32),
        Size = new Size(456, 170),
        Multiline = true,
        ReadOnly = true,
        ScrollBars = ScrollBars.Both,
        Text = showFullError
                 ? ex.GetType() + Environment.NewLine + ex.Message + Environment.NewLine + ex.StackTrace
                 : ex.Message
      };

      _messageTextBox.Location = new Point(12, 230);
      _messageTextBox.Size = new Size(456, 60);
      _messageTextBox.Multiline = true;

      // A required report is always asked for, so the check box is only offered otherwise.
      _saveCheckBox.Location = new Point(12, 298);
      _saveCheckBox.Size = new Size(220, 20);
      _saveCheckBox.Text = "Save an error report";
      _saveCheckBox.Visible = !logRequired;

      var continueButton = new Button { Location = new Point(262, 325), Size = new Size(100, 23), Text = "&Continue" };
      continueButton.Click += (sender, e) => Close(HandlerResult.Continue);

      var exitButton = new Button { Location = new Point(368, 325), Size = new Size(100, 23), Text = "E&xit application" };
      exitButton.Click += (sender, e) => Close(HandlerResult.ExitApplication);

      Controls.Add(new Label { Location = new Point(12, 9), AutoSize = true, Text = "An unexpected error occurred:" });
      Controls.Add(errorTextBox);
      Controls.Add(new Label { Location = new Point(12, 210), AutoSize = true, Text = "Your message for the report:" });
      Controls.Add(_messageTextBox);
      Controls.Add(_saveCheckBox);
      Controls.Add(continueButton);
      Controls.Add(exitButton);
      AcceptButton = continueButton;
      ActiveControl = _messageTextBox;
    }

    /// <summary>
    /// Receives the report's file name, empty when no report is to be written.
    /// </summary>
    public Action<string> SaveMethod { get; set; }

    public string CustomMessage
    {
      get
      {
        return _messageTextBox.Text;
      }
    }

    public HandlerResult Result { get; private set; }

    /// <summary>
    /// Shows the dialog modally over its owner, then asks for the report's file name and hands
    /// it to SaveMethod.
    /// </summary>
    public void GetLogPath([CanBeNull] IWin32Window owner)
    {
      ShowDialog(owner);

      string fileName = string.Empty;
      if (_logRequired || _saveCheckBox.Checked)
      {
        using (var saveFileDialog = new SaveFileDialog { Filter = "*.zi_|*.zi_" })
        {
          if (saveFileDialog.ShowDialog(owner) == DialogResult.OK)
          {
            fileName = saveFileDialog.FileName;
          }
        }
      }

      SaveMethod(fileName);
    }

    private void Close(HandlerResult result)
    {
      Result = result;
      Close();
    }
  }
}
