/*
 * Passes the program's messages to Debug.WriteLine, which writes them to the debug output.
 */
namespace Valravia.PowerManagement.Common
{
    public static class DebugLogger
    {
        public static void WriteLine(string message)
        {
            System.Diagnostics.Debug.WriteLine(message);
        }
    }
}
