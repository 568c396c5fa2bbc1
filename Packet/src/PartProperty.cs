/*
 * Stores an asset name and its prefab reference on a GameObject.
 */
using UnityEngine;

public class PartProperty : MonoBehaviour {
	public string assetName;
	public GameObject originalPrefab;
}
