/*
 * Remembers one material the player is collecting and a target count. When a given reward map
 * contains that material, it shows a notice with the owned and needed counts.
 */
using System.Collections.Generic;

public class MaterialAcquisitionChecker {
    private static int needMaterialCnt = -1;
    private static string materialId;

    public static void SetMaterialInfo(string materialId, int needMaterialCnt) {
        MaterialAcquisitionChecker.materialId = materialId;
        MaterialAcquisitionChecker.needMaterialCnt = needMaterialCnt;
    }

    public static void Unset() {
        materialId = null;
        needMaterialCnt = -1;
    }

    #region wrapper

    public static void ShowIfNeeded(Dictionary<string, int> materialMap) {
        // Nothing is shown while no material is set.
        if (!string.IsNullOrEmpty(materialId)) {
            foreach (var material in materialMap) {
                if (material.Key == materialId) {
                    var owningCnt = GameData.Materials.GetCnt(materialId);
                    // Owning at least the needed count switches to the completion text. For
                    // example, 5 owned of 5 needed reports complete.
                    string textKey = owningCnt >= needMaterialCnt ? "textMaterialAcquisitionCompleteTemplate" : "textMaterialAcquisitionTemplate";
                    var notice = string.Format(ST.Get(textKey), ST.GetMaterialName(materialId), owningCnt, needMaterialCnt);
                    OverlayIconManager.Instance.ShowSimpleNotice(notice);
                    break;
                }
            }
        }
    }

    #endregion
}
