/*
 * A timed tap target. When enabled it gives itself one second until its target time, shrinks its
 * Circle timer, and moves the photo camera or turns the avatar toward its screen position so the
 * move ends at the target. At the target it plays a shutter sound once and flashes the ambient
 * lighting. A tap in OnPointerDown, or a timeout, grades it once through the handler from Init,
 * and later it calls the destroy handler. IsAlreadyFinishNote turns true once both shutter and
 * grading have happened.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class PhotoTimeNote : MonoBehaviour
{
    [SerializeField]
    private Camera photoTimeCam;
    private LayeredAvatar avatar;
    private AvatarLighting bgAvatarLighting;

    /// <summary>
    /// Time from enabling to the target, in milliseconds.
    /// </summary>
    private float lifeTimeMs = 1000;

    private float onTargetTime = 0;
    private bool soundPalyed = false;
    private bool alreadyShowScore = false;


    private Vector2 notePos;

    private System.Action<PhotoTimeNoteScoreKind> OnGetScoreHandler;
    private System.Action OnDestroyHandler;

    private Transform timer;

    private Animator _animator;

    public bool IsAlreadyFinishNote()
    {
        return soundPalyed && alreadyShowScore;
    }

    public void Init(int posX, int posY, Camera photoTimeCam, LayeredAvatar avatar, AvatarLighting bgAvatarLighting, System.Action<PhotoTimeNoteScoreKind> OnGetScoreHandler , System.Action onDestroy)
    {
        // Converts note coordinates to the anchored position. Y is negated, so a larger posY sits
        // lower, and (540, 960) maps to (0, 0).
        GetComponent<RectTransform>().anchoredPosition = new Vector2(posX - 540, -posY + 960);
        notePos = new Vector2(posX, posY);
        // Overrides the serialized camera; a null camera makes the note turn the avatar instead.
        this.photoTimeCam = photoTimeCam;
        this.bgAvatarLighting = bgAvatarLighting;
        this.OnGetScoreHandler = OnGetScoreHandler;
        this.OnDestroyHandler = onDestroy;
        this.avatar = avatar;
    }

    private void Awake()
    {
        // Awake sets timer before OnEnable uses it.
        timer = transform.Find("Circle");
        _animator = GetComponent<Animator>();
    }
    
    private void OnEnable()
    {
        _animator.Play("Normal");

        // The target time is fixed on enabling, so a pooled note restarts its countdown on each
        // reuse.
        onTargetTime = Time.time + lifeTimeMs / 1000;        
        soundPalyed = false;
        alreadyShowScore = false;

        StartCoroutine(MoveLookAtTarget());

        // Hides every child, including the Result marks from a prior use, then shows only the
        // timer.
        for (var i=0 ; i< transform.childCount ; i++)
            transform.GetChild(i).gameObject.SetActive(false);

        timer.gameObject.SetActive(true);
    }

    private IEnumerator MoveLookAtTarget()
    {
        // Starts the move early by moveCamBeforeTimeSec so it ends at the target. notePos and the
        // references are read only after this wait, so values that Init sets after enabling are
        // the ones used.
        yield return new WaitForSeconds(lifeTimeMs / 1000 - Def.singleModeDefinition.photoTimeConst.moveCamBeforeTimeSec);

        // Horizontal angle in degrees, growing as the note lies further left of noteCenterOfX.
        float angleH = (-notePos.x + Def.singleModeDefinition.photoTimeConst.noteCenterOfX) * Def.singleModeDefinition.photoTimeConst.factorOfAngleH;

        
        if (photoTimeCam != null)
        {
            float angle = 0;
            float distY = -notePos.y + Def.singleModeDefinition.photoTimeConst.noteCenterOfY;
            // Points above and below the center use separate factors.
            if (distY > 0)
            {
                angle = distY * 
                    Def.singleModeDefinition.photoTimeConst.factorOfAngleUpper;
            }
            else
            {
                angle = distY * 
                    Def.singleModeDefinition.photoTimeConst.factorOfAngleLower;
            }
            // Places the camera on a sphere of radius distOfPhotoCam. The vertical angle sets the
            // height above heightOfPhotoCam, the horizontal angle splits the rest between x and z,
            // and z is offset by the avatar's depth.
            Vector3 destPos = new Vector3(
                    Def.singleModeDefinition.photoTimeConst.distOfPhotoCam * Mathf.Cos(angle * Mathf.PI / 180) * Mathf.Sin(angleH * Mathf.PI / 180), 
                    Def.singleModeDefinition.photoTimeConst.heightOfPhotoCam + Def.singleModeDefinition.photoTimeConst.distOfPhotoCam * Mathf.Sin(angle * Mathf.PI / 180), 
                    Def.singleModeDefinition.photoTimeConst.distOfPhotoCam * Mathf.Cos(angle * Mathf.PI / 180) * Mathf.Cos(angleH * Mathf.PI / 180) + avatar.transform.localPosition.z);
            
            Util.RollUp(this, Def.singleModeDefinition.photoTimeConst.moveCamBeforeTimeSec, 
                photoTimeCam.transform.localPosition, 
                destPos,
                (v)=> { photoTimeCam.transform.localPosition = v; } , null, Util.EasedInOutValue);
        } else if (avatar != null)
        {
            var cur = avatar.transform.localEulerAngles;
            float StartAr = cur.y;

            // Picks the shorter turn; e.g. from 350 toward 10 degrees, angleH becomes 370, so the
            // avatar turns 20 degrees rather than 340.
            if(StartAr - angleH > 180)
            {
                angleH += 360;
            }else if(angleH - StartAr > 180)
            {
                angleH -= 360;
            }

            Util.RollUp(this, Def.singleModeDefinition.photoTimeConst.moveCamBeforeTimeSec, 
                0, 
                1,
                (v) => { avatar.transform.localEulerAngles = new Vector3(0, Mathf.Lerp(StartAr, angleH , v), 0); } , null, Util.EasedInOutValue);

        }
    }

    void Update()
    {
        // Milliseconds left until the target; negative after it.
        float targetDiffMSec = (onTargetTime - Time.time) * 1000;

        float percent = targetDiffMSec / lifeTimeMs;

        if (percent > 0f)
        {
            // The timer scales from 5 at enabling to 1 at the target while its alpha rises from 0
            // to 1; e.g. halfway gives scale 3 and alpha 0.5.
            timer.localScale = Vector3.one * (1 + percent * 4);
            SetTimerCircleAlpha(1 - percent);
        }
        else
        {
            timer.localScale = Vector3.one;
            SetTimerCircleAlpha(1);
            // Runs once per use, at or after the target.
            if (!soundPalyed)
            {
                SoundManager.PlayOneShot("CameraShutter");

                //방 불 밝게
                Util.RollUp(bgAvatarLighting, 0.1f, Color.white, bgAvatarLighting.AmbFront, (v) =>
                {
                    bgAvatarLighting.AmbFront = v;
                    if (notePos.x > Def.singleModeDefinition.photoTimeConst.noteCenterOfX)
                        bgAvatarLighting.AmbLeft = v;
                    else
                        bgAvatarLighting.AmbRight = v;
                    if (notePos.y > Def.singleModeDefinition.photoTimeConst.noteCenterOfY)
                        bgAvatarLighting.AmbBottom = v;
                    else
                        bgAvatarLighting.AmbTop = v;
                });
                soundPalyed = true;
            }
        }


        // An ungraded note becomes bad 100 ms after the good window closes.
        if ((Time.time - onTargetTime) * 1000 > Def.singleModeDefinition.photoTimeScore[PhotoTimeNoteScoreKind.good].range + 100)
        {
            if (!alreadyShowScore)
                ShowScore(PhotoTimeNoteScoreKind.bad);
        }
        // From 1000 ms after the good window, the destroy handler is called on every Update while
        // the note stays enabled.
        if ((Time.time - onTargetTime) * 1000 > Def.singleModeDefinition.photoTimeScore[PhotoTimeNoteScoreKind.good].range + 1000)
        {
            OnDestroyHandler.CallIfNotNull();
        }
    }

    private void SetTimerCircleAlpha(float alpha)
    {
        for(int i=0 ; i< timer.childCount ; i++)
        {
            timer.GetChild(i).GetComponent<Image>().SetGraphicAlpha(alpha);
        }
    }

    private void ShowScore(PhotoTimeNoteScoreKind score)
    {
        // A crossfade of zero duration switches the animator at once.
        _animator.CrossFade("Pressed", 0);

        var result = transform.Find("Result");

        for (var i = 0; i < result.childCount; i++)
        {
            var child = result.GetChild(i);
            // Shows only the Result child named after the score kind, so child names must match
            // enum names.
            child.gameObject.SetActive(child.name == score.ToString());
        }

        timer.gameObject.SetActive(false);
        
        OnGetScoreHandler.CallIfNotNull(score);

        alreadyShowScore = true;
    }

    public void OnPointerDown()
    {
        if (alreadyShowScore)
            return;

        PhotoTimeNoteScoreKind noteScore = PhotoTimeNoteScoreKind.bad;

        // Early and late taps count alike.
        float absTimeDiff = Mathf.Abs((onTargetTime - Time.time) * 1000);

        // Checks the first four kinds in enum order and takes the first whose range exceeds the
        // offset. E.g. with ranges 50 and 100, a tap 80 ms off gets the second kind; no match
        // leaves bad.
        for(int i=0 ; i<4 ; i++)
        {
            PhotoTimeNoteScoreKind kind = (PhotoTimeNoteScoreKind)i;

            if (Def.singleModeDefinition.photoTimeScore[kind].range > absTimeDiff)
            {
                noteScore = kind;
                break;
            }
        }
        ShowScore(noteScore);
    }
}
