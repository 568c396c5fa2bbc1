// Stand-in for the Unity engine: ParticleSystem; play state is stored, no particles are emitted (so it is never alive).
namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		bool playing;
		bool paused;

		public bool isPlaying { get { return playing; } }
		public bool isPaused { get { return paused; } }
		public bool isStopped { get { return !playing && !paused; } }
		public bool isEmitting { get { return playing; } }
		public int particleCount { get { return 0; } }
		public float time { get; set; }

		public void Play()
		{
			Play(true);
		}

		public void Play(bool withChildren)
		{
			playing = true;
			paused = false;
		}

		public void Stop()
		{
			Stop(true);
		}

		public void Stop(bool withChildren)
		{
			playing = false;
			paused = false;
		}

		public void Pause()
		{
			Pause(true);
		}

		public void Pause(bool withChildren)
		{
			if (playing)
			{
				playing = false;
				paused = true;
			}
		}

		public void Clear()
		{
			Clear(true);
		}

		public void Clear(bool withChildren)
		{
		}

		public void Simulate(float t)
		{
		}

		public void Emit(int count)
		{
		}

		public bool IsAlive()
		{
			return IsAlive(true);
		}

		// No particles ever live in the stand-in.
		public bool IsAlive(bool withChildren)
		{
			return false;
		}
	}
}
