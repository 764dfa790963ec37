namespace ErrorReporter
{
  /// <summary>
  /// The user's choice in the HandlerGui dialog.
  /// </summary>
  internal enum HandlerResult
  {
    Continue,
    ExitApplication
  }
}
