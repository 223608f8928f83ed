/*
 * Stores one invite's friend data and player count; the friends flag is kept only when the count
 * is 4.
 */
using Facebook;
using MiniJSON;
using SimpleJSON;
using UnityEngine;

public class Invite
{
	public string friendID;
	public string name;
	public string picURL;
	public int numberOfPlayers;
	public bool friends;

	public Invite(string i, string n, string p, int np, bool f)
	{
		this.friendID = i;
		this.name = n;
		this.picURL = p;
		this.numberOfPlayers = np;
		this.friends = np == 4 ? f : false;
	}
}
