/*
 * Hosts at most one expression selector on a single hidden GameObject. Toggle and Show create or
 * reuse that object, and OnClose removes only the component, so the object is reused by the next
 * Show. While the selector is open, Update reads Escape and the +/- keys, and OnGUI draws a
 * draggable window whose buttons set expressions on the provider's avatar and apply them. The
 * window rect is static, so its position and size carry over between openings.
 */
using UnityEngine;
using System.Collections.Generic;

public class FacialExpressionSelector : MonoBehaviour
{
    /// <summary>
    /// Created once in Show and kept afterwards, while the selector component on it is added and
    /// destroyed.
    /// </summary>
    private static GameObject updater;
    public IAvatarProvider ap;

    public bool open { get; private set; }
    public static Rect windowDimensions = new Rect(0, 50, 200, 260);
    public static List<string> expressions = new List<string>() {
        "default",
        "close",
        "smile",
        "laugh",
        "cry",
        "sulky",
        "shock",
        "love",
        "shy"
    };

    public static void Toggle(IAvatarProvider ap)
    {
        // With no selector present this opens one; otherwise the existing selector closes itself,
        // so repeated calls alternate.
        if (updater == null || updater.GetComponent<FacialExpressionSelector>() == null)
            Show(ap);
        else
            updater.GetComponent<FacialExpressionSelector>().OnClose();
    }

    public static void Show(IAvatarProvider ap)
    {
        if (updater == null) {
            updater = new GameObject("FacialExpression Selector");
            updater.AddComponent<FS_Cleanup>();
            // Keeps the host out of the hierarchy and out of saved scenes.
            updater.hideFlags = HideFlags.HideAndDontSave;
        }
        var fes = updater.GetComponent<FacialExpressionSelector>();
        if (fes == null)
            fes = updater.AddComponent<FacialExpressionSelector>();
        fes.open = true;
        // Calling Show again on an open selector just swaps in the new provider.
        fes.ap = ap;
    }

    void OnClose()
    {
        open = false;
        // Destroy is deferred to the end of the frame, so clearing open first stops Update and
        // OnGUI from acting on a closing selector.
        Destroy(this);
    }

    void Update()
    {
        if (open) {
            if (Input.GetKeyDown(KeyCode.Escape))
                OnClose();
            if (Input.GetKeyDown(KeyCode.Equals))
                windowDimensions.height += 20;
            if (Input.GetKeyDown(KeyCode.Minus))
                windowDimensions.height -= 20;
        }
    }

    void OnGUI()
    {
        if (open) {
            // GUI.Window returns the rect after any drag, so assigning it back keeps the moved
            // position.
            windowDimensions = GUI.Window(83741, windowDimensions, DrawFacialExoressionSelector, "Facial Expression Selector");
        }
    }

    void DrawFacialExoressionSelector(int ID)
    {
        if (GUILayout.Button("Close"))
            OnClose();

        // This changes the shared skin, so later GUI drawn with it is centred too.
        GUI.skin.label.alignment = TextAnchor.MiddleCenter;
        GUI.skin.button.alignment = TextAnchor.MiddleCenter;

        foreach (string label in expressions) {
            GUILayout.BeginHorizontal();
            // The wide button applies the whole expression, while the short buttons apply the same
            // label to part groups only; for example, "eye" sets both eyelid and eyeball.
            if (GUILayout.Button(label, GUILayout.Width(60))) {
                ap.Avatar.SetFacialExpression(label);
                ap.Avatar.Apply(false);
            }
            GUILayout.Label("-");
            if (GUILayout.Button("ebr")) {
                ap.Avatar.SetFacialExpression("eyebrow", label);
                ap.Avatar.Apply(false);
            }
            if (GUILayout.Button("eye")) {
                ap.Avatar.SetFacialExpression("eyelid", label);
                ap.Avatar.SetFacialExpression("eyeball", label);
                ap.Avatar.Apply(false);
            }
            if (GUILayout.Button("n&l")) {
                ap.Avatar.SetFacialExpression("lip", label);
                ap.Avatar.SetFacialExpression("nose", label);
                ap.Avatar.Apply(false);
            }
            GUILayout.EndHorizontal();
        }

        // Called last with no rect, so the whole window acts as a drag handle.
        GUI.DragWindow();
    }
}
