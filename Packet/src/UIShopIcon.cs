/*
 * Builds shop icon textures for costumes and caches them in a static cache shared by every icon.
 * On a cache miss, Init starts MakeIconCoroutine on the shared UICoroutineExecutor and stops this
 * icon's earlier run first, so the latest Init decides the texture. The coroutine loads the p
 * layer textures, then the s texture, then the c texture, each asynchronously. With no p layers it
 * shows s as it is. Otherwise it colours the p layers through palettes and composites them with
 * MakeIconForPIsTop or MakeIcon, then stores the result in the cache.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class UIShopIcon : MonoBehaviour{

	/// <summary>
	/// Never pruned here. Lookups scan every entry through SameCostumes rather than hashing the
	/// key.
	/// </summary>
	static Dictionary<CostumeInfo, Texture2D> cached = new Dictionary<CostumeInfo, Texture2D>();

	[SerializeField]
	private UnityEngine.UI.RawImage _rawImage;
	private Coroutine corutine;

	public void Init(string costumeName, CostumeInfo costumeInfo)
	{
		if (corutine != null) {
			UICoroutineExecutor.instance.StopCoroutine(corutine);
		}
	
		Texture2D cached = GetCashedTex(costumeInfo);
		if (cached != null) {
			_rawImage.texture = cached;
			return;
		}
		
		// These three types are drawn as palette layers over the c texture instead of over s.
		bool isTopPIcon = costumeInfo.type == "eyebrow" || costumeInfo.type == "face" || costumeInfo.type == "eyeShadow";
		corutine = UICoroutineExecutor.instance.StartCoroutine(MakeIconCoroutine(costumeName, costumeInfo, isTopPIcon));
	}

	public void InitForNotCostume(string iconName)
	{
		_rawImage.texture = ABManager.LoadAsset(iconName + ".png", typeof(Texture2D)) as Texture2D;
	}

	Texture2D GetCashedTex(CostumeInfo costumeInfo)
	{
		foreach (KeyValuePair<CostumeInfo, Texture2D> obj in cached) {
			if (obj.Key.SameCostumes(costumeInfo, true)) {
				return obj.Value;
			}
		}
		return null;
	}


	IEnumerator MakeIconCoroutine(string costumeName, CostumeInfo costumeInfo, bool isTopPIcon)
	{
		// Waits one frame before any loading starts.
		yield return 0;

		CostumeInfo cloneCostumeInfo = costumeInfo.GetCostumeInfo(true);

		// Keeps the name up to and including the last ')', so "x(1)_2" gives "x(1)". A name
		// without ')' gives an empty prefix.
		string defaultCostumeName = costumeName.Substring(0, costumeName.LastIndexOf(')') + 1);

		List<Texture2D> pTexList = new List<Texture2D>();
//		 로드된 p에 따라 아이콘 만들어주고
		for(int i = 0; i < (cloneCostumeInfo.p.Count - 1) / 3 + 1; i++) {
			var arP = ABManager.LoadAssetAsync(defaultCostumeName + "_p" + (i+1) + ".png", typeof(Texture2D));
			// Polls once per frame until the asynchronous load finishes.
			while (!arP.isDone) {
				yield return 0;
			}
			var tex = arP.asset as Texture2D;
	    	if (tex != null) {
				pTexList.Add(tex);
			}
			else {
				break;
			}
		}
    // 나머지 아이콘 에셋 불러와 줌
		var arS = ABManager.LoadAssetAsync(costumeName + ".png", typeof(Texture2D));
		while (!arS.isDone) {
			yield return 0;
		}
        // 머리카락이면 중단
		if (pTexList.IsNullOrEmpty()) { //머리카락
			_rawImage.texture = arS.asset as Texture2D;
			cached[cloneCostumeInfo] = _rawImage.texture as Texture2D;
			yield break;
		}

		Texture2D sTex = arS.asset as Texture2D;

		var arC = ABManager.LoadAssetAsync(defaultCostumeName + "_c.png", typeof(Texture2D));
		while (!arC.isDone) {
			yield return 0;
		}
		// c 텍스쳐 불러옴
		Texture2D cTex = arC.asset as Texture2D;

		List<Texture2D> palettes = new List<Texture2D>();
		// A null entry adds a null slot, so slot t*3+k still belongs to layer t, channel k.
		if(!cloneCostumeInfo.p.IsNullOrEmpty()) {
			for(int i = 0; i < cloneCostumeInfo.p.Count; i++) {
				if(cloneCostumeInfo.p[i] == null) {
					palettes.Add(null);
				}
				else {
					var pTex = Singleton<LiaPaletteManager>.instance.Get(cloneCostumeInfo.p[i]);
					palettes.Add(pTex);
				}
			}
		}
		if (pTexList.IsNullOrEmpty() && cTex == null) {
			yield break;
		}

		if (isTopPIcon) {
			_rawImage.texture = MakeIconForPIsTop(pTexList, cTex, palettes);
		}
		else {
			_rawImage.texture = MakeIcon(pTexList, cTex, palettes, sTex);
		}
		// The cache entry is keyed by the info from GetCostumeInfo, not the caller's object.
		cached[cloneCostumeInfo] = _rawImage.texture as Texture2D;
	}

	Texture2D MakeIconForPIsTop(List<Texture2D> pTexList, Texture2D cTex, List<Texture2D> palettes)
	{
    	// Output size comes from the first p layer, so pTexList must not be empty. c, when
    	// present, is the starting image; otherwise the start is fully transparent.
    	var resultPixels = new Color32[pTexList[0].width * pTexList[0].height];
		var cPixels = cTex != null ? cTex.GetPixels32() : new Color32[resultPixels.Length];
		int width = pTexList[0].width;
		int height = pTexList[0].height;
		Array.Copy(cPixels, resultPixels, resultPixels.Length);

		//prepare colors
		List<Color32[]> colors = new List<Color32[]>();
		for(int i = 0; i < palettes.Count; i++) {
			if(palettes[i] != null)
				colors.Add(palettes[i].GetPixels32());
			else
				colors.Add(null);
		}

		//draw face.
		for(int t = pTexList.Count - 1; t >= 0 ; t--) { // 레이어
			var pPixels = pTexList[t].GetPixels32();
			for(int i = 0; i < resultPixels.Length; i++) { // 해당 레이어 + 배경 (픽셀)
    			Color32 pColor = Color.clear;
				if (pPixels[i].a > 0) { // 팔레트 색 계산
					// The dominant channel picks one of the layer's three palettes and its value
					// picks the position along it: red 200 in a 64-pixel palette reads index
					// 200*64/256 = 50. A tie between channels or a missing palette skips the
					// pixel.
					if (pPixels[i].r > pPixels[i].g && pPixels[i].r > pPixels[i].b && colors.Count > t * 3 && colors[t * 3] != null) {
						pColor = colors[t * 3][pPixels[i].r * colors[t * 3].Length / 256];
					}
					else if (pPixels[i].g > pPixels[i].r && pPixels[i].g > pPixels[i].b && colors.Count > t * 3 + 1 && colors[t * 3 + 1] != null) {
						pColor = colors[t * 3 + 1][pPixels[i].g * colors[t * 3 + 1].Length / 256];
					}
					else if (pPixels[i].b > pPixels[i].r && pPixels[i].b > pPixels[i].g && colors.Count > t * 3 + 2 && colors[t * 3 + 2] != null) {
						pColor = colors[t * 3 + 2][pPixels[i].b * colors[t * 3 + 2].Length / 256];
					}
					else { // 레이어 안그려진 곳은 색 계산 X
						continue;
					}
					pColor.a = pPixels[i].a; // 템플릿대로
				}
				

				// Pixels where the layer is transparent keep pColor as Color.clear, so alpha 0
				// leaves the result unchanged.
				if (pColor.a == 255) { // 그리려는 픽셀이 완전히 보임
					resultPixels[i] = pColor;
				}
				else {
					Color32 mc = resultPixels[i];
					if (pColor.a == 0) { // 그리려는 픽셀이 완전히 안 보임
						resultPixels[i] = mc;
					}
					else {
						// blend with color
						int invpAlpha = 255 - pColor.a;
						// Over-compositing: pColor.a 128 on an opaque base gives realMcAlpha
						// 255*127 and resultA 128+127 = 255.
						int realMcAlpha = mc.a * invpAlpha;
						
						int resultA = pColor.a + (realMcAlpha / 255);
						resultPixels[i].r = (byte)((pColor.r * pColor.a + ((mc.r * realMcAlpha) >> 8)) / resultA);
						resultPixels[i].g = (byte)((pColor.g * pColor.a + ((mc.g * realMcAlpha) >> 8)) / resultA);
						resultPixels[i].b = (byte)((pColor.b * pColor.a + ((mc.b * realMcAlpha) >> 8)) / resultA);

						resultPixels[i].a = (byte)resultA;
					}
				}
			}
		}

		var result = new Texture2D(width, height);
		result.SetPixels32(resultPixels);
		result.Apply();
		return result;
	}

	Texture2D MakeIcon(List<Texture2D> pTexList, Texture2D cTex, List<Texture2D> palettes, Texture2D sTex)
	{
		// s supplies the base image and size. Without s, the base is a transparent image sized
		// like the first p layer.
		Color32[] sPixels;
		int width, height;
		if (sTex != null) {
			sPixels = sTex.GetPixels32();
			width = sTex.width;
			height = sTex.height;
		} else {
			sPixels = new Color32[pTexList[0].width * pTexList[0].height];
			width = pTexList[0].width;
			height = pTexList[0].height;
		}
		
		Color32[] cPixels = null;
		if (cTex != null) {
			cPixels = cTex.GetPixels32();
		}

		//prepare colors
		List<Color32[]> colors = new List<Color32[]>();
		for(int i = 0; i < palettes.Count; i++) {
			if(palettes[i] != null)
				colors.Add(palettes[i].GetPixels32());
			else
				colors.Add(null);
		}

		List<Color32[]> pPixelsList = new List<Color32[]>();
		for(int i = 0; i < pTexList.Count; i++) {
			var pPixels = pTexList[i].GetPixels32();
			pPixelsList.Add(pPixels);
		}


		//draw palette part.
		int max;
		int temp;
		Color32 pColor = new Color32(0, 0, 0, 0);
		for(int i = 0; i < sPixels.Length; i++) {
			// Transparent s pixels, and pixels fully covered by c, keep their s value.
			if (sPixels[i].a == 0) continue;
			if (cPixels != null && cPixels[i].a == 255) continue;
			max = 0;
#region cal pColor with max Alpha.
			// The layer and channel with the largest value times alpha wins. Because the
			// comparison is strict, ties go to the later layer, and within a layer to red before
			// green before blue.
			for(int t = pTexList.Count - 1; t >= 0 ; t--) {
				if(pPixelsList[t][i].a == 0) continue;

				temp = pPixelsList[t][i].r * pPixelsList[t][i].a;
				if (temp > max && colors.Count > t * 3 && colors[t * 3] != null) {
					max = temp;
					pColor = colors[t * 3][pPixelsList[t][i].r * colors[t * 3].Length / 256];
					pColor.a = pPixelsList[t][i].a;
				}
				
				temp = pPixelsList[t][i].g * pPixelsList[t][i].a;
				if (temp > max && colors.Count > t * 3 + 1 && colors[t * 3 + 1] != null) {
					max = temp;
					pColor = colors[t * 3 + 1][pPixelsList[t][i].g * colors[t * 3 + 1].Length / 256];
					pColor.a = pPixelsList[t][i].a;
				}
				
				temp = pPixelsList[t][i].b * pPixelsList[t][i].a;
				if (temp > max && colors.Count > t * 3 + 2 && colors[t * 3 + 2] != null) {
					max = temp;
					pColor = colors[t * 3 + 2][pPixelsList[t][i].b * colors[t * 3 + 2].Length / 256];
					pColor.a = pPixelsList[t][i].a;
				}
			}
#endregion
			// max stays 0 when no layer had a usable channel, leaving s unchanged.
			if(max > 0) {
				// Without c, only the colour is replaced and s keeps its alpha.
				if(cPixels == null) {
					sPixels[i].r = pColor.r;
					sPixels[i].g = pColor.g;
					sPixels[i].b = pColor.b;
				}
				else if(cPixels[i].a == 0) {
					sPixels[i] = pColor;
				}
				else { // alpha blending
					// c is laid over the palette colour by c's alpha: c alpha 64, palette red 200
					// and c red 0 give 200*191/255 = 149.
					sPixels[i].r = (byte)((pColor.r * (255 - cPixels[i].a) / 255) + (cPixels[i].r * cPixels[i].a / 255));
					sPixels[i].g = (byte)((pColor.g * (255 - cPixels[i].a) / 255) + (cPixels[i].g * cPixels[i].a / 255));
					sPixels[i].b = (byte)((pColor.b * (255 - cPixels[i].a) / 255) + (cPixels[i].b * cPixels[i].a / 255));
				}
			}
		}


		var result = new Texture2D(width, height);
		result.SetPixels32(sPixels);
		result.Apply();
		return result;
	}
}
