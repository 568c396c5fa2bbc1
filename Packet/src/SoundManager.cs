/*
 * A static sound front end over a singleton, which lazily adds three AudioSources to its own game
 * object: one for effects and two looping ones for game and lobby music. Each source takes volume
 * and mute from the game settings when it is first created. Starting game music fades out and
 * pauses the lobby music; stopping it unpauses the lobby music and fades it back in. Music plays
 * from instantiated clip copies that are destroyed when stopped or replaced.
 */
using UnityEngine;

public class SoundManager : MonoSingleton<SoundManager> {

    /// <summary>
    /// Read from the settings on each access, so fades target the current saved volume.
    /// </summary>
    private static float EFS_VOL { get { return GameData.GameSettings.EFSVolume; } }
    private static float BGM_VOL { get { return GameData.GameSettings.BGMVolume; } }
    private static bool EFS_MUTE { get { return GameData.GameSettings.EFSMute; } }
    private static bool BGM_MUTE { get { return GameData.GameSettings.BGMMute; } }

    private AudioSource _audioSourceEFS;
    private AudioSource _audioSourceBGM;
    private AudioSource _audioSourceLobbyBGM;

    private AudioSource audioSourceEFS
    {
        get
        {
            if (_audioSourceEFS == null)
            {
                // Created on first access, so the settings apply only at that moment; later
                // changes come through the setters.
                _audioSourceEFS = MonoSingleton<SoundManager>.instance.gameObject.AddComponent<AudioSource>();
                _audioSourceEFS.playOnAwake = false;
                _audioSourceEFS.volume = EFS_VOL;
                _audioSourceEFS.mute = EFS_MUTE;
            }
            return _audioSourceEFS;
        }
    }
    private AudioSource audioSourceBGM
    {
        get
        {
            if (_audioSourceBGM == null)
            {
                _audioSourceBGM = MonoSingleton<SoundManager>.instance.gameObject.AddComponent<AudioSource>();
                _audioSourceBGM.playOnAwake = false;
                _audioSourceBGM.volume = BGM_VOL;
                _audioSourceBGM.loop = true;
                _audioSourceBGM.mute = BGM_MUTE;
            }
            return _audioSourceBGM;
        }
    }

    private AudioSource audioSourceLobbyBGM
    {
        get
        {
            if (_audioSourceLobbyBGM == null)
            {
                _audioSourceLobbyBGM = MonoSingleton<SoundManager>.instance.gameObject.AddComponent<AudioSource>();
                _audioSourceLobbyBGM.playOnAwake = false;
                _audioSourceLobbyBGM.volume = BGM_VOL;
                _audioSourceLobbyBGM.loop = true;
                _audioSourceLobbyBGM.mute = BGM_MUTE;
            }
            return _audioSourceLobbyBGM;
        }
    }

    public static void SetEFSVolume(float volume) {
        MonoSingleton<SoundManager>.instance.audioSourceEFS.volume = volume;
    }

    public static void SetEFSMute(bool mute)
    {
        MonoSingleton<SoundManager>.instance.audioSourceEFS.mute = mute;
    }

    /// <summary>
    /// Sets both music sources, but the fades in PlayBgm, StopBgm and the lobby pause methods use
    /// BGM_VOL instead of this value.
    /// </summary>
    public static void SetBGMVolume(float volume)
    {
        MonoSingleton<SoundManager>.instance.audioSourceBGM.volume = volume;
        MonoSingleton<SoundManager>.instance.audioSourceLobbyBGM.volume = volume;
    }

    public static void SetBGMMute(bool mute)
    {
        MonoSingleton<SoundManager>.instance.audioSourceBGM.mute = mute;
        MonoSingleton<SoundManager>.instance.audioSourceLobbyBGM.mute = mute;
    }

    /// <summary>
    /// Replaces the effects source's clip, which cuts off a sound started by PlayLoop or an earlier
    /// delayed call.
    /// </summary>
    public static void PlayEffDelayed(string sound , float delay)
    {
        AudioClip clip = MonoSingleton<CachedAsset>.instance.GetAssetNow<AudioClip>(AssetWhere.Resource, "Sound/" + sound);

        MonoSingleton<SoundManager>.instance.audioSourceEFS.clip = clip;
        MonoSingleton<SoundManager>.instance.audioSourceEFS.PlayDelayed(delay);
    }

    /// <summary>
    /// One-shots layer on the effects source without replacing its clip.
    /// </summary>
    public static void PlayOneShot(string sound)
    {
        AudioClip clip = MonoSingleton<CachedAsset>.instance.GetAssetNow<AudioClip>(AssetWhere.Resource, "Sound/" + sound);

        MonoSingleton<SoundManager>.instance.audioSourceEFS.PlayOneShot(clip);
    }

    public static void PlayOneShot(AudioClip clip)
    {
        MonoSingleton<SoundManager>.instance.audioSourceEFS.PlayOneShot(clip);
    }
    public static void StopEFS()
    {
        MonoSingleton<SoundManager>.instance.audioSourceEFS.Stop();
    }

    /// <summary>
    /// Uses the same effects source, keeping its clip and loop flag set until StopLoop clears them.
    /// </summary>
    public static void PlayLoop(string sound)
    {
        AudioClip clip = MonoSingleton<CachedAsset>.instance.GetAssetNow<AudioClip>(AssetWhere.Resource, "Sound/" + sound);
        MonoSingleton<SoundManager>.instance.audioSourceEFS.clip = clip;
        MonoSingleton<SoundManager>.instance.audioSourceEFS.loop = true;
        MonoSingleton<SoundManager>.instance.audioSourceEFS.Play();
    }

