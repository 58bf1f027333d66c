/*
 * Writes log lines to the console with a level prefix; LogMessage counts as info and exceptions go
 * under ERROR.
 */
namespace Veltelio
{
  class ControllerLoggerImplementation: Veltelio.ControllerLogger.IControllerLogger
  {
    public void LogMessage(string message)
    {
      LogInfo(message);
    }

    public void LogInfo(string message)
    {
      WriteMessage("INFO: " + message); 
    }

    public void LogError(string message)
    {
      WriteMessage("ERROR: " + message); 
    }

    public void LogWarning(string message)
    {
      WriteMessage("WARNING: " + message);
    }

    public void LogDebug(string message)
    {
      WriteMessage("DEBUG: " + message); 
    }

    public void LogException(System.Exception ex, string message)
    {
      // Appends the exception's string form, which carries its type, message and any stack trace.
      WriteMessage("ERROR: " + message + " " + ex);
    }

    private void WriteMessage(string message)
    {
      System.Console.WriteLine(message);
    }
  }
}
