using System.Runtime.CompilerServices;
using Windows.Win32;
using Windows.Win32.UI.HiDpi;

/// <summary>
/// Ensures that the application is DPI aware at startup (see https://learn.microsoft.com/en-us/windows/win32/api/dpiawarenesscontext/ne-dpiawarenesscontext-dpi_awareness_context)
/// </summary>
internal static class DpiBootstrap
{
	/// <summary>
	/// Module initializer runs before any type in this assembly is used, so awareness is set before
	/// windows exist; the Win32 call only succeeds before any window is created.
	/// </summary>
	[ModuleInitializer]
	internal static void Init() => PInvoke.SetProcessDpiAwarenessContext(DPI_AWARENESS_CONTEXT.DPI_AWARENESS_CONTEXT_PER_MONITOR_AWARE_V2);
}
