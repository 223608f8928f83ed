using System.Collections.Generic;
using SimpleJSON;

// What App42Manager needs of the player's statistics to sync them with cloud storage. Statistics
// (StatisticsManager.cs) implements it over the counters it keeps in BetterPrefs.
public interface AppWarpStatistics
{
    JSONClass CreateStatsJSON();
    Dictionary<string, object> CreateStatsDictionary();
    void OverWriteStatsFromJSON(JSONNode json);
    bool IsBetterThanJSON(JSONNode json);
    JSONNode GetBetterStats(params JSONNode[] stats);
}
