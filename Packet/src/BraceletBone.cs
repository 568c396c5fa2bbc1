/*
 * Simulates a bracelet ring sliding on a limb using four check points around the bone's local X
 * axis. Init, which needs the transform cached in Awake, sets the ring radius and seeds current
 * and previous tip positions. UpdateAll then runs three stages in order: a Verlet step with
 * gravity and friction, a rigid push out of the spring collider, and an update that averages the
 * tips into the bone position, clamps it near the collider's restricted span, applies static
 * friction and rebuilds the tips from the new transform. Each frame therefore starts from an
 * undistorted ring.
 */
using UnityEngine;

public class BraceletBone : JiggleBone
{
    //Tip을 Bracelet 주위로 4개 배치한다. 
    private const int collideCheckPointCnt = 4;
	/// <summary>
	/// The array is sized to four here while the loops use collideCheckPointCnt, so both must
	/// change together.
	/// </summary>
	private Vector3[] collideCheckPoints = new Vector3[4];

    public static float StaticFrictionFactor = 0.15f;
    public static float DynamicFrictionFactor = 0.25f;
    public static Vector3 gravity = new Vector3(0, -1f, 0);
    public static float RestrictionDistFromCollider = 0.01f;
	/// <summary>
	/// Scales the radius and distance limits into scene units: a radius of 3.5 becomes a ring of
	/// 0.035.
	/// </summary>
	private float scaleFactor = 0.01f;

	public float RestrictionDownSideFromCollider = 0.6f;
	public float RestrictionUpSideFromCollider = 0.9f;
	private float _radiusOfBracelet;
	public float radiusOfBracelet
	{
		get{ return _radiusOfBracelet; }
		// Rebuilds the check points at 0°, 90°, 180° and 270°: (0,r,0), (0,0,r), (0,-r,0),
		// (0,0,-r) with r = value * scaleFactor.
		set
		{
			_radiusOfBracelet = value;
			float scaledRadius = _radiusOfBracelet * scaleFactor;
			for(int i=0; i<collideCheckPointCnt; i++)
			{
				float radian = i * 90 * Mathf.Deg2Rad;
				float y = scaledRadius * Mathf.Cos(radian);
				float z = scaledRadius * Mathf.Sin(radian);
				collideCheckPoints[i] = new Vector3(0, y, z);
			}
		}
	}

    /*충돌을 위해 Spring의 Collider 를 이용한다.
     * 차후 여러개의 collider가 등장할 것에 대비해 확장성을 높인 구조로 설정하고 있다.
     */
    private CollisionSolver springCollider;
    private Transform trs;

    private Vector3[] currTipPos, prevTipPos, prevLocalTipPos;
    private Vector3 prevLocalPos;

    void Awake()
    {
		trs = transform;
    }

    public void Init(SpringCollider colliderCandidate)
    {
		// Setting the radius fills collideCheckPoints, which the loop below transforms into
		// world-space tips.
		radiusOfBracelet = 3.5f;
        springCollider = colliderCandidate.Solver;
        currTipPos = new Vector3[collideCheckPointCnt];
        prevTipPos = new Vector3[collideCheckPointCnt];
        prevLocalTipPos = new Vector3[collideCheckPointCnt];
        for (int i = 0; i < collideCheckPointCnt; i++)
        {
			currTipPos[i] = trs.TransformPoint(collideCheckPoints[i]);
			prevTipPos[i] = trs.TransformPoint(collideCheckPoints[i]);
			// Previous tips are also stored in the parent's space so friction can measure movement
			// relative to the limb rather than the world.
			prevLocalTipPos[i] = trs.parent.InverseTransformPoint(prevTipPos[i]);
        }

		prevLocalPos = trs.localPosition;
    }

    public override void ResetStatus()
    {
    }

    public void UpdateAll()
    {
        UpdateExternalForce();
        UpdateCollider();
        UpdatePosition();
    }

    /* BraceletBone의 매 frame 위치 갱신을 위해 주어지는 외력
     * 마찰력과 중력을 고려하고 있다. */
    void UpdateExternalForce()
    {
        // deltaT2 uses the real frame time for the Verlet term, while forces are divided by the
        // fixed deltaT of 1/3600.
        float deltaT2 = Time.deltaTime * Time.deltaTime;
        float deltaT = 1f/3600f;
        for (int i = 0; i < collideCheckPointCnt; i++)
        {
            Vector3 pos = currTipPos[i];
			// Example: (0,-1,0) * 0.01 / (1/3600) gives a gravity force of (0,-36,0).
			Vector3 externalForce = gravity * scaleFactor / deltaT;
            Vector3 localTipPos = trs.parent.InverseTransformPoint(currTipPos[i]);
            // Previous minus current local tip, turned back into world space, points against the
            // tip's slide along the limb, so this friction term resists that slide.
            Vector3 worldDelta = trs.parent.TransformVector(prevLocalTipPos[i] - localTipPos);
            externalForce += worldDelta * DynamicFrictionFactor/deltaT;

            // Verlet step: new = 2*current - previous + force*dt², so velocity comes only from the
            // last two positions.
            currTipPos[i] = currTipPos[i] - prevTipPos[i] + currTipPos[i] + externalForce * deltaT2;
            prevTipPos[i] = pos;
            prevLocalTipPos[i] = trs.parent.InverseTransformPoint(pos);
        }
    }

