/*
 * Makes the materials on this object's SkinnedMeshRenderer pulse by rewriting the alpha of each
 * one's _Color every frame.
 */
using UnityEngine;

public class BlinkMaterial : MonoBehaviour
{
    public float speed = 3f;
    public float maxAlpha = 1f;
    public float minAlpha = 0.5f;

    void Update()
    {
        Renderer r = GetComponent<SkinnedMeshRenderer>();
        foreach(Material material in r.materials)
        {
            Color c = material.GetColor("_Color");
            // Cosine runs from -1 to 1, so alpha spans 2*minAlpha-maxAlpha to maxAlpha: with
            // defaults 0 to 1, repeating every 2π/3 ≈ 2.1 s.
            c.a = Mathf.Cos(Time.time*speed) * (maxAlpha-minAlpha) + minAlpha;
            material.SetColor("_Color", c);
        }
    }
}
