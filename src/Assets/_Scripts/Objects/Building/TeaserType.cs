/// <summary>
/// Names the mine teaser by the value of TeaserWindow's mine teaser constant.
/// </summary>
public enum TeaserType
{
    Mine = TeaserWindow.TEASER_MINE
}
