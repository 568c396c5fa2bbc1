/*
 * Keeps the state of one avatar: a skin tone, an expression for each face part, an asset name for
 * each named part within each PartType, and palette lists. It also records which of these changed
 * since the last ResetDirty. Setters compare against the current value and only store and flag on
 * a real change, and face edits also flag the Body "fc" texture. Callers read the Is*Dirty checks
 * and DirtyPartAssetBundleNames to decide what to reload, then call ResetDirty. Saving maps
 * PartType keys to their enum names, and loading replays the data through Set, so every difference
 * becomes dirty.
 */
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine;

public class AvatarComposeInfo {
	public static readonly string defaultSkinTone = "normal";
	public static readonly string defaultFacialExpression = "default";

	private string skinTone = defaultSkinTone;
	private Dictionary<string, string> facialExpression = new Dictionary<string, string>();
	/// <summary>
	/// Maps each PartType to a part name, and each part name to the asset assigned to it.
	/// </summary>
	private DicDic<PartType, string, string> part = new DicDic<PartType, string, string>();
	/// <summary>
	/// Maps each PartType to a part name, and each part name to a list of palette names addressed
	/// by index.
	/// </summary>
	private DicDicList<PartType, string, string> palette = new DicDicList<PartType, string, string>();
	private bool faceMorphDirty = false;
	private bool skinToneDirty = false;
	/// <summary>
	/// For the three dirty maps, the presence of a key is the flag: IsPartDirty and IsTextureDirty
	/// test only ContainsKey, and ResetDirty clears the maps.
	/// </summary>
	private DicDic<PartType, string, bool> partDirty = new DicDic<PartType, string, bool>();
	private DicDic<PartType, string, bool> textureDirty = new DicDic<PartType, string, bool>();
	private DicDic<PartType, string, bool> paletteDirty = new DicDic<PartType, string, bool>();

	public AvatarComposeInfo() {
		// Creates the inner maps for every PartType up front, so the other methods can index
		// this.part[pt] and the other maps without a missing-key check.
		foreach(PartType pt in Enum.GetValues(typeof(PartType))) {
			// Okay to use Dic instead of DicList.
			// The order should be same as the one in Part.requiredOutfitParts.
			part[pt] = new Dictionary<string, string>();
			palette[pt] = new DicList<string, string>();
			partDirty[pt] = new Dictionary<string, bool>();
			textureDirty[pt] = new Dictionary<string, bool>();
			paletteDirty[pt] = new Dictionary<string, bool>();
		}
		foreach(string partName in Part.requiredFaceParts) {
			facialExpression[partName] = defaultFacialExpression;
		}
	}

	public AvatarComposeInfoSave ToSaveObject() {
		AvatarComposeInfoSave ret = new AvatarComposeInfoSave();
		ret.st = this.skinTone;
		ret.fe = this.facialExpression;
		ret.pt = new DicDic<string, string, string>();
		foreach(KeyValuePair<PartType, Dictionary<string, string>> pair in this.part) {
			ret.pt[pair.Key.ToString()] = pair.Value;
		}
		ret.pl = new DicDicList<string, string, string>();
		foreach(KeyValuePair<PartType, DicList<string, string>> pair in this.palette) {
			ret.pl[pair.Key.ToString()] = pair.Value;
		}
		return ret;
	}

	public void FromSaveObject(AvatarComposeInfoSave saveObj) {
		// Builds a separate instance and merges it in with Set, so the loaded values are diffed
		// against the current ones and the dirty flags get raised.
		AvatarComposeInfo ci = new AvatarComposeInfo();
		ci.skinTone = saveObj.st;
		ci.facialExpression = saveObj.fe;
		foreach(KeyValuePair<string, Dictionary<string, string>> pair in saveObj.pt) {
			ci.part[(PartType)Enum.Parse(typeof(PartType), pair.Key)] = pair.Value;
		}
		foreach(KeyValuePair<string, DicList<string, string>> pair in saveObj.pl) {
			ci.palette[(PartType)Enum.Parse(typeof(PartType), pair.Key)] = pair.Value;
		}
		this.Set(ci);
	}

