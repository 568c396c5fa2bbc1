/*
 * Shows another player's profile in a modal. Init stores the CFriend, and OnAppearStart fills in
 * the level and name and shows the loading icon and the empty pictorial area. InitLazyLoad sets
 * the follow buttons, fetches account info, loads the profile icon and then the pictorial, and
 * shows its texture when there is one. The add and remove buttons confirm first, then send a
 * follow or unfollow packet and refresh the buttons on success. Pictorial textures are destroyed
 * on disappear and before a new one is assigned.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FriendStatusDialog : ModalPanel
{
    [SerializeField]
    private GameObject _areaPictorial;          // 화보 영역

    [SerializeField]
    private GameObject _loadingImg;             // 이미지 로딩중 아이콘.

    [SerializeField]
    private Text _gamunLevel;                   // 겜문 레벨.

    [SerializeField]
    private Text _gamunName;                    // 겜문 이름.

    [SerializeField]
    private Text _characterName;                // 캐릭터 이름.

    [SerializeField]
    private Button _btnFriendAdd;               // 친구 추가.

    [SerializeField]
    private Button _btnFriendRemove;            // 친구 취소.

    [SerializeField]
    private SnsProfileImageLoader _snsProfileImage;

    RawImage renderer;

    CFriend friend;                             // 친구.

    protected override void Awake()
    {
        base.Awake();

        // The RawImage is found by the child path "areaExists/renderer", so the pictorial area
        // needs that hierarchy.
        renderer = _areaPictorial.transform.Find("areaExists/renderer").GetComponent<RawImage>();
    }


    /// <summary>
    /// Keeps the two child areas opposite: exactly one of "areaExists" and "areaNonExists" is
    /// active.
    /// </summary>
    void SetActivePictorial(GameObject areaObj, bool isActive)
    {
        areaObj.transform.Find("areaExists").gameObject.SetActive(isActive);
        areaObj.transform.Find("areaNonExists").gameObject.SetActive(!isActive);
    }


    /// <summary>
    /// The profile image is loaded from the stored friend through _snsProfileImage.
    /// </summary>
    void SetAvatarIcon(Texture2D texture)
    {
        _snsProfileImage.InitWithFriend(friend);
    }

    /// <summary>
    /// Call this before the dialog appears, because OnAppearStart and InitLazyLoad read friend.
    /// </summary>
    public void Init(CFriend friend)
    {
        this.friend = friend;
    }

    protected override void OnAppearStart()
	{
		base.OnAppearStart();

        SetActivePictorial(_areaPictorial, false);

        _gamunLevel.text = string.Format(ST.Get("format_level"), friend.GetLev().ToString());
        _gamunName.text = friend.name;
        _characterName.text = string.Empty;

        ShowLoadingImage(true);
    }

    protected override void OnDisappearFinish()
    {
        base.OnDisappearFinish();

        DestroyTextures();
        _snsProfileImage.Dispose();
    }

    /// <summary>
    /// The dialog destroys the pictorial texture it assigned, which releases it on close and before
    /// a new one replaces it.
    /// </summary>
    void DestroyTextures()
    {
        if(renderer.texture != null) {
            Destroy(renderer.texture);
        }
    }

    protected override IEnumerator InitLazyLoad(bool appearing)
    {
        // The buttons are set before the network wait, so they are correct while loading.
        UpdateFriendUI();

        // 계정 정보 조회.
        Packet.AccountInfoGet packet = new Packet.AccountInfoGet(friend.id);
        yield return packet.SendAwait(false);

        // 프로필 아이콘 로딩
        if(packet.response.avatarIconUrl != null) {
            AsyncRequest<Texture2D> iconAr = Util.DownloadTexture(packet.response.avatarIconUrl);
            yield return iconAr;
            SetAvatarIcon(iconAr.asset);
        } else {
            // With no icon URL, the profile image is still set up from the friend.
            SetAvatarIcon(null);
        }

        // 화보 로딩
        var pictorialAr = Singleton<PictorialManager>.instance.GetPictorial(this, packet.response.pictorialInfo);
        yield return pictorialAr;

        DestroyTextures();

        var pictorial = pictorialAr.asset;
        // With no pictorial, the "areaNonExists" placeholder stays on; the loading icon hides
        // either way.
        if(pictorial != null) {
            SetActivePictorial(_areaPictorial, true);

            renderer.texture = pictorial.texture;
        }

        ShowLoadingImage(false);
    }

    // 추가/취소 버튼 활성화
    void UpdateFriendUI()
    {
        bool isFriend = GameData.IsFollowing(friend.id);
        // Viewing your own account hides both buttons; otherwise exactly one shows, depending on
        // the follow state.
        bool isYourself = (GameData.Account.id == friend.id);

        _btnFriendAdd.gameObject.SetActive(isYourself == false && isFriend == false);
        _btnFriendRemove.gameObject.SetActive(isYourself == false && isFriend == true);
    }

    public void OnClickFriendAdd()
    {
        string title = ST.Get("titleConfirmFriendAdd");
        string message = string.Format(ST.Get("textConfirmFriendAdd"), friend.name);

        UI.ShowMessageBox(title, message, ST.Get("buttonOK"), () => {
            UI.BlockInput();

            // On success the buttons are rebuilt from GameData.IsFollowing before input is
            // unblocked.
            new Packet.FriendFollowing(friend.id).Send((Packet.FriendFollowing.ReceiveData r) => {
                UpdateFriendUI();

                UI.UnblockInput();
            });
        }, ST.Get("buttonCancel"), null);
    }

    public void OnClickFriendRemove()
    {
        string title = ST.Get("titleConfirmFriendRemove");
        string message = string.Format(ST.Get("textConfirmFriendRemove"), friend.name);

        UI.ShowMessageBox(title, message, ST.Get("buttonOK"), () => {
            UI.BlockInput();

            new Packet.FriendUnfollowing(friend.id).Send((Packet.FriendUnfollowing.ReceiveData r) => {
                UpdateFriendUI();

                UI.UnblockInput();
            });
        }, ST.Get("buttonCancel"), null);
    }

    void ShowLoadingImage(bool isShow)
    {
        _loadingImg.SetActive(isShow);
    }
}
