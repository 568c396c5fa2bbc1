/// <summary>
/// Renders a list of lia objects into a texture. Each object is stacked in depth by its running
/// layer offset, and a temporary orthographic camera is pointed at a pooled render texture sized
/// from the last object's width and height, or a part of it. The camera renders once and is
/// destroyed afterwards. The pooled texture is returned as is, or copied into a Texture2D when a
/// permanent result is asked for.
/// </summary>
public class LiaRenderer
{
    public static UnityEngine.Texture Render(System.Collections.Generic.List<UnityEngine.GameObject> liaObjects, bool permanentTexture, System.Nullable<UnityEngine.Color> backgroundColor = default(System.Nullable<UnityEngine.Color>), System.Nullable<UnityEngine.Rect> canvasRect = default(System.Nullable<UnityEngine.Rect>))
    {
        Lia lia = null;
        int layerIndex = 0;
        // Every object must carry a Lia. Depth comes from the running layer total: a first lia
        // with 3 layers sits at index 0 and the next at index 3. An empty list leaves lia null and
        // gives null.
        for (int i = 0; i < liaObjects.Count; i++)
        {
            UnityEngine.GameObject obj = liaObjects[i];
            lia = obj.GetComponent<Lia>();
            obj.transform.localPosition = new UnityEngine.Vector3(0f, 0f, Lia.GetZForLayerIndex(layerIndex));
            layerIndex += lia.layerCount;
        }
        if (lia == null)
        {
            return null;
        }
        int width;
        int height;
        UnityEngine.Vector2 center;
        // canvasRect is a fraction of the lia's size. For a 512x512 lia, a rect at (0,0) of size
        // 0.5x0.5 gives a 256x256 target centered at (-128,-128).
        if (canvasRect.HasValue)
        {
            UnityEngine.Rect rect = canvasRect.Value;
            width = (int)(lia.width * rect.width);
            height = (int)(lia.height * rect.height);
            center = new UnityEngine.Vector2((rect.center.x - 0.5f) * lia.width, (rect.center.y - 0.5f) * lia.height);
        }
        else
        {
            width = lia.width;
            height = lia.height;
            center = UnityEngine.Vector2.zero;
        }
        UnityEngine.RenderTexture renderTexture = RenderTexturePool.Get(width, height);
        renderTexture.name = liaObjects[0].name;
        // An orthographic size of half the height maps one world unit to one pixel. Without a
        // background color the target clears to grey with zero alpha.
        UnityEngine.Camera camera = SetBlendTextureCamera(renderTexture, height / 2, center, backgroundColor.HasValue ? backgroundColor.Value : new UnityEngine.Color(0.5f, 0.5f, 0.5f, 0f));
        camera.Render();
        UnityEngine.Texture result = renderTexture;
        if (permanentTexture)
        {
            result = ToTexture2D(renderTexture);
        }
        camera.targetTexture = null;
        UnityEngine.Object.DestroyImmediate(camera.gameObject);
        return result;
    }

    private static UnityEngine.Camera SetBlendTextureCamera(UnityEngine.RenderTexture renderTarget, int orthographicSize, UnityEngine.Vector2 center, UnityEngine.Color backgroundColor)
    {
        UnityEngine.Camera camera = new UnityEngine.GameObject().AddComponent<UnityEngine.Camera>();
        camera.clearFlags = UnityEngine.CameraClearFlags.SolidColor;
        camera.backgroundColor = backgroundColor;
        camera.targetTexture = renderTarget;
        // int.MinValue sets only bit 31, so the camera draws objects on layer 31 alone.
        camera.cullingMask = int.MinValue;
        camera.transform.localRotation = UnityEngine.Quaternion.identity;
        camera.transform.localPosition = center;
        camera.orthographic = true;
        camera.orthographicSize = orthographicSize;
        // The clip range spans 2000 units on both sides of the camera, covering layers placed at
        // either sign of z.
        camera.nearClipPlane = -2000f;
        camera.farClipPlane = 2000f;
        return camera;
    }

    private static UnityEngine.Texture2D ToTexture2D(UnityEngine.RenderTexture rt)
    {
        // ReadPixels copies from the active render texture, so rt must be active during the read;
        // it is reset afterwards. Apply uploads the pixels and builds the mipmaps requested.
        UnityEngine.RenderTexture.active = rt;
        UnityEngine.Texture2D texture = new UnityEngine.Texture2D(rt.width, rt.height, UnityEngine.TextureFormat.ARGB32, true);
        texture.ReadPixels(new UnityEngine.Rect(0f, 0f, rt.width, rt.height), 0, 0);
        texture.Apply();
        UnityEngine.RenderTexture.active = null;
        return texture;
    }
}