    /* collider로부터 밀어내기가 적용됨
     * BraceletBone 고리에 구형 Collider가 위치한지 거리를 확인하고
     * 충돌한 tip들의 보정량을 합산해 위치 보정.
     */
    void UpdateCollider()
    {
		// Corrections from every penetrating tip are summed and added to all four tips, so the
		// ring moves as one piece instead of deforming.
		Vector3 cumForce = Vector3.zero;
        for (int i = 0; i < collideCheckPointCnt; i++)
        {
            Vector3 ptInCollider = springCollider.GetMinDistPos(currTipPos[i]);
            float dist = Vector3.Distance(currTipPos[i], ptInCollider);
            // A tip within the collider radius of its nearest point is moved to the surface along
            // the line from that point; a tip exactly on that point normalises to zero and adds no
            // correction.
            if (dist <= springCollider.radius)
            {
                Vector3 dir = (currTipPos[i] - ptInCollider).normalized;
				cumForce += (ptInCollider + dir * springCollider.radius) - currTipPos[i];
            }
        }
        for (int i = 0; i < collideCheckPointCnt; i++)
        {
			currTipPos[i] = currTipPos[i] + cumForce;
        }
    }

    /* 현재 위치(고리 4 tip 평균) 갱신
     * 충돌 돌출점을 제한 영역 사이로 조정한 후
     * 현재 위치 와의 거리가 허용 오차를 넘는지 확인(미끄러짐)
     */
    void UpdatePosition()
    {
        Vector3 sum = Vector3.zero;
        for (int i = 0; i < collideCheckPointCnt; i++)
            sum += currTipPos[i];
        // The ring centre is the mean of the four tips.
        Vector3 currPos = sum / collideCheckPointCnt;

        Vector3 prevColliderProjectPos = springCollider.GetMinDistPosByRestrictionRatio(currPos, RestrictionDownSideFromCollider, RestrictionUpSideFromCollider);

        float distFromProj = Vector3.Distance(currPos, prevColliderProjectPos);
        // Limit is 0.01 * 0.01 = 0.0001; a centre 0.0003 from the projected point is placed 0.0001
        // from it in the same direction.
        if (distFromProj > RestrictionDistFromCollider*scaleFactor)
        {
            Vector3 dir = (currPos - prevColliderProjectPos).normalized;
            trs.position = prevColliderProjectPos + dir*RestrictionDistFromCollider*scaleFactor;
        }
        else
        {
            trs.position = currPos;
        }

        float deltaT2 = Time.deltaTime * Time.deltaTime;
        // Movement since the last kept local position, scaled by dt²; below StaticFrictionFactor *
        // 1e-5 (1.5e-6 by default) the bone snaps back to that position, otherwise the new one is
        // kept.
        float posChangeMagnitude = (trs.parent.InverseTransformPoint(transform.position) - prevLocalPos).magnitude * deltaT2;
        if (posChangeMagnitude < StaticFrictionFactor * 0.00001f)
            trs.localPosition = prevLocalPos;
        else
            prevLocalPos = trs.parent.InverseTransformPoint(trs.position);

        float scaledRadius = radiusOfBracelet * scaleFactor;
		for (int i = 0; i < collideCheckPointCnt; i++)
        {
            // Same layout as the radius setter (2π/4 steps), rebuilt from the settled transform so
            // any spread between tips is dropped.
            float radian = i * 2 * Mathf.PI / collideCheckPointCnt;
            float y = scaledRadius * Mathf.Cos(radian);
            float z = scaledRadius * Mathf.Sin(radian);
			currTipPos[i] = trs.TransformPoint(new Vector3(0, y, z));
        }
    }

    bool debug = true;

    /// <summary>
    /// Draws each tip as a small red wire sphere while selected.
    /// </summary>
    void OnDrawGizmosSelected()
    {
        if (debug && currTipPos != null)
        {
            foreach (Vector3 colliderPos in currTipPos)
            {
                Gizmos.color = Color.red;
                Gizmos.DrawWireSphere(colliderPos, this.scaleFactor * 0.5f);
            }
        }
    }
}
