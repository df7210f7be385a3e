/*
 * Notification record holding a call time, a title and message text.
 */
using System;
using UnityEngine;

[System.Serializable]
public class UserNotification : BaseIdClass
{
	public int callTime;

	public string title;

	public string message;
}
