// Stand-in for the Win32 DPI awareness context in the shape that CsWin32 generates it.
namespace Windows.Win32.UI.HiDpi;

public readonly record struct DPI_AWARENESS_CONTEXT(nint Value)
{
    public static DPI_AWARENESS_CONTEXT DPI_AWARENESS_CONTEXT_PER_MONITOR_AWARE_V2 => new(-4);
}
