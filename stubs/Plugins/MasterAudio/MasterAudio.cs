// Stands in for the Master Audio asset (DarkTonic.MasterAudio), a sound library: HeroWindow.cs names the
// namespace and calls nothing in it; the game plays its sounds through SoundPlayer.
namespace DarkTonic.MasterAudio
{
    public class MasterAudio
    {
    }
}