	/// <summary>
	/// Copies the dirty state as well, so the clone reports the same pending changes as this
	/// instance.
	/// </summary>
	public AvatarComposeInfo Clone() {
		return new AvatarComposeInfo() {
			skinTone = this.skinTone,
			facialExpression = this.facialExpression.Clone(),
			part = this.part.Clone(),
			palette = this.palette.Clone(),
			faceMorphDirty = this.faceMorphDirty,
			skinToneDirty = this.skinToneDirty,
			partDirty = this.partDirty.Clone(),
			textureDirty = this.textureDirty.Clone(),
			paletteDirty = this.paletteDirty.Clone(),
		};
	}

	public void Set(AvatarComposeInfo ci) {
		if(ci == null) {
			return;
		}
		this.SetSkinTone(ci.skinTone);
		foreach(KeyValuePair<string, string> pair in ci.facialExpression) {
			this.SetFacialExpression(pair.Key, pair.Value);
		}
		// Parts are applied before palettes because SetPart always drops the part's palette; in
		// the other order, the palettes just applied would be wiped.
		foreach(KeyValuePair<PartType, Dictionary<string, string>> pair in ci.part) {
			List<string> partNameList = this.GetPartList(pair.Key);
			foreach(KeyValuePair<string, string> p in pair.Value) {
				this.SetPart(pair.Key, p.Key, p.Value);
				partNameList.Remove(p.Key);
			}
			// Names left in the list exist here but not in ci, so they are removed. The result is
			// that the parts of each type in ci replace the current ones.
			foreach(string partName in partNameList) {
				this.RemovePart(pair.Key, partName);
			}
		}
		foreach(KeyValuePair<PartType, DicList<string, string>> pair in ci.palette) {
			foreach(KeyValuePair<string, List<string>> p in pair.Value) {
				List<string> oldPalette = this.GetPalette(pair.Key, p.Key);
				int oldPaletteCount = oldPalette == null ? 0 : oldPalette.Count;
				for(int i = 0 ; i < p.Value.Count ; i ++) {
					this.SetPalette(pair.Key, p.Key, i, p.Value[i]);
				}
				// Entries past the new length are cleared by index. For example, an old palette of
				// 3 and a new one of 1 sets index 0 and clears indexes 1 and 2.
				for(int i = p.Value.Count ; i < oldPaletteCount ; i ++) {
					this.RemovePalette(pair.Key, p.Key, i);
				}
			}
		}
	}

	public List<string> GetPartList(PartType partType) {
		List<string> ret = new List<string>();
		foreach(KeyValuePair<string, string> p in this.part[partType]) {
			ret.Add(p.Key);
		}
		return ret;
	}

	public Dictionary<string, string> GetFacialExpression() {
		return this.facialExpression;
	}

	/// <summary>
	/// A missing key reads as "default", so setting "default" on a part with no entry counts as no
	/// change.
	/// </summary>
	public string GetFacialExpression(string partName) {
		if(!this.facialExpression.TryGetValue(partName, out string ret)) {
			ret = defaultFacialExpression;
		}
		return ret;
	}

	public void SetFacialExpression(string e) {
		for(int i = 0 ; i < Part.requiredFaceParts.Count ; i ++) {
			this.SetFacialExpression(Part.requiredFaceParts[i], e);
		}
	}

	public void SetFacialExpression(string partName, string e) {
		if(e != this.GetFacialExpression(partName)) {
			this.facialExpression[partName] = e;
			// Any expression change flags the Body "fc" texture, and only a change to "lip" also
			// flags the face morph.
			this.textureDirty[PartType.Body, "fc"] = true;
			if(partName == "lip") {
				this.faceMorphDirty = true;
			}
		}
	}

	public bool IsFaceMorphDirty() {
		return this.faceMorphDirty;
	}

	public bool IsSkinToneDirty() {
		return this.skinToneDirty;
	}

