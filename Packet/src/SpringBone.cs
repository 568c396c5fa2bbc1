/*
 * Simulates one bone of a secondary-motion chain as a Verlet point at the bone's tip, then turns
 * the bone to face that point. Setup comes first: Awake caches the rest rotation, gravity angles
 * and the pre-scaled stiffness vector. SetChildBone then fixes the child, the spring length and
 * the per-sphere radii that every update reads. Each step runs UpdateSpring, then either
 * UpdateCollision overload and UpdateLengthConstraint as the caller chooses, and UpdateRotation
 * last, which writes the result back to the transform. FinalizeImport builds the collider name
 * list from where the bone sits against the "Bip01" skeleton, applies the ignore and force lists,
 * and writes this bone's name into the next bone's previousName.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;

/// <summary>
/// Bone for secondary animation
/// </summary>
public class SpringBone : JiggleBone
{
    // inspector input
    public Transform child;  // child bone, aim target
    /// <summary>
    /// Fractions of the root-to-tip segment where collision spheres sit: 0 is the bone root and 1
    /// is the tip. GetRadius blends each sphere's radius between this bone's radius and the
    /// parent's by the same fraction.
    /// </summary>
    public List<float> collisionDivision = new List<float>() { 1.0f };
    /// <summary>
    /// Static, so every SpringBone shares one local axis. It points from the bone toward its child
    /// and drives both the stiffness pull and the aim in UpdateRotation.
    /// </summary>
    public static Vector3 boneAxis = new Vector3(-1.0f, 0.0f, 0.0f); // axis for child bone
    public string nextName;
    public string previousName;
    /// <summary>
    /// Only read when premultiplied in Awake or SetStiffnessForce, so writing this field after
    /// Awake has no effect on the simulation.
    /// </summary>
    public float stiffnessForce = 0.005f; // force for restoring to parent bone direction
    /// <summary>
    /// Multiplies (prevTipPos - currTipPos), the negative of the last step's velocity, so larger
    /// values damp motion more.
    /// </summary>
    public float dragForce = 0.1f;       // force for delaying from parent movement direction
    /// <summary>
    /// Added to the tip's force each step as a fixed world-space offset, with no deltaTime scaling.
    /// </summary>
    private Vector3 springForce = new Vector3(0, -0.0001f, 0);  // additional force in world space
    /// <summary>
    /// Multiplied once by lossyScale.x in Awake. This unblended value is used for tip-sphere and
    /// root-edge collision.
    /// </summary>
    public float radius = 0.01f;
    public List<string> colliderNames; // list of collider names, for inspector setting
    public SpringBoneAxisRestriction axisRestriction = SpringBoneAxisRestriction.None;
    /// <summary>
    /// Zero disables the limit. It is compared with Mathf.Acos of the quaternion dot product
    /// between the current and rest local rotations.
    /// </summary>
    public float angleRestriction = 0;
    /// <summary>
    /// 0 turns gravity off, 1 replaces the desired rotation with the gravity rotation, and values
    /// in between blend the two with Quaternion.Lerp.
    /// </summary>
    public float gravityRatio = 0;

    public SpringBoneLinkMode linkMode = SpringBoneLinkMode.CharacterSpace;
    public float lengthMaxRatio = 1.5f;

    /// <summary>
    /// Used by the collision methods whenever no dynamicColliders list is passed.
    /// </summary>
    private List<CollisionSolver> colliders = new List<CollisionSolver>();  // colliders of other specific objects
    private List<string> forceColliders;
    private List<string> ignoreColliders;

    public bool debug = true;  // draw Gizmo
    public bool forceSelfCollision = false;
    public bool rootBoneEdgeCollide = false;
    /// <summary>
    /// Multiplied with the global manager's dynamicRatio in UpdateRotation. A product of 1 applies
    /// the full aim rotation, and smaller values blend toward the rotation UpdateSpring set.
    /// </summary>
    public float dynamicRatio = 1;  // control MonoSingleton<GlobalPhysicManager>.instance.dynamicRatio
    /// <summary>
    /// None skips all collision. Body skips collision only when a dynamicColliders list is passed.
    /// </summary>
    public SpringBoneCollisionType collisionType = SpringBoneCollisionType.Body_Preserved;

    // For optimization
    private Vector3 boneAxisXstiffnessForceX60;

    // For gravity
    public Quaternion gravityDirection;
    /// <summary>
    /// Euler angles of gravityDirection read in Awake. X and Z are used, and Y is replaced by the
    /// current yaw.
    /// </summary>
    private float eulerGravityX;
    private float eulerGravityY;
    private float eulerGravityZ;

    // For link mode
    private float springLength;
    /// <summary>
    /// Rest local rotation captured in Awake. It is the target of ResetStatus, Local link mode, the
    /// angle and axis restrictions and FollowOriginalPosition.
    /// </summary>
    private Quaternion localRotation;
    /// <summary>
    /// Product of every consecutive SpringBone ancestor's rest local rotation with this one's own,
    /// built by CalcCharacterSpaceRotation.
    /// </summary>
    private Quaternion characterSpaceRotation;
    /// <summary>
    /// Ancestors that carry a SpringBone, ordered from the topmost down to the direct parent.
    /// </summary>
    private List<Transform> parentList;
    private SpringBone parentSpringBone;
    private Transform parentTransform;
    private Transform trs;

    // Updated vectors
    public Vector3 currTipPos;
    /// <summary>
    /// Tip position from the previous step. currTipPos minus this is the Verlet velocity.
    /// </summary>
    private Vector3 prevTipPos;

    /// <summary>
    /// Set to trs in UpdateSpring. Because it is the same Transform, UpdateRotation's Lerp starts
    /// from whatever rotation the transform has at that point.
    /// </summary>
    private Transform org;

    // For nextBone
    public SpringBone nextBone;
    public SpringBone previousBone;
    /// <summary>
    /// Set by SetNextBone and intended as the limit passed to UpdateLengthConstraint.
    /// </summary>
    public float maxTipDistance;

    // For breast
    public BoneType boneType;

    /// <summary>
    /// Kept in sync with nextBone and previousBone by UpdateStitchStatus. UpdateCollision compares
    /// isStitchedAnySide with the parent's value to pick a collision path.
    /// </summary>
    private bool isStitchedBothSide = false;
    private bool isStitchedAnySide = false;

    // Cached data
    private List<float> cachedRadius;
    /// <summary>
    /// Passed to GetMinDistPos in root-edge collision.
    /// </summary>
    private const float edgeCollisionSkipRatio = 0.3f; // Fall back to tip sphere only

    /// <summary>
    /// Fills CNStrArr in enum value order, replacing underscores with spaces and appending "_". For
    /// example, L_Thigh becomes "L Thigh_" and Head becomes "Head_".
    /// </summary>
    static SpringBone()
    {
        foreach (CN c in System.Enum.GetValues(typeof(CN)))
        {
            string s = c.ToString();
            s = s.Replace('_', ' ');
            CNStrArr.Add(s + "_");
        }
    }

    /// <summary>
    /// Stored for InitColliderNames, so these setters must run before FinalizeImport to take
    /// effect.
    /// </summary>
    public void SetForceColliders(List<string> forceColliders) => this.forceColliders = forceColliders;
    public void SetIgnoreColliders(List<string> ignoreColliders) => this.ignoreColliders = ignoreColliders;
    /// <summary>
    /// A null argument keeps the current list. Otherwise the caller's list is kept and a final 1 is
    /// appended to it so the last sphere sits at the tip; for example, [0.5] becomes [0.5, 1]. Call
    /// this before SetChildBone, which sizes cachedRadius from the list.
    /// </summary>
    public void SetCollisionDivision(List<float> cd)
    {
        if (cd == null)
        {
            return;
        }
        collisionDivision = cd;
        collisionDivision.Add(1);
    }

    /// <summary>
    /// Returns true only when both sides have the nextBone and previousBone, respectively
    /// </summary>
    public bool IsStitchedBothSide() => isStitchedBothSide;

    /// <summary>
    /// Returns true when either side has the nextBone or previousBone
    /// </summary>
    public bool IsStitchedAnySide() => isStitchedAnySide;

    /// <summary>
    /// Clears both links and both stitch flags without touching the bones on the other side.
    /// </summary>
    public void InitNextBoneInfo()
    {
        nextBone = null;
        previousBone = null;
        isStitchedBothSide = false;
        isStitchedAnySide = false;
    }

    /// <summary>
    /// maxTipDistance is taken from the children's current positions. For example, children 0.2
    /// apart with a ratio of 1.5 give 0.3. nextBone must already have its child set.
    /// </summary>
    public void SetNextBone(SpringBone nextBone, float lengthMaxRatio)
    {
        this.nextBone = nextBone;
        this.maxTipDistance = Vector3.Distance(child.position, nextBone.child.position) * lengthMaxRatio;

        UpdateStitchStatus();
    }

    public void SetPreviousBone(SpringBone previousBone)
    {
        this.previousBone = previousBone;
        UpdateStitchStatus();
    }

    // For optimization

    public void SetStiffnessForce(float s)
    {
        // Recomputes the cached stiffness vector. Going through this method is the only way a new
        // stiffness reaches UpdateSpring after Awake.
        this.stiffnessForce = s;
        this.boneAxisXstiffnessForceX60 = boneAxis * this.stiffnessForce * 60;
    }

    private void UpdateStitchStatus()
    {
        this.isStitchedBothSide = this.nextBone != null && this.previousBone != null;
        this.isStitchedAnySide = this.nextBone != null || this.previousBone != null;
    }

    /// <summary>
    /// Must run before SetChildBone and before any child SpringBone runs
    /// CalcCharacterSpaceRotation, since both read trs or localRotation.
    /// </summary>
    private void Awake()
    {
        trs = transform;
        this.localRotation = transform.localRotation;

        // The name check ignores case, so "Breast_L" and "breast_l" both give BoneType.Breast.
        if (this.name.ToLower().Contains("breast"))
        {
            this.boneType = BoneType.Breast;
        }
        else
        {
            this.boneType = BoneType.Normal;
        }

        // Reads gravityDirection as it stands when Awake runs. A later InitGravity does not
        // refresh these cached angles.
        Vector3 euler = this.gravityDirection.eulerAngles;
        this.eulerGravityX = euler.x;
        this.eulerGravityY = euler.y;
        this.eulerGravityZ = euler.z;

        this.boneAxisXstiffnessForceX60 = SpringBone.boneAxis * this.stiffnessForce * 60;

        // Only the x component of the world scale is used, so non-uniform scale affects the radius
        // through x alone.
        this.radius *= transform.lossyScale.x;
    }

    /// <summary>
    /// Picks the child that lies closest to this bone's local x axis, scoring each by its distance
    /// from that axis divided by |x|. For example, (0.1, 0.01, 0) scores 0.1 and (0.05, 0.05, 0)
    /// scores 1, so the first wins. Ties keep the earlier child. A child with x = 0 scores infinity
    /// or NaN and loses every comparison. An empty list fails at children[0].
    /// </summary>
    public void SetChildBone(List<Transform> children)
    {
        float minDistance = 9999;
        int minIndex = 0;
        for (int i = 0; i < children.Count; i++)
        {
            Vector3 p = children[i].localPosition;
            float distance = Mathf.Abs(Mathf.Sqrt(p.y * p.y + p.z * p.z) / p.x);
            if (distance < minDistance)
            {
                minDistance = distance;
                minIndex = i;
            }
        }
        SetChildBone(children[minIndex]);
    }

    /// <summary>
    /// Equal currTipPos and prevTipPos start the tip with zero velocity. The radius cache is built
    /// from collisionDivision as it stands at this call.
    /// </summary>
    public void SetChildBone(Transform child)
    {
        this.child = child;
        this.parentTransform = trs.parent;
        this.parentSpringBone = parentTransform.GetComponent<SpringBone>();
        this.springLength = Vector3.Distance(trs.position, child.position);
        this.currTipPos = child.position;
        this.prevTipPos = child.position;
        if (this.linkMode == SpringBoneLinkMode.CharacterSpace)
        {
            // Only CharacterSpace mode needs the ancestor chain. In Local mode parentList stays
            // unset.
            CalcCharacterSpaceRotation();
        }

        this.cachedRadius = new List<float>();
        for (int i = 0; i < collisionDivision.Count; i++)
        {
            this.cachedRadius.Add(this.GetRadius(i));
        }
    }

    /// <summary>
    /// Linear blend of the two radii. With radius 0.02, a parent radius of 0.01 and a ratio of 0.5,
    /// the result is 0.015. Without a parent SpringBone the parent radius counts as 0, so the same
    /// ratio gives 0.01.
    /// </summary>
    private float GetRadius(int collisionDivisionIndex)
    {
        var ratio = this.collisionDivision[collisionDivisionIndex];
        var parentRadius = this.parentSpringBone == null ? 0 : this.parentSpringBone.radius;
        return this.radius * ratio + parentRadius * (1 - ratio);
    }

    public void SetColliders(List<CollisionSolver> c) => colliders = c;

    #region Updates

    /// <summary>
    /// Restores the rest rotation first so child.position reflects the rest pose, then puts both
    /// tip positions there, which zeroes the velocity.
    /// </summary>
    public override void ResetStatus() {
        trs.localRotation = localRotation;
        currTipPos = child.position;
        prevTipPos = child.position;
    }


    /// <summary>
    /// Walks up while each parent has a SpringBone and stops at the first that does not. It uses
    /// each ancestor's Awake-captured localRotation, so those Awake calls must already have run.
    /// </summary>
    private void CalcCharacterSpaceRotation()
    {
        this.characterSpaceRotation = this.localRotation;
        Transform t = trs;
        this.parentList = new List<Transform>();
        while (true)
        {
            Transform parent = t.parent;
            SpringBone springBone = parent.GetComponent<SpringBone>();
            if (springBone == null)
            {
                break;
            }
            this.characterSpaceRotation = springBone.localRotation * this.characterSpaceRotation;
            this.parentList.Insert(0, parent);
            t = parent;
        }
    }

    /// <summary>
    /// In CharacterSpace mode, the loop undoes the ancestors' current local rotations from the top
    /// down. The world rotation then equals the rest-pose world rotation relative to the first
    /// non-SpringBone ancestor, however far the spring parents have swung.
    /// </summary>
    public Quaternion GetDesiredLocalRotation()
    {
        Quaternion desiredLocalRotation;
        switch (this.linkMode)
        {
            // Any link mode value not listed falls through to Local.
            default:
            case SpringBoneLinkMode.Local:
                desiredLocalRotation = this.localRotation;
                break;
            case SpringBoneLinkMode.CharacterSpace:
                desiredLocalRotation = characterSpaceRotation;
                for (int i = 0; i < parentList.Count; i++)
                {
                    desiredLocalRotation = Quaternion.Inverse(parentList[i].localRotation) * desiredLocalRotation;
                }
                break;
        }

        // Keeps the yaw of the current desired world rotation and takes pitch and roll from
        // gravityDirection. The result is converted back to local space through the parent's
        // rotation.
        if (this.gravityRatio > 0)
        {
            Quaternion parentRotation = this.parentTransform.rotation;
            Vector3 currentEuler = (parentRotation * desiredLocalRotation).eulerAngles;
            Quaternion desiredGravityRotation = Quaternion.Inverse(parentRotation) * Quaternion.Euler(this.eulerGravityX, currentEuler.y, this.eulerGravityZ);
            if (this.gravityRatio == 1)
            {
                desiredLocalRotation = desiredGravityRotation;
            }
            else
            {
                desiredLocalRotation = Quaternion.Lerp(desiredLocalRotation, desiredGravityRotation, this.gravityRatio);
            }
        }
        return desiredLocalRotation;
    }

    /// <summary>
    /// One Verlet step. movementCancelAmount shifts both stored positions by the same amount, so it
    /// moves the tip without adding velocity. The rotation is reset to the desired rotation before
    /// the force is computed, so the stiffness pull points along the rest axis in world space.
    /// </summary>
    public void UpdateSpring(Vector3 movementCancelAmount, bool forceQuickCollisionMove = false)
    {
        this.prevTipPos += movementCancelAmount;
        this.currTipPos += movementCancelAmount;
        org = trs;

        trs.localRotation = this.GetDesiredLocalRotation();

        // Scaling by 60 * deltaTime makes the pull equal stiffnessForce per step at 60 frames per
        // second. At 30 frames per second it is doubled per step.
        Vector3 force = trs.rotation * this.boneAxisXstiffnessForceX60 * Time.deltaTime;
        force += (this.prevTipPos - this.currTipPos) * this.dragForce;
        force += this.springForce; // additional force in world space

        Vector3 temp = this.currTipPos;
        // Next position = current + (current - previous) + force. For example, current (0,1,0),
        // previous (0,0.9,0) and zero force give (0,1.1,0) before the length projection below.
        this.currTipPos = (this.currTipPos - this.prevTipPos) + this.currTipPos + force;
        this.currTipPos = (this.currTipPos - trs.position).normalized * this.springLength + trs.position;
        this.prevTipPos = temp;
    }

    /// <summary>
    /// Resolves collision for the band between this bone's spheres and nextBone's spheres at each
    /// collisionDivision fraction, moving both tips. A pretest of NoIntersect skips one collider.
    /// AboveMaxY ends the scan of the remaining colliders for that division only, so the order of
    /// cols decides which colliders are still tested.
    /// </summary>
    public void UpdateCollision(SpringBone nextBone, bool considerFlip, List<CollisionSolver> dynamicColliders = null, bool forceQuickCollisionMove = false)
    {
        if (this.collisionType == SpringBoneCollisionType.Body && dynamicColliders != null)
        {
            return;
        }
        if (this.collisionType == SpringBoneCollisionType.None)
        {
            return;
        }
        var cols = dynamicColliders == null ? colliders : dynamicColliders;

        var trsPos = this.trs.position;
        var nextTrsPos = nextBone.trs.position;
        for (int i = 0; i < collisionDivision.Count; i++)
        {
            var d = collisionDivision[i];
            Vector3 localSphereCenter = (this.currTipPos - trsPos) * d + trsPos;
            Vector3 nextLocalSphereCenter = (nextBone.currTipPos - nextTrsPos) * d + nextTrsPos;
            var localRadius = this.cachedRadius[i];

            for (int j = 0; j < cols.Count; j++)
            {
                var col = cols[j];
                var pretest = col.PretestCollision(localSphereCenter, nextLocalSphereCenter, localRadius);
                if (pretest == CollisionPretestResult.NoIntersect)
                {
                    continue;
                }
                if (pretest == CollisionPretestResult.AboveMaxY)
                {
                    break;
                }
                Vector3 tipPos, nextTipPos;
                bool flip = false;
                float t, d1;
                if (considerFlip && col.considerFlip != ConsiderFlip.None)
                {
                    col.GetMinDistPos(localSphereCenter, nextLocalSphereCenter, out tipPos, out nextTipPos, out d1, out t, out flip, col.considerFlip == ConsiderFlip.InnerOnly, 0f);
                }
                else
                {
                    col.GetMinDistPos(localSphereCenter, nextLocalSphereCenter, out tipPos, out nextTipPos, out d1, out t, 0f);
                }
                // n runs from the first point GetMinDistPos returns to the second, and d2 is its
                // length. A flip result makes d2 negative, which always counts as a contact.
                Vector3 n = nextTipPos - tipPos;
                float d2 = n.magnitude;
                float dist = localRadius + col.radius;
                if (flip && d2 <= dist)
                {
                    d2 = -d2;
                }
                if (d2 <= dist)
                {
                    if (t < 0)
                    {
                        t = 0;
                    }
                    else if (t > 1)
                    {
                        t = 1;
                    }
                    // t, clamped to 0..1, splits the correction: this sphere gets the c * divide
                    // share and nextBone's sphere gets the t * divide share. At t = 0 all of diff
                    // goes to this sphere. At t = 0.5, divide is 0.5 and each sphere moves by a
                    // quarter of diff.
                    float c = 1 - t;
                    float divide = t * t + c * c;
                    // diff lies along n with length dist - d2, the overlap depth. With dist 0.03
                    // and a flipped d2 of -0.01, the factor is -4, so diff is -4n, of length 0.04
                    // and pointing the opposite way.
                    Vector3 diff = n * ((dist - d2) / d2);  // difference vector
                    localSphereCenter += diff * (c * divide);
                    this.currTipPos = (localSphereCenter - trsPos).normalized * this.springLength + trsPos;
                    // Setting prevTipPos equal to currTipPos removes the velocity the push would
                    // otherwise add. This applies only to this bone; nextBone's prevTipPos is left
                    // as it is.
                    if (forceQuickCollisionMove)
                    {
                        this.prevTipPos = this.currTipPos;
                    }
                    nextLocalSphereCenter += diff * (t * divide);
                    nextBone.currTipPos = (nextLocalSphereCenter - nextTrsPos).normalized * nextBone.springLength + nextTrsPos;
                }
            }
        }
    }

    /// <summary>
    /// Uses the paired-band overload with the parent when the parent is a SpringBone with the same
    /// any-side stitch status as this bone. Otherwise it uses root-edge collision when
    /// rootBoneEdgeCollide is set or dynamic colliders are passed, and tip-sphere collision in
    /// every other case.
    /// </summary>
    public void UpdateCollision(bool considerFlip, List<CollisionSolver> dynamicColliders = null, bool forceQuickCollisionMove = false)
    {
        if (this.collisionType == SpringBoneCollisionType.Body && dynamicColliders != null)
        {
            return;
        }
        if (this.collisionType == SpringBoneCollisionType.None)
        {
            return;
        }

        if (parentSpringBone != null && isStitchedAnySide == parentSpringBone.isStitchedAnySide)
        {
            UpdateCollision(parentSpringBone, considerFlip: considerFlip, dynamicColliders, forceQuickCollisionMove);
        }
        else
        {
            if (rootBoneEdgeCollide || dynamicColliders != null)
            {
                UpdateCollisionForRootEdge(considerFlip: considerFlip, dynamicColliders, forceQuickCollisionMove);
            }
            else
            {
                UpdateCollisionForTipSphereOnly(dynamicColliders, forceQuickCollisionMove);
            }
        }
    }

    /// <summary>
    /// Treats only the tip as a sphere with the unblended radius. On contact it places the tip
    /// exactly at the combined radius from the nearest collider point, then re-projects it to
    /// springLength.
    /// </summary>
    private void UpdateCollisionForTipSphereOnly(List<CollisionSolver> dynamicColliders = null, bool forceQuickCollisionMove = false)
    {
        var cols = dynamicColliders == null ? colliders : dynamicColliders;

        for (int j = 0; j < cols.Count; j++)
        {
            var col = cols[j];
            var pretest = col.PretestCollision(currTipPos, radius);
            if (pretest == CollisionPretestResult.NoIntersect)
            {
                continue;
            }
            if (pretest == CollisionPretestResult.AboveMaxY)
            {
                break;
            }
            Vector3 nearestPos = col.GetMinDistPos(currTipPos);

            // Collision!
            if (Vector3.Distance(currTipPos, nearestPos) <= radius + col.radius)
            {
                Vector3 normal = (currTipPos - nearestPos).normalized;
                currTipPos = normal * (radius + col.radius) + nearestPos;
                currTipPos = (currTipPos - trs.position).normalized * springLength + trs.position;
                if (forceQuickCollisionMove)
                {
                    this.prevTipPos = this.currTipPos;
                }
            }
        }
    }


    /// <summary>
    /// Tests the segment from the bone root to the tip. Since t + c is 1, the tip moves by diff /
    /// t: a contact at t = 0.5 moves the tip by twice diff, scaling a push near the root up to the
    /// tip.
    /// </summary>
    private void UpdateCollisionForRootEdge(bool considerFlip, List<CollisionSolver> dynamicColliders = null, bool forceQuickCollisionMove = false)
    {
        var cols = dynamicColliders == null ? colliders : dynamicColliders;

        for (int j = 0; j < cols.Count; j++)
        {
            var col = cols[j];
            var pretest = col.PretestCollision(currTipPos, trs.position, radius);
            if (pretest == CollisionPretestResult.NoIntersect)
            {
                continue;
            }
            if (pretest == CollisionPretestResult.AboveMaxY)
            {
                break;
            }

            Vector3 tipPos, nextTipPos;
            bool flip = false;
            float t, d;
        
            if (considerFlip && col.considerFlip != ConsiderFlip.None)
            {
                col.GetMinDistPos(trs.position, currTipPos, out tipPos, out nextTipPos, out d, out t, out flip, col.considerFlip == ConsiderFlip.InnerOnly, edgeCollisionSkipRatio);
            }
            else
            {
                col.GetMinDistPos(trs.position, currTipPos, out tipPos, out nextTipPos, out d, out t, edgeCollisionSkipRatio);
            }
            Vector3 n = nextTipPos - tipPos;
            float dist = n.magnitude;
            float combinedRadius = radius + col.radius;

            if (flip && dist <= combinedRadius)
            {
                dist = -dist;
            }

            if (dist <= combinedRadius)
            {
                if (t < 0)
                {
                    t = 0;
                }
                else if (t > 1)
                {
                    t = 1;
                }

                float c = 1 - t;
                Vector3 diff = n * ((combinedRadius - dist) / dist);  // difference vector

                currTipPos += diff * (t + c) / t;

                currTipPos = (currTipPos - trs.position).normalized * springLength + trs.position;
                if (forceQuickCollisionMove)
                {
                    this.prevTipPos = this.currTipPos;
                }
            }
        }
    }

    /// <summary>
    /// When the tips are farther apart than the limit, each moves half the excess toward the other.
    /// For example, d = 0.4 and a limit of 0.3 move each tip by 0.05. The tips are not re-projected
    /// to springLength here.
    /// </summary>
    public void UpdateLengthConstraint(SpringBone nextBone, float maxTipDistance)
    {
        Vector3 diff = nextBone.currTipPos - currTipPos;
        float d = diff.magnitude;
        if (d > maxTipDistance)
        {
            var diff2 = diff * ((d - maxTipDistance) / d / 2);
            currTipPos += diff2;
            nextBone.currTipPos -= diff2;
        }
    }

    /// <summary>
    /// q rotates the bone's current world axis onto the direction to the tip and is premultiplied,
    /// so it applies in world space. q is computed before FollowOriginalPosition runs and then
    /// composed onto the blended rotation, so moving that call would change the result.
    /// </summary>
    public void UpdateRotation()
    {
        Vector3 boneAxisWorld = trs.TransformDirection(SpringBone.boneAxis);
        Quaternion q = Quaternion.FromToRotation(boneAxisWorld, currTipPos - trs.position);
        if (MonoSingleton<GlobalPhysicManager>.instance && MonoSingleton<GlobalPhysicManager>.instance.followPositionRatio > 0)
        {
            this.FollowOriginalPosition(MonoSingleton<GlobalPhysicManager>.instance.followPositionRatio);
        }
        // Without a GlobalPhysicManager instance, the global factor counts as 1 and only this
        // bone's dynamicRatio applies.
        var combinedDynamicRatio = this.dynamicRatio * (MonoSingleton<GlobalPhysicManager>.instance ? MonoSingleton<GlobalPhysicManager>.instance.dynamicRatio : 1);
        if (combinedDynamicRatio == 1)
        {
            trs.rotation = q * trs.rotation;
        }
        else
        {
            trs.rotation = Quaternion.Lerp(org.rotation, q * trs.rotation, combinedDynamicRatio);
        }

        if (this.angleRestriction != 0)
        {
            float dot = Quaternion.Dot(trs.localRotation, this.localRotation);
            float rad = Mathf.Acos(dot);
            if (rad > this.angleRestriction)
            {
                // The blend weight back to rest is the excess fraction cubed. With a limit of 0.2
                // and an angle of 0.4, rat is 0.5 and the weight is 0.125, so the rotation is
                // eased back rather than clamped.
                float rat = (rad - this.angleRestriction) / rad;
                trs.localRotation = Quaternion.Lerp(trs.localRotation, this.localRotation, rat * rat * rat);
            }

        }

        if (this.axisRestriction != SpringBoneAxisRestriction.None)
        {
            // Works on the rotation relative to rest, zeroes one Euler component and recomposes
            // it. Restriction values other than y and z recompose the same rotation.
            Quaternion rot = Quaternion.Inverse(localRotation) * trs.localRotation;
            Vector3 euler = rot.eulerAngles;
            switch (this.axisRestriction)
            {
                case SpringBoneAxisRestriction.y:
                    euler.y = 0;
                    break;
                case SpringBoneAxisRestriction.z:
                    euler.z = 0;
                    break;
            }
            trs.localRotation = localRotation * Quaternion.Euler(euler);
        }
    }

    /// <summary>
    /// Moves the rotation and both tip positions the fraction rat toward the rest pose and the
    /// child. Because both points move by the same ratio, the velocity is scaled by (1 - rat); rat
    /// = 1 leaves none.
    /// </summary>
    public void FollowOriginalPosition(float rat)
    {
        trs.localRotation = Quaternion.Lerp(trs.localRotation, this.localRotation, rat);
        this.currTipPos = (this.child.position - this.currTipPos) * rat + this.currTipPos;
        this.prevTipPos = (this.child.position - this.prevTipPos) * rat + this.prevTipPos;
    }

    /// <summary>
    /// Draws one wire sphere per division. The tip sphere is yellow, or red when its radius is not
    /// positive, and inner spheres are grey. Nothing is drawn until SetChildBone has filled
    /// cachedRadius for every division.
    /// </summary>
    private void OnDrawGizmos()
    {
        if (debug)
        {
            if (this.cachedRadius == null || this.cachedRadius.Count < collisionDivision.Count)
            {
                return;
            }
            for (int i = 0; i < collisionDivision.Count; i++)
            {
                if (i == collisionDivision.Count - 1)
                {
                    if (cachedRadius[i] > 0)
                    {
                        Gizmos.color = Color.yellow;
                    }
                    else
                    {
                        Gizmos.color = Color.red;
                    }
                }
                else
                {
                    Gizmos.color = Color.grey;
                }
                if (this.cachedRadius != null && this.trs != null)
                {
                    Gizmos.DrawWireSphere((this.currTipPos - trs.position) * collisionDivision[i] + trs.position, this.cachedRadius[i]);
                }
            }
        }
    }
    #endregion

    #region Finalizations

    /// <summary>
    /// Two world positions of a bone segment, as filled by GetBonePosInfo: the bone's own position
    /// and one child's position.
    /// </summary>
    public class BonePosInfo
    {
        public Vector3 pos1;
        public Vector3 pos2;

        public BonePosInfo() { }
        public BonePosInfo(Vector3 pos1, Vector3 pos2)
        {
            this.pos1 = pos1;    // bone head pointing pos
            this.pos2 = pos2;    // bone tail pointing pos
        }
    }

    /// <summary>
    /// CNString indexes CNStrArr by the enum's integer value. Members must keep default sequential
    /// numbering from 0, or lookups return the wrong name.
    /// </summary>
    public enum CN
    {
        Head,
        Neck,
        Spine2,
        Spine1,
        Spine,
        Pelvis,
        Thigh,
        Calf,
        Foot,
        L_Thigh,
        L_Calf,
        L_Foot,
        R_Thigh,
        R_Calf,
        R_Foot,
        Clavicle,
        UpperArm,
        Forearm,
        Hand,
        L_Clavicle,
        L_UpperArm,
        L_Forearm,
        L_Hand,
        R_Clavicle,
        R_UpperArm,
        R_Forearm,
        R_Hand
    }

    public static List<string> CNStrArr = new List<string>();

    /// <summary>
    /// Returns the spaced name with its trailing "_". For example, CN.R_Forearm gives "R Forearm_".
    /// </summary>
    public static string CNString(CN n)
    {
        var ret = CNStrArr[(int)n];
        return ret;
    }

    /// <summary>
    /// Gravity is captured first, collider names are rebuilt next, and the next bone's previousName
    /// is set last. The three steps do not read one another's results.
    /// </summary>
    public void FinalizeImport()
    {
        InitGravity();
        InitColliderNames();
        InitPreviousBoneNameInfo();
    }

    /// <summary>
    /// Uses the world rotation at import as the gravity direction. Awake's cached angles only
    /// reflect it if Awake runs after this.
    /// </summary>
    private void InitGravity()
    {
        if (this.gravityRatio > 0)
        {
            gravityDirection = transform.rotation;
        }
    }

    /// <summary>
    /// Rebuilds colliderNames from scratch. The nearest biped ancestor picks arm, hand, hair or
    /// body rules, and height comparisons against skeleton segments add more names. Ignored names
    /// are removed before forced names are added, so a name on both lists ends up present.
    /// </summary>
    private void InitColliderNames()
    {
        // 이전에 이미 붙어있을 수 있으니 지운다
        if (colliderNames != null)
        {
            colliderNames.Clear();
        }
        Transform bone = GetJiggleBoneLinkedBiped(transform);
        // Segment from this bone to its first child jiggle bone, or a single point when it has
        // none. All height tests use world-space y.
        BonePosInfo boneRootTip = GetBonePosInfo(transform);

        // The arm and hand checks come before the head and body rules, so bones under an arm never
        // reach the height tests.
        if (bone.name.EndsWith("L UpperArm"))
        {
            // 왼팔
            colliderNames = new List<string>()
                {
                    CNString(CN.L_UpperArm),
                    CNString(CN.L_Forearm)
                };
        }
        else if (bone.name.EndsWith("R UpperArm"))
        {
            // 오른팔
            colliderNames = new List<string>()
                {
                    CNString(CN.R_UpperArm),
                    CNString(CN.R_Forearm)
                };
        }
        else if (bone.name.EndsWith("L Forearm") || bone.name.EndsWith("L Hand"))
        {
            // 왼손
            colliderNames = new List<string>()
                {
                    CNString(CN.L_Forearm),
                    CNString(CN.L_Hand),
                };
        }
        else if (bone.name.EndsWith("R Forearm") || bone.name.EndsWith("R Hand"))
        {
            // 오른손
            colliderNames = new List<string>()
                {
                    CNString(CN.R_Forearm),
                    CNString(CN.R_Hand),
                };
        }
        else
        {
            // Reference segments are searched by name suffix under the "Bip01" root. The second
            // argument picks the child that forms the segment tip.
            BonePosInfo headNeck = GetBonePosInfo(FindBiped("Neck"), "Head");
            BonePosInfo spine2Neck = GetBonePosInfo(FindBiped("Spine2"), "Neck");
            BonePosInfo spine1Spine2 = GetBonePosInfo(FindBiped("Spine1"), "Spine2");
            BonePosInfo spineSpine1 = GetBonePosInfo(FindBiped("Spine"), "Spine1");
            BonePosInfo RThighCalf = GetBonePosInfo(FindBiped("R Thigh"), "R Calf");
            BonePosInfo LThighCalf = GetBonePosInfo(FindBiped("L Thigh"), "L Calf");
            BonePosInfo RCalfFoot = GetBonePosInfo(FindBiped("R Calf"), "R Foot");
            BonePosInfo LCalfFoot = GetBonePosInfo(FindBiped("L Calf"), "L Foot");

            if (bone.name.EndsWith("Head"))
            {
                // 머리카락
                colliderNames = new List<string>()
                    {
                        CNString(CN.Head),
                        CNString(CN.UpperArm),
                        CNString(CN.Forearm),
                        CNString(CN.Hand)
                    };

                // Height halfway along the Neck-to-Head segment. One end of this bone below it is
                // enough to add the neck and clavicle colliders.
                float neckY = (headNeck.pos1.y + headNeck.pos2.y) / 2;
                if (boneRootTip.pos1.y < neckY || boneRootTip.pos2.y < neckY)
                {
                    // 목 이하는 목과 어깨 충돌 추가
                    colliderNames.Add(CNString(CN.Neck));
                    colliderNames.Add(CNString(CN.Clavicle));
                }

                // 이하로 같으면 충돌 추가
                if (PosInfoYLE(boneRootTip, headNeck.pos1.y))
                {
                    colliderNames.Add(CNString(CN.Spine2));
                }
                if (PosInfoYLE(boneRootTip, spine1Spine2.pos2.y))
                {
                    colliderNames.Add(CNString(CN.Spine1));
                }
                if (PosInfoYLE(boneRootTip, spine1Spine2.pos1.y))
                {
                    colliderNames.Add(CNString(CN.Spine));
                }
                if (PosInfoYLE(boneRootTip, spineSpine1.pos1.y))
                {
                    colliderNames.Add(CNString(CN.Pelvis));
                }
            }
            else
            {
                // 몸통
                colliderNames = new List<string>();

                // A world x below 0 at the bone's tip selects the left-side arm colliders, and any
                // other value selects the right.
                if (PosInfoYGE(boneRootTip, spine2Neck.pos1.y))
                {
                    if (boneRootTip.pos2.x < 0)
                    {
                        // 왼쪽
                        colliderNames.Add(CNString(CN.L_Clavicle));
                        colliderNames.Add(CNString(CN.L_UpperArm));
                        colliderNames.Add(CNString(CN.L_Forearm));
                    }
                    else
                    {
                        // 오른쪽
                        colliderNames.Add(CNString(CN.R_Clavicle));
                        colliderNames.Add(CNString(CN.R_UpperArm));
                        colliderNames.Add(CNString(CN.R_Forearm));
                    }
                }

                // Each spine collider is added when one end of this bone lies at or above the
                // segment's lower end and one end lies at or below its upper end.
                if (PosInfoYWithinPosInfo(boneRootTip, spine2Neck))
                {
                    colliderNames.Add(CNString(CN.Spine2));
                }

                if (PosInfoYWithinPosInfo(boneRootTip, spine1Spine2))
                {
                    colliderNames.Add(CNString(CN.Spine1));
                }

                if (PosInfoYWithinPosInfo(boneRootTip, spineSpine1))
                {
                    colliderNames.Add(CNString(CN.Spine));
                }

                // A bone whose biped ancestor is the pelvis never gets the pelvis collider.
                if (PosInfoYLE(boneRootTip, spineSpine1.pos1.y) && !bone.name.EndsWith("Pelvis"))
                {
                    colliderNames.Add(CNString(CN.Pelvis));
                }

                if (PosInfoYLE(boneRootTip, LThighCalf.pos1.y))
                {
                    // 허벅지 뒤집히면 골반 콜라이더와 충돌처리하기 위함
                    Vector3 thighPos = boneRootTip.pos2;
                    Vector3 rThigh1 = RThighCalf.pos1;
                    float rThighDist = Vector3.Distance(RThighCalf.pos1, RThighCalf.pos2);
                    Vector3 lThigh1 = LThighCalf.pos1;
                    float lThighDist = Vector3.Distance(LThighCalf.pos1, LThighCalf.pos2);

                    float rRCalfFootDist = Vector3.Distance(RThighCalf.pos1, RCalfFoot.pos2);
                    float rLCalfFootDist = Vector3.Distance(LThighCalf.pos1, LCalfFoot.pos2);

                    float d0 = Vector3.Distance(thighPos, rThigh1);
                    float d1 = Vector3.Distance(thighPos, lThigh1);

                    // Thresholds are ratios of thigh length. With a thigh of 0.4, a tip within
                    // 0.64 of either thigh root adds Thigh, beyond 0.32 adds Calf, and beyond 0.9
                    // of the thigh-root-to-foot distance adds Foot.
                    if (d0 <= rThighDist * 1.6f || d1 <= lThighDist * 1.6f)
                    {
                        colliderNames.Add(CNString(CN.Thigh));
                    }

                    if (d0 > rThighDist * 0.8f || d1 > lThighDist * 0.8f)
                    {
                        colliderNames.Add(CNString(CN.Calf));
                    }

                    if (d0 > rRCalfFootDist * 0.9f || d1 > rLCalfFootDist * 0.9f)
                    {
                        colliderNames.Add(CNString(CN.Foot));
                    }
                }
            }
        }

        // Only runs when SetIgnoreColliders was given a list. Forced names that are already
        // present are not added twice.
        if (ignoreColliders != null)
        {
            ProcessIgnoreColliders();
        }

        if (forceColliders != null)
        {
            for (int i = 0; i < forceColliders.Count; i++)
            {
                var forceCollider = forceColliders[i];
                if (!colliderNames.Contains(forceCollider))
                {
                    colliderNames.Add(forceCollider);
                }
            }
        }
    }

    /// <summary>
    /// Iterates in reverse so RemoveAt keeps the remaining indices valid. Ignoring a generic leg
    /// name also removes both sided names. Ignoring one side while the generic name is present
    /// swaps the generic name for the other side's: "Thigh_" with "L Thigh_" ignored becomes "R
    /// Thigh_".
    /// </summary>
    private void ProcessIgnoreColliders()
    {
        for (int i = colliderNames.Count - 1; i >= 0; i--)
        {
            if (ignoreColliders.Contains(colliderNames[i]))
            {
                colliderNames.RemoveAt(i);
            }
        }

        if (ignoreColliders.Contains(CNString(CN.Thigh)))
        {
            colliderNames.Remove(CNString(CN.L_Thigh));
            colliderNames.Remove(CNString(CN.R_Thigh));
        }

        if (ignoreColliders.Contains(CNString(CN.Calf)))
        {
            colliderNames.Remove(CNString(CN.L_Calf));
            colliderNames.Remove(CNString(CN.R_Calf));
        }

        if (ignoreColliders.Contains(CNString(CN.Foot)))
        {
            colliderNames.Remove(CNString(CN.L_Foot));
            colliderNames.Remove(CNString(CN.R_Foot));
        }

        if (ignoreColliders.Contains(CNString(CN.L_Thigh)) && colliderNames.Contains(CNString(CN.Thigh)))
        {
            colliderNames.Remove(CNString(CN.Thigh));
            colliderNames.Remove(CNString(CN.L_Thigh));
            colliderNames.AddUnique(CNString(CN.R_Thigh));
        }

        if (ignoreColliders.Contains(CNString(CN.R_Thigh)) && colliderNames.Contains(CNString(CN.Thigh)))
        {
            colliderNames.Remove(CNString(CN.Thigh));
            colliderNames.Remove(CNString(CN.R_Thigh));
            colliderNames.AddUnique(CNString(CN.L_Thigh));
        }

        if (ignoreColliders.Contains(CNString(CN.L_Calf)) && colliderNames.Contains(CNString(CN.Calf)))
        {
            colliderNames.Remove(CNString(CN.Calf));
            colliderNames.Remove(CNString(CN.L_Calf));
            colliderNames.AddUnique(CNString(CN.R_Calf));
        }

        if (ignoreColliders.Contains(CNString(CN.R_Calf)) && colliderNames.Contains(CNString(CN.Calf)))
        {
            colliderNames.Remove(CNString(CN.Calf));
            colliderNames.Remove(CNString(CN.R_Calf));
            colliderNames.AddUnique(CNString(CN.L_Calf));
        }

        if (ignoreColliders.Contains(CNString(CN.L_Foot)) && colliderNames.Contains(CNString(CN.Foot)))
        {
            colliderNames.Remove(CNString(CN.Foot));
            colliderNames.Remove(CNString(CN.L_Foot));
            colliderNames.AddUnique(CNString(CN.R_Foot));
        }

        if (ignoreColliders.Contains(CNString(CN.R_Foot)) && colliderNames.Contains(CNString(CN.Foot)))
        {
            colliderNames.Remove(CNString(CN.Foot));
            colliderNames.Remove(CNString(CN.R_Foot));
            colliderNames.AddUnique(CNString(CN.L_Foot));
        }
    }

    /// <summary>
    /// True only when both values lie in the closed range of the bounds, which may be given in
    /// either order.
    /// </summary>
    private bool Between(float p1, float p2, float bound1, float bound2)
    {
        float bound_min = Mathf.Min(bound1, bound2);
        float bound_max = Mathf.Max(bound1, bound2);
        return p1 >= bound_min && p1 <= bound_max && p2 >= bound_min && p2 <= bound_max;

    }


    /// <summary>
    /// True when either end of the segment is at or below the height.
    /// </summary>
    private bool PosInfoYLE(BonePosInfo posInfo, float compareY)
    {
        return posInfo.pos1.y <= compareY
            || posInfo.pos2.y <= compareY;
    }

    /// <summary>
    /// True when either end of the segment is at or above the height.
    /// </summary>
    private bool PosInfoYGE(BonePosInfo posInfo, float compareY)
    {
        return posInfo.pos1.y >= compareY
            || posInfo.pos2.y >= compareY;
    }

    /// <summary>
    /// The two checks may be met by different ends, so a segment spanning the whole range from
    /// above to below counts.
    /// </summary>
    private bool PosInfoZWithin(BonePosInfo posInfo, float minY, float maxY)
    {
        return PosInfoYGE(posInfo, minY) && PosInfoYLE(posInfo, maxY);
    }

    /// <summary>
    /// Orders the comparison segment's heights into a range, then applies the any-end checks. A
    /// segment crossing the range entirely, with one end above and the other below, also passes.
    /// </summary>
    private bool PosInfoYWithinPosInfo(BonePosInfo posInfo, BonePosInfo comparePosInfo)
    {
        float minY, maxY;
        if (comparePosInfo.pos1.y < comparePosInfo.pos2.y)
        {
            minY = comparePosInfo.pos1.y;
            maxY = comparePosInfo.pos2.y;
        }
        else
        {
            minY = comparePosInfo.pos2.y;
            maxY = comparePosInfo.pos1.y;
        }
        bool yGE = PosInfoYGE(posInfo, minY);
        bool yLE = PosInfoYLE(posInfo, maxY);
        return yGE && yLE;
    }

    /// <summary>
    /// Returns the first transform in depth-first child order whose name ends with the suffix. If
    /// "Bip01" is not an ancestor, the search root is null.
    /// </summary>
    private Transform FindBiped(string namePostfix)
    {
        Transform bip01 = GetBipedRoot();
        return FindFromChildren(bip01, namePostfix, true);
    }

    /// <summary>
    /// Checks this transform itself first, then walks up, and returns null when no ancestor is
    /// named "Bip01".
    /// </summary>
    private Transform GetBipedRoot()
    {
        Transform current = transform;
        while (current.name != "Bip01")
        {
            current = current.parent;
            if (current == null)
            {
                break;
            }
        }

        return current;
    }

    /// <summary>
    /// Preorder search: the node itself is tested before its children, and the first match found
    /// wins.
    /// </summary>
    private Transform FindFromChildren(Transform obj, string name, bool isNamePostfix)
    {
        if ((isNamePostfix && obj.name.EndsWith(name)) ||
            (!isNamePostfix && obj.name == name))
        {
            return obj;
        }

        for (int i = 0; i < obj.childCount; i++)
        {
            Transform child = obj.GetChild(i);
            Transform ret = FindFromChildren(child, name, isNamePostfix);
            if (ret != null)
            {
                return ret;
            }
        }

        return null;
    }

    /// <summary>
    /// 없으면 null 리턴함
    /// </summary>
    /// <param name="jiggleBone"></param>
    /// <returns></returns>
    private Transform GetJiggleBoneLinkedBiped(Transform jiggleBone)
    {
        // The walk starts at the bone itself, so a bone whose own name passes IsBipedName is
        // returned unchanged.
        Transform ret = jiggleBone;
        while (ret != null && !JiggleBone.IsBipedName(ret.name))
        {
            ret = ret.parent;
        }
        return ret;
    }

    /// <summary>
    /// 본과 본의 자식 중 하나 position 정보 리턴. 없으면 본만 리턴
    /// </summary>
    /// <param name="bone"></param>
    /// <returns></returns>
    private BonePosInfo GetBonePosInfo(Transform bone, string tipName = null)
    {
        // With no child jiggle bones, both positions are the bone's own. With no tipName, or
        // exactly one child, the first child is used. Otherwise the first child whose name ends
        // with tipName is used, falling back to the first child.
        List<Transform> childJiggleBoneList = JiggleBone.GetChildJiggleBones(bone);
        if (childJiggleBoneList.Count == 0)
        {
            return new BonePosInfo(bone.position, bone.position);
        }
        if (tipName == null || childJiggleBoneList.Count == 1)
        {
            return new BonePosInfo(bone.position, childJiggleBoneList[0].position);
        }
        for (int i = 0; i < childJiggleBoneList.Count; i++)
        {
            Transform child = childJiggleBoneList[i];
            if (tipName == null || child.name.EndsWith(tipName))
            {
                return new BonePosInfo(bone.position, child.position);
            }
        }
        return new BonePosInfo(bone.position, childJiggleBoneList[0].position);
    }

    /// <summary>
    /// Looks up nextName by exact name under the biped root and writes this bone's name into that
    /// bone's previousName. It returns quietly when the name is empty, not found, or has no
    /// SpringBone.
    /// </summary>
    private void InitPreviousBoneNameInfo()
    {
        if (string.IsNullOrEmpty(nextName))
        {
            return;
        }
        Transform nextTrs = FindFromChildren(GetBipedRoot(), nextName, false);
        if (nextTrs == null)
        {
            return;
        }
        SpringBone springBone = nextTrs.GetComponent<SpringBone>();
        if (springBone == null)
        {
            return;
        }
        springBone.previousName = this.name;
    }

    #endregion
}
