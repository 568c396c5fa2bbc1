using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Seltaria.Tests
{
	// Asset bundles (ABManager, its disk cache) and the avatar dressed from them (AvatarManager, AvatarContext, LayeredAvatar).
	public class AvatarTests
	{
		const string bundlePath = "/asset_bundle/base";

		// the app started (on a new player folder, or again on the given one), then the definitions and the
		// default asset bundles loaded as LoginPanel.Process2 loads them
		static void StartAndLoadResources(string dataFolder = null)
		{
			Game.Start(dataFolder);
			// HttpServer.Init needs the session's config, so the config is awaited first.
			Assert.True(Game.RunUntil(() => Session.instance.GetConfig() != null, 10f), "no config");
			HttpServer.Init(Session.instance);
			string url = null;
			// The bundle URL comes only from UrlGet's reply and is set below, after the wait.
			new Packet.UrlGet().Send(data => url = HttpServer.GetAssetBundleURL(data.assetBundle));
			Def.UpdateDefinitionDataFromServer();
			Assert.True(Game.RunUntil(() => url != null, 10f), "no UrlGet reply");
			ABManager.PreloadOption = ABPreloadOption.Normal;
			ABManager.SetSourceAssetBundleURL(url);
			// The manifest must be loaded before the default bundles are downloaded.
			ABLoadManifestOperation init = ABManager.Initialize();
			Assert.True(Game.RunUntil(() => init.isDone, 10f), "no manifest");
			ABLoadDefaultAssetBundlesOperation download = ABManager.DownloadDefaultAssetBundles();
			download.isBlocked = false;
			Assert.True(Game.RunUntil(() => download.isDone && Def.AllDataReady() && !Def.isBusy(), 30f), "resources not loaded");
		}

		static Dictionary<string, string> ByType(LayeredAvatar avatar)
		{
			// ToDictionary throws if two costumes share a part type, so this also proves each type
			// is worn once.
			return avatar.GetCostumeList().ToDictionary(c => c.type, c => c.di);
		}

		[Fact]
		public void CharacterSelectDressesEachAvatarFromItsCostumesAndMyBagWearsByPartType()
		{
			StartAndLoadResources();
			// the character as the Login reply gives it: its costumes by id
			GameData.MyCharacters = JsonMapper.Deserialize<List<CCharacter>>(
				"[{\"id\":\"c1\",\"accountId\":\"local:1\",\"name\":\"Ann\",\"gender\":\"w\",\"costumes\":[{\"di\":\"w_hr_02\"},{\"di\":\"w_ub_02\"},{\"di\":\"w_lb_01\"},{\"di\":\"w_ft_02\"}]}]");

			// CharacterSelectPanel.InitLazyLoad / OnLazyLoadDone: the character in slot 0, the male NPC dress in slot 1
			AvatarContext context = new GameObject("avatars").AddComponent<AvatarContext>();
			context.Init(0, false);
			NPCCostumeInfo npc_m = JsonMapper.Deserialize<NPCCostumeInfo>((ABManager.LoadAsset("Init_dress_m", typeof(TextAsset)) as TextAsset).text);
			AsyncRequest<bool> added = context.AddAvatar(new List<AvatarDataHolder>
			{
				AvatarDataHolder.Make(GameData.MyCharacters[0].GetCostumeHolder(), "stand"),
				AvatarDataHolder.Make(npc_m),
			}, false);
			// Adding is asynchronous; GetAvatar is read only after it completes.
			Assert.True(Game.RunUntil(() => added.isDone, 10f), "avatars not added");
			Assert.Equal(2, context.GetCount());
			// Slot 1, dressed from Init_dress_m, is male.
			Assert.Equal(Gender.m, context.GetAvatar(1).gender);
			MonoSingleton<AvatarManager>.instance.SetMainAvatar(Gender.w, context.GetAvatar(0));
			GameData.Character = GameData.MyCharacters[0];

			// MainMenuPanel.OnClickMyBag hands MyBag the main avatar; each part type holds the character's costume
			LayeredAvatar avatar = AvatarManager.MainAvatar;
			Assert.Same(context.GetAvatar(0), avatar);
			Assert.Equal(new Dictionary<string, string> { ["hr"] = "w_hr_02", ["ub"] = "w_ub_02", ["lb"] = "w_lb_01", ["ft"] = "w_ft_02" }, ByType(avatar));

			// MyBagPanel wears an item: it takes its part type's place; a one-piece takes the top's and the bottom's, a top the one-piece's
			avatar.SetCostume("w_hr_01", new CCostumeItem { itemId = "w_hr_01" }.GetCostumeInfo(), false);
			Assert.Equal(new Dictionary<string, string> { ["hr"] = "w_hr_01", ["ub"] = "w_ub_02", ["lb"] = "w_lb_01", ["ft"] = "w_ft_02" }, ByType(avatar));
			avatar.SetCostume("w_lbub_01", new CCostumeItem { itemId = "w_lbub_01" }.GetCostumeInfo(), false);
			Assert.Equal(new Dictionary<string, string> { ["hr"] = "w_hr_01", ["lbub"] = "w_lbub_01", ["ft"] = "w_ft_02" }, ByType(avatar));
			avatar.SetCostume("w_ub_01", new CCostumeItem { itemId = "w_ub_01" }.GetCostumeInfo(), false);
			Assert.Equal(new Dictionary<string, string> { ["hr"] = "w_hr_01", ["ub"] = "w_ub_01", ["ft"] = "w_ft_02" }, ByType(avatar));
			// the character's own list is untouched until a DressChange
			Assert.Equal(new[] { "w_hr_02", "w_ub_02", "w_lb_01", "w_ft_02" }, GameData.Character.costumes.Select(c => c.di));
		}

		[Fact]
		public void AnAssetBundleIsFetchedOnceAndKeptOnDiskForTheNextRun()
		{
			// Counted before the start, so the checks below count this test's fetches alone.
			int before = Game.server.HttpReceived(bundlePath);
			StartAndLoadResources();
			string folder = Environment.GetEnvironmentVariable("SELTARIA_DATA");
			Assert.Equal(before + 1, Game.server.HttpReceived(bundlePath));
			Assert.True(File.Exists(Path.Combine(Application.temporaryCachePath, "AssetBundles", "bundles", "base")));

			// a second load in the same run
			ABLoadAssetBundlesBatchOperation again = ABManager.DownloadAssetBundlesBatch(new List<string> { "base" }, false);
			ABManager.ABLoadAssetOperation costume = ABManager.LoadAssetAsync("w_hr_01.txt", typeof(TextAsset));
			Assert.True(Game.RunUntil(() => again.isDone && costume.isDone, 10f));
			Assert.NotNull(costume.asset);

			// the app run again on the same player folder
			StartAndLoadResources(folder);
			Assert.NotNull(ABManager.LoadAsset("Init_dress_w", typeof(TextAsset)));
			Assert.Equal(before + 1, Game.server.HttpReceived(bundlePath));
		}
	}
}
