/*
 * Runs an IMGUI window for editing one costume's materials. `Show` creates a hidden host
 * GameObject if none exists and attaches this component. It then builds a working
 * `CostumeMaterial` from the manager's stored entry. Each frame, `OnGUI` draws a row of toggle
 * buttons for each group in `CostumeMaterialDefinitionForTool.Instance.common`, then a 1–100
 * slider for each selected material. "Reset" rebuilds the working copy from the manager.
 * `SaveCurrentMaterial` pushes the working copy into the manager. Closing destroys only the
 * component.
 */
using System.Collections.Generic;
using UnityEngine;

// 수동 저작에서 material 정보를 입력하게 해주는 UI
// Tag UI 제작 코드 참고
public class CostumeMaterialSelector : MonoBehaviour
{
    /// <summary>
    /// The host object outlives the component, because `OnClose` destroys only the component;
    /// `Show` reuses the host.
    /// </summary>
    private static GameObject updater;

    const int operatorWidth = 150;
    const int propertyGroupNameWidth = 80;
    const int propertyNameWidth = 120;
    const int propertySliderWidth = 300;

    /// <summary>
    /// This is the base size. `OnGUI` adds 25 to the height for each selected material, so 3
    /// materials give 670 + 75 = 745.
    /// </summary>
    public static Rect materialSelectorWindowDimensions = new Rect(500, 60, 620 + 10, 660 + 10);
    /// <summary>
    /// `Rect` is a struct, so this is an independent copy. It holds the dragged position between
    /// frames without changing the base size.
    /// </summary>
    private static Rect windowDimensions = materialSelectorWindowDimensions;

    public bool open { get; private set; }
    public CostumeMaterial materialInfo { get; private set; }
    public string costumeName { get; private set; }
    Vector2 materialScrollPosition;
    bool close;

    /// <summary>
    /// "Open" means a component exists on the host, not that the `open` flag is set.
    /// </summary>
    public static bool IsOpen() { return CostumeMaterialSelector.Instance != null; }
    public static CostumeMaterialSelector Instance
    {
        get
        {
            if (updater == null)
                return null;

            return updater.GetComponent<CostumeMaterialSelector>();
        }
    }

    public static void Toggle(string costumeName)
    {
        if (!IsOpen()) Show(costumeName);
        else updater.GetComponent<CostumeMaterialSelector>().OnClose();
    }
    public static void Show(string costumeName)
    {
        if (updater == null)
        {
            updater = new GameObject("Costume Tag Selector");
            updater.AddComponent<FS_Cleanup>();
            updater.hideFlags = HideFlags.HideInHierarchy;
        }

        CostumeMaterialSelector cms = updater.GetComponent<CostumeMaterialSelector>();
        if (cms == null) cms = updater.AddComponent<CostumeMaterialSelector>();

        cms.open = true;
        cms.costumeName = costumeName;
        // The working copy is built from the stored entry, which may be null and then yields an
        // empty map. It is edited until Save or Reset.
        cms.materialInfo = new CostumeMaterial(CostumeMaterialManager.Instance.GetCostumeMaterial(costumeName));
        cms.materialScrollPosition = Vector2.zero;
    }

    /// <summary>
    /// Only sets a flag. The teardown runs in the next `Update`, outside the GUI pass.
    /// </summary>
    public static void Close()
    {
        if (IsOpen())
            CostumeMaterialSelector.Instance.close = true;
    }

    void Update()
    {
        if (open)
        {
            // Escape tears down at once, without waiting for the flag.
            if (Input.GetKeyDown(KeyCode.Escape)) OnClose();
            if (close)
            {
                close = false;
                OnClose();
            }
        }
    }

    void OnGUI()
    {
        if (open)
        {
            int materialCount = this.materialInfo.GetMaterial().Count;
            windowDimensions.height = CostumeMaterialSelector.materialSelectorWindowDimensions.height + materialCount * 25;
            // `GUI.Window` returns the moved rect, so assigning it back makes dragging persist.
            windowDimensions = GUI.Window(3112, windowDimensions, DrawMaterialSelector, "Select Material");
        }
    }

    void OnClose()
    {
        open = false;
        materialInfo = null;
        costumeName = null;
        // Removes only this component, which makes `IsOpen` false while `updater` stays for reuse.
        DestroyImmediate(this);
    }

    /// <summary>
    /// Stores the working object in the manager. It then starts a new working object from the
    /// stored entry, so later edits go to a separate instance.
    /// </summary>
    public void SaveCurrentMaterial()
    {
        CostumeMaterialManager.Instance.SetCostumeMaterial(costumeName, materialInfo);
        materialInfo = new CostumeMaterial(CostumeMaterialManager.Instance.GetCostumeMaterial(costumeName));
    }

