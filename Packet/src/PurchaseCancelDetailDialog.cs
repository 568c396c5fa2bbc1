/*
 * Declares a modal panel with no members of its own.
 */
using UnityEngine;
using UnityEngine.UI;

public class PurchaseCancelDetailDialog : ModalPanel {
}
