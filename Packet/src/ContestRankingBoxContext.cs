/*
 * Shows one of three child objects, chosen by the box state, and remembers that state so GetState
 * can report it.
 */
using UnityEngine;

public class ContestRankingBoxContext : MonoBehaviour
{
    public enum BoxType
    {
        Locked,
        Normal,
        Opened
    }

    [SerializeField] private GameObject _objLocked;
    [SerializeField] private GameObject _objNormal;
    [SerializeField] private GameObject _objOpened;

    private BoxType boxType;

    public void SetState(BoxType boxType)
    {
        this.boxType = boxType;
        UpdateUI(boxType);
    }

    public BoxType GetState()
    {
        return this.boxType;
    }

    /// <summary>
    /// Each flag compares against a different enum member, so exactly one of the three children is
    /// active.
    /// </summary>
    private void UpdateUI(BoxType boxType)
    {
        _objLocked.SetActive(boxType == BoxType.Locked);
        _objNormal.SetActive(boxType == BoxType.Normal);
        _objOpened.SetActive(boxType == BoxType.Opened);
    }
}
