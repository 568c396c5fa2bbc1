/*
 * A row in the list of users blocked from messaging. Setting Data forwards its friend to the
 * friend setter. That setter writes the name, an SNS name only for a CKakaoFriend that has played,
 * a level derived from exp, and the profile image. Unblocking sends the friend's id to
 * onClickAction. OnDestroy calls Dispose, which releases the profile image loader.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

public class BlockMsgUserListItemContext : ListItemContext
{
    public class DataPrototype
    {
        public CFriend friend;
    }

    [SerializeField] protected Text _agencyName;
    [SerializeField] protected Text _snsName;
    [SerializeField] protected Text _lev;
    [SerializeField] protected SnsProfileImageLoader _snsProfileImg;


    public Action<string> onClickAction;

    private DataPrototype _data;
    protected CFriend _friend;

    public DataPrototype Data
    {
        get
        {
            return _data;
        }
        set
        {
            _data = value;
            // Goes through the property, not the field, so all labels refresh.
            friend = _data.friend;
        }
    }

    public CFriend friend
    {
        get
        {
            return _friend;
        }

        set
        {
            _friend = value;

            _agencyName.text = value.name;

            // _snsName and _lev are optional; a null reference skips that part.
            if (_snsName != null)
            {
                if (value is CKakaoFriend)
                {
                    var kf = value as CKakaoFriend;

                    if (kf.played)
                    {
                        _snsName.gameObject.SetActive(true);
                        _snsName.text = (value as CKakaoFriend).kakaoName;
                    }
                    else
                        _snsName.gameObject.SetActive(false);
                }
                else
                    _snsName.gameObject.SetActive(false);

            }

            if (_lev != null)
            {
                // A Kakao friend who has not played hides the level. Anyone else gets a level
                // computed from exp.
                if (value is CKakaoFriend && !(value as CKakaoFriend).played)
                {
                    _lev.gameObject.SetActive(false);
                }
                else
                {

                    _lev.gameObject.SetActive(true);

                    var levValue = Def.expDefinition.GetLevByExp(value.exp);
                    _lev.text = string.Format(ST.Get("format_level"), levValue);
                }
            }

            SetProfileImage();
        }
    }

    public override void Dispose()
    {
        if (_snsProfileImg != null)
            _snsProfileImg.Dispose();
    }

    void OnDestroy()
    {
        Dispose();
    }

    /// <summary>
    /// A null friend clears the image with InitWithUrl(null, true) instead of loading one.
    /// </summary>
    protected virtual void SetProfileImage()
    {
        if (friend == null)
        {
            _snsProfileImg.InitWithUrl(null, true);
            return;
        }

        _snsProfileImg.InitWithFriend(friend);
    }

    public void OnClickUnblock()
    {
        // Reads Data.friend, so Data must be set; assigning only the friend property is not enough
        // here.
        onClickAction.CallIfNotNull(Data.friend.id);
    }
}
