using UnityEngine;

// on a skirt part: how far (degrees) the arms must stay off the body
public class SkirtWidthInfoForArmLock : MonoBehaviour
{
	public float width;
}
