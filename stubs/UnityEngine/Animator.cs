// Stand-in for the Unity engine: Animator (+AnimatorStateInfo); parameters and the current state are stored; the base layer's clip
// (from the override controller) plays its time and root motion, nothing else animates.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Parameters and one current state per layer are kept by hash. Crossfades switch at once, with
	/// no transition. Only layer 0's clip advances in Update, taken from an
	/// AnimatorOverrideController by short state name, and it moves the object along the clip's
	/// averageSpeed while applyRootMotion is on.
	/// </summary>
	public struct AnimatorStateInfo
	{
		internal string stateName;
		internal AnimationClip clip;

		public int fullPathHash { get; internal set; }
		public int shortNameHash { get; internal set; }
		public int nameHash { get { return shortNameHash; } }
		public float normalizedTime { get; internal set; }
		public float length { get; internal set; }
		public float speed { get; internal set; }
		public int tagHash { get; internal set; }
		public bool loop { get; internal set; }

		public bool IsName(string name)
		{
			int hash = Animator.StringToHash(name);
			return hash == fullPathHash || hash == shortNameHash;
		}

		public bool IsTag(string tag)
		{
			return Animator.StringToHash(tag) == tagHash;
		}
	}

	public class Animator : Behaviour
	{
		readonly Dictionary<int, AnimatorStateInfo> states = new Dictionary<int, AnimatorStateInfo>();
		readonly Dictionary<int, float> layerWeights = new Dictionary<int, float>();
		readonly Dictionary<int, bool> bools = new Dictionary<int, bool>();
		readonly Dictionary<int, int> ints = new Dictionary<int, int>();
		readonly Dictionary<int, float> floats = new Dictionary<int, float>();

		public RuntimeAnimatorController runtimeAnimatorController { get; set; }
		public Avatar avatar { get; set; }
		// on, as on a model's imported Animator
		public bool applyRootMotion { get; set; } = true;
		bool m_Registered;
		public float speed { get; set; } = 1f;
		public bool isHuman { get { return avatar != null; } }
		/// <summary>
		/// Fixed at 1 here whatever the controller holds, unlike Unity, which counts the
		/// controller's layers.
		/// </summary>
		public int layerCount { get { return 1; } }

		// Unity hashes names with CRC-32.
		public static int StringToHash(string name)
		{
			byte[] bytes = System.Text.Encoding.UTF8.GetBytes(name ?? "");
			return (int)Crc32.Compute(bytes, 0, bytes.Length);
		}

		/// <summary>
		/// A layer below 0 goes to 0 here, where Unity plays the first layer holding that state. A
		/// name without a dot is hashed as "Base Layer." plus the name for the full path.
		/// </summary>
		void SetState(string stateName, int layer, float normalizedTime)
		{
			if (layer < 0)
			{
				layer = 0;
			}
			string shortName = stateName;
			int dot = stateName.LastIndexOf('.');
			if (dot >= 0)
			{
				shortName = stateName.Substring(dot + 1);
			}
			AnimatorStateInfo info = new AnimatorStateInfo();
			info.stateName = stateName;
			info.fullPathHash = StringToHash(dot >= 0 ? stateName : "Base Layer." + stateName);
			info.shortNameHash = StringToHash(shortName);
			info.normalizedTime = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime;
			info.speed = 1f;
			AnimatorOverrideController overrides = runtimeAnimatorController as AnimatorOverrideController;
			info.clip = overrides == null ? null : overrides[shortName];
			info.length = info.clip == null ? 0f : info.clip.length;
			states[layer] = info;
		}

		void SetState(int stateNameHash, int layer, float normalizedTime)
		{
			if (layer < 0)
			{
				layer = 0;
			}
			AnimatorStateInfo info = new AnimatorStateInfo();
			info.fullPathHash = stateNameHash;
			info.shortNameHash = stateNameHash;
			info.normalizedTime = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime;
			info.speed = 1f;
			states[layer] = info;
		}

		public void Play(string stateName)
		{
			SetState(stateName, -1, float.NegativeInfinity);
		}

		public void Play(string stateName, int layer)
		{
			SetState(stateName, layer, float.NegativeInfinity);
		}

		public void Play(string stateName, int layer, float normalizedTime)
		{
			SetState(stateName, layer, normalizedTime);
		}

		public void Play(int stateNameHash, int layer, float normalizedTime)
		{
			SetState(stateNameHash, layer, normalizedTime);
		}

		/// <summary>
		/// fixedTime is ignored and the state starts at time 0, unlike Unity, which starts it that
		/// many seconds in.
		/// </summary>
		public void PlayInFixedTime(string stateName, int layer, float fixedTime)
		{
			SetState(stateName, layer, 0f);
		}

		public void PlayInFixedTime(int stateNameHash, int layer, float fixedTime)
		{
			SetState(stateNameHash, layer, 0f);
		}

		public void CrossFade(string stateName, float normalizedTransitionDuration)
		{
			SetState(stateName, -1, float.NegativeInfinity);
		}

		public void CrossFade(string stateName, float normalizedTransitionDuration, int layer)
		{
			SetState(stateName, layer, float.NegativeInfinity);
		}

		public void CrossFade(string stateName, float normalizedTransitionDuration, int layer, float normalizedTimeOffset)
		{
			SetState(stateName, layer, normalizedTimeOffset);
		}

		public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration)
		{
			SetState(stateName, -1, 0f);
		}

		public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration, int layer)
		{
			SetState(stateName, layer, 0f);
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			AnimatorStateInfo info;
			states.TryGetValue(layerIndex, out info);
			return info;
		}

		public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex)
		{
			return new AnimatorStateInfo();
		}

		public bool IsInTransition(int layerIndex)
		{
			return false;
		}

		public void SetLayerWeight(int layerIndex, float weight)
		{
			layerWeights[layerIndex] = weight;
		}

		public float GetLayerWeight(int layerIndex)
		{
			float w;
			return layerWeights.TryGetValue(layerIndex, out w) ? w : layerIndex == 0 ? 1f : 0f;
		}

		public void SetBool(string name, bool value) { bools[StringToHash(name)] = value; }
		public void SetBool(int id, bool value) { bools[id] = value; }
		public bool GetBool(string name) { bool b; return bools.TryGetValue(StringToHash(name), out b) && b; }
		public void SetInteger(string name, int value) { ints[StringToHash(name)] = value; }
		public void SetInteger(int id, int value) { ints[id] = value; }
		public int GetInteger(string name) { int i; return ints.TryGetValue(StringToHash(name), out i) ? i : 0; }
		public void SetFloat(string name, float value) { floats[StringToHash(name)] = value; }
		public void SetFloat(int id, float value) { floats[id] = value; }
		public float GetFloat(string name) { float f; return floats.TryGetValue(StringToHash(name), out f) ? f : 0f; }
		/// <summary>
		/// A trigger is only a bool that stays set until ResetTrigger; no transition consumes it as
		/// in Unity.
		/// </summary>
		public void SetTrigger(string name) { bools[StringToHash(name)] = true; }
		public void ResetTrigger(string name) { bools[StringToHash(name)] = false; }

		public void SetLookAtPosition(Vector3 lookAtPosition)
		{
		}

		public void SetLookAtWeight(float weight)
		{
		}

		public void SetLookAtWeight(float weight, float bodyWeight, float headWeight, float eyesWeight, float clampWeight)
		{
		}

		// There is no humanoid rig in the stand-in.
		public Transform GetBoneTransform(HumanBodyBones humanBoneId)
		{
			return null;
		}

		public void Rebind()
		{
		}

		internal override void HierarchyActivated()
		{
			if (!m_Registered)
			{
				m_Registered = true;
				EngineLoop.Register(this);
			}
		}

		// the base layer's clip plays on: its time runs, and while it plays (a looping one always) its root motion moves the object
		public void Update(float deltaTime)
		{
			AnimatorStateInfo info;
			if (!states.TryGetValue(0, out info) || info.clip == null || info.length <= 0f)
			{
				return;
			}
			float step = deltaTime * speed;
			float played = info.clip.isLooping ? step : Mathf.Clamp(info.length * (1f - info.normalizedTime), 0f, step);
			info.normalizedTime += step / info.length;
			states[0] = info;
			if (applyRootMotion && played > 0f)
			{
				transform.localPosition += transform.localRotation * (info.clip.averageSpeed * played);
			}
		}
	}
}
