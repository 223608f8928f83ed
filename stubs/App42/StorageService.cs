// Stand-in for the App42 cloud SDK storage service (com.shephertz.app42.paas.sdk.csharp.storage):
// StorageService, Storage, Storage.JSONDocument, Query, QueryBuilder, Operator. JSON documents are kept
// per database and collection in the in-memory cloud, found by id, key/value or query, updated, deleted.
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace com.shephertz.app42.paas.sdk.csharp.storage
{
    /// <summary>
    /// Only these five operators exist here; the real Operator enum also has comparisons such as
    /// greater than and less than, which this stub cannot express.
    /// </summary>
    public enum Operator
    {
        EQUALS,
        NOT_EQUALS,
        LIKE,
        AND,
        OR
    }

    public class Query
    {
        internal string key, value;
        internal Operator op;
        internal Query left, right;

        internal bool Matches(JsonObject doc)
        {
            if (left != null)
            {
                return op == Operator.AND ? left.Matches(doc) && right.Matches(doc) : left.Matches(doc) || right.Matches(doc);
            }
            JsonNode node;
            string text = doc.TryGetPropertyValue(key, out node) ? Cloud.Text(node) : null;
            if (op == Operator.EQUALS)
            {
                return text == value;
            }
            if (op == Operator.NOT_EQUALS)
            {
                return text != value;
            }
            // LIKE: '%' or '*' stand for any text; a pattern without them matches where it is contained.
            string pattern = Regex.Escape(value).Replace("%", ".*").Replace("\\*", ".*");
            if (pattern.Contains(".*"))
            {
                pattern = "^" + pattern + "$";
            }
            return text != null && Regex.IsMatch(text, pattern, RegexOptions.IgnoreCase);
        }
    }

    public static class QueryBuilder
    {
        public static Query Build(string key, string value, Operator op)
        {
            Query q = new Query();
            q.key = key;
            q.value = value;
            q.op = op;
            return q;
        }

        public static Query CompoundOperator(Query q1, Operator op, Query q2)
        {
            Query q = new Query();
            q.left = q1;
            q.op = op;
            q.right = q2;
            return q;
        }
    }

    public class Storage : App42Response
    {
        public class JSONDocument
        {
            public string jsonDoc;
            public string docId;

            internal JSONDocument(Cloud.Doc doc)
            {
                jsonDoc = Cloud.Write(doc.Json);
                docId = doc.Id;
            }

            public string GetJsonDoc()
            {
                return jsonDoc;
            }

            public string GetDocId()
            {
                return docId;
            }

            public override string ToString()
            {
                return jsonDoc;
            }
        }

        private IList<JSONDocument> jsonDocList = new List<JSONDocument>();

        internal Storage(IEnumerable<Cloud.Doc> docs)
        {
            foreach (Cloud.Doc doc in docs)
            {
                jsonDocList.Add(new JSONDocument(doc));
            }
        }

        public IList<JSONDocument> GetJsonDocList()
        {
            return jsonDocList;
        }
    }

    public class StorageService : App42Service
    {
        public void InsertJSONDocument(string dbName, string collectionName, string json, App42CallBack callBack)
        {
            Answer(callBack, delegate
            {
                Cloud.Doc doc = new Cloud.Doc();
                doc.Id = Cloud.NewId();
                doc.Json = Cloud.ParseObject(json);
                Cloud.Collection(dbName, collectionName).Add(doc);
                return new Storage(new Cloud.Doc[] { doc });
            });
        }

        public void FindDocumentById(string dbName, string collectionName, string docId, App42CallBack callBack)
        {
            Answer(callBack, delegate
            {
                return new Storage(new Cloud.Doc[] { ById(dbName, collectionName, docId) });
            });
        }

        public void FindDocumentByKeyValue(string dbName, string collectionName, string key, string value, App42CallBack callBack)
        {
            Answer(callBack, delegate
            {
                return new Storage(Found(dbName, collectionName, QueryBuilder.Build(key, value, Operator.EQUALS)));
            });
        }

        public void FindDocumentsByQuery(string dbName, string collectionName, Query query, App42CallBack callBack)
        {
            Answer(callBack, delegate
            {
                return new Storage(Found(dbName, collectionName, query));
            });
        }

        public void DeleteDocumentsByKeyValue(string dbName, string collectionName, string key, string value, App42CallBack callBack)
        {
            Answer(callBack, delegate
            {
                List<Cloud.Doc> found = Found(dbName, collectionName, QueryBuilder.Build(key, value, Operator.EQUALS));
                Cloud.Collection(dbName, collectionName).RemoveAll(found.Contains);
                return new Storage(new Cloud.Doc[0]);
            });
        }

        public void AddOrUpdateKeys(string dbName, string collectionName, string docId, string json, App42CallBack callBack)
        {
            Answer(callBack, delegate
            {
                JsonObject keys = Cloud.ParseObject(json);
                Dictionary<string, object> values = new Dictionary<string, object>();
                foreach (KeyValuePair<string, JsonNode> pair in keys)
                {
                    values[pair.Key] = pair.Value == null ? null : pair.Value.DeepClone();
                }
                return Update(dbName, collectionName, docId, values);
            });
        }

        public void AddOrUpdateKeys(string dbName, string collectionName, string docId, Dictionary<string, object> keys, App42CallBack callBack)
        {
            Answer(callBack, delegate
            {
                return Update(dbName, collectionName, docId, keys);
            });
        }

        private static Storage Update(string dbName, string collectionName, string docId, Dictionary<string, object> keys)
        {
            Cloud.Doc doc = ById(dbName, collectionName, docId);
            foreach (KeyValuePair<string, object> pair in keys)
            {
                doc.Json[pair.Key] = ToNode(pair.Value);
            }
            return new Storage(new Cloud.Doc[] { doc });
        }

        // Numbers, booleans and text are stored as such; any other object by the JSON its text holds
        // (a SimpleJSON node writes its JSON).
        private static JsonNode ToNode(object value)
        {
            if (value == null || value is JsonNode)
            {
                return (JsonNode)value;
            }
            if (value is string)
            {
                return JsonValue.Create((string)value);
            }
            if (value is bool)
            {
                return JsonValue.Create((bool)value);
            }
            if (value is int || value is long)
            {
                return JsonValue.Create(Convert.ToInt64(value));
            }
            if (value is float)
            {
                return JsonValue.Create((float)value);
            }
            if (value is double)
            {
                return JsonValue.Create((double)value);
            }
            string text = value.ToString();
            try
            {
                return JsonNode.Parse(text);
            }
            catch (Exception)
            {
                return JsonValue.Create(text);
            }
        }

        private static Cloud.Doc ById(string dbName, string collectionName, string docId)
        {
            foreach (Cloud.Doc doc in Cloud.Collection(dbName, collectionName))
            {
                if (doc.Id == docId)
                {
                    return doc;
                }
            }
            throw new App42Exception(2600, "Not Found: document by the id '" + docId + "' does not exist.");
        }

        internal static List<Cloud.Doc> Found(string dbName, string collectionName, Query query)
        {
            List<Cloud.Doc> found = Cloud.Collection(dbName, collectionName).FindAll(d => query.Matches(d.Json));
            if (found.Count == 0)
            {
                throw new App42Exception(2601, "Not Found: no document in collection '" + collectionName + "' matches the criteria.");
            }
            return found;
        }
    }
}
