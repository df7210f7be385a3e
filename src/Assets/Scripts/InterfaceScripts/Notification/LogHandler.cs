/*
 * Turns Unity error, assertion and exception log messages and Fyber native errors into analytics
 * reports, and turns the log text into a localized error window with a matching button action.
 * Logged messages are matched by substring to pick the window text and what the button does: retry
 * the last server request, open the store, or quit. The window comes from a child object in the
 * Preloader scene and from the GUI window manager in any other scene.
 */
using UnityEngine;
using SmartLocalization;
using System.Collections.Generic;
using System;
using UnityEngine.Assertions;
using FyberPlugin;

public class LogHandler : MonoBehaviour
{
	/// <summary>
	/// Created lazily and shared by every instance as the default button action, which quits the
	/// application.
	/// </summary>
	private static Action quitAction;

	[HideInInspector] public string errorMessage;
	[HideInInspector] public string logString;
	/// <summary>
	/// Cleared while a log message is being handled; Update shows the stored logString only while
	/// this is false.
	/// </summary>
	[HideInInspector] public bool errorProcessed = true;

	private void OnEnable()
	{
		Application.logMessageReceived += HandleLog;
		FyberCallback.NativeError += OnNativeExceptionReceivedFromSDK;
	}

	private void OnDisable()
	{
		Application.logMessageReceived -= HandleLog;
		FyberCallback.NativeError -= OnNativeExceptionReceivedFromSDK;
	}

	private void OnNativeExceptionReceivedFromSDK(string message)
	{
		AnalyticsProcessor.ReportError(message, message);
	}

	private void HandleLog(string logString, string stackTrace, LogType type)
	{
		if (type == LogType.Assert || type == LogType.Error || type == LogType.Exception)
		{
			errorProcessed = false;
			errorMessage = "SUPERFARM ERROR - " + logString + " - " + stackTrace;
			this.logString = logString;

			AnalyticsProcessor.ReportError(logString, stackTrace);
			// Every error is reported, but messages about the Fyber native message constructor or
			// a missing method get no window.
			if (!stackTrace.Contains("ctor() of FyberPlugin.NativeMessage") &&
			    !logString.Contains("ctor() of FyberPlugin.NativeMessage") &&
			    !stackTrace.Contains("MissingMethodEx") && !logString.Contains("MissingMethodEx"))
				HandleLogString(logString);
			errorProcessed = true;
		}
	}

	private void Update()
	{
		// Waits until the scene is not the preloader, the GUI is ready and no error window is
		// already open.
		bool canHandleMessage = !IsPreloader && !errorProcessed && GameManager.instance.GUI.IsReady && !ErrorWindow.gameObject.activeSelf;
		if (!canHandleMessage)
			return;
		HandleLogString(logString);
		errorProcessed = true;
	}
	
	private bool IsPreloader
	{
		get { return UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Preloader"; }
	}

	private ErrorWindow ErrorWindow
	{
		get { return IsPreloader ? transform.Find("ErrorWindow").GetComponent<ErrorWindow>() : GameManager.instance.GUI.GetWindow("ErrorWindow").GetComponent<ErrorWindow>(); }
	}
	
	private ServerActions ServerActions
	{
		get { return IsPreloader ? GameObject.Find("Canvas").GetComponent<ServerActions>() : GameManager.instance.GetComponent<ServerActions>(); }
	}

	private void ResendLastOne()
	{
		ServerActions.ResendLastOne();
	}
	
	private void HandleLogString(string errorString)
	{
		if (quitAction == null)
			quitAction = () => { Application.Quit(); };
		Action action = quitAction;
		// The first entry is the window header, followed by the message and then the button label;
		// the network cases also add a literal "true" entry.
		List<string> windowTexts = new List<string> { LanguageManager.Instance.GetTextValue("error_oops") };

		if (errorString.IndexOf("No avaliable network") != -1)
		{
			windowTexts.Add(LanguageManager.Instance.GetTextValue("turn_on_the_internet"));
			windowTexts.Add(LanguageManager.Instance.GetTextValue("retry"));
			windowTexts.Add("true");
			// Retries after five seconds; Invoke finds ResendLastOne by name, so renaming that
			// method breaks this retry.
			action = () => { Invoke("ResendLastOne", 5); };
		}
		else if(
			errorString.IndexOf("Unable to resolve host") != -1 ||
			errorString.IndexOf("Cannot resolve destination host") != -1 ||
			errorString.IndexOf("Cannot resolve destination host") != -1 ||
			errorString.IndexOf("Unknown Error") != -1 ||
			errorString.IndexOf("Failed to receive data") != -1)
		{
			windowTexts.Add(LanguageManager.Instance.GetTextValue("turn_on_the_internet"));
			windowTexts.Add(LanguageManager.Instance.GetTextValue("retry"));
			windowTexts.Add("true");
			action = () => { ServerActions.ResendLastOne(); };
		}
		else if(errorString.IndexOf("Response timeout") != -1)
		{
			windowTexts.Add(LanguageManager.Instance.GetTextValue("unavailable"));
			windowTexts.Add(LanguageManager.Instance.GetTextValue("retry"));
			windowTexts.Add("true");
			action = () => { ServerActions.ResendLastOne(); };
		}
		else if (errorString.IndexOf("Application is too old") != -1)
		{
			windowTexts.Add(LanguageManager.Instance.GetTextValue("update_the_game"));
			windowTexts.Add(LanguageManager.Instance.GetTextValue("update"));
			// An outdated build opens the app's store page and then quits.
			action = () =>
			{
				OpenMarketHelper.OpenApp();
				Application.Quit();
			};
		}
		else
		{
			// Any unmatched error keeps the quit action behind an ok button.
			windowTexts.Add(LanguageManager.Instance.GetTextValue("error_crushed"));
			windowTexts.Add(LanguageManager.Instance.GetTextValue("ok"));
		}

		ShowErrorWindow(windowTexts, action);
	}

	private void ShowErrorWindow(List<string> windowTexts, Action buttonAction)
	{
		if (IsPreloader)
		{
			var errorWindow = ErrorWindow;
			errorWindow.gameObject.SetActive(true);
			errorWindow.Init(windowTexts, buttonAction);
		}
		else
		{
			GameManager.instance.GUI.showWindow("ErrorWindow", windowTexts, buttonAction);
		}
	}
}
