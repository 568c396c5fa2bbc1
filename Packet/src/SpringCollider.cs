using UnityEngine;

// a capsule collider for spring bones: from this transform to its first child (or a sphere when it has none)
public class SpringCollider : MonoBehaviour
{
	public float radius = 0.1f;
	public ConsiderFlip considerFlip = ConsiderFlip.None;

	private CollisionSolver solver;

	public CollisionSolver Solver
	{
		get
		{
			if (solver == null)
			{
				// Built once from radius and considerFlip, so later changes to either don't reach
				// the solver.
				solver = new CollisionSolver(radius, considerFlip);
				// solver is already assigned here, so UpdateTranslate reading Solver doesn't
				// recurse.
				UpdateTranslate();
			}
			return solver;
		}
	}

	public void UpdateTranslate()
	{
		Vector3 origin = transform.position;
		Vector3 terminal = transform.childCount > 0 ? transform.GetChild(0).position : origin;
		Solver.UpdateTranslate(origin, terminal);
	}
}
