// Stand-in for the UI framework's point type.
namespace Windows.Foundation;

public readonly record struct Point(double X, double Y);
