/*
 * Holds one leaderboard entry's score, id, name and picture URL in public fields that the
 * constructor fills.
 */
using UnityEngine;

public class LeaderboardElement{
	public int score;
	public string id;
	public string name;
	public string picURL;
	
	public LeaderboardElement( int score, string id, string name, string picURL ) {
        
        this.score = score;
		this.id = id;
		this.name = name;
		this.picURL = picURL;
    }
}
