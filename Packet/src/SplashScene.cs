/*
 * Boot splash. It hides the logo sprites, loads the game settings, plays a full-screen movie and
 * fades the logos in. It then loads the Main scene in the background and activates it after a
 * fixed wait.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SplashScene : SceneBase
{
    [SerializeField]
    private Camera cam;

    [SerializeField]
    private SpriteRenderer[] CIs;

    protected override void Start()
    {
        for(int i=0 ; i<CIs.Length ; i++)
        {
            CIs[i].color = new Color(1,1,1,0);
        }
        GameData.GameSettings.Init();
        StartCoroutine(Init());
    }

    private void PlayKakaoSplash()
    {
        // Picks the mute movie when effects are muted or their volume is 0.1 or lower.
        var movie = GameData.GameSettings.EFSMute || GameData.GameSettings.EFSVolume <= 0.1f ?
                    "KakaogameH7201280_mute.mp4" : "KakaogameH7201280.mp4";
        Handheld.PlayFullScreenMovie(movie, Color.black
            , FullScreenMovieControlMode.Hidden
            , FullScreenMovieScalingMode.Fill);
    }

    private IEnumerator PlaySeltariaSplash()
    {
        yield return Util.RollUp(this, 0.3f, 0, 1,
            (v) => {
                for (int i = 0; i < CIs.Length; i++)
                {
                    CIs[i].color = new Color(1, 1, 1, v);
                }
            });
    }

    private IEnumerator Init()
    {
        PlayKakaoSplash();
        yield return PlaySeltariaSplash();

        var ar = SceneManager.LoadSceneAsync("Main");
        // Activation is held, so the scene switches only after the 1.7 second wait, even if
        // loading finishes sooner.
        ar.allowSceneActivation = false;
        yield return new WaitForSeconds(1.7f);
        ar.allowSceneActivation = true;

        yield return 0;
    }
}
