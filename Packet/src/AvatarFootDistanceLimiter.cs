/*
 * After animation each frame, moves the two knees, then the two feet, of the humanoid Animator
 * toward their midpoint when they are farther apart than the set limits.
 */
using UnityEngine;

// keeps knees and feet within a distance of each other (for tight skirts)
public class AvatarFootDistanceLimiter : MonoBehaviour
{
	public bool enable;
	public float maxDistOfKnees;
	public float maxDistOfFeet;

	private Animator animator;

	void Awake()
	{
		animator = GetComponent<Animator>();
	}

	void LateUpdate()
	{
		// Without an Animator on this object, or while disabled, the bones stay as animated.
		if (!enable || animator == null)
		{
			return;
		}
		Limit(animator.GetBoneTransform(HumanBodyBones.LeftLowerLeg), animator.GetBoneTransform(HumanBodyBones.RightLowerLeg), maxDistOfKnees);
		Limit(animator.GetBoneTransform(HumanBodyBones.LeftFoot), animator.GetBoneTransform(HumanBodyBones.RightFoot), maxDistOfFeet);
	}

	private static void Limit(Transform left, Transform right, float maxDist)
	{
		if (left == null || right == null)
		{
			return;
		}
		Vector3 center = (left.position + right.position) * 0.5f;
		Vector3 half = (right.position - center);
		// Example: bones 0.4 apart with a 0.3 limit end 0.15 either side of their unchanged
		// centre, along the same direction.
		if (half.magnitude * 2 <= maxDist)
		{
			return;
		}
		half = half.normalized * (maxDist * 0.5f);
		left.position = center - half;
		right.position = center + half;
	}
}
