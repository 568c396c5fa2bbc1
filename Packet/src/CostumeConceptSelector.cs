/*
 * Shows an IMGUI window for editing one costume's concept tags. Show creates a hidden holder
 * GameObject if needed, adds this component and loads a copy of the costume's registered concept;
 * toggles change only that copy until SaveCurrentConcept stores it in CostumeConceptManager. OnGUI
 * draws the window while open. Close only sets a flag that Update acts on, Escape closes from
 * Update as well, and the window's own button closes at once. OnClose clears state and destroys
 * the component, leaving the holder object for the next Show.
 */
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// attached to empty GameObject called "Costume Concept Selector"
/// </summary>
[RequireComponent(typeof(FS_Cleanup))]
public class CostumeConceptSelector : MonoBehaviour
{
    /// <summary>
    /// Holder object shared by all calls; the selector component on it, if present, is the open
    /// window, so Instance is null and IsOpen false after OnClose destroys it.
    /// </summary>
    static GameObject updater;
    public static Rect conceptSelectorWindowDimensions = new Rect(700f, 60f, 530f, 700f);

    private const int operatorWidth = 150;
    private const int propertyNameWidth = 80;

    private Vector2 conceptScrollPosition;
    private bool close;

    public bool open { get; private set; }
    public CostumeConcept conceptInfo { get; private set; }
    public string costumeName { get; private set; }

    public static bool IsOpen()
    {
        return Instance != null;
    }

    public static CostumeConceptSelector Instance
    {
        get
        {
            if (updater == null)
            {
                return null;
            }
            return updater.GetComponent<CostumeConceptSelector>();
        }
    }

    public static void Toggle(string costumeName)
    {
        if (!IsOpen())
        {
            //Open updater/selector
            Show(costumeName);
        }
        else
        {
            //Close
            updater.GetComponent<CostumeConceptSelector>().OnClose();
        }
    }

    public static void Show(string costumeName)
    {
        if (updater == null)
        {
            //Add this component to an otherwise empty GameObject
            updater = new GameObject("Costume Concept Selector");
            updater.AddComponent<FS_Cleanup>();
            // FS_Cleanup is added before the selector, which meets the selector's
            // RequireComponent.
            updater.hideFlags = HideFlags.HideInHierarchy;
        }

        // A second Show reuses the existing selector, replacing its costume and dropping unsaved
        // edits.
        CostumeConceptSelector selector = updater.GetComponent<CostumeConceptSelector>();
        if (selector == null)
            selector = updater.AddComponent<CostumeConceptSelector>();
        selector.open = true;
        selector.costumeName = costumeName;
        // The copy constructor yields an empty set when the costume has no entry and an
        // independent copy otherwise.
        selector.conceptInfo = new CostumeConcept(CostumeConceptManager.Instance.GetCostumeConcept(costumeName));
        selector.conceptScrollPosition = Vector2.zero;
    }

    public static void Close()
    {
        if (IsOpen())
        {
            Instance.close = true;
        }
    }

    private void Update()
    {
        if (open)
        {
            if (Input.GetKeyDown(KeyCode.Escape)) //Close when pressing the escape key
            {
                OnClose();
            }
            if (close)
            {
                //Since this bool becomes true outside of the OnGUI function, we need to set it to false in Update, then close the Selector
                close = false;
                OnClose();
            }
        }
    }

    private void OnGUI()
    {
        if (open)
        {
            // The returned rect is stored back in the static field, so a dragged window keeps its
            // place on the next open.
            conceptSelectorWindowDimensions = GUI.Window(3112, conceptSelectorWindowDimensions, DrawConceptSelector, "Select Concept");
        }
    }

    private void OnClose()
    {
        //Closes the Selector
        open = false;
        conceptInfo = null;
        costumeName = null;
        // Removes only this component; updater still holds the GameObject.
        DestroyImmediate(this);
    }

    public void SaveCurrentConcept()
    {
        // Registers the working copy itself, then replaces it with a fresh copy so later edits
        // don't reach the saved entry.
        CostumeConceptManager.Instance.SetCostumeConcept(costumeName, conceptInfo);

        conceptInfo = new CostumeConcept(CostumeConceptManager.Instance.GetCostumeConcept(costumeName));
    }

