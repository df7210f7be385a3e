/*
 * Version data holding the app and config versions, the server time and a hash string.
 */
using System;
using UnityEngine;

[System.Serializable]
public class Versions
{
	public int appVersion;
	public int configVersion;
	public int serverTime;
	public string hash;
}
