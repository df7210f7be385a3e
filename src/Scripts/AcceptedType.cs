/// <summary>
/// Names the waiting-for-accept state with the value 0.
/// </summary>
public enum AcceptedType
{
    WaitingForAccept = 0
}
