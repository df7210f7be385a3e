// Stands in for plain Unity enums the engine's services report: LogType, NetworkReachability, SystemLanguage.
namespace UnityEngine
{
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }

    public enum SystemLanguage
    {
        Chinese = 6, Dutch = 9, English = 10, French = 14, German = 15, Italian = 21, Japanese = 22, Korean = 23,
        Polish = 27, Portuguese = 28, Russian = 30, Spanish = 34, Turkish = 37, Ukrainian = 38, Unknown = 42
    }
}
