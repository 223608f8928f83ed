using BelbeRio.IO;
using UnityEngine;

/// <summary>
/// Collects player data and writes them date in statistics
/// </summary>
public static class AIStats {

    /// <summary>
    /// Prints the stats.
    /// </summary>
    /// 
    /// [1] - BustCount
    /// [2] - WinsCount
    /// [3] - DealsCount
    /// [4] - Avg Bet
    /// [5] - Avg Money left
    /// <param name='player'>The player whose hand is recorded.</param>

    public static void PrintStats (Player player) {
        // PATH DEL FILE DEI DATI
		string dataPath = IOHelper.GetApplicationPath(IOHelper.Platform.Unity);
        // One CSV file per player name, so players sharing a name write to the same file.
        string path = dataPath + "\\" + player.name + ".csv";

        // The columns are busted flag, won flag, dealer flag, current bet and money, one row per
        // call; the flags are 1 or 0.
        int[] stats = new int[5];

        stats[0] = ((player.lastOutcome == Player.HandOutcome.Busted) ? 1 : 0);
        stats[1] = ((player.lastOutcome == Player.HandOutcome.Won) ? 1 : 0);
        stats[2] = ((player.isDealer) ? 1 : 0);
        stats[3] = player.currentBet;
        stats[4] = player.money;
        IOHelper.WriteCSVFile(path, stats, true);
    }
}
