/// <summary>
/// Supplies palette textures by name. It first checks an LRU cache sized 256, then asset bundles,
/// and for names starting with "icon_" one of five built-in 256-by-1 textures. The static
/// constructor builds these: red, green and blue ramps where pixel i has channel value i, plus
/// solid magenta and solid green.
/// </summary>
public class LiaPaletteManager : Singleton<LiaPaletteManager>
{
    private static LRUCache.LRUCache<string, UnityEngine.Texture2D> paletteCache;
    private static UnityEngine.Texture2D gradientRed;
    private static UnityEngine.Texture2D gradientGreen;
    private static UnityEngine.Texture2D gradientBlue;
    private static UnityEngine.Texture2D pureMagenta;
    private static UnityEngine.Texture2D pureGreen;

    static LiaPaletteManager()
    {
        paletteCache = new LRUCache.LRUCache<string, UnityEngine.Texture2D>(256, null, null);
        // One array is reused; each loop overwrites all 256 entries, and the texture is created
        // from it before the next loop runs.
        UnityEngine.Color32[] pixels = new UnityEngine.Color32[256];

        for (int i = 0; i < pixels.Length; i++)
        {
            pixels[i] = new UnityEngine.Color32((byte)i, 0, 0, 255);
        }
        gradientRed = CreatePaletteTexture(pixels);

        for (int i = 0; i < pixels.Length; i++)
        {
            pixels[i] = new UnityEngine.Color32(0, (byte)i, 0, 255);
        }
        gradientGreen = CreatePaletteTexture(pixels);

        for (int i = 0; i < pixels.Length; i++)
        {
            pixels[i] = new UnityEngine.Color32(0, 0, (byte)i, 255);
        }
        gradientBlue = CreatePaletteTexture(pixels);

        for (int i = 0; i < pixels.Length; i++)
        {
            pixels[i] = new UnityEngine.Color32(255, 0, 255, 255);
        }
        pureMagenta = CreatePaletteTexture(pixels);

        for (int i = 0; i < pixels.Length; i++)
        {
            pixels[i] = new UnityEngine.Color32(0, 255, 0, 255);
        }
        pureGreen = CreatePaletteTexture(pixels);
    }

    private static UnityEngine.Texture2D CreatePaletteTexture(UnityEngine.Color32[] pixels)
    {
        // One row without mipmaps and with linear color, so a ramp's pixel x holds exactly value
        // x. Clamp makes samples past either end take the edge pixel.
        UnityEngine.Texture2D texture = new UnityEngine.Texture2D(pixels.Length, 1, UnityEngine.TextureFormat.RGB24, false, true);
        texture.wrapMode = UnityEngine.TextureWrapMode.Clamp;
        texture.SetPixels32(pixels);
        texture.Apply();
        return texture;
    }

    public UnityEngine.Texture2D Get(string paletteName)
    {
        UnityEngine.Texture2D cached = paletteCache.get(paletteName);
        if (cached != null)
        {
            return cached;
        }
        UnityEngine.Texture2D loaded = ABManager.LoadAsset(paletteName, typeof(UnityEngine.Texture2D)) as UnityEngine.Texture2D;
        if (loaded != null)
        {
            // add returns the texture it stored, which is passed straight back.
            return paletteCache.add(paletteName, loaded);
        }
        return GetForEditorMode(paletteName);
    }

    public UnityEngine.Texture2D GetPaletteForIconGeneration(string paletteName)
    {
        // The field after the first '_' picks the texture, so the name needs at least one '_':
        // "icon_PaletteR_a" gives the red ramp. Unknown kinds return null.
        switch (paletteName.Split('_')[1])
        {
            case "PaletteR":
                return gradientRed;
            case "PaletteG":
                return gradientGreen;
            case "PaletteB":
                return gradientBlue;
            case "ScreenerM":
                return pureMagenta;
            case "ScreenerG":
                return pureGreen;
            default:
                return null;
        }
    }

    private UnityEngine.Texture2D GetForEditorMode(string paletteName)
    {
        if (paletteName.StartsWith("icon_"))
        {
            return GetPaletteForIconGeneration(paletteName);
        }
        return null;
    }
}
