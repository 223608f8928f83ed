// Stand-in for the App42 cloud SDK scoreboard (com.shephertz.app42.paas.sdk.csharp.game):
// ScoreBoardService, Game, Game.Score. Scores are kept in the in-memory cloud; rankings are answered
// from them (each user's best score, highest first), with the user's storage documents attached when
// a query is set.
using System;
using System.Collections.Generic;
using com.shephertz.app42.paas.sdk.csharp.storage;

namespace com.shephertz.app42.paas.sdk.csharp.game
{
    public class Game : App42Response
    {
        public class Score
        {
            public string scoreId;
            public string userName;
            public double value;
            public DateTime createdOn;
            public IList<Storage.JSONDocument> jsonDocList = new List<Storage.JSONDocument>();
            internal string gameName;
            internal string rank;

            public string GetRank()
            {
                return rank;
            }

            internal Score Copy()
            {
                Score s = (Score)MemberwiseClone();
                s.jsonDocList = new List<Storage.JSONDocument>();
                return s;
            }
        }

        public string name;
        public IList<Score> scoreList = new List<Score>();

        internal Game(string name)
        {
            this.name = name;
        }
    }

    public class ScoreBoardService : App42Service
    {
        private string queryCollection;
        private Query query;

        // Storage documents of this collection (in App42API's database) matching the query are attached
        // to each ranked score of their user (the document's "username" key).
        public void SetQuery(string collectionName, Query query)
        {
            queryCollection = collectionName;
            this.query = query;
        }

        public void SaveUserScore(string gameName, string userName, double gameScore, App42CallBack callBack)
        {
            Answer(callBack, delegate
            {
                Game.Score score = new Game.Score();
                score.scoreId = Cloud.NewId();
                score.gameName = gameName;
                score.userName = userName;
                score.value = gameScore;
                // The time comes from this process's local clock; the real service stamps
                // createdOn on its server when it saves the score.
                score.createdOn = DateTime.Now;
                Cloud.Scores.Add(score);
                Game game = new Game(gameName);
                game.scoreList.Add(score.Copy());
                return game;
            });
        }

        public void EditScoreValueById(string scoreId, double gameScore, App42CallBack callBack)
        {
            Answer(callBack, delegate
            {
                return EditScoreValueById(scoreId, gameScore);
            });
        }

        public Game EditScoreValueById(string scoreId, double gameScore)
        {
            Game.Score score = Cloud.Scores.Find(s => s.scoreId == scoreId);
            if (score == null)
            {
                throw new App42Exception(3020, "Not Found: score by the id '" + scoreId + "' does not exist.");
            }
            score.value = gameScore;
            Game game = new Game(score.gameName);
            game.scoreList.Add(score.Copy());
            return game;
        }

        public void GetTopNRankers(string gameName, DateTime startDate, DateTime endDate, int max, App42CallBack callBack)
        {
            Answer(callBack, delegate
            {
                Dictionary<string, Game.Score> best = new Dictionary<string, Game.Score>();
                foreach (Game.Score s in Cloud.Scores)
                {
                    Game.Score other;
                    if (s.gameName == gameName && s.createdOn >= startDate && s.createdOn <= endDate
                        && (!best.TryGetValue(s.userName, out other) || s.value > other.value))
                    {
                        best[s.userName] = s;
                    }
                }
                if (best.Count == 0)
                {
                    throw new App42Exception(3004, "Not Found: the game '" + gameName + "' has no scores in the given dates.");
                }
                List<Game.Score> ranked = new List<Game.Score>(best.Values);
                ranked.Sort((a, b) => a.value != b.value ? b.value.CompareTo(a.value) : a.createdOn.CompareTo(b.createdOn));
                Game game = new Game(gameName);
                for (int i = 0; i < ranked.Count && i < max; i++)
                {
                    Game.Score s = ranked[i].Copy();
                    s.rank = (i + 1).ToString();
                    AttachDocuments(s);
                    game.scoreList.Add(s);
                }
                return game;
            });
        }

        private void AttachDocuments(Game.Score score)
        {
            if (query == null)
            {
                return;
            }
            foreach (Cloud.Doc doc in Cloud.Collection(App42API.DbName, queryCollection))
            {
                if (query.Matches(doc.Json) && Cloud.Text(doc.Json["username"]) == score.userName)
                {
                    score.jsonDocList.Add(new Storage.JSONDocument(doc));
                }
            }
        }
    }
}
