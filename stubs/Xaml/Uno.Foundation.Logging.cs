// Stand-in for the UI framework's logging: debug lines go to standard error while the static
// switch is on.
namespace Uno.Foundation.Logging;

public sealed class Logger
{
    /// <summary>Off by default, as debug logging is.</summary>
    public static bool DebugEnabled { get; set; }

    public bool IsDebugEnabled() => DebugEnabled;

    public void Debug(string message)
    {
        if (DebugEnabled)
        {
            System.Console.Error.WriteLine("DEBUG " + message);
        }
    }
}

public static class LogExtensions
{
    public static Logger Log(this object instance) => new();
}
