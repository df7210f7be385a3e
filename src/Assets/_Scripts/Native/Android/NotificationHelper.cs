/*
 * Schedules local Android notifications through NotificationManager and keeps a matching record of
 * each one in the game state's userNotifications holder. CreateNotification skips any entry whose
 * title, message and callTime all match an existing record, then records it and schedules it.
 * ClearOldNotifications drops records whose time has passed, and ClearNotifications cancels every
 * scheduled notification and resets the record.
 */
using System;
using System.Linq;
using UnityEngine;
using System.Collections.Generic;
using Assets.SimpleAndroidNotifications;

public class NotificationHelper
{
	public static void RegisterForNotifications()
	{
	}

	public static void ClearNotifications()
	{
		NotificationManager.CancelAll();
		// Resetting to an empty holder lets HasNotification accept notifications that were just
		// cancelled.
		GameManager.instance.gameState.userNotifications = new StateHolder<UserNotification>(new List<UserNotification>());
	}

	public static void CreateNotification(string title, string message, int callTime)
	{
		if (HasNotification(title, message, callTime))
		{
			return;
		}

		// callTime is absolute, so the delay is callTime minus now; for example, callTime 1000 at
		// time 940 gives a 60-second delay.
		int delayInSeconds = callTime - Helpers.GetCurrentTime();

		GameManager.instance.gameState.userNotifications.add(
			new UserNotification {
				title = title,
				message = message,
				callTime = callTime
			}
		);

		Debug.Log("_NOTIFICATION ANDROID CREATE");

		NotificationManager.SendWithAppIcon(
		    TimeSpan.FromSeconds(delayInSeconds),
			title,
			message,
			new Color(0.3764706f, 0.49019608f, 0.54509807f),
		    NotificationIcon.Custom
		);
	}

	public static void ClearOldNotifications()
	{
		if (GameManager.instance.gameState.userNotifications.list.Count == 0)
		{
			return;
		}

		int currentTime = Helpers.GetCurrentTime();

		Func<UserNotification, bool> filter = delegate (UserNotification notification) {
			return notification.callTime < currentTime;
		};

		// ToList copies the matches first, so the loop deletes from the holder without enumerating
		// its list at the same time.
		List<UserNotification> oldNotifications = GameManager.instance.gameState.userNotifications.list.Where(filter).ToList();

		foreach(UserNotification notification in oldNotifications)
		{
			GameManager.instance.gameState.userNotifications.delete(notification);
		}
	}

	public static bool HasNotification(string title, string message, int callTime)
	{
		return GameManager.instance.gameState.userNotifications.list.Any(
			delegate (UserNotification notification) {
				return notification.callTime == callTime && notification.title == title && notification.message == message;
			}
		);
	}
}
