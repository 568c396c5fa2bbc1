/*
 * Runs per-frame spring-bone physics for a character and supplies the segment geometry its
 * collisions use. CollisionSolver models a segment from origin to terminal with a radius.
 * UpdateTranslate stores the ends and a padded bounding box, and the closest-point queries rebuild
 * cached dot products from those ends only when needed. SpringManager collects jiggle bones
 * through AddJiggleBone or InitJiggleBoneComponent. On the next UpdatePhysics after any change, it
 * regroups spring bones by stitch category and hierarchy depth and binds each one to a cached list
 * of collider solvers. Each frame it refreshes collider bounds, then updates breast bones, then
 * stitched chains, which also refill a pool of segment solvers, and at the full level it finishes
 * with unstitched bones that can collide against those segments.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
/// <summary>
/// A capsule: the segment origin→terminal swept by radius. Bounds are recomputed at once in
/// UpdateTranslate. The direction cache used by the distance queries is rebuilt only when dirty is
/// set, so UpdateTranslate must run before any query can see new ends.
/// </summary>
public class CollisionSolver
{
    public ConsiderFlip considerFlip;
    /// <summary>
    /// Set by UpdateTranslate and cleared by LazyUpdateTranslate; each query that reads dir, dotDir
    /// or dotDirOrigin checks it first.
    /// </summary>
    private bool dirty;
    private Vector3 origin;
    private Vector3 terminal;
    private Vector3 dir;
    private float originX;
    private float originY;
    private float originZ;
    private float dirX;
    private float dirY;
    private float dirZ;
    /// <summary>
    /// Squared length of dir; it is the denominator of every projection ratio below.
    /// </summary>
    private float dotDir;
    /// <summary>
    /// dir·origin, precomputed so each projection needs one dot product per test point: ratio =
    /// (dir·test − dotDirOrigin) / dotDir.
    /// </summary>
    private float dotDirOrigin;

    /// <summary>
    /// Axis-aligned bounds of the segment, padded by radius on every side. UpdateTranslate writes
    /// them; the pretests and SpringManager's maxY sorts read them.
    /// </summary>
    public float minX;
    public float minY;
    public float minZ;
    public float maxX;
    public float maxY;
    public float maxZ;
    public float radius = 0.1f;

    public CollisionSolver()
    {
    }

    public CollisionSolver(float radius, ConsiderFlip considerFlip)
    {
        this.Init(radius, considerFlip);
    }

    /// <summary>
    /// Reconfigures an existing solver; SpringManager calls it each frame on pooled solvers. A new
    /// radius does not change the bounds until the next UpdateTranslate.
    /// </summary>
    public void Init(float radius, ConsiderFlip considerFlip)
    {
        this.radius = radius;
        this.considerFlip = considerFlip;
    }

    public Vector3 GetOrigin()
    {
        return this.origin;
    }

    public Vector3 GetTerminal()
    {
        return this.terminal;
    }

    /// <summary>
    /// Example: origin (1,0,0), terminal (0,2,0) and radius 0.1 give minX −0.1, maxX 1.1, minY
    /// −0.1, maxY 2.1, minZ −0.1, maxZ 0.1. Equal coordinates take the else branch, which gives the
    /// same result.
    /// </summary>
    public void UpdateTranslate(Vector3 origin, Vector3 terminal)
    {
        this.origin = origin;
        this.terminal = terminal;

        if (origin.x < terminal.x)
        {
            this.minX = origin.x - radius;
            this.maxX = terminal.x + radius;
        }
        else
        {
            this.minX = terminal.x - radius;
            this.maxX = origin.x + radius;
        }

        if (origin.y < terminal.y)
        {
            this.minY = origin.y - radius;
            this.maxY = terminal.y + radius;
        }
        else
        {
            this.minY = terminal.y - radius;
            this.maxY = origin.y + radius;
        }

        if (origin.z < terminal.z)
        {
            this.minZ = origin.z - radius;
            this.maxZ = terminal.z + radius;
        }
        else
        {
            this.minZ = terminal.z - radius;
            this.maxZ = origin.z + radius;
        }

        // The direction cache is deferred, so several UpdateTranslate calls before a query cost
        // only one rebuild.
        this.dirty = true;
    }

    void LazyUpdateTranslate()
    {
        this.originX = origin.x;
        this.originY = origin.y;
        this.originZ = origin.z;
        this.dir = this.terminal - this.origin;
        this.dirX = this.dir.x;
        this.dirY = this.dir.y;
        this.dirZ = this.dir.z;
        this.dotDir = this.dirX * this.dirX + this.dirY * this.dirY + this.dirZ * this.dirZ;
        this.dotDirOrigin = this.dirX * this.originX + this.dirY * this.originY + this.dirZ * this.originZ;
        this.dirty = false;
    }

    /// <summary>
    /// Sphere-versus-bounds rejection for point p1 with radius r. The above-maxY case is tested
    /// first and reported apart from the other misses. Intersect only means the sphere's box
    /// overlaps the padded bounds, not that the segment is within reach.
    /// </summary>
    public CollisionPretestResult PretestCollision(Vector3 p1, float r)
    {
        if (p1.y - r > maxY)
        {
            return CollisionPretestResult.AboveMaxY;
        }
        else if (
          p1.y + r < minY ||
          p1.x - r > this.maxX || p1.x + r < this.minX ||
          p1.z - r > this.maxZ || p1.z + r < this.minZ)
        {
            return CollisionPretestResult.NoIntersect;
        }
        else
        {
            return CollisionPretestResult.Intersect;
        }
    }

    /// <summary>
    /// Rejects only when both points lie beyond the same face. Two points on opposite sides of the
    /// box, or straddling it, are reported as Intersect.
    /// </summary>
    public CollisionPretestResult PretestCollision(Vector3 p1, Vector3 p2, float r)
    {
        if (p1.y - r > this.maxY && p2.y - r > this.maxY)
        {
            return CollisionPretestResult.AboveMaxY;
        }
        else if (
            (p1.y + r < this.minY && p2.y + r < this.minY) ||
            (p1.x - r > this.maxX && p2.x - r > this.maxX) ||
            (p1.x + r < this.minX && p2.x + r < this.minX) ||
            (p1.z - r > this.maxZ && p2.z - r > this.maxZ) ||
            (p1.z + r < this.minZ && p2.z + r < this.minZ))
        {
            return CollisionPretestResult.NoIntersect;
        }
        else
        {
            return CollisionPretestResult.Intersect;
        }
    }

    /// <summary>
    /// Closest point on the segment's line, with the ratio held to [from, to]. Example: origin
    /// (0,0,0), terminal (2,0,0), test (3,1,0): ratio = (6 − 0) / 4 = 1.5; with to = 1 the result
    /// is (2,0,0).
    /// </summary>
    public Vector3 GetMinDistPosByRestrictionRatio(Vector3 test, float from, float to)
    {
        if (this.dirty)
        {
            this.LazyUpdateTranslate();
        }

        float ratio = (Vector3.Dot(this.dir, test) - this.dotDirOrigin) / this.dotDir;

        // The from clamp runs first and the to clamp second, so if from > to the result always
        // sits at to.
        if (ratio <= from)
        {
            ratio = from;
        }

        if (ratio >= to)
        {
            ratio = to;
        }

        return origin + dir * ratio;
    }

    /// <summary>
    /// Unclamped projection ratio of test onto the line through origin and terminal; it can be
    /// negative or above 1.
    /// </summary>
    public static float GetMinDistPosRatioOnLine(Vector3 origin, Vector3 terminal, Vector3 test)
    {
        Vector3 dir = terminal - origin;
        float ratio = (Vector3.Dot(dir, test) - Vector3.Dot(dir, origin)) / Vector3.Dot(dir, dir);
        return ratio;
    }

    /// <summary>
    /// Same projection, but clamped to the segment, so a point past either end snaps to that end.
    /// </summary>
    public static Vector3 GetMinDistPosOnLine(Vector3 origin, Vector3 terminal, Vector3 test)
    {
        Vector3 dir = terminal - origin;
        float ratio = (Vector3.Dot(dir, test) - Vector3.Dot(dir, origin)) / Vector3.Dot(dir, dir);
        if (ratio <= 0)
        {
            return origin;
        }
        if (ratio >= 1)
        {
            return terminal;
        }
        return origin + dir * ratio;
    }

    /// <summary>
    /// Raw ratio, not clamped to [0,1]; callers use it to see which side of an end a point lies on.
    /// </summary>
    public float GetMinDistPosRatio(Vector3 test)
    {
        if (this.dirty)
        {
            this.LazyUpdateTranslate();
        }

        float ratio = (Vector3.Dot(this.dir, test) - this.dotDirOrigin) / this.dotDir;
        return ratio;
    }

    public Vector3 GetMinDistPos(Vector3 test)
    {
        if (this.dirty)
        {
            this.LazyUpdateTranslate();
        }

        float ratio = (Vector3.Dot(this.dir, test) - this.dotDirOrigin) / this.dotDir;

        if (ratio <= 0)
        {
            return origin;
        }

        if (ratio >= 1)
        {
            return terminal;
        }

        return origin + dir * ratio;
    }

    /// <summary>
    /// The returned point is clamped, but ratioOnCollider receives the raw ratio, so the caller can
    /// see how far past an end the test point lay.
    /// </summary>
    public Vector3 GetMinDistPos(Vector3 test, out float ratioOnCollider)
    {
        if (this.dirty)
        {
            this.LazyUpdateTranslate();
        }

        float ratio = (Vector3.Dot(this.dir, test) - this.dotDirOrigin) / this.dotDir;

        ratioOnCollider = ratio;

        if (ratio <= 0)
        {
            return origin;
        }

        if (ratio >= 1)
        {
            return terminal;
        }

        return origin + dir * ratio;
    }

    /// <summary>
    /// Closest points between this segment and the test segment testStart→testEnd, with the test
    /// parameter limited to [ratioOnTestMin, 1]. It first solves for the closest points of the two
    /// infinite lines, then clamps the collider point. If the collider parameter fell outside
    /// [0,1], it recomputes the test parameter from the nearer collider end. ratioOnCollider is
    /// returned unclamped.
    /// </summary>
    public void GetMinDistPos(
        Vector3 testStart, Vector3 testEnd,
        out Vector3 posOnCollider, out Vector3 posOnTest,
        out float ratioOnCollider, out float ratioOnTest,
        float ratioOnTestMin = 0)
    {
        if (this.dirty)
        {
            this.LazyUpdateTranslate();
        }

        Vector3 testDir = testEnd - testStart;
        Vector3 diff = testStart - origin;

        // Here dotTestDirTestDir = testDir·dir, dotTestDir = testDir·testDir, dotTestStartTestDir
        // = diff·dir and dotTestEndDirTestDir = diff·testDir.
        float dotTestDirTestDir = testDir.x * dirX + testDir.y * dirY + testDir.z * dirZ;
        float dotTestDir = testDir.x * testDir.x + testDir.y * testDir.y + testDir.z * testDir.z;
        float dotTestStartTestDir = diff.x * dirX + diff.y * dirY + diff.z * dirZ;
        float dotTestEndDirTestDir = diff.x * testDir.x + diff.y * testDir.y + diff.z * testDir.z;
        // det = (testDir·dir)² − |dir|²|testDir|². It is zero when the segments are parallel or
        // either has zero length.
        float det = dotTestDirTestDir * dotTestDirTestDir - dotDir * dotTestDir;
        float dotBToE = 1.0f / det;

        // Worked example: collider (0,0,0)→(2,0,0), test (1,1,−1)→(1,1,1). This gives det = −16,
        // ratioOnCollider = −8 / −16 = 0.5 and ratioOnTest = 0.5, so posOnCollider is (1,0,0) and
        // posOnTest is (1,1,0).
        ratioOnCollider = ((dotTestDirTestDir * dotTestEndDirTestDir - dotTestDir * dotTestStartTestDir) * dotBToE);
        ratioOnTest = ((dotDir * dotTestEndDirTestDir - dotTestDirTestDir * dotTestStartTestDir) * dotBToE);
        // When det is zero the two formulas above divide by zero. The test parameter is then
        // pinned at ratioOnTestMin, and the collider ratio becomes the projection of that test
        // point.
        if (det == 0)
        {
            ratioOnTest = ratioOnTestMin;
            ratioOnCollider = this.GetMinDistPosRatio(testStart + testDir * ratioOnTestMin);
        }

        // If the test parameter lies before the minimum or past the end, the collider point
        // becomes the clamped projection of testStart or testEnd.
        if (ratioOnTest < ratioOnTestMin)
        {
            posOnCollider = this.GetMinDistPos(testStart);
        }
        else if (ratioOnTest > 1)
        {
            posOnCollider = this.GetMinDistPos(testEnd);
        }
        else
        {
            if (ratioOnCollider <= 0)
            {
                posOnCollider = origin;
            }
            else if (ratioOnCollider >= 1)
            {
                posOnCollider = terminal;
            }
            else
            {
                posOnCollider = origin + dir * ratioOnCollider;
            }
        }

        // If the collider point was pushed to an end, the best test point is the projection of
        // that end onto the test line; the clamp below keeps it in range.
        if (ratioOnCollider < 0)
        {
            ratioOnTest = GetMinDistPosRatioOnLine(testStart, testEnd, origin);
        }
        else if (ratioOnCollider > 1)
        {
            ratioOnTest = GetMinDistPosRatioOnLine(testStart, testEnd, terminal);
        }

        ratioOnTest = Mathf.Clamp(ratioOnTest, ratioOnTestMin, 1f);

        posOnTest = testStart + testDir * ratioOnTest;
    }

    /// <summary>
    /// Same computation as the overload above, plus isFlipped. isFlipped is true when the offset
    /// posOnTest − posOnCollider points against testDir × dir. In the earlier example the cross
    /// product is (0,4,0) and the offset is (0,1,0), so the dot is 4 and isFlipped is false. Moving
    /// the test segment to y = −1 makes the dot −4, so isFlipped is true.
    /// </summary>
    public void GetMinDistPos(
        Vector3 testStart, Vector3 testEnd,
        out Vector3 posOnCollider, out Vector3 posOnTest,
        out float ratioOnCollider, out float ratioOnTest,
        out bool isFlipped, bool flipTestInnerOnly, float ratioOnTestMin = 0)
    {
        if (this.dirty)
        {
            this.LazyUpdateTranslate();
        }

        Vector3 testDir = testEnd - testStart;
        Vector3 diff = testStart - origin;

        float dotTestDirTestDir = testDir.x * dirX + testDir.y * dirY + testDir.z * dirZ;
        float dotTestDir = testDir.x * testDir.x + testDir.y * testDir.y + testDir.z * testDir.z;
        float dotTestStartTestDir = diff.x * dirX + diff.y * dirY + diff.z * dirZ;
        float dotTestEndDirTestDir = diff.x * testDir.x + diff.y * testDir.y + diff.z * testDir.z;
        float det = dotTestDirTestDir * dotTestDirTestDir - dotDir * dotTestDir;
        float dotBToE = 1.0f / det;

        ratioOnCollider = ((dotTestDirTestDir * dotTestEndDirTestDir - dotTestDir * dotTestStartTestDir) * dotBToE);
        ratioOnTest = ((dotDir * dotTestEndDirTestDir - dotTestDirTestDir * dotTestStartTestDir) * dotBToE);
        if (det == 0)
        {
            ratioOnTest = ratioOnTestMin;
            ratioOnCollider = this.GetMinDistPosRatio(testStart + testDir * ratioOnTestMin);
        }

        if (ratioOnTest < ratioOnTestMin)
        {
            posOnCollider = this.GetMinDistPos(testStart);
        }
        else if (ratioOnTest > 1)
        {
            posOnCollider = this.GetMinDistPos(testEnd);
        }
        else
        {
            if (ratioOnCollider <= 0)
            {
                posOnCollider = origin;
            }
            else if (ratioOnCollider >= 1)
            {
                posOnCollider = terminal;
            }
            else
            {
                posOnCollider = origin + dir * ratioOnCollider;
            }
        }

        if (ratioOnCollider < 0)
        {
            ratioOnTest = GetMinDistPosRatioOnLine(testStart, testEnd, origin);
        }
        else if (ratioOnCollider > 1)
        {
            ratioOnTest = GetMinDistPosRatioOnLine(testStart, testEnd, terminal);
        }

        ratioOnTest = Mathf.Clamp(ratioOnTest, ratioOnTestMin, 1f);

        posOnTest = testStart + testDir * ratioOnTest;

        // In inner-only mode, a flip counts only when both closest points lie strictly inside
        // their ranges, so contact at an end is never flipped.
        if (flipTestInnerOnly)
        {
            isFlipped =
                ratioOnTest > ratioOnTestMin && ratioOnTest < 1 &&
                ratioOnCollider > 0 && ratioOnCollider < 1 &&
                Vector3.Dot(posOnTest - posOnCollider, Vector3.Cross(testDir, dir)) < 0;
        }
        else
        {
            isFlipped = Vector3.Dot(posOnTest - posOnCollider, Vector3.Cross(testDir, dir)) < 0;
        }
    }
}

/// <summary>
/// Pairs a transform with two local poses: the one it had when this copy was built, and the one
/// last captured by Save.
/// </summary>
class TransformCopy
{
    public Transform original;
    public Vector3 initLocalPosition;
    public Quaternion initLocalRotation;
    public Vector3 currentLocalPosition;
    public Quaternion currentLocalRotation;

    public TransformCopy(Transform original)
    {
        this.original = original;
        this.initLocalPosition = original.localPosition;
        this.initLocalRotation = original.localRotation;
    }

    public string name
    {
        get
        {
            return original.name;
        }
    }

    /// <summary>
    /// Captures the current local pose so ColliderAdjusts can blend back to it from the initial
    /// pose.
    /// </summary>
    public void Save()
    {
        this.currentLocalPosition = original.localPosition;
        this.currentLocalRotation = original.localRotation;
    }
}

/// <summary>
/// Expects a LayeredAvatar on the same GameObject; Awake fetches it, and UpdatePhysics reads it on
/// every call.
/// </summary>
public class SpringManager : MonoBehaviour
{
    /// <summary>
    /// Levels are compared with &gt;=. With these two values, both pass the ADJUSTING checks and
    /// only ALL passes the ALL checks. So ADJUSTING runs the collider refresh, resets and stitched
    /// chains, and skips bracelets, breast bones, sorting and unstitched bones.
    /// </summary>
    public enum PhysicsCalculationLevel
    {
        ADJUSTING = 0,
        ALL = 2,
    }

    LayeredAvatar layeredAvatar;
    public float stiffnessForce;
    public float dragForce;
    public bool forceUpdateParameters;
    public bool getParametersFromBones;
    public PhysicsCalculationLevel physicsCLevel;
    public bool forceQuickCollisionMove;
    /// <summary>
    /// Chooses which pelvis local axis, Z when set and Y otherwise, becomes the horizontal
    /// direction for the movement-cancel force.
    /// </summary>
    public bool sideCancel;

    SpringCollider[] springColliders;
    bool isDirty = false;
    /// <summary>
    /// Category indices into depthToSpringBoneInfos; stitchNext_Count sizes that array in the
    /// constructor.
    /// </summary>
    const int stitchNext_no = 0;
    const int stitchNext_yes = 1;
    const int stitchNext_breast = 2;
    const int stitchNext_Count = 3;
    /// <summary>
    /// Static, so collider-name matches are computed once and then shared by all managers.
    /// </summary>
    static DicList<string, string> colliderFullNameToCN = new DicList<string, string>();

    List<JiggleBone> jiggleBones = new List<JiggleBone>();

    /// <summary>
    /// Maps each CN string to every collider solver whose name contains it. BuildColliderInfo fills
    /// it once.
    /// </summary>
    DicList<string, CollisionSolver> springColliderDic = new DicList<string, CollisionSolver>();

    /// <summary>
    /// Keyed by the concatenated collider names of a bone. Bones with the same name list share one
    /// list instance, so the per-frame sort reorders it for all of them.
    /// </summary>
    Dictionary<string, List<CollisionSolver>> collidersCache = new Dictionary<string, List<CollisionSolver>>();

    Transform pelvis;
    Transform lThigh;
    Transform rThigh;
    Transform lCalf;
    Transform rCalf;
    Transform lFoot;
    Transform rFoot;

    /// <summary>
    /// Biped transforms other than the pelvis, with the local pose they had when Initialize ran.
    /// </summary>
    List<TransformCopy> tposeBipedTransforms = new List<TransformCopy>();

    /// <summary>
    /// Fraction of the pelvis's horizontal movement along the chosen axis that is fed to the
    /// springs as initialForce.
    /// </summary>
    public float movementCancelRatio = 0.8f;
    /// <summary>
    /// Vector3.zero here means there is no previous sample, so the next frame applies no movement
    /// force.
    /// </summary>
    Vector3 pelvisLastPosition = Vector3.zero;

    /// <summary>
    /// Indexed [category][depth]. Walking depths in ascending order updates each bone after its
    /// SpringBone ancestors.
    /// </summary>
    List<List<SpringBone>>[] depthToSpringBoneInfos = new List<List<SpringBone>>[SpringManager.stitchNext_Count];
    /// <summary>
    /// One solver per stitched bone, rebuilt each frame from that bone's tip to its next bone's
    /// tip.
    /// </summary>
    List<CollisionSolver> dynamicColliders = new List<CollisionSolver>();
    List<BraceletBone> braceletBoneInfos = new List<BraceletBone>();
    List<ControllerBone> controllerBoneInfos = new List<ControllerBone>();

    /// <summary>
    /// Number of extra collision passes each depth of stitched bones gets after the length
    /// constraint.
    /// </summary>
    public int collisionIteration = 2;

    /// <summary>
    /// Field initialisers can't fill the array's slots, so each category list is created here.
    /// </summary>
    public SpringManager()
    {
        for (int i = 0; i < SpringManager.stitchNext_Count; i++)
        {
            this.depthToSpringBoneInfos[i] = new List<List<SpringBone>>();
        }
    }

    /// <summary>
    /// Collider discovery happens here, before Start's first UpdatePhysics reads springColliders.
    /// </summary>
    void Awake()
    {
        this.layeredAvatar = this.GetComponent<LayeredAvatar>();
        this.BuildColliderInfo();
    }

    /// <summary>
    /// UpdatePhysics runs before Initialize, so pelvis is still null in that pass and no movement
    /// force is applied.
    /// </summary>
    void Start()
    {
        this.forceUpdateParameters = false;
        this.getParametersFromBones = false;
        this.UpdatePhysics(PhysicsCalculationLevel.ALL);

        this.Initialize();
    }

    /// <summary>
    /// Registers the JiggleBone on this transform, if any, and recurses through its children.
    /// SpringBone, BraceletBone and ControllerBone are each initialised in their own way. A
    /// transform without a JiggleBone stops the recursion for its whole subtree.
    /// </summary>
    public void InitJiggleBoneComponent(Transform bone)
    {
        JiggleBone jiggleBone = bone.GetComponent<JiggleBone>();

        if (jiggleBone == null)
        {
            return;
        }

        this.AddJiggleBone(jiggleBone);

        SpringBone springBone = jiggleBone as SpringBone;
        if (springBone != null)
        {
            int numChildren = bone.childCount;

            // A single child is passed as one tip. Any other count, including zero, is passed as a
            // list.
            if (numChildren == 1)
            {
                Transform tip = bone.GetChild(0);
                springBone.SetChildBone(tip);
                this.InitJiggleBoneComponent(tip);
            }
            else
            {
                List<Transform> tipList = new List<Transform>();

                for (int i = 0; i < numChildren; i++)
                {
                    tipList.Add(bone.GetChild(i));
                }

                springBone.SetChildBone(tipList);

                for (int i = 0; i < tipList.Count; i++)
                {
                    this.InitJiggleBoneComponent(tipList[i]);
                }
            }
            return;
        }

        BraceletBone braceletBone = jiggleBone as BraceletBone;
        if (braceletBone != null)
        {
            // GetComponentInChildren on the parent searches the parent itself and its descendants,
            // including this bone's siblings.
            SpringCollider collider = bone.parent.GetComponentInChildren<SpringCollider>();

            braceletBone.Init(collider);

            for (int i = 0; i < bone.childCount; i++)
            {
                this.InitJiggleBoneComponent(bone.GetChild(i));
            }
            return;
        }

        ControllerBone controllerBone = jiggleBone as ControllerBone;
        if (controllerBone != null)
        {
            // These are the transforms Initialize found; before Start has run they are still null.
            controllerBone.Init(
                this.pelvis,
                this.lThigh, this.rThigh,
                this.lCalf, this.rCalf,
                this.lFoot, this.rFoot);

            for (int i = 0; i < bone.childCount; i++)
            {
                this.InitJiggleBoneComponent(bone.GetChild(i));
            }
            return;
        }
    }

    /// <summary>
    /// Regrouping is deferred: isDirty makes the next UpdatePhysics call ReorderJiggleBones once,
    /// however many bones changed.
    /// </summary>
    public void AddJiggleBone(JiggleBone jiggleBone)
    {
        this.jiggleBones.Add(jiggleBone);
        this.isDirty = true;
    }

    public void RemoveJiggleBone(JiggleBone jiggleBone)
    {
        this.jiggleBones.Remove(jiggleBone);
        this.isDirty = true;
    }

    /// <summary>
    /// Counts consecutive SpringBone ancestors. Example: a bone whose parent has a SpringBone and
    /// whose grandparent does not returns 1; a bone with no SpringBone parent returns 0.
    /// </summary>
    int GetBoneDepth(SpringBone bone)
    {
        SpringBone currentBone = bone;
        int depth = 0;

        while (currentBone != null)
        {
            Transform parent = currentBone.transform.parent;
            currentBone = parent.GetComponent<SpringBone>();
            depth++;
        }

        return depth - 1;
    }

    /// <summary>
    /// Every CN first gets an empty list, so GetColliders finds a list for each known CN even when
    /// no collider carries it.
    /// </summary>
    void BuildColliderInfo()
    {
        this.springColliders = this.GetComponentsInChildren<SpringCollider>();

        for (int i = 0; i < SpringBone.CNStrArr.Count; i++)
        {
            string cn = SpringBone.CNStrArr[i];
            this.springColliderDic[cn] = new List<CollisionSolver>();
        }

        for (int i = 0; i < this.springColliders.Length; i++)
        {
            List<string> cnList = SpringManager.GetCN(this.springColliders[i].name);
            for (int j = 0; j < cnList.Count; j++)
            {
                // A collider whose name contains several CN strings is added under each of them.
                this.springColliderDic.Add(cnList[j], this.springColliders[i].Solver);
            }
        }
    }

    /// <summary>
    /// Substring match, cached per full collider name. Example: if CNStrArr held "A" and "AB", a
    /// collider named "xAB" would map to both.
    /// </summary>
    static List<string> GetCN(string colliderFullName)
    {
        List<string> cnList;
        if (!SpringManager.colliderFullNameToCN.TryGetValue(colliderFullName, out cnList))
        {
            cnList = new List<string>();
            SpringManager.colliderFullNameToCN[colliderFullName] = cnList;
            for (int i = 0; i < SpringBone.CNStrArr.Count; i++)
            {
                string cn = SpringBone.CNStrArr[i];
                if (colliderFullName.Contains(cn))
                {
                    cnList.Add(cn);
                }
            }
        }

        return cnList;
    }

    /// <summary>
    /// Finds the pelvis and leg transforms by name and records the start pose of every other
    /// "Bip01" transform; ColliderAdjusts later blends from that pose.
    /// </summary>
    void Initialize()
    {
        this.tposeBipedTransforms.Clear();

        Transform[] transforms = gameObject.GetComponentsInChildren<Transform>();

        foreach (Transform transform in transforms)
        {
            // The pelvis takes this branch, so it is never added to tposeBipedTransforms.
            if (transform.name == "Bip01 Pelvis")
            {
                this.pelvis = transform;
            }
            else if (transform.name.Contains("Bip01"))
            {
                switch (transform.name)
                {
                    case "Bip01 L Thigh":
                        this.lThigh = transform;
                        break;
                    case "Bip01 R Thigh":
                        this.rThigh = transform;
                        break;
                    case "Bip01 L Calf":
                        this.lCalf = transform;
                        break;
                    case "Bip01 R Calf":
                        this.rCalf = transform;
                        break;
                    case "Bip01 L Foot":
                        this.lFoot = transform;
                        break;
                    case "Bip01 R Foot":
                        this.rFoot = transform;
                        break;
                }

                this.tposeBipedTransforms.Add(new TransformCopy(transform));
            }
        }
    }

    /// <summary>
    /// The names are joined in order with no separator, so the same names in a different order
    /// produce a separate cache entry.
    /// </summary>
    string GetColliderKey(List<string> colliderNames)
    {
        StringBuilder key = new StringBuilder();

        for (int i = 0; i < colliderNames.Count; i++)
        {
            key.Append(colliderNames[i]);
        }

        return key.ToString();
    }

    /// <summary>
    /// Builds and caches the combined solver list for a name list. The returned list is shared and
    /// is sorted again every frame at the ALL level.
    /// </summary>
    List<CollisionSolver> GetColliders(List<string> colliderNames)
    {
        string key = this.GetColliderKey(colliderNames);

        List<CollisionSolver> colliders;

        if (!this.collidersCache.TryGetValue(key, out colliders))
        {
            colliders = new List<CollisionSolver>();

            for (int i = 0; i < colliderNames.Count; i++)
            {
                string cn = colliderNames[i];

                colliders.AddRange(this.springColliderDic[cn]);
            }

            this.collidersCache[key] = colliders;
        }

        return colliders;
    }

    /// <summary>
    /// Rebuilds the bone categories from jiggleBones. It resolves next and previous links by name,
    /// buckets each SpringBone by stitch category and depth, and sizes the dynamic solver pool.
    /// </summary>
    void ReorderJiggleBones()
    {
        this.braceletBoneInfos.Clear();
        this.controllerBoneInfos.Clear();

        for (int i = 0; i < stitchNext_Count; i++)
        {
            this.depthToSpringBoneInfos[i].Clear();
        }

        // Clearing the cache makes bones rebind to freshly built collider lists.
        this.collidersCache.Clear();

        Dictionary<string, SpringBone> boneNameToSpringBoneMapping = new Dictionary<string, SpringBone>();
        List<SpringBone> allSpringBones = new List<SpringBone>();
        int i2 = 0;

        for (int i0 = 0; i0 < this.jiggleBones.Count; i0++)
        {
            JiggleBone jiggleBone = this.jiggleBones[i0];

            if (jiggleBone is BraceletBone)
            {
                this.braceletBoneInfos.Add(jiggleBone as BraceletBone);
            }
            else if (jiggleBone is ControllerBone)
            {
                this.controllerBoneInfos.Add(jiggleBone as ControllerBone);
            }
            else
            {
                SpringBone springBone = jiggleBone as SpringBone;


                // Keyed by GameObject name; if two bones share a name, the later one wins.
                boneNameToSpringBoneMapping[jiggleBone.name] = springBone;
                allSpringBones.Add(springBone);

                if (springBone.colliderNames != null)
                {
                    springBone.SetColliders(this.GetColliders(springBone.colliderNames));
                }
            }
        }

        for (int i0 = 0; i0 < allSpringBones.Count; i0++)
        {
            SpringBone bone = allSpringBones[i0];
            // This reads the SpringBone on the bone's own GameObject. Its nextName and
            // previousName are resolved through the name map above.
            SpringBone parentSB = bone.GetComponent<SpringBone>();
            int depth = (parentSB == null ? 0 : this.GetBoneDepth(bone));
            bone.InitNextBoneInfo();

            if (parentSB != null)
            {
                SpringBone nextBone;
                if (!string.IsNullOrEmpty(parentSB.nextName) && boneNameToSpringBoneMapping.TryGetValue(parentSB.nextName, out nextBone))
                {
                    bone.SetNextBone(nextBone, parentSB.lengthMaxRatio);
                }

                SpringBone prevBone;
                if (!string.IsNullOrEmpty(parentSB.previousName) && boneNameToSpringBoneMapping.TryGetValue(parentSB.previousName, out prevBone))
                {
                    bone.SetPreviousBone(prevBone);
                }
            }

            int stitchToNextCategory;

            // A bone with a next link counts as stitched, and i2 counts these. Breast bones
            // without a link form their own category; all others are unstitched.
            if (bone.nextBone != null)
            {
                i2++;
                stitchToNextCategory = SpringManager.stitchNext_yes;
            }
            else if (bone.boneType == BoneType.Breast)
            {
                stitchToNextCategory = SpringManager.stitchNext_breast;
            }
            else
            {
                stitchToNextCategory = SpringManager.stitchNext_no;
            }
            // The next line indexes [depth], so this call has to leave at least depth + 1 lists in
            // the category.
            Util.EnsureObjectArraySize(this.depthToSpringBoneInfos[stitchToNextCategory], depth + 1, false);
            this.depthToSpringBoneInfos[stitchToNextCategory][depth].Add(bone);
        }

        // The pool size equals the number of stitched bones, which is exactly how many entries the
        // stitched loop in UpdatePhysics consumes each frame.
        Util.EnsureObjectArraySize(this.dynamicColliders, i2, true);
    }

    /// <summary>
    /// Physics runs here, after the frame's animation has posed the bones, and controller bones
    /// update after the springs.
    /// </summary>
    void LateUpdate()
    {
        this.UpdatePhysics(this.physicsCLevel);
        this.UpdateControllerBone();
    }

    void UpdateControllerBone()
    {
        for (int i = 0; i < this.controllerBoneInfos.Count; i++)
        {
            this.controllerBoneInfos[i].UpdateAll();
        }
    }

    /// <summary>
    /// Order matters. Collider bounds are refreshed first, then any pending regroup or reset runs,
    /// then the pelvis force is computed, and then bones update category by category. The stitched
    /// stage must finish before the unstitched stage, because it fills dynamicColliders.
    /// </summary>
    void UpdatePhysics(PhysicsCalculationLevel physicsLevel)
    {
        // A global switch; when it is off, nothing updates, including collider bounds.
        if (!GlobalSingleton.springBoneEnabled)
        {
            return;
        }

        if (physicsLevel >= PhysicsCalculationLevel.ADJUSTING)
        {
            for (int i = 0; i < this.springColliders.Length; i++)
            {
                this.springColliders[i].UpdateTranslate();
            }
        }

        if (this.isDirty)
        {
            this.isDirty = false;
            this.ReorderJiggleBones();
        }

        // After a reset, the pelvis sample is cleared too, so the jump in position is not turned
        // into a force.
        if (this.layeredAvatar.needResetJiggleBones)
        {
            this.layeredAvatar.needResetJiggleBones = false;
            this.ResetJiggleBones();
            this.pelvisLastPosition = Vector3.zero;
        }

        Vector3 initialForce = Vector3.zero;

        if (this.pelvis != null)
        {
            Vector3 direction;

            if (this.pelvisLastPosition == Vector3.zero)
            {
                initialForce = Vector3.zero;
            }
            else
            {
                // Example: horizontal axis (1,0,0), pelvis displacement (0.1,0,0.05) and ratio 0.8
                // give initialForce (0.08,0,0). The axis is not renormalised after y is zeroed, so
                // a tilted axis scales the force by its squared horizontal length.
                if (this.sideCancel)
                {
                    direction = this.pelvis.transform.TransformDirection(new Vector3(0, 0, 1));
                    direction.y = 0;
                    initialForce = direction * Vector3.Dot(direction, this.pelvis.position - this.pelvisLastPosition) * this.movementCancelRatio;
                }
                else
                {
                    direction = this.pelvis.transform.TransformDirection(new Vector3(0, 1, 0));
                    direction.y = 0;
                    initialForce = direction * Vector3.Dot(direction, this.pelvis.position - this.pelvisLastPosition) * this.movementCancelRatio;
                }
            }

            this.pelvisLastPosition = this.pelvis.position;
        }

        if (physicsLevel >= PhysicsCalculationLevel.ALL)
        {
            for (int i = 0; i < this.braceletBoneInfos.Count; i++)
            {
                this.braceletBoneInfos[i].UpdateAll();
            }

            // Bounds were refreshed at the top of this call, so sorting by maxY, highest first,
            // uses this frame's positions.
            foreach (KeyValuePair<string, List<CollisionSolver>> entry in this.collidersCache)
            {
                List<CollisionSolver> colliders = entry.Value;
                colliders.Sort(
                    delegate (CollisionSolver a, CollisionSolver b)
                    {
                        if (a.maxY < b.maxY)
                        {
                            return 1;
                        }
                        else if (a.maxY > b.maxY)
                        {
                            return -1;
                        }
                        else
                        {
                            return 0;
                        }
                    }
                );
            }

            // Breast bones get spring and rotation only, in depth order.
            List<List<SpringBone>> currentDepthList = this.depthToSpringBoneInfos[SpringManager.stitchNext_breast];

            for (int depth = 0; depth < currentDepthList.Count; depth++)
            {
                List<SpringBone> boneList = currentDepthList[depth];

                for (int index = 0; index < boneList.Count; index++)
                {
                    SpringBone bone = boneList[index];

                    bone.UpdateSpring(initialForce, this.forceQuickCollisionMove);
                    bone.UpdateRotation();
                }
            }
        }

        int dynamicColliderIndex = 0;
        List<List<SpringBone>> currentDepthList2 = this.depthToSpringBoneInfos[SpringManager.stitchNext_yes];

        // Each depth runs its stages across all of its bones before the next stage: spring, self
        // collision, length constraint to the next bone, repeated pair collisions, then rotation.
        // This lets constraints between neighbours settle together.
        for (int depth = 0; depth < currentDepthList2.Count; depth++)
        {
            List<SpringBone> boneList = currentDepthList2[depth];

            if (physicsLevel >= PhysicsCalculationLevel.ADJUSTING)
            {
                for (int index = 0; index < boneList.Count; index++)
                {
                    SpringBone bone = boneList[index];

                    bone.UpdateSpring(initialForce, this.forceQuickCollisionMove);
                }
            }

            for (int index = 0; index < boneList.Count; index++)
            {
                SpringBone bone = boneList[index];

                // Bones stitched on both sides skip this unless forced; their pair collisions
                // below still run.
                if (!bone.IsStitchedBothSide() || bone.forceSelfCollision)
                {
                    bone.UpdateCollision(false, null, this.forceQuickCollisionMove);
                }
            }

            for (int index = 0; index < boneList.Count; index++)
            {
                SpringBone bone = boneList[index];

                bone.UpdateLengthConstraint(bone.nextBone, bone.maxTipDistance);
            }

            for (int i = 0; i < this.collisionIteration; i++)
            {
                for (int index = 0; index < boneList.Count; index++)
                {
                    SpringBone bone = boneList[index];

                    bone.UpdateCollision(bone.nextBone, true, null, this.forceQuickCollisionMove);
                }
            }

            for (int index = 0; index < boneList.Count; index++)
            {
                SpringBone bone = boneList[index];

                bone.UpdateRotation();

                // The index moves through the pool in the same order every frame.
                // ReorderJiggleBones sized the pool to match, and every bone here has a nextBone.
                var dynCollInfo = this.dynamicColliders[dynamicColliderIndex];

                dynCollInfo.Init(boneList[index].radius, ConsiderFlip.InnerOnly);
                // The segment runs from this bone's tip to its neighbour's tip, so unstitched
                // bones later collide with the surface between stitched chains.
                dynCollInfo.UpdateTranslate(bone.currTipPos, bone.nextBone.currTipPos);
                dynamicColliderIndex++;
            }
        }

        if (physicsLevel >= PhysicsCalculationLevel.ALL)
        {
            // Sorted by maxY, highest first, like the static collider lists, after all of this
            // frame's segments are in place.
            this.dynamicColliders.Sort(
                   delegate (CollisionSolver a, CollisionSolver b)
                   {
                       if (a.maxY < b.maxY)
                       {
                           return 1;
                       }
                       else if (a.maxY > b.maxY)
                       {
                           return -1;
                       }
                       else
                       {
                           return 0;
                       }
                   }
                );

            List<List<SpringBone>> currentDepthList3 = this.depthToSpringBoneInfos[SpringManager.stitchNext_no];

            for (int depth = 0; depth < currentDepthList3.Count; depth++)
            {
                List<SpringBone> boneList = currentDepthList3[depth];

                for (int index = 0; index < boneList.Count; index++)
                {
                    SpringBone bone = boneList[index];

                    bone.UpdateSpring(initialForce, this.forceQuickCollisionMove);
                    bone.UpdateCollision(false, null, this.forceQuickCollisionMove);

                    // Only bones with no stitch on either side test against the stitched-chain
                    // segments.
                    if (!bone.IsStitchedAnySide())
                    {
                        bone.UpdateCollision(true, this.dynamicColliders, this.forceQuickCollisionMove);
                    }

                    bone.UpdateRotation();
                }
            }
        }
    }

    /// <summary>
    /// Resets bones, then settles them with ADJUSTING passes. A null map resets every bone;
    /// otherwise a bone is reset when its name contains any key whose value is true.
    /// </summary>
    public void ColliderAdjusts(Dictionary<string, bool> partyDirty)
    {
        if (partyDirty == null)
        {
            foreach (var bone in this.jiggleBones)
            {
                bone.ResetStatus();
            }
        }
        else
        {
            foreach (var kv in partyDirty)
            {
                if (kv.Value)
                {
                    foreach (var bone in this.jiggleBones)
                    {
                        if (bone.name.Contains(kv.Key))
                        {
                            bone.ResetStatus();
                        }
                    }
                }
            }
        }

        // The current pose is saved before the loop overwrites the transforms; the loop's last
        // step, t = 1, restores it.
        foreach (var tp in this.tposeBipedTransforms)
        {
            tp.Save();
        }

        // Six steps, t = 0, 0.2, …, 1, blend from the pose recorded in Initialize to the saved
        // one. Physics runs after each step, so colliders move gradually instead of jumping.
        for (int i = 0; i <= 5; i++)
        {
            float t = i / 5.0f;

            foreach (var tp in this.tposeBipedTransforms)
            {
                Vector3 localPos = Vector3.Lerp(tp.initLocalPosition, tp.currentLocalPosition, t);
                Quaternion localRot = Quaternion.Lerp(tp.initLocalRotation, tp.currentLocalRotation, t);

                tp.original.localPosition = localPos;
                tp.original.localRotation = localRot;
            }

            this.UpdatePhysics(PhysicsCalculationLevel.ADJUSTING);
        }

        // collider need this for stabilize

        for (int i = 0; i < 2; i++)
        {
            this.UpdatePhysics(PhysicsCalculationLevel.ADJUSTING);
        }
    }

    /// <summary>
    /// Each SpringBone overwrites the fields, so the values of the last SpringBone in the list are
    /// the ones kept.
    /// </summary>
    void GetParametersFromBones()
    {
        for (int i = 0; i < this.jiggleBones.Count; i++)
        {
            SpringBone springBone = this.jiggleBones[i] as SpringBone;

            if (springBone == null)
            {
                continue;
            }

            stiffnessForce = springBone.stiffnessForce;
            dragForce = springBone.dragForce;
        }
    }

    /// <summary>
    /// Pushes the manager's stiffness and drag to every SpringBone; other jiggle bone kinds are
    /// skipped.
    /// </summary>
    void UpdateParameters()
    {
        for (int i = 0; i < this.jiggleBones.Count; i++)
        {
            SpringBone springBone = this.jiggleBones[i] as SpringBone;

            if (springBone == null)
            {
                continue;
            }

            springBone.SetStiffnessForce(stiffnessForce);
            springBone.dragForce = dragForce;
        }
    }

    /// <summary>
    /// Resets every registered jiggle bone; UpdatePhysics calls this when the avatar sets
    /// needResetJiggleBones.
    /// </summary>
    public void ResetJiggleBones()
    {
        for (int i = 0; i < this.jiggleBones.Count; i++)
        {
            this.jiggleBones[i].ResetStatus();
        }
    }
}
