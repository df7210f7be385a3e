// Stands in for Unity's UnityEngine.Assertions namespace: the game only imports it (no assertion is called).
namespace UnityEngine.Assertions
{
    public static class Assert
    {
    }
}
