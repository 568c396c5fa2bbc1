/// <summary>
/// Samples row 0 of a texture, such as a palette ramp, at a fraction of its width. It interpolates
/// linearly between the two nearest pixel centers, clamps to the end pixels near the edges and
/// returns white for a null texture.
/// </summary>
public static class Texture2DExtension
{
    public static UnityEngine.Color32 GetPixelAtXRatio(this UnityEngine.Texture2D self, float xratio)
    {
        if (self == null)
        {
            return UnityEngine.Color.white;
        }
        // Example: width 256 and ratio 0.5 give x 128, shifted to 127.5, so pixels 127 and 128
        // each weigh 0.5. Within half a pixel of an edge, the end pixel is returned directly.
        float x = xratio * self.width;
        if (x <= 0.5f)
        {
            return self.GetPixel(0, 0);
        }
        if (x >= self.width - 0.5f)
        {
            return self.GetPixel(self.width - 1, 0);
        }
        x -= 0.5f;
        int left = (int)x;
        int right = left + 1;
        UnityEngine.Color32 leftColor = self.GetPixel(left, 0);
        UnityEngine.Color32 rightColor = self.GetPixel(right, 0);
        float leftWeight = right - x;
        float rightWeight = x - left;
        return new UnityEngine.Color32(
            (byte)(leftColor.r * leftWeight + rightColor.r * rightWeight),
            (byte)(leftColor.g * leftWeight + rightColor.g * rightWeight),
            (byte)(leftColor.b * leftWeight + rightColor.b * rightWeight),
            (byte)(leftColor.a * leftWeight + rightColor.a * rightWeight));
    }
}
