/*
 * Room record that starts closed in its constructor. Its status is read through the IsOpened,
 * IsClosed and IsEmpty checks, and Configuration looks the room up by id.
 */
using System;

[System.Serializable]
public class UserRoom : BaseIdClass
{
	public const int TYPE_COLLECTION = 1;

	public const int STATUS_CLOSED = 1;

	public const int STATUS_OPENED = 2;

	public const int STATUS_EMPTY = 3;

	public int status;

	public UserRoom (int id)
	{
		this.id = id;
		this.status = STATUS_CLOSED;
	}

	public RoomConfiguration Configuration {
		get { return GameConfiguration.GetRoom (this.id); }
	}

	public bool IsOpened {
		get { return this.status == STATUS_OPENED; }
	}

	public bool IsClosed {
		get { return this.status == STATUS_CLOSED; }
	}

	public bool IsEmpty {
		get { return this.status == STATUS_EMPTY; }
	}
}
