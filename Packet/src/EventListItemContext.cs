using System;
using UnityEngine;
using UnityEngine.UI;

// An event banner of the event list; a tap opens the event.
public class EventListItemContext : ListItemContext
{
	public class DataPrototype
	{
		public string eventId;

		public DataPrototype(string eventId)
		{
			this.eventId = eventId;
		}
	}

	[SerializeField]
	RawImage _banner;

	DataPrototype _data;
	public DataPrototype data
	{
		get
		{
			return _data;
		}
		set
		{
			_data = value;
			// Both the setter and OnClick look the event up by the same id.
			var eventDef = Def.eventDefinition.events[_data.eventId];
			_banner.texture = MonoSingleton<CachedAsset>.instance.GetAssetNow<Texture2D>(AssetWhere.AssetBundle, eventDef.bannerImg);
		}
	}

	public void OnClick()
	{
		OpenEventPage(Def.eventDefinition.events[_data.eventId], _data.eventId, null);
	}

	// Opens an event: its own panel, else its promotion popup, else its web page; onClose runs once it is closed.
	public static void OpenEventPage(CEventDefinition.EventInfoPrototype eventDef, string eventId, Action onClose)
	{
		if (!eventDef.scene.IsNullOrEmpty())
		{
			UI.Appear(eventDef.scene, null, p => onClose.CallIfNotNull());
		}
		else if (!eventDef.promotionImg.IsNullOrEmpty())
		{
			UI.Appear<EventPopupPanel>(p => p.Init(eventDef, eventId), p => onClose.CallIfNotNull());
		}
		else if (!eventDef.url.IsNullOrEmpty())
		{
			// A web page does not hold the flow, so onClose runs right after opening it. With
			// nothing to open, onClose runs at once.
			Application.OpenURL(eventDef.url);
			onClose.CallIfNotNull();
		}
		else
		{
			onClose.CallIfNotNull();
		}
	}
}