	public string GetSkinTone() {
		return this.skinTone;
	}

	public void SetSkinTone(string s) {
		if(s != this.GetSkinTone()) {
			this.skinTone = s;
			this.skinToneDirty = true;
		}
	}

	public bool IsTextureDirty(PartType partType, string partName) {
		return this.textureDirty[partType].ContainsKey(partName);
	}

	public Dictionary<string, bool> GetTextureDirty(PartType partType) {
		return this.textureDirty[partType];
	}

	public bool IsPartDirty(PartType partType, string partName) {
		return this.partDirty[partType].ContainsKey(partName);
	}

	public Dictionary<string, bool> GetPartDirty(PartType partType) {
		return this.partDirty[partType];
	}

	public DicDic<PartType, string, string> GetPart() {
		return this.part;
	}

	public Dictionary<string, string> GetPart(PartType partType) {
		return this.part[partType];
	}

	public Dictionary<string, string> GetSortedSkinPart() {
		List<string> l = new List<string>();
		Dictionary<string, string> d = this.part[PartType.Skin];
		foreach(KeyValuePair<string, string> pair in d) {
			l.Add(pair.Key);
		}
		// Names with the same first character are compared as whole strings. Otherwise, a name
		// starting with 's' sorts after the other name. For example, "sk1" comes after "a2".
		l.Sort((p1, p2) => {
			char startCh1 = p1[0];
			char startCh2 = p2[0];
			if(startCh1 == startCh2) {
				return p1.CompareTo(p2);
			}
			if(startCh1 == 's') {
				return 1;
			}
			return -1;
		});
		Dictionary<string, string> ret = new Dictionary<string, string>();
		for(int i = 0 ; i < l.Count ; i ++) {
			string key = l[i];
			ret[key] = d[key];
		}
		return ret;
	}

	public string GetPart(PartType partType, string partName, string defaultAssetName = null) {
		return this.part[partType, partName] ?? defaultAssetName;
	}

	/// <summary>
	/// Returns false for null. It returns true when the name is a default costume value for either
	/// gender, or when it is one character followed by "_def" or "_fdef", as in "w_def".
	/// </summary>
	private bool IsDefaultAssetName(string assetName) {
		if(assetName == null) {
			return false;
		}
		if(Def.costumeDefinition != null) {
			foreach(KeyValuePair<string, string> p in Def.costumeDefinition.defaultCostume[Gender.w])
				if(assetName == p.Value)
					return true;
			foreach(KeyValuePair<string, string> p in Def.costumeDefinition.defaultCostume[Gender.m])
				if(assetName == p.Value)
					return true;
		}
		return (assetName.Substring(1) == "_def") || (assetName.Substring(1) == "_fdef");
	}

	public Dictionary<string, string> GetPartIgnoringDefault(PartType partType) {
		Dictionary<string, string> ret = new Dictionary<string, string>();
		foreach(KeyValuePair<string, string> p in this.GetPart(partType)) {
			if(p.Key == "brf") {
				continue;// brfはdef指定だが普段見つからない機能なのでとりあえず無視しないと邪魔
			}
			if(this.IsDefaultAssetName(p.Value) == false) {
				ret[p.Key] = p.Value;
			}
		}
		return ret;
	}

	public string GetPartIgnoringDefault(PartType partType, string partName) {
		string assetName = this.part[partType, partName];
		return this.IsDefaultAssetName(assetName) == false ? assetName : null;
	}

	public void SetPart(PartType partType, string partName, string assetName, bool force = false) {
		// Outside the "AvatarTest" scene, eyeliner and eyeshadow are ignored completely; nothing
		// is stored, flagged, or removed.
		if(SceneManager.GetActiveScene().name != "AvatarTest") {
			switch(partName) {
			case "eyeliner":
			case "eyeshadow":
				// we don't have players' resources, packers can't allow players access for asset bundles in future.
				// packer can't include these resources into package.
				// So we prohibit players' using them.
				return;
			}
		}
		// With force set, an unchanged asset is still rewritten and flagged dirty.
		if(force || assetName != this.GetPart(partType, partName)) {
			this.part[partType][partName] = assetName;
			this.partDirty[partType][partName] = true;
			if(partType == PartType.Face) {
				this.textureDirty[PartType.Body, "fc"] = true;
			}
		}
		// This runs even when the asset did not change, so every call drops the part's palette and
		// flags it dirty.
		RemovePalette(partType, partName);
	}

