/*
 * Runs time-based tweens from LateUpdate. RegisterAnim queues an entry. Each frame the queue is
 * merged into the active list, and every active entry turns elapsed time into eased progress for
 * its apply callback. Finished entries are removed after the pass.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AnimManager : MonoBehaviour
{
	private class AnimInfo
	{
		public float startTime;
		public float duration;
		public Action<float> applyFunc;
		public Func<float, float> easeFunc;
		public Action finishFunc;
		private bool isFinished = false;

		public bool ApplyAnim()
		{
			if (isFinished)
			{
				return true;
			}

			// Progress is elapsed time over duration, capped at 1. For example, startTime 10,
			// duration 2 and Time.time 11 give p 0.5. A startTime pushed ahead by waitSecs gives a
			// negative p until then.
			float p = Math.Min((Time.time - startTime) / (duration), 1.0f);
			if (p < 0)
			{
				return false; // 아직 시작 안함.
			}

			float t = (easeFunc != null) ? easeFunc(p) : p;
			applyFunc.CallIfNotNull(t);
			if (p >= 1)
			{
				isFinished = true;
				finishFunc.CallIfNotNull();
			}

			return isFinished;
		}

		public void ForceStop()
		{
			// A forced stop skips finishFunc, and the entry is dropped on the next LateUpdate.
			isFinished = true;
		}
	};

	private List<AnimInfo> aniList = new List<AnimInfo>();
	private List<AnimInfo> aniListWillBeAppend = new List<AnimInfo>();
	private List<AnimInfo> willBeRemovedAniList = new List<AnimInfo>();
	void LateUpdate()
	{
		// Pending entries are merged before iterating, so callbacks that call RegisterAnim never
		// touch aniList during the foreach.
		aniList.AddRange(aniListWillBeAppend);
		aniListWillBeAppend.Clear();

		foreach (var item in aniList)
		{
			if (item.ApplyAnim())
			{
				// Removal is deferred to a second list because removing inside the foreach would
				// throw.
				willBeRemovedAniList.Add(item);
			}
		}

		foreach (var item in willBeRemovedAniList)
		{
			aniList.Remove(item);
		}

		if (willBeRemovedAniList.Count > 0)
		{
			willBeRemovedAniList.Clear();
		}
	}

	public void RegisterAnim(float duration, Action<float> applyFunc, Func<float, float> easeFunc = null, Action finishCallback = null, float waitSecs = 0)
	{
		var animinfo = new AnimInfo();
		animinfo.duration = duration;
		animinfo.startTime = Time.time + waitSecs;
		animinfo.easeFunc = easeFunc;
		animinfo.applyFunc = applyFunc;
		animinfo.finishFunc = finishCallback;

		aniListWillBeAppend.Add(animinfo);
	}

	public void StopAllAnims()
	{
		aniList.Clear();
		aniListWillBeAppend.Clear();
		willBeRemovedAniList.Clear();
	}
}
