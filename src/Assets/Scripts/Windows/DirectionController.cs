/// <summary>
/// Integer codes for four directions, with zero meaning no direction.
/// </summary>
public class Direction {
    public const int NONE = 0;
    public const int UP = 1;
    public const int DOWN = 2;
    public const int LEFT = 3;
    public const int RIGHT = 4;
}
