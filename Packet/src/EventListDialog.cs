/*
 * Lists the currently applied events, rebuilding the list each time the dialog appears or is
 * uncovered. The binder set in Awake hands each row its DataPrototype.
 */
using UnityEngine;
using System.Collections.Generic;

public class EventListDialog : ModalPanel
{
    [SerializeField] private ListItemSource _items;

    public EventListDialog()
    {
    }

    protected override void Awake()
    {
        base.Awake();

        // Each row is expected to be an EventListItemContext, and its data an
        // EventListItemContext.DataPrototype.
        _items.Binder = delegate(int indexer, ListItemContext go, object dataObject)
        {
            var eventItem = go as EventListItemContext;
            eventItem.data = (EventListItemContext.DataPrototype)dataObject;
        };
    }

    public override bool IsLogicalMasterPanel()
    {
        return true;
    }

    protected override void OnAppearStart()
    {
        base.OnAppearStart();
        UpdateUI();
    }

    protected override void OnUncoverStart(bool fromOpaqueFullScreen)
    {
        base.OnUncoverStart(fromOpaqueFullScreen);
        UpdateUI();
    }

    public void UpdateUI()
    {
        _items.Clear();
        List<string> availableEventIds = Def.eventDefinition.GetAppliedEvents();
        foreach (string eventId in availableEventIds)
        {
            CEventDefinition.EventInfoPrototype eventInfo = Def.eventDefinition.events[eventId];
            // Skips closing events the player has already completed. The next check also skips
            // events whose banner image is null or empty.
            if (eventInfo.closeEvent && GameData.EventInfo.IsCompleted(eventInfo.type, eventId))
            {
                continue;
            }
            if (eventInfo.bannerImg == null || eventInfo.bannerImg == string.Empty)
            {
                continue;
            }
            _items.Add(new EventListItemContext.DataPrototype(eventId));
        }
    }
}
