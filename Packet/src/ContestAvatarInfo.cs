/*
 * Holds one contest avatar entry, made of an avatar data holder, an index and an account id, which
 * Modify overwrites together in a single call.
 */
using UnityEngine;

public class ContestAvatarInfo {
    public ContestAvatarInfo() {}

    public AvatarDataHolder AvatarDataHolder {
        get;
        set;
    }

    public int AvatarIndex {
        get;
        set;
    }

    public string accountId {
        get;
        set;
    }

    public void Modify(AvatarDataHolder avatarDataHolder, int avatarIndex, string accountId) {
        this.AvatarDataHolder = avatarDataHolder;
        this.AvatarIndex = avatarIndex;
        this.accountId = accountId;
    }
}
