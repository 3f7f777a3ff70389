namespace GRaidConfigurator.Util
{
    /// <summary>
    /// Trace lines for debugging; they go to the attached debug listeners.
    /// </summary>
    internal static class DEBUG
    {
        internal static void WriteLine(string message)
        {
            System.Diagnostics.Debug.WriteLine(message);
        }
    }
}
