/*
 * Shows a profile picture in a RawImage, taken either from a texture handed in or from a URL
 * downloaded asynchronously, together with a border texture and ranking star images chosen from a
 * frame definition. Each Init path first picks the user or admin object and then sets the picture
 * through a private setter that calls Dispose. Only after that does it build the border, because
 * Dispose destroys the border and star textures as well. _requestSeq is shared between Dispose and
 * the download callback: every Dispose bumps it, so a download that finishes after a newer
 * request, or after destruction, throws its texture away instead of showing it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class SnSProfileImage : MonoBehaviour, IDisposable
{
    [SerializeField] private GameObject _forUser;
    [SerializeField] private GameObject _forAdmin;
    [SerializeField] private RawImage _tex;
    [SerializeField] private GameObject _noTexIcon;
    [SerializeField] private RawImage _borderTex;
    [SerializeField] private Transform _frame;

    [SerializeField] private GameObject _areaLegendTagLabel;
    [SerializeField] private GameObject _areaLegendTagRank;
    [SerializeField] private Text _legendRank;
    [SerializeField] private GameObject _areaLegendWing;
    [SerializeField] private TweenPosition _tweenPosition;

    /// <summary>
    /// Last non-admin friend shown, which lets InitWithFriend skip reloading the same friend.
    /// </summary>
    CFriend currentFriend;
    /// <summary>
    /// Bumped by each Dispose; a download keeps the value it started with and applies its result
    /// only if the value is still unchanged.
    /// </summary>
    private int _requestSeq;

    public void SetTween(bool enable)
    {
        _tweenPosition.enabled = enable;
    }

    public void InitWithUrl(string profileImageUrl, bool displayTag, int ranking = -1, string frameId = null)
    {
        _forUser.SetActive(true);
        _forAdmin.SetActive(false);

        ProfileImageUrl = profileImageUrl;

        UpdateBorderUI(displayTag, ranking, frameId);
    }

    public void InitWithTexture(Texture2D texture, bool displayTag, int ranking = -1, string frameId = null)
    {
        _forUser.SetActive(true);
        _forAdmin.SetActive(false);

        // The texture passes to this component: a later Dispose, including the one on destroy,
        // destroys it.
        Texture = texture;

        UpdateBorderUI(displayTag, ranking, frameId);
    }

    public void InitWithFriend(CFriend friend, bool displayTag)
    {
        var isAdmin = friend.id == Def.messengerDefinition.messengerAdminId;

        _forUser.SetActive(!isAdmin);
        _forAdmin.SetActive(isAdmin);

        if (!isAdmin)
        {
            // For the same friend with a picture already in place, nothing is reloaded and the
            // border is not rebuilt either.
            if (this.currentFriend != null && this.currentFriend.id == friend.id && _tex.texture != null)
            {
                return;
            }
            this.currentFriend = friend;

            // Status OFF, or FRIEND when the viewer counts as a friend, uses kUrl and falls back
            // to aUrl when kUrl is null; any other status uses aUrl.
            var isFriend = friend is CKakaoFriend || GameData.IsGameFriend(friend);
            if (friend.kpicSts == KakaoPicStatus.OFF || (friend.kpicSts == KakaoPicStatus.FRIEND && isFriend))
            {
                InitWithUrl(friend.kUrl ?? friend.aUrl, displayTag, friend.ranking, friend.frameId);
            }
            else
            {
                InitWithUrl(friend.aUrl, displayTag, friend.ranking, friend.frameId);
            }
        }
    }
    
    private void UpdateBorderUI(bool displayTag, int ranking, string frameId)
    {
        // Frame 정보 가져오기
        UserFramePrototype frameData;
        // A null or empty frameId uses the "default" frame entry.
        if (frameId.IsNullOrEmpty())
        {
            frameData = Def.userFrameDefinition.frames["default"];
        }
        else
        {
            frameData = Def.userFrameDefinition.frames[frameId];
        }

        // Border Image Load
        _borderTex.texture = Instantiate(MonoSingleton<CachedAsset>.instance.GetAssetNow<Texture2D>(AssetWhere.AssetBundle, frameData.borderImag));
        _borderTex.SetNativeSize();

        // Star Image Load
        _frame.IfNotNull(frameTransform =>
        {
            // Everything is activated first because GetComponentsInChildren skips inactive objects
            // by default. Without this, star images hidden for an earlier ranking would get no
            // texture.
            frameTransform.gameObject.SetActive(true);

            for (var i = 0; i < frameTransform.childCount; i++)
            {
                var frameChild = frameTransform.GetChild(i);
                frameChild.gameObject.SetActive(true);
            }

            // One copied star texture is shared by every star RawImage.
            var tex = Instantiate(MonoSingleton<CachedAsset>.instance.GetAssetNow<Texture2D>(AssetWhere.AssetBundle, frameData.starImg));
            var rawImages = frameTransform.GetComponentsInChildren<RawImage>();
            for (int i = 0; i < rawImages.Length; i++)
            {
                rawImages[i].texture = tex;
                rawImages[i].SetNativeSize();
            }

            // A ranking below 1, such as the default -1, hides all stars; otherwise only the child
            // whose name equals the border name for that ranking stays active.
            if (ranking < 1)
            {
                frameTransform.gameObject.SetActive(false);
            }
            else
            {
                frameTransform.gameObject.SetActive(true);

                var borderName = Def.rankingDefinition.GetBorderNameByRanking(ranking);
                for (var i = 0; i < frameTransform.childCount; i++)
                {
                    var frameChild = frameTransform.GetChild(i);
                    frameChild.gameObject.SetActive(frameChild.name == borderName);
                }
            }
        });
    }

    private string ProfileImageUrl
    {
        set
        {
            // Dispose bumps _requestSeq and destroys the old picture before the new request
            // starts.
            Dispose();

            if (value.IsNullOrEmpty())
            {
                _tex.gameObject.SetActive(false);
                _noTexIcon.SetActive(true);
                return;
            }

            // Example: if this request captures 3 and another Init runs before the download ends,
            // _requestSeq becomes 4, so this callback destroys its texture and leaves the newer
            // picture alone.
            var requestId = _requestSeq;
            Util.RunIfAsyncRequestDone(MonoSingleton<GlobalSingleton>.instance,
                Util.DownloadTexture(value),
                tex =>
                {
                    if (requestId != _requestSeq)
                    {
                        if (tex != null)
                        {
                            Destroy(tex);
                        }
                        return;
                    }
                    // A failed download, which gives a null texture, shows the placeholder icon.
                    if(tex != null)
                    {
                        _tex.gameObject.SetActive(true);
                        _noTexIcon.SetActive(false);
                        _tex.texture = tex;
                    }
                    else
                    {
                        _tex.gameObject.SetActive(false);
                        _noTexIcon.SetActive(true);
                    }
                });

        }
    }

    private Texture2D Texture
    {
        set
        {
            // Same cleanup as the URL path; a null texture shows the placeholder icon.
            Dispose();

            if (value == null)
            {
                _tex.gameObject.SetActive(false);
                _noTexIcon.SetActive(true);
                return;
            }

            _tex.gameObject.SetActive(true);
            _noTexIcon.SetActive(false);
            _tex.texture = value;
        }
    }

    public void SetIconGrayscale(Material grayscaleMaterial)
    {
        _tex.material = grayscaleMaterial;
    }

    private void OnDestroy()
    {
        // Destroying the object also bumps _requestSeq, so a pending download discards its
        // texture.
        Dispose();
    }

    public void Dispose()
    {
        // Incremented before anything else so any download still running sees a changed value and
        // drops its result.
        _requestSeq++;

        if (_tex.texture != null)
        {
            Destroy(_tex.texture);
            _tex.texture = null;
        }

        if (_borderTex.texture != null)
        {
            Destroy(_borderTex.texture);
            _borderTex.texture = null;
        }

        // Star Image 제거
        _frame.IfNotNull(frameTransform =>
        {
            // Reactivates the star objects so GetComponentsInChildren finds all of their
            // RawImages; they stay active afterward until UpdateBorderUI sets them again.
            frameTransform.gameObject.SetActive(true);

            for (var i = 0; i < frameTransform.childCount; i++)
            {
                var frameChild = frameTransform.GetChild(i);
                frameChild.gameObject.SetActive(true);
            }

            var rawImages = frameTransform.GetComponentsInChildren<RawImage>();
            for (int i = 0; i < rawImages.Length; i++)
            {
                Destroy(rawImages[i].texture);
                rawImages[i].texture = null;
            }
        });
    }
}