    public static void StopLoop()
    {
        // Does nothing when no clip is set, for example after only one-shots.
        if (MonoSingleton<SoundManager>.instance.audioSourceEFS.clip != null)
        {
            MonoSingleton<SoundManager>.instance.audioSourceEFS.Stop();
            MonoSingleton<SoundManager>.instance.audioSourceEFS.loop = false;
            MonoSingleton<SoundManager>.instance.audioSourceEFS.clip = null;
        }
    }

    public static void PlayBgm(CostumeStatType stat , bool runway)
    {
        if(runway)
            PlayBgm("bgm_" + stat.ToString() + "_runway");
        else
            PlayBgm("bgm_" + stat.ToString());
    }
    public static void PlayBgm(string bgm)
    {
        AudioClip clip = MonoSingleton<CachedAsset>.instance.GetAssetNow<AudioClip>(AssetWhere.Resource, "BGM/" + bgm);

        // Plays a copy of the cached clip, so StopBgm can destroy it without touching the cached
        // asset.
        MonoSingleton<SoundManager>.instance.audioSourceBGM.clip = GameObject.Instantiate<AudioClip>(clip);
        MonoSingleton<SoundManager>.instance.audioSourceBGM.Play();

        // Fades the volume from 0 to the setting over half a second.
        Util.RollUp(MonoSingleton<SoundManager>.instance, 0.5f, 0, BGM_VOL, (v) =>
        {
            MonoSingleton<SoundManager>.instance.audioSourceBGM.volume = v;
        }, null);

        PauseLobbyBgm();
    }

    public static void StopBgm()
    {
        // The music fades out over half a second, then stops and its copy is destroyed. The lobby
        // resumes even when no game music was playing.
        if (MonoSingleton<SoundManager>.instance.audioSourceBGM.clip != null)
        {
            Util.RollUp(MonoSingleton<SoundManager>.instance, 0.5f, BGM_VOL, 0, (v) =>
            {
                MonoSingleton<SoundManager>.instance.audioSourceBGM.volume = v;
            }, null, null, () => {
                MonoSingleton<SoundManager>.instance.audioSourceBGM.Stop();
                GameObject.Destroy(MonoSingleton<SoundManager>.instance.audioSourceBGM.clip);
                MonoSingleton<SoundManager>.instance.audioSourceBGM.clip = null;
            });
        }

        UnPauseLobbyBgm();
    }

    public static void PlayLobbyBgm()
    {
        AudioClip clip = MonoSingleton<CachedAsset>.instance.GetAssetNow<AudioClip>(AssetWhere.Resource, "BGM/bgm_lobby");
        MonoSingleton<SoundManager>.instance.audioSourceLobbyBGM.clip = GameObject.Instantiate<AudioClip>(clip);
        MonoSingleton<SoundManager>.instance.audioSourceLobbyBGM.Play();
    }

    public static void ChageLobbyBgm(bool backstage = false)
    {
        float curtime = MonoSingleton<SoundManager>.instance.audioSourceLobbyBGM.time;
        // Destroys the old copy at once before the swap; the new clip starts from the beginning.
        GameObject.DestroyImmediate(MonoSingleton<SoundManager>.instance.audioSourceLobbyBGM.clip);
        string clipName = backstage ? "BGM/bgm_lobby_backstage" : "BGM/bgm_lobby";
        AudioClip clip = MonoSingleton<CachedAsset>.instance.GetAssetNow<AudioClip>(AssetWhere.Resource, clipName);
        MonoSingleton<SoundManager>.instance.audioSourceLobbyBGM.clip = GameObject.Instantiate<AudioClip>(clip);
        MonoSingleton<SoundManager>.instance.audioSourceLobbyBGM.Play();
    }

    public static void PauseLobbyBgm()
    {
        // Fades the lobby volume to 0 over half a second and pauses only once the fade completes.
        Util.RollUp(MonoSingleton<SoundManager>.instance, 0.5f, BGM_VOL, 0 , (v) =>
        {
            MonoSingleton<SoundManager>.instance.audioSourceLobbyBGM.volume = v;
        }, null, null, () =>
        {
            MonoSingleton<SoundManager>.instance.audioSourceLobbyBGM.Pause();
        });
    }

    public static void UnPauseLobbyBgm()
    {
        // Resumes before fading in from 0, so the fade is heard.
        MonoSingleton<SoundManager>.instance.audioSourceLobbyBGM.UnPause();
        Util.RollUp(MonoSingleton<SoundManager>.instance, 0.5f, 0, BGM_VOL, (v) =>
        {
            MonoSingleton<SoundManager>.instance.audioSourceLobbyBGM.volume = v;
        }, null);
    }

    private void OnApplicationFocus(bool focus)
    {
        // Losing focus mutes the effects and lobby sources, and regaining it restores their saved
        // mute flags; the game music source is left as is.
        if (focus)
        {
            audioSourceEFS.mute = EFS_MUTE;
            audioSourceLobbyBGM.mute = BGM_MUTE;
        }
        else
        {
            audioSourceEFS.mute = true;
            audioSourceLobbyBGM.mute = true;
        }
    }
}
