// Stand-in for the App42 cloud SDK user service (com.shephertz.app42.paas.sdk.csharp.user):
// UserService and User, keeping the users in the in-memory cloud.
using System.Collections.Generic;

namespace com.shephertz.app42.paas.sdk.csharp.user
{
    public class User : App42Response
    {
        public string userName;
    }

    public class UserService : App42Service
    {
        private Dictionary<string, string> otherMetaHeaders = new Dictionary<string, string>();

        /// <summary>
        /// Never read here; the real SDK sends these headers with its requests.
        /// </summary>
        public void SetOtherMetaHeaders(Dictionary<string, string> headers)
        {
            otherMetaHeaders = headers;
        }

        /// <summary>
        /// Password and email are ignored; the real service stores them.
        /// </summary>
        public void CreateUser(string userName, string password, string email, App42CallBack callBack)
        {
            Answer(callBack, delegate
            {
                if (Cloud.Users.ContainsKey(userName))
                {
                    throw new App42Exception(2001, "Bad Request: the request parameters are invalid. Username '" + userName + "' already exists.");
                }
                User user = new User();
                user.userName = userName;
                Cloud.Users[userName] = user;
                return user;
            });
        }

        public void DeleteUser(string userName, App42CallBack callBack)
        {
            Answer(callBack, delegate
            {
                User user;
                if (!Cloud.Users.TryGetValue(userName, out user))
                {
                    throw new App42Exception(2000, "Not Found: user by the name '" + userName + "' does not exist.");
                }
                Cloud.Users.Remove(userName);
                return user;
            });
        }
    }
}
