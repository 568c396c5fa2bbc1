/*
 * Lazily creates one SnSProfileImage from a Resources prefab under _parent and forwards each Init
 * call to it, so callers can set a picture before the instance exists. The instance is created
 * once and reused. Dispose only releases its textures and its pending download; it does not
 * destroy the instance.
 */
using System;
using UnityEngine;

public class SnsProfileImageLoader : MonoBehaviour, IDisposable
{
    [SerializeField] private Transform _parent;
    private SnSProfileImage go;

    public SnSProfileImage Instance => go;

    private void EnsureGameObject()
    {
        if (go == null)
        {
            // Created only on first use; later calls reuse the same instance.
            var prefab = MonoSingleton<CachedAsset>.instance.GetAssetNow<SnSProfileImage>(AssetWhere.Resource, "Prefab/UIComponent/SnsProfileIcon");
            go = Instantiate(prefab, _parent);

            // Overwrites the prefab's local transform values relative to _parent.
            go.transform.localPosition = Vector2.zero;
            go.transform.localScale = Vector2.one;
            go.transform.localEulerAngles = Vector2.zero;
        }
    }

    public void InitWithUrl(string profileImageUrl, bool displayTag, int ranking = -1, string frameId = null)
    {
        EnsureGameObject();
        Instance.InitWithUrl(profileImageUrl, displayTag, ranking, frameId);
    }

    public void InitWithTexture(Texture2D texture, bool displayTag, int ranking = -1, string frameId = null)
    {
        EnsureGameObject();
        Instance.InitWithTexture(texture, displayTag, ranking, frameId);
    }

    public void InitWithFriend(CFriend friend, bool displayTag = false)
    {
        EnsureGameObject();
        Instance.InitWithFriend(friend, displayTag);
    }

    public void InitWithProfileImageInfo(string accountId, RankingListItemContext.ProfileImageInfo profileImageInfo)
    {
        EnsureGameObject();

        var isFriend = GameData.IsFriend(accountId);
        var snsPicStatus = profileImageInfo.snsPicStatus;
        // For the viewer's own account, the local KakaoPictureOption setting replaces the status
        // stored in profileImageInfo.
        if (accountId == GameData.Account.id)
        {
            snsPicStatus = GameData.GameSettings.KakaoPictureOption;
        }

        // Same choice as SnSProfileImage.InitWithFriend: OFF, or FRIEND with a friend, prefers
        // snsProfileUrl and falls back to avatarIconUrl when it is null. Tag display is always off
        // here.
        if (snsPicStatus == KakaoPicStatus.OFF || (snsPicStatus == KakaoPicStatus.FRIEND && isFriend))
        {
            InitWithUrl(profileImageInfo.snsProfileUrl ?? profileImageInfo.avatarIconUrl, false,
                profileImageInfo.ranking, profileImageInfo.frameId);
        }
        else
        {
            InitWithUrl(profileImageInfo.avatarIconUrl, false, profileImageInfo.ranking, profileImageInfo.frameId);
        }
    }

    public void Dispose()
    {
        // Skipped when no instance was ever created.
        if (go != null)
        {
            go.Dispose();
        }
    }

    private void OnDestroy()
    {
        Dispose();
    }
}
