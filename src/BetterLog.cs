using UnityEngine;

// Static log for classes that are not BetterMonoBehaviours (LocalizationManager).
public static class BetterLog
{
    public static void Log(object message)
    {
        Debug.Log(message);
    }
}