	public bool ContainsPart(PartType partType, string partName) {
		return this.part[partType].ContainsKey(partName);
	}

	public bool ContainsAsset(PartType partType, string assetName) {
		return this.part[partType].ContainsValue(assetName);
	}

	public void RemovePart(PartType partType) {
		List<string> removeList = new List<string>();
		foreach(KeyValuePair<string, string> p in this.part[partType]) {
			removeList.Add(p.Key);
		}
		for(int i = 0 ; i < removeList.Count ; i++) {
			this.RemovePart(partType, removeList[i]);
		}
		if(partType == PartType.Face) {
			this.textureDirty[PartType.Body, "fc"] = true;
		}
	}
	public void RemovePart(PartType partType, string partName) {
		this.part[partType].Remove(partName);
		this.RemovePalette(partType, partName);
		// The part is flagged dirty even when it was not present.
		this.partDirty[partType][partName] = true;
		if(partType == PartType.Face) {
			this.textureDirty[PartType.Body, "fc"] = true;
		}
	}

	public void RemovePartExcept(PartType partType) {
		foreach(PartType p in Enum.GetValues(typeof(PartType))) {
			if(p != partType) {
				this.RemovePart(p);
			}
		}
	}

	/// <summary>
	/// Keeps only partName within partType and then empties every other PartType.
	/// </summary>
	public void RemovePartExcept(PartType partType, string partName) {
		List<string> removeList = new List<string>();
		foreach(KeyValuePair<string, string> p in this.part[partType]) {
			if(p.Key != partName) {
				removeList.Add(p.Key);
			}
		}
		for(int i = 0 ; i < removeList.Count ; i++) {
			this.RemovePart(partType, removeList[i]);
		}
		this.RemovePartExcept(partType);
	}

	public void RemoveAllPart() {
		foreach(PartType p in Enum.GetValues(typeof(PartType))) {
			this.RemovePart(p);
		}
	}

	public DicList<string, string> GetPalette(PartType partType) {
		return this.palette[partType];
	}

	public List<string> GetPalette(PartType partType, string partName) {
		return this.palette[partType, partName];
	}

	public string GetPalette(PartType partType, string partName, int paletteIndex) {
		return this.palette[partType, partName, paletteIndex];
	}

	public void SetPalette(PartType partType, string partName, List<string> palette) {
		if(palette == null) {
			return;
		}
		for(int i = 0 ; i < palette.Count ; i ++) {
			this.SetPalette(partType, partName, i, palette[i]);
		}
	}

	public void SetPalette(PartType partType, string partName, int paletteIndex, string paletteName) {
		if(paletteName != this.GetPalette(partType, partName, paletteIndex)) {
			this.palette[partType, partName, paletteIndex] = paletteName;
			this.paletteDirty[partType, partName] = true;
			if(partType == PartType.Face) {
				this.textureDirty[PartType.Body, "fc"] = true;
			}
		}
	}

	public void RemovePalette(PartType partType, string partName) {
		this.palette[partType].Remove(partName);
		this.paletteDirty[partType, partName] = true;
	}
	public void RemovePalette(PartType partType, string partName, int paletteIndex) {
		// The slot is set to null rather than removed, so indexes of later entries do not shift.
		this.palette[partType, partName, paletteIndex] = null;
		this.paletteDirty[partType, partName] = true;
	}

	public bool IsPaletteDirty(PartType partType, string partName) {
		bool ret = false;
		// A part name with no entry reads as not dirty.
		this.paletteDirty[partType].TryGetValue(partName, out ret);
		return ret;
	}


