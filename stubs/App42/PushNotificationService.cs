// Stand-in for the App42 cloud SDK push service (com.shephertz.app42.paas.sdk.csharp.pushNotification):
// PushNotificationService. Device tokens and channel subscriptions are recorded in the in-memory cloud;
// a message to a user with a registered device is accepted (nothing is delivered).
using System.Collections.Generic;

namespace com.shephertz.app42.paas.sdk.csharp.pushNotification
{
    public class PushNotificationService : App42Service
    {
        public void StoreDeviceToken(string userName, string deviceToken, string deviceType, App42CallBack callBack)
        {
            Answer(callBack, delegate
            {
                // The device type is ignored here, while the real service stores it with the
                // token.
                List<string> tokens = Listed(Cloud.Devices, userName);
                if (!tokens.Contains(deviceToken))
                {
                    tokens.Add(deviceToken);
                }
                return new App42Response();
            });
        }

        public void DeleteDeviceToken(string userName, string deviceToken, App42CallBack callBack)
        {
            Answer(callBack, delegate
            {
                if (!Listed(Cloud.Devices, userName).Remove(deviceToken))
                {
                    throw new App42Exception(1700, "Not Found: device token '" + deviceToken + "' is not registered for user '" + userName + "'.");
                }
                return new App42Response();
            });
        }

        public void SubscribeToChannel(string channelName, string userName, App42CallBack callBack)
        {
            Answer(callBack, delegate
            {
                if (Listed(Cloud.Devices, userName).Count == 0)
                {
                    throw new App42Exception(1700, "Not Found: user '" + userName + "' has no registered device.");
                }
                List<string> users = Listed(Cloud.Channels, channelName);
                if (!users.Contains(userName))
                {
                    users.Add(userName);
                }
                return new App42Response();
            });
        }

        public void UnsubscribeFromChannel(string channelName, string userName, App42CallBack callBack)
        {
            Answer(callBack, delegate
            {
                if (!Listed(Cloud.Channels, channelName).Remove(userName))
                {
                    throw new App42Exception(1701, "Not Found: user '" + userName + "' is not subscribed to channel '" + channelName + "'.");
                }
                return new App42Response();
            });
        }

        public void SendPushMessageToUser(string userName, string message, App42CallBack callBack)
        {
            Answer(callBack, delegate
            {
                if (Listed(Cloud.Devices, userName).Count == 0)
                {
                    throw new App42Exception(1700, "Not Found: user '" + userName + "' has no registered device.");
                }
                return new App42Response();
            });
        }

        private static List<string> Listed(Dictionary<string, List<string>> lists, string key)
        {
            List<string> list;
            if (!lists.TryGetValue(key ?? string.Empty, out list))
            {
                list = new List<string>();
                lists[key ?? string.Empty] = list;
            }
            return list;
        }
    }
}
