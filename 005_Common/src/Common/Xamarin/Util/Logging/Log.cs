/*
 * Diagnostic log of the shared libraries; writes to the debug output.
 */
namespace Common.Xamarin.Util.Logging
{
    public static class Log
    {
        public static void Write(string message)
        {
            System.Diagnostics.Debug.WriteLine(message);
        }
    }
}
