/*
 * Runs one photo-time round. SetStat resets the stat label and counters. The PlayNotes coroutine
 * then spawns pooled PhotoTimeNote children on the note schedule and hands each one OnGetScore and
 * an unspawn callback. Each graded note raises curStatScore and totalScorePt and shows a rising,
 * fading popup. IsFinishAllNoteProcess tells callers when every active note is done, and Reset
 * returns leftover notes to the pool, while PlayNotes restores the ambient lighting that notes
 * flash.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Tcp;

public class PhotoTimeController : MonoBehaviour
{
    [SerializeField]
    private GameObject[] notePrefab;

    [SerializeField]
    private Camera photoTimeCam;
    [SerializeField]
    private Text labelStatTitle;
    [SerializeField]
    private Text labelStatVal;
    [SerializeField]
    private GameObject getScorePrefab;

    /// <summary>
    /// OnGetScore reads these by name as the score kind's name plus "Color", so the field names
    /// must match the enum names.
    /// </summary>
    [SerializeField]
    private Color perfectColor;
    [SerializeField]
    private Color excellentColor;
    [SerializeField]
    private Color greatColor;
    [SerializeField]
    private Color goodColor;
    [SerializeField]
    private Color badColor;

    [HideInInspector]
    public float curStatScore = 0;

    [HideInInspector]
    public AvatarLighting bgAvatarLighting;
    [HideInInspector]
    public LayeredAvatar avatar;
    /// <summary>
    /// Stat value that the per-note percentage gains are taken from; set by SetStat.
    /// </summary>
    private float initStatVal;
    private int totalNoteCnt;
    /// <summary>
    /// Sum of 5 minus the enum value of each graded note's score kind, so lower kinds earn more
    /// points; e.g. kind 0 adds 5.
    /// </summary>
    public int totalScorePt = 0;


    public void Reset()
    {
        //pool object 회수
        PhotoTimeNote[] noteObjList = GetComponentsInChildren<PhotoTimeNote>();
        foreach(PhotoTimeNote noteObj in noteObjList)
        {
            ObjectPool.Unspawn(noteObj.gameObject);
        }
    }

    /// <summary>
    /// Must run before PlayNotes, because OnGetScore scales by initVal and divides by totalNoteCnt
    /// stored here.
    /// </summary>
    public void SetStat(string statTitle , float initVal , int totalNoteCnt)
    {
        labelStatTitle.text = statTitle;
        curStatScore = 0;
        totalScorePt = 0;
        initStatVal = initVal;
        this.totalNoteCnt = totalNoteCnt;
        labelStatVal.text = Mathf.RoundToInt(curStatScore).ToString();
    }

    public IEnumerator PlayNotes(PhotoTimeNotePrototype notesInfo , Vector3 targetScorePos)
    {
        List<PhotoTimeNoteElemPrototype> notes = notesInfo.note;
        int curIdx = 0;
        float startTm = Time.time;

        // Saved before any note flashes the lighting, and used at the end to reset all five sides.
        var oldAmbFront = bgAvatarLighting.AmbFront;

        while(curIdx < notes.Count)
        {
            int curMs = Mathf.RoundToInt((Time.time - startTm) * 1000);

            // The inner loop spawns every note whose time in milliseconds has passed, so several
            // notes can start in one frame; e.g. at 520 ms, notes at 500 and 510 spawn together.
            while(curIdx < notes.Count && notes[curIdx].t < curMs)
            {
                // Prefabs are used in turn by note index; e.g. with 3 prefabs, note 4 uses prefab
                // 1.
                GameObject noteObj = ObjectPool.SpawnChild(gameObject , notePrefab[curIdx % notePrefab.Length]);
                noteObj.GetComponent<PhotoTimeNote>().Init(notes[curIdx].x, notes[curIdx].y, photoTimeCam, avatar, bgAvatarLighting, OnGetScore ,
                    delegate ()
                    {
                        // The closure captures this noteObj, so each note unspawns only itself.
                        ObjectPool.Unspawn(noteObj);
                    });
                curIdx++;
            }

            yield return 0;
        }
        // Waits after the last note spawns before restoring, then gives all five sides the saved
        // front color.
        yield return new WaitForSeconds(Def.singleModeDefinition.photoTimeConst.distTimeBetweenNoteGroup);
        bgAvatarLighting.AmbFront = oldAmbFront;
        bgAvatarLighting.AmbLeft = oldAmbFront;
        bgAvatarLighting.AmbRight = oldAmbFront;
        bgAvatarLighting.AmbBottom = oldAmbFront;
        bgAvatarLighting.AmbTop = oldAmbFront;
    }

    /// <summary>
    /// True when no active note is unfinished, including when there are none.
    /// </summary>
    public bool IsFinishAllNoteProcess()
    {
        PhotoTimeNote[] noteObjList = transform.GetComponentsInChildren<PhotoTimeNote>();

        foreach (PhotoTimeNote noteObj in noteObjList)
            if (!noteObj.IsAlreadyFinishNote())
                return false;
        return true;
    }

    private void OnGetScore(PhotoTimeNoteScoreKind score)
    {
        var scoreInfo = Def.singleModeDefinition.photoTimeScore[score];

        // Gain = initStatVal * scorePct / 100 / totalNoteCnt + baseScore; e.g. 200, 50 percent, 10
        // notes and base 3 give 10 + 3 = 13.
        curStatScore += ((initStatVal * scoreInfo.scorePct * 0.01f) / totalNoteCnt) + scoreInfo.baseScore;
        labelStatVal.text = Mathf.RoundToInt(curStatScore).ToString();

        // The same gain, rounded for the popup text.
        int cutscore = Mathf.RoundToInt( ((initStatVal * scoreInfo.scorePct * 0.01f) / totalNoteCnt)+ scoreInfo.baseScore);
        //점수 얻는 표시
        var getScoreObj = Instantiate(getScorePrefab);
        getScoreObj.SetActive(true);
        getScoreObj.transform.SetParent(labelStatVal.transform.parent);
        getScoreObj.transform.localPosition = getScorePrefab.transform.localPosition;
        var getScoreText = getScoreObj.GetComponent<Text>();
        getScoreText.text = "+ " + cutscore.ToString();
        getScoreText.color = this.GetField<Color>(score.ToString() + "Color");

        // The popup rises 300 units over one second while the second roll-up fades its alpha from
        // 1 to 0 and destroys it when done.
        Util.RollUp(MonoSingleton<UICoroutineExecutor>.instance, 1f, getScoreObj.transform.localPosition, getScoreObj.transform.localPosition + 300*Vector3.up,
            (v) =>
            {
                getScoreObj.transform.localPosition = v;
            }
            , null,
            Util.ExpoEaseIn
            , null, null, false);
        Util.RollUp(MonoSingleton<UICoroutineExecutor>.instance, 1f, 1f,0f,
            (v) =>
            {
                getScoreText.SetGraphicAlpha(v);
            }
            , null,Util.ExpoEaseIn
            , () =>
            {
                Destroy(getScoreObj);
            }, null, false);

        totalScorePt += 5 - (int)score;
    }
}
