/*
 * Shows another player's boasted picture with a title and celebration count, and lets the viewer
 * send a celebration that returns a reward. Init starts downloading the picture, and
 * OnDisappearFinish destroys the downloaded texture when the panel is gone.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CelebratePictorialPanel : ModalPanel
{
    [SerializeField]
    private RawImage _pictorialImage;
    [SerializeField]
    private Text _title;
    [SerializeField]
    private Text _celebrateCnt;

    private CFamilyBoastElement boastInfo;
    private string ownerId;

    public CelebratePictorialPanel() : base()
    {
    }

    protected override void OnDisappearFinish()
    {
        base.OnDisappearFinish();
        // The downloaded texture is owned here, so it is destroyed and the reference is cleared
        // once hiding finishes.
        if (_pictorialImage.texture != null)
        {
            UnityEngine.Object.Destroy(_pictorialImage.texture);
            _pictorialImage.texture = null;
        }
    }

    public void Init(CFamilyBoastElement boastInfo, string ownerId, string ownerName)
    {
        this.boastInfo = boastInfo;
        this.ownerId = ownerId;

        // The texture is assigned only when the download completes, which can happen after Init
        // has returned.
        Util.RunIfAsyncRequestDone(this, Util.DownloadTexture(boastInfo.pUrl, true), texture =>
        {
            _pictorialImage.texture = texture;
        });

        _title.text = string.Format(ST.Get("CelebratePictorial_Title"), ownerName);
        _celebrateCnt.text = boastInfo.celebrateIds.Count.ToString();
    }

    public void OnClickCelebrate()
    {
        // On the reply, the reward is shown, and the second callback passed to Appear closes this
        // panel.
        new Packet.FamilySendCelebrate(GameData.Account.fId, boastInfo.type, ownerId).Send(
            (d) =>
            {
                UI.Appear<SimpleRewardGetPanel>(
                    p =>
                    {
                        p.Init(new List<CReward>() { d.reward }, RewardFromType.FamilyCelebrate, true);
                    },
                    p =>
                    {
                        UI.Disappear(this);
                    },
                    null,
                    true);
            });
    }
}
