/*
 * Plays the zoomin and zoomout clips at double speed and enables one child camera chosen by
 * gender. Each late frame it passes the playback state and current clip time to every child
 * FovAnimation.
 */
using UnityEngine;

public class ShopBackground : MonoBehaviour
{
    Animation anim;
    FovAnimation[] fovAnims;
    Camera curCamera;
    /// <summary>
    /// Starts as zoomout, so ZoomOut does nothing until ZoomIn has played; each Zoom call is
    /// ignored if its clip was the last one started.
    /// </summary>
    string curAnimName = "zoomout";

    // Use this for initialization
    void Start()
    {
        anim = GetComponent<Animation>();
        anim["zoomin"].speed = 2;
        anim["zoomout"].speed = 2;
        fovAnims = GetComponentsInChildren<FovAnimation>();
        // All child cameras start disabled until SetCameraByGender enables the matching one.
        Camera[] cameras = GetComponentsInChildren<Camera>();
        foreach (var item in cameras)
        {
            item.enabled = false;
        }
    }

    public void SetCameraByGender(Gender gender)
    {
        Camera[] cameras = GetComponentsInChildren<Camera>();
        for (int i = 0; i < cameras.Length; i++)
        {
            // Matches on the parent object's name; if nothing matches, every camera is disabled
            // and curCamera keeps its previous value.
            if (gender == Gender.w && cameras[i].transform.parent.name == "Camera_woman")
            {
                curCamera = cameras[i];
                cameras[i].enabled = true;
                continue;
            }
            else if (gender == Gender.m && cameras[i].transform.parent.name == "Camera_man")
            {
                cameras[i].enabled = true;
                curCamera = cameras[i];
                continue;
            }
            cameras[i].enabled = false;
        }
    }

    public void ZoomIn()
    {
        if (curAnimName == "zoomin")
            return;
        anim.Play("zoomin");
        curAnimName = "zoomin";
    }

    public void ZoomOut()
    {
        if (curAnimName == "zoomout")
            return;
        anim.Play("zoomout");
        curAnimName = "zoomout";
    }

    public bool IsZoomIn()
    {
        return curAnimName == "zoomin";
    }

    public bool IsPlaying()
    {
        return anim.isPlaying;
    }

    public Camera GetCurCamera()
    {
        return curCamera;
    }

    void LateUpdate()
    {
        if (fovAnims.IsNullOrEmpty() || curAnimName.IsNullOrEmpty())
            return;
        for (int i = 0; i < fovAnims.Length; i++)
        {
            fovAnims[i].isPlaying = anim.isPlaying;
            // Zoomout time is shifted by a fixed offset before being passed on, while zoomin time
            // is passed unchanged.
            fovAnims[i].curAnimTm = anim[curAnimName].time + (curAnimName == "zoomout" ? 1.666666666f : 0);
        }
    }

}
