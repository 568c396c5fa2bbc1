/*
 * Writes a badge count into its text label and shows "9+" for any value above 9.
 */
using UnityEngine;
using UnityEngine.UI;

public class HelperAlarmScript : MonoBehaviour {
    #region declaration

    [SerializeField] private Text _cnt;

    #endregion

    #region logic

    public void SetText(int cnt) {
        if (cnt > 9) _cnt.text = "9+";
        else _cnt.text = cnt.ToString();
    }
    
    #endregion
}
