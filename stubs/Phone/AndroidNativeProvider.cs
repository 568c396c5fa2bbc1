using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

// Stands in for the Android native provider (device id, web pages, screen lock, keyboard, permissions on the Android device,
// which is not here): the desktop provider's behaviour; permission requests are granted (NativeProvider's default).
// The device's local notifications are kept as scheduled in notifications.json of the player's data folder.
public class AndroidNativeProvider : WindowsNativeProvider
{
	// a local notification the device shows at its time
	public class ScheduledNotification
	{
		public int id;
		public string title;
		public string msg;
		public DateTime at;
	}

	public static string NotificationsPath
	{
		get { return Path.Combine(Application.persistentDataPath, "notifications.json"); }
	}

	// the notifications scheduled on the device, by id
	public static Dictionary<int, ScheduledNotification> LoadNotifications()
	{
		return File.Exists(NotificationsPath)
			? JsonConvert.DeserializeObject<Dictionary<int, ScheduledNotification>>(File.ReadAllText(NotificationsPath))
			: new Dictionary<int, ScheduledNotification>();
	}

	private static void SaveNotifications(Dictionary<int, ScheduledNotification> scheduled)
	{
		File.WriteAllText(NotificationsPath, JsonConvert.SerializeObject(scheduled, Formatting.Indented));
	}

	// schedules the notification delayInMin minutes from now, replacing one of the same id
	public override void SetNotification(int id, string title, string msg, int delayInMin)
	{
		var scheduled = LoadNotifications();
		scheduled[id] = new ScheduledNotification { id = id, title = title, msg = msg, at = DateTime.UtcNow.AddMinutes(delayInMin) };
		SaveNotifications(scheduled);
	}

	// removes the scheduled notifications of these ids
	public override void CancelNotifications(List<int> notiIds)
	{
		var scheduled = LoadNotifications();
		foreach (int id in notiIds)
			scheduled.Remove(id);
		SaveNotifications(scheduled);
	}
}
