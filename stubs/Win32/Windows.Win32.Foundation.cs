// Stand-in for the Win32 handle and message types in the shape that CsWin32 generates them.
namespace Windows.Win32.Foundation;

public readonly record struct HWND(nint Value)
{
    public static explicit operator HWND(nint value) => new(value);
}

public readonly record struct WPARAM(nuint Value)
{
    public static implicit operator WPARAM(nuint value) => new(value);
}

public readonly record struct LPARAM(nint Value)
{
    public static implicit operator LPARAM(nint value) => new(value);
}

public readonly record struct LRESULT(nint Value);

public struct RECT
{
    public int left;
    public int top;
    public int right;
    public int bottom;
}
