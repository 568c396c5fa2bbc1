/*
 * Plain data holder for one string and three string-keyed maps of different nesting depths.
 */
using UnityEngine;
using System.Collections.Generic;

public class AvatarComposeInfoSave
{
    public string st;
    public Dictionary<string, string> fe;
    public DicDic<string, string, string> pt;
    public DicDicList<string, string, string> pl;
}
