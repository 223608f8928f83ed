// Stand-in for the App42 cloud SDK (com.shephertz.app42.paas.sdk.csharp): App42API, App42Service,
// App42Response, App42CallBack, App42Exception. Nothing is contacted: every service answers from the
// in-memory cloud kept in Cloud, shared by all service instances of the process.
using System;
using System.Collections.Generic;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using com.shephertz.app42.paas.sdk.csharp.game;
using com.shephertz.app42.paas.sdk.csharp.pushNotification;
using com.shephertz.app42.paas.sdk.csharp.storage;
using com.shephertz.app42.paas.sdk.csharp.user;

namespace com.shephertz.app42.paas.sdk.csharp
{
    public interface App42CallBack
    {
        void OnSuccess(object response);
        void OnException(Exception e);
    }

    public class App42Response
    {
    }

    public class App42Exception : Exception
    {
        private int appErrorCode;

        public App42Exception(int appErrorCode, string details) : base(details)
        {
            this.appErrorCode = appErrorCode;
        }

        public string GetMessage()
        {
            return Message;
        }

        public int GetAppErrorCode()
        {
            return appErrorCode;
        }
    }

    public class App42Service
    {
        // Runs the request at once and answers through the callback as the service would.
        protected static void Answer(App42CallBack callBack, Func<object> request)
        {
            object response;
            try
            {
                // The callback therefore runs on the caller's thread before the service method
                // returns; the real SDK answers later from a worker thread.
                response = request();
            }
            catch (App42Exception e)
            {
                if (callBack != null)
                {
                    callBack.OnException(e);
                }
                return;
            }
            if (callBack != null)
            {
                callBack.OnSuccess(response);
            }
        }
    }

    public static class App42API
    {
        internal static string ApiKey, SecretKey, LoggedInUser, DbName;

        /// <summary>
        /// The keys are only stored and nothing in this stub reads them, so requests succeed with
        /// any keys or with no call to Initialize at all; the real SDK signs each request with
        /// them.
        /// </summary>
        public static void Initialize(string apiKey, string secretKey)
        {
            ApiKey = apiKey;
            SecretKey = secretKey;
        }

        public static void SetLoggedInUser(string userName)
        {
            LoggedInUser = userName;
        }

        public static void SetDbName(string dbName)
        {
            DbName = dbName;
        }

        public static UserService BuildUserService()
        {
            return new UserService();
        }

        public static StorageService BuildStorageService()
        {
            return new StorageService();
        }

        public static ScoreBoardService BuildScoreBoardService()
        {
            return new ScoreBoardService();
        }

        public static PushNotificationService BuildPushNotificationService()
        {
            return new PushNotificationService();
        }

        // For tests: forgets every user, document, score, device and setting.
        public static void Reset()
        {
            ApiKey = SecretKey = LoggedInUser = DbName = null;
            Cloud.Reset();
        }
    }

    // The in-memory cloud behind every service.
    internal static class Cloud
    {
        internal class Doc
        {
            public string Id;
            public JsonObject Json;
        }

        internal static Dictionary<string, User> Users;
        internal static Dictionary<string, List<Doc>> Collections;
        internal static List<Game.Score> Scores;
        internal static Dictionary<string, List<string>> Devices;
        internal static Dictionary<string, List<string>> Channels;
        private static int lastId;

        private static readonly JsonSerializerOptions writeOptions = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        static Cloud()
        {
            Reset();
        }

        internal static void Reset()
        {
            Users = new Dictionary<string, User>();
            Collections = new Dictionary<string, List<Doc>>();
            Scores = new List<Game.Score>();
            Devices = new Dictionary<string, List<string>>();
            Channels = new Dictionary<string, List<string>>();
            lastId = 0;
        }

        /// <summary>
        /// IDs here count up from one as 24 hex digits (the third is 000000000000000000000003) and
        /// start over at Reset, unlike the IDs the real cloud hands out.
        /// </summary>
        internal static string NewId()
        {
            lastId++;
            return lastId.ToString("x24");
        }

        internal static List<Doc> Collection(string dbName, string collectionName)
        {
            string key = dbName + "/" + collectionName;
            List<Doc> docs;
            if (!Collections.TryGetValue(key, out docs))
            {
                docs = new List<Doc>();
                Collections[key] = docs;
            }
            return docs;
        }

        internal static string Write(JsonNode node)
        {
            return node.ToJsonString(writeOptions);
        }

        internal static JsonObject ParseObject(string json)
        {
            try
            {
                JsonObject obj = JsonNode.Parse(json) as JsonObject;
                if (obj != null)
                {
                    return obj;
                }
            }
            catch (Exception)
            {
            }
            throw new App42Exception(1400, "Bad Request: the passed JSON is not a valid JSON object.");
        }

        // The text form of a stored value, as queries and key/value look-ups compare it.
        internal static string Text(JsonNode node)
        {
            if (node == null)
            {
                return null;
            }
            JsonValue value = node as JsonValue;
            string s;
            if (value != null && value.TryGetValue<string>(out s))
            {
                return s;
            }
            return Write(node);
        }
    }
}

namespace com.shephertz.app42.paas.sdk.csharp.gamestats
{
    // src/AppWarpManager.cs imports this namespace but uses nothing from it; this keeps it existing.
    internal static class GameStatsNamespace
    {
    }
}
