/*
 * Connects the SeltariaSDK payment callbacks to game-server packets. InitBilling registers one
 * purchase callback: on success it maps the SDK product id to an IAP prototype and sends the
 * packet for that product type; on failure it reports through AuthProvider.OnSDKFailure.
 * RequestBilling starts a purchase and sends its error callback to the same OnSDKFailure handler.
 * Each handled outcome calls an UnblockInput. Gem, monthly and levelup purchases also run
 * RefreshAfterPurchase once the server responds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Seltaria;

public abstract class BillingProvider
{
	protected BillingProvider()
	{
	}

	public virtual void InitBilling()
	{
		SeltariaSDK.Instance.SetPurchaseCashCallback(delegate(bool hasSuccess, Dictionary<string, object> otherInfos)
		{
			if (!hasSuccess)
			{
				// The failure is reported as -999 with an empty close callback, so the dialog
				// never quits the app. An inner code of -709 suppresses the dialog.
				AuthProvider.OnSDKFailure(-999, "seltaria payment fail!", otherInfos, true, delegate
				{
				});
				OverlayIconManager.Instance.UnblockInput();
			}
			else
			{
				using (Dictionary<string, object>.Enumerator enumerator = otherInfos.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						KeyValuePair<string, object> current = enumerator.Current;
					}
				}
				// These balance and diff values must be boxed ints, since a direct (int) cast on a
				// boxed long or double throws InvalidCastException.
				int num = (int)otherInfos["paid"] + (int)otherInfos["bonus"] + (int)otherInfos["free"];
				int num2 = (int)otherInfos["paid_diff"] + (int)otherInfos["bonus_diff"] + (int)otherInfos["free_diff"];
				string text = (string)otherInfos["product_id"];
				string text2 = otherInfos.ContainsKey("tid") ? ((string)otherInfos["tid"]) : null;
				// Maps the SDK product id back to the game's IAP id. The indexer lookup throws if
				// that id is not in iapProducts.
				string iapId = Def.stockDefinition_c.GetIapIdBySeltariaProductId(text);
				IAPProductPrototype iAPProductPrototype = Def.stockDefinition_c.iapProducts[iapId];
				// Logging and unblocking run only inside each packet's response callback, after
				// the server answers.
				switch (iAPProductPrototype.productType)
				{
				case IAPProductType.monthly:
					new Packet.MembershipMonthlyStart().Send(delegate(Packet.MembershipMonthlyStart.ReceiveData r)
					{
						PhoneInterface.logProvider.LogPurchase(iapId, iAPProductPrototype.price.currency, iAPProductPrototype.price.AdjustedPrice, "dummy");
						PhoneInterface.afProvider.LogInAppPurchase(iapId, iAPProductPrototype.price.AdjustedPrice, iAPProductPrototype.price.currency, PhoneInterface.GetOS());
						UI.Appear<SimpleRewardGetPanel>(delegate(SimpleRewardGetPanel p)
						{
							p.Init(r.rewards, RewardFromType.MonthlyVip, true);
						});
						OverlayIconManager.Instance.UnblockInput();
						MonoSingleton<GlobalSingleton>.instance.StartCoroutine(RefreshAfterPurchase());
					});
					break;
				case IAPProductType.hotdeal:
					new Packet.HotDealPurchase(iapId).Send(delegate(Packet.HotDealPurchase.ReceiveData r)
					{
						PhoneInterface.logProvider.LogPurchase(iapId, iAPProductPrototype.price.currency, iAPProductPrototype.price.AdjustedPrice, "dummy");
						PhoneInterface.afProvider.LogInAppPurchase(iapId, iAPProductPrototype.price.AdjustedPrice, iAPProductPrototype.price.currency, PhoneInterface.GetOS());
						UI.Appear<SimpleRewardGetPanel>(delegate(SimpleRewardGetPanel p)
						{
							p.Init(r.rewards, RewardFromType.HotDeal, true);
						});
						OverlayIconManager.Instance.UnblockInput();
					});
					break;
				case IAPProductType.gem:
					new Packet.ShopItemPurchase("iapProducts", iapId, RewardType.undefined, null).Send(delegate(Packet.ShopItemPurchase.ReceiveData r)
					{
						PhoneInterface.logProvider.LogPurchase(iapId, iAPProductPrototype.price.currency, iAPProductPrototype.price.AdjustedPrice, "dummy");
						PhoneInterface.afProvider.LogInAppPurchase(iapId, iAPProductPrototype.price.AdjustedPrice, iAPProductPrototype.price.currency, PhoneInterface.GetOS());
						UI.Appear<SimpleRewardGetPanel>(delegate(SimpleRewardGetPanel p)
						{
							p.Init(r.rewards, RewardFromType.Shop, false);
						});
						OverlayIconManager.Instance.UnblockInput();
						MonoSingleton<GlobalSingleton>.instance.StartCoroutine(RefreshAfterPurchase());
					});
					break;
				case IAPProductType.levelup:
					new Packet.LevelupPkgStart(iapId).Send(delegate(Packet.LevelupPkgStart.ReceiveData r)
					{
						PhoneInterface.logProvider.LogPurchase(iapId, iAPProductPrototype.price.currency, iAPProductPrototype.price.AdjustedPrice, "dummy");
						PhoneInterface.afProvider.LogInAppPurchase(iapId, iAPProductPrototype.price.AdjustedPrice, iAPProductPrototype.price.currency, PhoneInterface.GetOS());
						// The levelup path unblocks through UI instead of OverlayIconManager and
						// shows no reward panel.
						UI.UnblockInput();
						MonoSingleton<GlobalSingleton>.instance.StartCoroutine(RefreshAfterPurchase());
					});
					break;
				default:
					// Input is unblocked before the throw so the UI is not left blocked.
					OverlayIconManager.Instance.UnblockInput();
					throw new Exception("undefined product type = " + iAPProductPrototype.productType);
				}
			}
		});
	}

	public virtual void RequestBilling(string pid)
	{
		SeltariaSDK.Instance.PurchaseCashProduct(pid, delegate(string errorCode, string errorMsg, Dictionary<string, object> otherInfos)
		{
			if (otherInfos != null)
			{
				using (Dictionary<string, object>.Enumerator enumerator = otherInfos.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						KeyValuePair<string, object> current = enumerator.Current;
					}
				}
			}
			// -211 is used when the SDK's string code does not parse: "abc" stays -211, while "-5"
			// becomes -5.
			int errorCode2 = -211;
			try
			{
				errorCode2 = int.Parse(errorCode);
			}
			catch (Exception)
			{
			}
			// This callback always ends in OnSDKFailure with an empty close callback, so the app
			// is never quit from here.
			AuthProvider.OnSDKFailure(errorCode2, errorMsg, otherInfos, true, delegate
			{
			});
			OverlayIconManager.Instance.UnblockInput();
		});
	}

	private IEnumerator RefreshAfterPurchase()
	{
		// Waits for the product list refresh, then refreshes any AssetPurchaseDialog or
		// LevelupPkgPanel that is open. Panels that are not open are skipped.
		yield return GameData.SeltariaProductsInfo.RefreshList();
		AssetPurchaseDialog assetPurchaseDialogCtx = UI.GetPanelContextIfExists<AssetPurchaseDialog>();
		if (assetPurchaseDialogCtx != null)
		{
			assetPurchaseDialogCtx.RefreshList();
		}
		LevelupPkgPanel levelupPkg = UI.GetPanelContextIfExists<LevelupPkgPanel>();
		if (levelupPkg != null)
		{
			levelupPkg.RefreshJoin();
		}
	}
}
