using UnityEngine;

public partial class UVAnimation
{
	// control points of the current curve segment from the 3ds Max bezier keys:
	// tangents (it/ot) are slopes, their lengths (itl/otl) fractions of the segment's time
	void GetBezierCps(UVAnimInfo info, out Vector2 A, out Vector2 B, out Vector2 C, out Vector2 D)
	{
		int i = info.curCurveIdx;
		// Requires curCurveIdx + 1 < t.Count. Keys at frames 0 and 30 with otl 1/3 put B 10 frames
		// after A.
		float dt = info.t[i + 1] - info.t[i];
		A = new Vector2(info.t[i], info.vle[i]);
		D = new Vector2(info.t[i + 1], info.vle[i + 1]);
		float outLen = dt * info.otl[i];
		float inLen = dt * info.itl[i + 1];
		B = A + new Vector2(outLen, info.ot[i] * outLen);
		C = D - new Vector2(inLen, info.it[i + 1] * inLen);
	}
}
