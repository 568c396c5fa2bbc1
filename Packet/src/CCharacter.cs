/*
 * Defines two small value types: a pair of account and character names, and a set of lucky box
 * reward slots with claimed indices and an expiry checked against synced UTC time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Assertions;

public struct CharacterNameSet
{
    public string accountName;
    public string characterName;

    public CharacterNameSet(string accountName, string characterName)
    {
        this.accountName = accountName;
        this.characterName = characterName;
    }
}

public struct LuckyBoxSlots
{
    public List<CReward> slots;
    public List<int> getIdxs; // slots 중 획득한 index들
    public DateTime expire; // 만료 유료/무료 뽑기 칸 유지 시간.

    public bool IsExpired()
    {
        return Util.SyncUtcNow > expire;
    }

    /// <summary>
    /// Because this is a struct, the updated copy is written back to
    /// GameData.Character.luckyBoxSlots; changing only this local copy would not reach the stored
    /// one.
    /// </summary>
    public void MarkSlotGet(List<int> getIdxs)
    {
        this.getIdxs = getIdxs;
        GameData.Character.luckyBoxSlots = this;
    }

    public bool AlreadyGet(int idx)
    {
        return getIdxs.Contains(idx);
    }

}
