/*
 * Edits the tag set of one named costume in an IMGUI window hosted on a hidden, reused GameObject.
 * Show builds the component and a working copy of the stored tag from CostumeTagManager. OnGUI
 * draws the window each frame, and edits go only to that copy until SaveCurrentTag writes it back
 * and re-reads it. DrawItemTagAndGet picks a costume type from CostumeTagDefinition, and
 * DrawTagGroup draws each option group as toggle buttons; both report whether anything changed.
 * Closing by button, Escape or Close clears the state and destroys the component, leaving the
 * GameObject for the next Show.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;

using System.Linq;

public class CostumeTagSelector : MonoBehaviour
{
    /// <summary>
    /// Host for the selector component, created once by Show and not destroyed here, so later Show
    /// calls add a new component to the same object.
    /// </summary>
    private static GameObject updater = null;

    private const int operatorWidth = 150;
    private const int propertyNameWidth = 80;

    public static bool IsOpen()
    {
        // Open means the component exists on the host; after OnClose destroys it, GetComponent
        // yields null and this returns false.
        return Instance != null;
    }

    public static CostumeTagSelector Instance
    {
        get
        {
            if (updater == null)
                return null;

            return updater.GetComponent<CostumeTagSelector>();
        }
    }

    public bool open { get; private set; }

    public CostumeTypeTag tagInfo { get; private set; }
    public string costumeName { get; private set; }

    /// <summary>
    /// Opens through Show, or closes the live instance at once through OnClose rather than through
    /// the deferred close flag.
    /// </summary>
    public static void Toggle(string costumeName)
    {
        if (!IsOpen())
            Show(costumeName);
        else
            updater.GetComponent<CostumeTagSelector>().OnClose();
    }

    /// <summary>
    /// Calling Show while already open reuses the component and replaces the costume, discarding
    /// unsaved edits to the previous working copy.
    /// </summary>
    public static void Show(string costumeName)
    {
        if (updater == null)
        {
            updater = new GameObject("Costume Tag Selector");
            updater.AddComponent<FS_Cleanup>();
            updater.hideFlags = HideFlags.HideAndDontSave;
        }

        var selector = updater.GetComponent<CostumeTagSelector>();
        if (selector == null)
            selector = updater.AddComponent<CostumeTagSelector>();

        selector.open = true;
        selector.costumeName = costumeName;
        // Working copy built from the stored tag, so toggles do not touch the manager's tag until
        // SaveCurrentTag.
        selector.tagInfo = new CostumeTypeTag(CostumeTagManager.Instance.GetCostumeTag(costumeName));
        selector.tagScrollPosition = Vector2.zero;
    }

    // See Update
    public static void Close()
    {
        // Only sets a flag; Update clears it on its next frame and calls OnClose there.
        if (IsOpen())
            Instance.close = true;
    }

    /// <summary>
    /// Static and written back from GUI.Window on each OnGUI, so a dragged position survives
    /// closing and reopening.
    /// </summary>
    public static Rect tagSelectorWindowDimensions = new Rect(700, 60, 520, 700);
    private Vector2 tagScrollPosition;

    bool close;

    void Update()
    {
        if (!open)
            return;

        // Escape closes at once; the flag set by Close is cleared before OnClose runs.
        if (Input.GetKeyDown(KeyCode.Escape))
            OnClose();

        if (close)
        {
            close = false;
            OnClose();
        }
    }

    void OnGUI()
    {
        if (!open)
            return;

        // The returned rect keeps any drag the user made.
        tagSelectorWindowDimensions = GUI.Window(3112, tagSelectorWindowDimensions, DrawTagSelector, "Select Tag");
    }

    void OnClose()
    {
        open = false;
        tagInfo = null;
        costumeName = null;

        // Removes only this component; the hidden host object stays for reuse.
        DestroyImmediate(this);
    }

    /// <summary>
    /// Writes the working copy to the manager, then replaces it with a fresh copy of what the
    /// manager now returns, so later edits start detached again and Reset compares against the
    /// saved state.
    /// </summary>
    public void SaveCurrentTag()
    {
        CostumeTagManager.Instance.SetCostumeTag(costumeName, tagInfo);

        tagInfo = new CostumeTypeTag(CostumeTagManager.Instance.GetCostumeTag(costumeName));
    }

    void DrawTagSelector(int ID)
    {
        if (!open)
            return;

        // Centered alignment is set on the shared skin for this window and set back to MiddleLeft
        // on both exit paths, including the early return after Close.
        GUI.skin.button.alignment = TextAnchor.MiddleCenter;
        if (GUILayout.Button("Close"))
        {
            GUI.skin.button.alignment = TextAnchor.MiddleLeft;
            OnClose();
            return;
        }

        tagScrollPosition = GUILayout.BeginScrollView(tagScrollPosition, GUILayout.Height(600));
        DrawItemTagAndGet(tagInfo);
        GUILayout.EndScrollView();
        GUILayout.Label(" ");

        GUILayout.BeginHorizontal();
        // Reset is greyed out while the working copy equals the stored tag; GUI.enabled is
        // restored before the row ends.
        GUI.enabled = !tagInfo.CheckEquals(CostumeTagManager.Instance.GetCostumeTag(costumeName));
        if (GUILayout.Button("Reset", GUILayout.Width(150)))
        {
            tagInfo = new CostumeTypeTag(CostumeTagManager.Instance.GetCostumeTag(costumeName));
        }
        if (GUILayout.Button("Save File", GUILayout.Width(150)))
        {
        }
        GUI.enabled = true;
        GUILayout.EndHorizontal();

        GUI.skin.button.alignment = TextAnchor.MiddleLeft;
        GUI.DragWindow();
    }

    /// <summary>
    /// Returns true when the type or any tag changed this frame. GUI colors and the on-state text
    /// color are saved first and restored at the end, because DrawTagGroup overwrites them for each
    /// toggle.
    /// </summary>
    public static bool DrawItemTagAndGet(CostumeTypeTag typeTag)
    {
        Color cColor = GUI.color;
        Color tColor = GUI.skin.button.onNormal.textColor;
        Color contentColor = GUI.contentColor;

        GUI.skin.button.onNormal.textColor = Color.yellow;

        bool changed = false;

        // IndexOf gives -1 when the current type is not among the defined types, which leaves the
        // 6-column grid with no selection.
        int prevIdx = CostumeTagDefinition.Instance.GetCostumeTypes().IndexOf(typeTag.Type);
        int newIdx = GUILayout.SelectionGrid(prevIdx, CostumeTagDefinition.Instance.GetCostumeTypeST().ToArray(), 6);
        // Picking another type clears all existing tags before setting the new type, so tags from
        // the old type never carry over.
        if (newIdx >= 0 && prevIdx != newIdx)
        {
            typeTag.Clear();
            typeTag.Type = CostumeTagDefinition.Instance.GetCostumeTypes()[newIdx];
            changed = true;
        }

        if (newIdx >= 0)
        {
            var commonTypes = CostumeTagDefinition.Instance.GetTypeOptions(CostumeTagDefinition.Instance.GetCostumeTypes()[newIdx]);
            GUILayout.Label(" ");
            foreach (var category in commonTypes)
            {
                // The common category lists option names that are looked up in the shared common
                // table, and names missing from it are skipped; any other category is drawn
                // directly as one group named by its key.
                if (category.Key.Equals("common"))
                {
                    foreach (var optionname in category.Value)
                    {
                        if (CostumeTagDefinition.Instance.common.ContainsKey(optionname))
                        {
                            changed |= DrawTagGroup(typeTag, optionname, CostumeTagDefinition.Instance.common[optionname]);
                        }
                    }
                }
                else
                {
                    changed |= DrawTagGroup(typeTag, category.Key, category.Value);
                }
            }
        }

        GUI.color = cColor;
        GUI.skin.button.onNormal.textColor = tColor;
        GUI.contentColor = contentColor;

        return changed;
    }

    /// <summary>
    /// Draws one labelled row of toggle buttons and applies each toggle state to typeTag every
    /// frame; AddTag and RemoveTag report whether the set changed, and those results are OR-ed into
    /// the return value.
    /// </summary>
    private static bool DrawTagGroup(CostumeTypeTag typeTag, string tagGroupName, List<string> optionList)
    {
        bool changed = false;

        GUILayout.BeginHorizontal();

        GUI.color = GUI.contentColor = Color.white;


        GUILayout.Label(CostumeTagDefinition.Instance.GetST(tagGroupName), GUILayout.Width(propertyNameWidth));

        for (int i = 0; i < optionList.Count; i++)
        {
            var option = optionList[i];

            bool value = typeTag.ContainTag(option);
            // Selected options are tinted yellow and others white; both colors are set before each
            // toggle so they do not leak between buttons.
            GUI.contentColor = value ? Color.yellow : Color.white;
            GUI.color = value ? Color.yellow : Color.white;

            value = GUILayout.Toggle(value, CostumeTagDefinition.Instance.GetST(option), "Button", GUILayout.Width(propertyNameWidth));

            if (value)
                changed |= typeTag.AddTag(option);
            else
                changed |= typeTag.RemoveTag(option);

            // Wraps after every fifth toggle and indents the new row by the label width plus 8 so
            // options line up under the first row; 12 options give rows of 5, 5 and 2.
            if ((i + 1) % 5 == 0)
            {
                GUILayout.EndHorizontal();
                GUILayout.BeginHorizontal();
                GUILayout.Space(propertyNameWidth + 8);
            }
        }
        GUILayout.EndHorizontal();

        return changed;
    }
}
