/*
 * Keeps the player's icon as JPG bytes, one from an avatar capture and one supplied separately,
 * and decodes them into textures on demand. CaptureAvatarIcon renders an avatar's head into a
 * 150×150 texture, stores its JPG bytes and sends them Base64-encoded in an AvatarIconSend packet.
 */
using System;
using UnityEngine;

public class AvatarIconManager
{
    private byte[] _jpgBytes;
    private byte[] _kakaoJpgBytes;

    public bool NeedAvatarIconSet() {
        return _jpgBytes == null;
    }

    public void SetAvatarIconBytes(byte[] b) {
        _jpgBytes = b;
    }

    public void SetKakaoIconBytes(byte[] b) {
        _kakaoJpgBytes = b;
    }


    /// <summary>
    /// Each read decodes the bytes into a new Texture2D; LoadImage resizes the 2×2 placeholder to
    /// the image size.
    /// </summary>
    public Texture2D AvatarIconTexture {
        get {
            if(_jpgBytes == null) {
                return null;
            }
            var tex = new Texture2D(2, 2);
            tex.LoadImage(_jpgBytes);
            return tex;
        }
        
    }

    public Texture2D KakaoIconTexture {
        get {
            if(_kakaoJpgBytes == null) {
                return null;
            }
            var tex = new Texture2D(2, 2);
            tex.LoadImage(_kakaoJpgBytes);
            return tex;
        }
    }

    public Texture2D MyIconTexture {
        get {
            return (GameData.GameSettings.KakaoPictureOption == KakaoPicStatus.NONE) ? AvatarIconTexture : KakaoIconTexture;
        }
    }

    public void CaptureAvatarIcon(LayeredAvatar avatar, Action onFinish = null) {
        Color avatarIconBG_COLOR = new Color32(213, 191, 178, 255);
       
        MonoSingleton<GlobalSingleton>.instance.StartCoroutine(new AvatarIconMaker().DoCapture(avatar, 150, 150, HumanBodyBones.Head, 0.035f, 0.3f, (tex) => {
            var bytes = tex.EncodeToJPG();
            // Stores through GameData.AvatarIconManager, not necessarily this instance.
            GameData.AvatarIconManager.SetAvatarIconBytes(bytes);

            var jpgBase64 = Convert.ToBase64String(bytes);
            // The texture is destroyed once encoded; only the bytes are kept.
            UnityEngine.Object.Destroy(tex);
            
            new Packet.AvatarIconSend(jpgBase64).Send();
            onFinish.CallIfNotNull();


        }, avatarIconBG_COLOR));
    }
}
