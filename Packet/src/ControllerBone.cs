/*
 * Rotates a controller bone to follow both legs each frame. A pelvis-level bone reads thigh axes
 * and calf positions; a calf-level bone (isCalf) reads calf axes and foot positions, with its
 * parent as the reference space. Init must supply the leg transforms before UpdateAll, which finds
 * the higher leg in pelvis space, weights the higher or lower leg by isFront and by the height gap
 * against dmax, blends that with the two-leg average by ratio, and turns the result into a local
 * rotation.
 */
using UnityEngine;

public class ControllerBone : JiggleBone
{
    private static Vector3 unitZ = new Vector3(0, 0, 1f);

    private Transform pelvis;
    private Transform lThigh, rThigh;
    private Transform lCalf, rCalf;
    private Transform lFoot, rFoot;

    /*calf용
    ratio =0 ; 전/후방 이동을 반영한 회전
    ratio =1; 완전한 필요 회전 
    0~1; 사이 중간으로 회전*/
    public float ratio;
    public bool isFront;
    private Transform thighM, calfM;

    private Transform baseTM;
    public bool isCalf;

    /// <summary>
    /// Tests only the first three characters for "cb_"; names shorter than three characters throw
    /// IndexOutOfRangeException.
    /// </summary>
    public static bool IsControllerBoneName(string name)
    {
        return name[0] == 'c' && name[1] == 'b' && name[2] == '_';
    }

    /** Called by parent at Start */
    public override void ResetStatus()
    {
    }

    /** Call instead of Start */
    public void Init(Transform pelvis, Transform lThigh, Transform rThigh,
        Transform lCalf, Transform rCalf, Transform lFoot, Transform rFoot)
    {
        this.pelvis = pelvis; this.lThigh = lThigh; this.rThigh = rThigh;
        this.lCalf = lCalf; this.rCalf = rCalf; this.lFoot = lFoot; this.rFoot = rFoot;

        // For a calf bone the parent is taken as the thigh controller; otherwise thighM stays null
        // and the pelvis serves as the base.
        if (isCalf)
        {
            this.calfM = transform;
            this.thighM = calfM.parent;
        }

        // dmax is the height gap in pelvis space beyond which a single leg is followed: 0.1 for
        // calf bones, 0.05 for thigh bones.
        dmax = isCalf ? 0.1f : 0.05f;
        baseTM = isCalf ? thighM : pelvis;
    }

    private float dmax;