	/// <summary>
	/// Flags each existing part and palette as dirty before clearing them, so consumers can tell
	/// what was removed. Skin tone, expressions and texture flags are left alone.
	/// </summary>
	public void ResetAll() {
		foreach(PartType pt in Enum.GetValues(typeof(PartType))) {
			foreach(KeyValuePair<string, string> p in this.part[pt]) {
				this.partDirty[pt, p.Key] = true;
			}
			this.part[pt].Clear();
			foreach(KeyValuePair<string, List<string>> p in this.palette[pt]) {
				this.paletteDirty[pt, p.Key] = true;
			}
			this.palette[pt].Clear();
		}
	}

	/// <summary>
	/// Only the Body parts present at the time of the call are flagged.
	/// </summary>
	public void MakeAllTexturesDirty() {
		foreach(KeyValuePair<string, string> pair in this.part[PartType.Body]) {
			this.textureDirty[PartType.Body, pair.Key] = true;
		}
	}

	/// <summary>
	/// Call this once the consumer has applied all pending changes, or the same changes will be
	/// reported again.
	/// </summary>
	public void ResetDirty() {
		this.faceMorphDirty = false;
		this.skinToneDirty = false;
		foreach(PartType pt in Enum.GetValues(typeof(PartType))) {
			this.partDirty[pt].Clear();
			this.textureDirty[pt].Clear();
			this.paletteDirty[pt].Clear();
		}
	}

	/// <summary>
	/// Collects asset bundle names without duplicates, and the checks below skip null bundle and
	/// texture names. For Body, parts flagged dirty add their fbx bundle and their texture bundle.
	/// </summary>
	public List<string> DirtyPartAssetBundleNames() {
		List<string> ret = new List<string>();
		foreach(PartType pt in Enum.GetValues(typeof(PartType))) {
			if(pt == PartType.Body) {
				foreach(KeyValuePair<string, bool> pair in this.GetPartDirty(pt)) {
					string assetName = this.GetPart(pt, pair.Key);
					if(assetName == null) {
						continue;
					}
					string abName = ABManager.FindAssetBundleNameForAvatarFbx(assetName);
					if(ret.Contains(abName) == false) {
						ret.Add(abName);
					}
					abName = ABManager.FindAssetBundleNameForAvatarTexture(GetTextureAssetName(assetName));
					if(abName == null) {
						continue;
					}
					if(ret.Contains(abName) == false) {
						ret.Add(abName);
					}
				}
				// Texture-only changes add just the texture bundle; parts already handled above
				// are skipped.
				foreach(KeyValuePair<string, bool> pair in this.GetTextureDirty(pt)) {
					if(this.IsPartDirty(pt, pair.Key)) {
						continue;
					}
					string assetName = this.GetPart(pt, pair.Key);
					if(assetName == null) {
						continue;
					}
					string abName = ABManager.FindAssetBundleNameForAvatarTexture(GetTextureAssetName(assetName));
					if(abName == null) {
						continue;
					}
					if(ret.Contains(abName) == false) {
						ret.Add(abName);
					}
				}
			}
			else {
				// For any PartType other than Body, every assigned part contributes its texture
				// bundle, whether or not it is dirty.
				foreach(KeyValuePair<string, string> pair in this.GetPart(pt)) {
					string assetName = pair.Value;
					if(assetName == null) {
						continue;
					}
					string abName = ABManager.FindAssetBundleNameForAvatarTexture(GetTextureAssetName(assetName));
					if(abName == null) {
						continue;
					}
					if(ret.Contains(abName) == false) {
						ret.Add(abName);
					}
				}
			}
		}
		return ret;
	}

	/// <summary>
	/// Appends "!sd" unless GlobalSingleton.useHDLia is set; for example, "abc" becomes "abc!sd".
	/// </summary>
	private static string GetTextureAssetName(string assetName) {
		return GlobalSingleton.useHDLia ? assetName : assetName + "!sd";
	}
}
