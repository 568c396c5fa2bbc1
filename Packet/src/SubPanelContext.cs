using UnityEngine;

// A part of a panel kept in its own prefab; PanelContext instantiates it under the panel and assigns the panel's field of its type.
public class SubPanelContext : MonoBehaviour
{
}
