/// <summary>
/// Serializable record of a timed user action with start, finish and new finish times.
/// </summary>
[System.Serializable]
public class UserAction : BaseIdClass
{
    public int user_id;
    public int user_level;
    public int action_id;
		public int start_time;
		public int finish_time;
		public int get;
		public int new_finish_time;
}
