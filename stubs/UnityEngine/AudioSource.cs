// Stand-in for the Unity engine: AudioSource; settings are stored, nothing is heard.
namespace UnityEngine
{
	public class AudioSource : Behaviour
	{
		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public bool mute { get; set; }
		public bool loop { get; set; }
		public bool playOnAwake { get; set; } = true;
		public float time { get; set; }

		public void Play()
		{
			time = 0f;
		}

		/// <summary>
		/// The delay is ignored here, unlike Unity, which starts playback only after that many
		/// seconds.
		/// </summary>
		public void PlayDelayed(float delay)
		{
			time = 0f;
		}

		public void PlayOneShot(AudioClip clip)
		{
		}

		public void PlayOneShot(AudioClip clip, float volumeScale)
		{
		}

		public void Stop()
		{
			time = 0f;
		}

		public void Pause()
		{
		}

		public void UnPause()
		{
		}

		public static void PlayClipAtPoint(AudioClip clip, Vector3 position)
		{
		}

		public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
		{
		}
	}
}
