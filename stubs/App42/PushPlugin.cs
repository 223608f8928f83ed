// Stand-in for App42's Android push plugin (com.shephertz.app42.android.pushservice.App42PushService),
// which the game reaches through the Java bridge. There is no device and no push network:
// registerForNotification answers at once by sending the named object's named method this install's
// device token, made once and kept on the device (here in PlayerPrefs); its other calls do nothing.
using System;
using UnityEngine;

internal static class App42PushPlugin
{
    internal const string ClassName = "com.shephertz.app42.android.pushservice.App42PushService";
    const string TokenKey = "App42PushPlugin.DeviceToken";

    // registerForNotification's arguments: the name of the method for messages, then the object and the
    // method that receive the device token.
    internal static void Call(string methodName, object[] args)
    {
        if (methodName != "registerForNotification")
            return;
        string token = PlayerPrefs.GetString(TokenKey);
        if (token.Length == 0)
        {
            token = Guid.NewGuid().ToString("N");
            PlayerPrefs.SetString(TokenKey, token);
        }
        GameObject receiver = GameObject.Find((string)args[1]);
        if (receiver != null)
            receiver.SendMessage((string)args[2], token, SendMessageOptions.RequireReceiver);
    }
}
