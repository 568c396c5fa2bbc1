/*
 * Lays out the child icons in a horizontal row and toggles their spacing between a narrow gap and
 * a wide gap. Each child either slides to its slot or snaps there.
 */
using UnityEngine;

public class FIconExpender : MonoBehaviour {

	public float notExpendedGap = 20;
	public float expendedGap = 140;

	public bool isExistMyIcon = false;
	public bool quickMove = false;
	
	private bool _expend = false;
	public bool expend {
		get {return _expend;}

		set {
			_expend = value;

			for (int i = 0; i < transform.childCount; ++i) {
				// The row grows leftward when this object sits right of world x=0. For example,
				// when expanded with an own icon and x>0, child 1 goes to -1*140*(1+1) = -280.
				var x = (transform.position.x > 0 ? -1 : 1) * (expend ? expendedGap : notExpendedGap) * (i + (isExistMyIcon ? 1 : 0));
				MoveEach(transform.GetChild(i), new Vector3(x, 0, 0));
			}

			// A quick move applies to this one layout only; later toggles animate again.
			quickMove = false;
		}
	}

	private void MoveEach(Transform child, Vector3 endPos) {
		if (quickMove) {
			child.localPosition = endPos;
		} else {
			Util.RollUp(this, 0.1f, child.localPosition, endPos, v => {child.localPosition = v;}, null, Util.EasedInOutValue);
		}
	}

	public void OnClick() {
		expend = !expend;
	}

	public void Dispose() {
		UIHelper.ClearChildren(transform);
	}
}
