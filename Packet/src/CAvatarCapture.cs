/*
 * Holds a captured avatar look (character, costumes and gender) tied to a target account and an
 * expiry time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;

public class CAvatarCapture
{
    public string id;
    public string characterId;
    public List<CostumeInfo> costumes;
    public Gender gender;

    public string targetAccountId;
    public string targetAccountName;

    public DateTime expireAt;
}