    void DrawMaterialSelector(int ID)
    {
        if (!open)
            return;

        // `GUI.skin` is global, so the centered alignment is restored to left on both exits: the
        // Close button and the end of the method.
        GUI.skin.button.alignment = TextAnchor.MiddleCenter;

        if (GUILayout.Button("Close"))
        {
            GUI.skin.button.alignment = TextAnchor.MiddleLeft;
            OnClose();
            return;
        }

        materialScrollPosition = GUILayout.BeginScrollView(materialScrollPosition, GUILayout.Height(560));
        DrawItemMaterialAndGet(materialInfo);
        GUILayout.EndScrollView();

        GUILayout.Label(" ");
        DrawMaterialCnt(materialInfo);
        GUILayout.BeginHorizontal();
        // The buttons are enabled only when the working copy differs from the stored one. When no
        // entry is stored, `CheckEquals(null)` is false, so they stay enabled.
        GUI.enabled = !materialInfo.CheckEquals(CostumeMaterialManager.Instance.GetCostumeMaterial(costumeName));
        if (GUILayout.Button(("Reset"), GUILayout.Width(150)))
        {
            materialInfo = new CostumeMaterial(CostumeMaterialManager.Instance.GetCostumeMaterial(costumeName));
        }
        if (GUILayout.Button(("Save File"), GUILayout.Width(150)))
        {
        }
        GUI.enabled = true;
        GUILayout.EndHorizontal();

        GUI.skin.button.alignment = TextAnchor.MiddleLeft;
        GUI.DragWindow();
    }

    /// <summary>
    /// Saves the GUI colors, draws one group per entry of `common`, then restores the colors. It
    /// returns true if any toggle added or removed a material.
    /// </summary>
    public static bool DrawItemMaterialAndGet(CostumeMaterial material)
    {
        Color oldGUIColor = GUI.color;
        Color oldGUIBtnOnNormalTextColor = GUI.skin.button.onNormal.textColor;
        Color oldGUIContentColor = GUI.contentColor;

        GUI.skin.button.onNormal.textColor = Color.yellow;

        GUILayout.Label(" ");
        bool res = false;
        foreach (KeyValuePair<string, List<string>> tagProp in CostumeMaterialDefinitionForTool.Instance.common)
            res |= DrawMaterialGroup(material, tagProp.Key, tagProp.Value);

        GUI.color = oldGUIColor;
        GUI.skin.button.onNormal.textColor = oldGUIBtnOnNormalTextColor;
        GUI.contentColor = oldGUIContentColor;
        return res;
    }

    private static bool DrawMaterialGroup(CostumeMaterial material, string materialGroupName, List<string> materialList)
    {
        bool res = false;

        GUILayout.BeginHorizontal();
        GUI.color = GUI.contentColor = Color.white;
        GUILayout.Label(CostumeMaterialDefinitionForTool.Instance.GetST(materialGroupName), GUILayout.Width(propertyGroupNameWidth));


        for (int i = 0; i < materialList.Count; i++)
        {
            string materialName = materialList[i];
            // The toggle state is read from the material each frame, so the map alone holds the
            // selection.
            bool val = material.ContainMaterial(materialName);

            GUI.contentColor = val == false ? Color.white : Color.yellow;
            GUI.color = val == false ? Color.white : Color.yellow;

            val = GUILayout.Toggle(val, CostumeMaterialDefinitionForTool.Instance.GetST(materialName), "Button", GUILayout.Width(propertyNameWidth));

            // Turning a toggle on adds the material only if it is absent, so an existing count
            // survives each redraw. Turning it off removes the material, which returns false when
            // it was already absent.
            if (val)
            {
                if (material.ContainMaterial(materialName) == false)
                {
                    // 사이즈는 일단 50 고정
                    res |= material.AddOrUpdateMaterial(materialName, 50);
                }
            }
            else
                res |= material.RemoveMaterial(materialName);

            // (1) 버튼 꺽어주기.
            if ((i + 1) % 4 == 0)
            {
                // After every 4th toggle the row breaks and the next row is indented. For example,
                // 6 materials give the label plus 4 buttons, then an indented row of 2.
                GUILayout.EndHorizontal();
                GUILayout.BeginHorizontal();
                GUILayout.Space(88);
            }
        }

        GUILayout.EndHorizontal();

        return res;
    }

    /// <summary>
    /// Draws a label and a slider for each selected material. Changed values are collected first
    /// and written after the loop, because assigning into a `Dictionary` during `foreach`
    /// invalidates its enumerator.
    /// </summary>
    private static bool DrawMaterialCnt(CostumeMaterial material)
    {
        bool res = false;

        // DO NOT MODIFY DICTIONARY WHILE IT IS ITERATED
        Dictionary<string, int> modifiedMaterialCnt = new Dictionary<string, int>();
        Dictionary<string, int> materials = material.GetMaterial();

        foreach (KeyValuePair<string, int> materialCnt in materials)
        {
            GUILayout.BeginHorizontal();
            GUILayout.Label(string.Format("{0} : {1}", CostumeMaterialDefinitionForTool.Instance.GetST(materialCnt.Key), materialCnt.Value), GUILayout.Width(operatorWidth));
            // The float from the slider is truncated by the cast, so 42.7 becomes 42.
            int v = (int)GUILayout.HorizontalSlider(materialCnt.Value, 1, 100, GUILayout.Width(propertySliderWidth));
            GUILayout.EndHorizontal();

            if (v != materialCnt.Value)
                modifiedMaterialCnt[materialCnt.Key] = v;
        }

        // Writes into the map returned by `GetMaterial`, so the change lands directly in
        // `material`.
        foreach (KeyValuePair<string, int> materialCnt in modifiedMaterialCnt)
            materials[materialCnt.Key] = materialCnt.Value;

        return res;
    }
}
