/*
 * Each frame, centres this mesh between the target's feet, flat just above its parent's plane, and
 * scales it with their horizontal spread.
 */
using UnityEngine;

public class FootShadow : MonoBehaviour
{
    public Animator targetHumanAnimator;

    public Color shadowColor
    {
        set {
            // The material property gives this renderer its own material instance, so the colour
            // change does not reach other objects.
            GetComponent<MeshRenderer>().material.SetColor("_Color", value);
        }
    }
    
    void Update()
    {
        if (targetHumanAnimator == null)
            return;
        
        Transform f_left = targetHumanAnimator.GetBoneTransform(HumanBodyBones.LeftFoot);
        Transform f_right = targetHumanAnimator.GetBoneTransform(HumanBodyBones.RightFoot);
        if (f_left == null || f_right == null)
            return;
        transform.position = (f_left.position + f_right.position) / 2f;
        // Set after the world position so the height stays 0.01 above the parent's plane however
        // high the feet are.
        transform.localPosition = new Vector3(transform.localPosition.x, 0.01f, transform.localPosition.z);
        // The spread is floored at 0.4 and Lerp clamps it to 1. For example, 0.2 m gives 0.4 and a
        // scale of 1.4, while 1 m or more gives 2.
        transform.localScale = Vector3.one * Mathf.Lerp(1f, 2f, Mathf.Max(0.4f, Vector3.Distance(new Vector3(f_left.position.x, 0, f_left.position.z), new Vector3(f_right.position.x, 0, f_right.position.z))));
        transform.localEulerAngles = new Vector3(90f, 0f, 0f);
    }
}