    /** Call from outside (after parent when layered) */
    public void UpdateAll()
    {
        Vector3 pelvisPos = pelvis.position;
        Vector3 lThighPos = lThigh.position;
        Vector3 rThighPos = rThigh.position;

        Vector3 lJointPos, rJointPos, lJointDirection, rJointDirection, basePos;
        Matrix4x4 wtlMatrix = baseTM.worldToLocalMatrix;
        if (isCalf)
        {
            lJointPos = lFoot.position;
            rJointPos = rFoot.position;
            // Each leg's local Z axis expressed in baseTM's space, by chaining the leg's
            // local-to-world with baseTM's world-to-local matrix.
            lJointDirection = (wtlMatrix * lCalf.localToWorldMatrix).MultiplyVector(unitZ);
            rJointDirection = (wtlMatrix * rCalf.localToWorldMatrix).MultiplyVector(unitZ);
            basePos = calfM.position;
        }
        else
        {
            lJointPos = lCalf.position;
            rJointPos = rCalf.position;
            lJointDirection = (wtlMatrix * lThigh.localToWorldMatrix).MultiplyVector(unitZ);
            rJointDirection = (wtlMatrix * rThigh.localToWorldMatrix).MultiplyVector(unitZ);
            basePos = pelvisPos;
        }

        Vector3 jointAvg = (lJointPos + rJointPos) / 2;
        Vector3 jDirAvg = (lJointDirection + rJointDirection) / 2;

        // Heights are compared in pelvis space, so "higher" follows the body's orientation, not
        // world up.
        Vector3 plvfLJoint = pelvis.worldToLocalMatrix.MultiplyPoint3x4(lJointPos);
        Vector3 plvfRJoint = pelvis.worldToLocalMatrix.MultiplyPoint3x4(rJointPos);
        // Shifts each joint by the pelvis-minus-thigh offset, as if that leg hung straight from
        // the pelvis.
        Vector3 fwdLIK = pelvisPos - lThighPos + lJointPos;
        Vector3 fwdRIK = pelvisPos - rThighPos + rJointPos;

        float dif;
        Vector3 fwdHigh, fwdLow, jDirHigh, jDirLow;
        if (plvfLJoint.y > plvfRJoint.y)
        {
            dif = plvfLJoint.y - plvfRJoint.y;
            fwdHigh = fwdLIK; fwdLow = fwdRIK;
            jDirHigh = lJointDirection; jDirLow = rJointDirection;
        }
        else
        {
            dif = plvfRJoint.y - plvfLJoint.y;
            fwdHigh = fwdRIK; fwdLow = fwdLIK;
            jDirHigh = rJointDirection; jDirLow = lJointDirection;
        }

        Vector3 fwd, jDir;
        if (isFront)
        {
            if (dif > dmax)
            {
                fwd = fwdHigh;
                jDir = jDirHigh;
            }
            else
            {
                // Within dmax the higher leg weighs from 0.5 to 1: with dmax 0.05 and dif 0.025,
                // rHigh = 0.75 and rLow = 0.25; past dmax it is used alone.
                float rHigh = dif / dmax / 2 + 0.5f, rLow = 1 - rHigh;
                fwd = fwdHigh * rHigh + fwdLow * rLow;
                jDir = jDirHigh * rHigh + jDirLow * rLow;
            }
        }
        else
        {
            if (dif > dmax)
            {
                fwd = fwdLow;
                jDir = jDirLow;
            }
            else
            {
                // Mirror of the front case, favouring the lower leg.
                float rLow = dif / dmax / 2 + 0.5f, rHigh = 1 - rLow;
                fwd = fwdLow * rLow + fwdHigh * rHigh;
                jDir = jDirLow * rLow + jDirHigh * rHigh;
            }
        }

        // ratio 1 keeps the weighted leg result; ratio 0 uses only the plain average of the two
        // joints and directions.
        fwd = fwd * ratio + jointAvg * (1 - ratio);
        jDir = jDir * ratio + jDirAvg * (1 - ratio);

        //Script의 좌표계와 BvhEngine의 좌표계가 달라 값 변환 필요함
        Vector3 fwdInv = -wtlMatrix.MultiplyVector(fwd - basePos);
        // left is perpendicular to the joint direction and target, up completes the frame, and
        // LookRotation aims local Z along up with local Y toward left.
        Vector3 left = Vector3.Cross(jDir, fwdInv);
        Vector3 up = Vector3.Cross(fwdInv, left);
        transform.localRotation = Quaternion.LookRotation(up, left);
    }

    /// <summary>
    /// Depth-first search: returns starting if its name begins with nm, otherwise descends only
    /// into children named as controller bones, returning the first match or null.
    /// </summary>
    private Transform GetControllerBoneByNameStartsWith(string nm, Transform starting)
    {
        if (starting.name.StartsWith(nm))
            return starting;
        for (int i = 0; i < starting.childCount; ++i)
        {
            Transform cur = starting.GetChild(i);
            if (ControllerBone.IsControllerBoneName(cur.name))
            {
                Transform tmp;
                tmp = GetControllerBoneByNameStartsWith(nm, cur);
                if (tmp != null)
                    return tmp;
            }
        }
        return null;
    }

    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(transform.position, 0.005f);
        // The gizmo line marks the bone's local -X direction, 0.4 units long.
        Gizmos.DrawLine(transform.position, transform.TransformPoint(new Vector3(-0.4f, 0, 0)));
    }
}
