/*
 * Has SoundManager's static methods with matching signatures and empty bodies, so calls through it
 * make no sound and change no state. It has no StopEFS, and its ChageLobbyBgm parameter has no
 * default.
 */
using UnityEngine;

public class SoundManagerNoSound : MonoSingleton<SoundManagerNoSound>
{
    public static void SetEFSVolume(float volume) { }
    public static void SetEFSMute(bool mute) { }
    public static void SetBGMVolume(float volume) { }
    public static void SetBGMMute(bool mute) { }
    public static void PlayEffDelayed(string sound , float delay) { }
    public static void PlayOneShot(string sound) { }
    public static void PlayOneShot(AudioClip clip) { }
    public static void PlayLoop(string sound) { }
    public static void StopLoop() { }
    public static void PlayBgm(CostumeStatType stat, bool runway) { }
    public static void PlayBgm(string bgm) { }
    public static void StopBgm() { }
    public static void PlayLobbyBgm() { }
    public static void ChageLobbyBgm(bool backstage) { }
    public static void PauseLobbyBgm() { }
    public static void UnPauseLobbyBgm() { }
}
