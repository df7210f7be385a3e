/*
 * Tracks an extension's build timer and status. StartOpenExtension sets the start and finish times
 * from the current time and resets the status to not ready. The three properties then split the
 * timeline into building (finish not yet passed), needing finalize (passed, status still not
 * ready) and ready (passed, status ready).
 */
using UnityEngine;
using System;

[System.Serializable]
public class UserExtension : BaseIdClass
{
	public int extensionId;
	public int status;
	public int startTime;
	public int finishTime;
	public const int STATUS_NOT_READY = 0;
	public const int STATUS_READY = 1;

	public UserExtension (int extId)
	{
		this.extensionId = extId;
	}

	public void StartOpenExtension (int durationTime)
	{
		startTime = Helpers.GetCurrentTime ();
		finishTime = Helpers.GetCurrentTime () + durationTime;
		status = STATUS_NOT_READY;
	}

	public bool isBuilding {
		get { 
			// A finishTime of 0 means no build has started, so all three properties are false for
			// a new extension.
			return finishTime > 0 && finishTime >= Helpers.GetCurrentTime ();
		}
	}

	public bool needFinalize {
		get { 
			return finishTime > 0 && finishTime < Helpers.GetCurrentTime () && status == STATUS_NOT_READY;
		}
	}

	public bool isReady {
		get { 
			return finishTime > 0 && finishTime < Helpers.GetCurrentTime () && status == STATUS_READY;
		}
	}

}
