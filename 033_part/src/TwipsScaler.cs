/// <summary>
/// Converts twip lengths to device pixels separately for each axis. SetResolution stores the
/// resolution and state and derives the scale factors. Reset clears the resolution and state but
/// leaves the factors unchanged.
/// </summary>
internal class TwipsScaler
{
    private readonly RenderTarget owner;
    private ScaleState state;
    private ResolutionInfo resolution;
    private double horizontalScale;
    private double verticalScale;

    internal TwipsScaler(RenderTarget owner)
    {
        this.owner = owner;
        state = ScaleState.None;
    }
    internal ResolutionInfo GetResolution()
    {
        return resolution;
    }
    internal ScaleState GetState()
    {
        return state;
    }
    internal void Reset()
    {
        resolution = null;
        state = ScaleState.None;
    }
    internal void SetResolution(ResolutionInfo resolutionInfo, ScaleState scaleState)
    {
        resolution = resolutionInfo;
        state = scaleState;
        // There are 1440 twips per inch, so DPI divided by 1440 gives pixels per twip; at 96 DPI
        // the factor is 96/1440 ≈ 0.0667.
        horizontalScale = resolutionInfo.GetDpiX() / 1440.0;
        verticalScale = resolutionInfo.GetDpiY() / 1440.0;
    }
    internal int TwipsToPixelsX(int twips)
    {
        // Rounds to the nearest pixel; for example, 45 twips at 96 DPI gives 45 × 96 / 1440 = 3
        // pixels.
        return (int)System.Math.Round((double)twips * horizontalScale);
    }
    internal int TwipsToPixelsY(int twips)
    {
        return (int)System.Math.Round((double)twips * verticalScale);
    }
}
