// Companion types of TwipsScaler that the fragment names and does not hold, with only the
// members it uses.
internal class RenderTarget
{
}

internal enum ScaleState
{
    None,
    Scaled
}

internal class ResolutionInfo
{
    private readonly double dpiX;
    private readonly double dpiY;

    internal ResolutionInfo(double dpiX, double dpiY)
    {
        this.dpiX = dpiX;
        this.dpiY = dpiY;
    }
    internal double GetDpiX()
    {
        return dpiX;
    }
    internal double GetDpiY()
    {
        return dpiY;
    }
}