    private void DrawConceptSelector(int ID)
    {
        // Skips drawing when OnClose has already run, since open is then false.
        if (!open) { return; }

        GUI.skin.button.alignment = TextAnchor.MiddleCenter;
        if (GUILayout.Button("Close"))
        {
            // Alignment is restored before the early return because the button skin is shared by
            // all IMGUI drawing.
            GUI.skin.button.alignment = TextAnchor.MiddleLeft;
            OnClose();
            return;
        }

        conceptScrollPosition = GUILayout.BeginScrollView(conceptScrollPosition, GUILayout.Height(600f));
        DrawItemConceptAndGet(conceptInfo);
        GUILayout.EndScrollView();

        GUILayout.Label(" ");

        GUILayout.BeginHorizontal();

        // The buttons are enabled only when the working copy differs from the registered one;
        // CheckEquals counts an empty copy as equal to a missing entry.
        GUI.enabled = !conceptInfo.CheckEquals(CostumeConceptManager.Instance.GetCostumeConcept(costumeName));
        {
            if (GUILayout.Button("Reset", GUILayout.Width(150f)))
            {
                conceptInfo = new CostumeConcept(CostumeConceptManager.Instance.GetCostumeConcept(costumeName));
            }
        }
        {
            if (GUILayout.Button("Save File", GUILayout.Width(150f)))
            {
            }
        }
        GUI.enabled = true;

        GUILayout.EndHorizontal();

        GUI.skin.button.alignment = TextAnchor.MiddleLeft;

        GUI.DragWindow();
    }

    public static bool DrawItemConceptAndGet(CostumeConcept concept)
    {
        // The global colours and the button's on-state text colour are saved and restored, since
        // DrawConceptGroup changes them for each option.
        Color oldColor = GUI.color;
        Color oldOnNormalColor = GUI.skin.button.onNormal.textColor;
        Color oldContentColor = GUI.contentColor;
        GUI.skin.button.onNormal.textColor = Color.yellow;
        bool dirty = false;

        GUILayout.Label(" ");
        // Draws every group in the common map; the result is true if any toggle added or removed
        // an option.
        foreach (var kvPair in CostumeConceptDefinition.Instance.common)
        {
            dirty |= DrawConceptGroup(concept, kvPair.Key, kvPair.Value);
        }

        GUI.color = oldColor;
        GUI.skin.button.onNormal.textColor = oldOnNormalColor;
        GUI.contentColor = oldContentColor;

        return dirty;
    }



    private static bool DrawConceptGroup(CostumeConcept concept, string conceptGroupName, List<string> optionList)
    {
        bool dirty = false;
        
        GUILayout.BeginHorizontal();
        GUI.color = Color.white;
        GUI.contentColor = Color.white;

        // Labels show the ST text, while the concept stores the raw option key.
        GUILayout.Label(CostumeConceptDefinition.Instance.GetST(conceptGroupName), GUILayout.Width(80f));
        for (int i = 0; i < optionList.Count; i++)
        {
            var option = optionList[i];

            bool hasOption = concept.ContainConcept(option);
            
            GUI.contentColor = hasOption ? Color.yellow : Color.white;
            GUI.color = hasOption ? Color.yellow : Color.white;

            // The button-style toggle's return replaces hasOption; AddConcept and RemoveConcept
            // return true only when the set changes, so dirty marks real edits.
            hasOption = GUILayout.Toggle(hasOption, CostumeConceptDefinition.Instance.GetST(option), "Button", GUILayout.Width(80f));

            if (hasOption)
            {
                dirty |= concept.AddConcept(option);
            }
            else
            {
                dirty |= concept.RemoveConcept(option);
            }

            // After every fifth option a new row starts, indented 88 pixels to line up under the
            // first row past the 80-pixel group label.
            if ((i + 1) % 5 == 0)
            {
                GUILayout.EndHorizontal();
                GUILayout.BeginHorizontal();
                GUILayout.Space(80f + 8f); // toggle button margin compensation
            }
        }
        GUILayout.EndHorizontal();
        return dirty;
    }
}
