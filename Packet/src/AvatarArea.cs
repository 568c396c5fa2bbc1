/*
 * Pins the object at the world origin recorded in Start, and each late frame cancels the parent's
 * world scale and forces the object onto the chosen layer.
 */
using UnityEngine;

public class AvatarArea : MonoBehaviour {
	Vector3 initPos ;
	Vector3 initScale;
	public int layer = 20;
	// Use this for initialization
	void Start () {
		transform.position = new Vector3(0,0,0);
		initPos = transform.position;
	}

	// Update is called once per frame
	void LateUpdate () {
		if(gameObject.layer != layer){
			NGUITools.SetLayer(gameObject, layer);
		}
		transform.position = initPos;
		Vector3 p_s = transform.parent.lossyScale;
		// Example: a parent lossyScale of (2, 0.5, 1) gives a localScale of (0.5, 2, 1), so the
		// world scale stays 1.
		transform.localScale = new Vector3(1f/p_s.x, 1f/p_s.y, 1f/p_s.z);
	}

	public void UpdateInitPos(){
		initPos = transform.position;
	}
}
