using UnityEngine;
using System.Collections.Generic;

// on a costume part that can be cut by another (a skirt over trousers): its uncut mesh, where it came from,
// whether it is cut now, and the part's left outline points (x, y at height z) used to choose the cut
public class SkinnedObject : MonoBehaviour
{
	public Mesh originalMesh;
	public Transform originalTransform;
	public bool isCut;
	public List<Vector3> leftDiaInfos = new List<Vector3>();
}
