using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Players singleton class.
/// Use it to access players list, select new players, eliminate players etc.
/// </summary>
public static class Players {
    //PRIVATE VARS
    private static Player current_;
    /// <summary>
    /// Seats are registered separately and survive NewGame and Reset. Only ClearPlayerSeats empties
    /// both lists.
    /// </summary>
    private static List<Player> players_ = new List<Player>();
    private static List<sc_PlayerSeat> playerSeats_ = new List<sc_PlayerSeat>();

    //PUBLIC VARS
    public static List<Player> players { get { return players_; } } //List of active players
    public static Player current { get { return current_; } }       //Player reference to who is in turn
    public static int startingPlayers;                               // How many players are alive at the start of the match


    /// <summary>
    /// Clears all players list, current_ reference and starts a new game
    /// </summary>
    /// <param name="numOfPlayers"></param>
    public static void NewGame(int numOfPlayers) {
        // Only the player list and current_ are dropped. Seats keep whatever currentPlayer they
        // hold.
        players_ = new List<Player>(numOfPlayers);
        current_ = null;
    }

    /// <summary>
    /// An empty list does nothing. The dealer is always set as for an offline game.
    /// </summary>
    public static void SelectRandomDealer() {
        if (players_ != null && players_.Count > 0) {
            System.Random rand = new System.Random();
            Players.SetDealer(players_[rand.Next(0, players_.Count)], false);
        }
    }

    /// <summary>
    /// Sets a Player as a dealer.
    /// </summary>
    /// <param name="player">Selected player reference</param>
    /// <param name="onlineGame">True if the match is online</param>
    public static void SetDealer(Player player, bool onlineGame) {
        //Removes dealer from previous dealer
        foreach (Player p in players_)
            p.isDealer = false;

        //Set the selected player as dealer and set de playOrders
        player.isDealer = true;
        // Play orders are 1-based and the dealer takes the last one. With 4 players the dealer
        // gets 4 and the next occupied seats get 1, 2 and 3.
        player.playOrder = players_.Count;

        sc_PlayerSeat playerSeat2 = GetPlayerSeat(player.name).nextSeat;
        // Empty seats repeat the slot through i--. The loop ends only after Count-1 occupied seats
        // are found, so the seat ring must hold every player.
        for (int i = 0; i < players_.Count - 1; i++) {
            if (playerSeat2.currentPlayer != null) {
                playerSeat2.currentPlayer.playOrder = i + 1;
                // The first player after the dealer becomes current. Online, this happens only
                // when no current player is set yet.
                if (i == 0) { if (!onlineGame || current_ == null) current_ = playerSeat2.currentPlayer; }
            } else i--;
            playerSeat2 = playerSeat2.nextSeat;
        }
    }

    /// <summary>
    /// An unknown name does nothing, and only the first matching name is used.
    /// </summary>
    public static void SetDealer(string playerName, bool onlineGame) {
        bool found = false;
        for (int i = 0; !found && i < players_.Count; i++) {
            if (players_[i].name == playerName) {
                found = true;
                SetDealer(players_[i], onlineGame);
            }
        }
    }

    /// <summary>
    /// Gets the dealer as a Player reference
    /// </summary>
    /// <returns>Dealer</returns>
    public static Player GetDealer() {
        for (int i = 0; i < players_.Count; i++) {
            if (players_[i].isDealer)
                return players_[i];
        }
        return null;
    }

    /// <summary>
    /// Gets the next Player reference based on last play order
    /// </summary>
    /// <returns>Next player to play</returns>
    public static Player GetNextPlayer() {
        // Wraps from the last play order back to 1. current_ must be set.
        int last = current_.playOrder + 1;
        if (last >= players_.Count + 1)
            last = 1;

        return GetPlayerWithPlayOrder(last);
    }

    /// <summary>
    /// Removes a player from the players_ list, the players line up and set players opponents list
    /// </summary>
    /// <param name="player">Player target</param>
    public static void RemovePlayerFromPlay(Player player) {
        //Sets player.inPlay to false
        player.inPlay = false;

        //Gets target PlayerSeat and disables associated GameObject
        GetPlayerSeat(player.name).gameObject.SetActive(false);
        // Emptying the seat makes the seat walks in SetDealer and SetCurrentPlayer skip it.
        GetPlayerSeat(player.name).currentPlayer = null;

        //Saves player playOrder
        int lastPlayOrder = player.playOrder;

        //Creates an array of players
        Player[] playerPos = new Player[players_.Count];
        //Fill the array so the order remains the same
        foreach (Player p in players_) {
            // Play orders must be exactly 1..Count, otherwise this indexes out of range or
            // overwrites a slot.
            playerPos[p.playOrder - 1] = p;
        }

        //Sets the new play order to players
        for (int i = 0; i < playerPos.Length; i++) {
            // Players at or after the removed order shift down by one. Example: with orders 1-4,
            // removing 2 turns 3 and 4 into 2 and 3.
            if (i + 1 >= lastPlayOrder)
                playerPos[i].playOrder -= 1;
        }

        //Removes from the list the player
        players_.Remove(player);

        //Remove the player from other players opponents list
        foreach (Player p in players_) {
            // After a removal, i-- checks the same index again.
            for (int i = 0; i < p.opponents.Count; i++) {
                Player opponent = p.opponents[i];
                if (opponent == player) {
                    p.opponents.Remove(player);
                    i--;
                }
            }
        }

        //If current_ the player is, sets current_ to the next one based on the removed player's play order (the first one after the last)
        if (current_ == player)
            current_ = GetPlayerWithPlayOrder(lastPlayOrder > players_.Count ? 1 : lastPlayOrder);


    }
    /// <summary>
    /// Change who is turn based on play order
    /// </summary>
    public static void NextPlayer() {
        // If no player holds the next order, current_ is left unchanged.
        int prevPlayOrder = current_.playOrder;
        int currPlayOrder = prevPlayOrder + 1;
        if (currPlayOrder >= (players_.Count + 1))
            currPlayOrder = 1;

        for (int i = 0; i < players_.Count; i++) {
            if (players_[i].playOrder == currPlayOrder)
                current_ = players_[i];
        }
    }

    /// <summary>
    /// Sets the current_ or forced player who is in turn
    /// </summary>
    /// <param name="player">Target player</param>
    public static void SetCurrentPlayer(Player player) {
        current_ = player;
        // The forced player gets order 1 and the others follow in seat order from 2. Dealer flags
        // are not touched.
        player.playOrder = 1;

        sc_PlayerSeat tmpSeat = GetPlayerSeat(player.name).nextSeat;

        for (int i = 0; i < players_.Count - 1; i++) {
            if (tmpSeat.currentPlayer != null) {
                tmpSeat.currentPlayer.playOrder = i + 2;
            } else i--;
            tmpSeat = tmpSeat.nextSeat;
        }
    }

    /// <summary>
    /// Player joins the match and adds to the match, set the opponents and the PlayerSeat linked
    /// </summary>
    /// <param name="player">Player reference target</param>
    public static void Join(Player player, sc_GameReferee gameReferee) {
        sc_PlayerSeat targetSeat = null;

        // Clear the opponents list for a freash start
        player.opponents.Clear();

        NetDebug.Log("JOIN: " + player.name + " " + player.playerType);
        // Only LocalHuman takes the CurrentPlayer seat; all other types take Opponent seats, and
        // only LocalCPU gets an AIBrain.
        switch(player.playerType) {
            case Player.PlayerType.LocalHuman:
                //Finds a free seat
                targetSeat = GetFreeSeatOfType(sc_PlayerSeat.SeatType.CurrentPlayer);
                break;
            case Player.PlayerType.LocalCPU:
            case Player.PlayerType.RemoteHuman:
            case Player.PlayerType.RemoteCPU:
            case Player.PlayerType.LocalDebug:
                //Finds a free seat
                targetSeat = GetFreeSeatOfType(sc_PlayerSeat.SeatType.Opponent);

                //Create an AI if player is cpu
                if (player.playerType == Player.PlayerType.LocalCPU) {
                    AIProfile profile = AIProfile.template_high();
                    player.AIBrain = new AIBrain(player, profile, gameReferee);
                }
            break;
        }
             
        // Without a free seat the player is not added, even though its opponents list was already
        // cleared.
        if (targetSeat != null) {
            NetDebug.Log("JOIN: targetSeat found!");
            targetSeat.currentPlayer = player;

            //Add already joined players in new player opponents list and add new player to the opened ones
            foreach (Player p in players_) {
                // Opponent lists are kept symmetric between the new player and everyone already
                // joined.
                player.opponents.Add(p);
                p.opponents.Add(player);
            }
                    
            //Finally add player to the match
            players_.Add(player);
        }
        else {
            NetDebug.Log("JOIN: targetSeat NOT found!");
        }
    }

    /// <summary>
    /// Gets the Player with the play order in param
    /// </summary>
    /// <param name="playOrder">The play order</param>
    /// <returns>Player reference</returns>
    public static Player GetPlayerWithPlayOrder(int playOrder) {
        foreach (Player p in players_) {
            if (p.playOrder == playOrder)
                return p;
        }
        return null;
    }

    /// <summary>
    /// Gets the Player with the name in param
    /// </summary>
    /// <param name="playerName">The name of the player</param>
    /// <returns>Player reference</returns>
    public static Player GetPlayerWithName(string playerName) {
        foreach (Player p in players_) {
            if (p.name == playerName) {
                return p;
            }
        }
        return null;
    }

    public static Player GetPlayerWithOnlineID(string onlineID) {
        foreach (Player p in players_) {
            // Also matches when the argument is wrapped in double quotes.
            if (p.onlineID == onlineID || p.onlineID == onlineID.Trim(new char[] { '\"' })) {
                return p;
            }
        }
        return null;
    }

    public static Player GetMasterPlayer() {
        foreach (Player p in players_) {
            if (p.isMaster) return p;
        }
        return null;
    }

    public static void ResetCurrentPlayer() {
        current_ = null;
    }

    /// <summary>
    /// Gets a free PlayerSeat of the given SeatType
    /// </summary>
    /// <param name="seatType">Target seat type</param>
    /// <returns>PlayerSeat reference</returns>
    public static sc_PlayerSeat GetFreeSeatOfType(sc_PlayerSeat.SeatType seatType) {
        //For every seat in the list
        for (int i = 0; i < playerSeats_.Count; i++) {
            //Returns if the player seat is the same type that was invoked and if the player associated is null
            if (playerSeats_[i].seatType == seatType && playerSeats_[i].currentPlayer == null) {
                // The first match in registration order wins.
                return playerSeats_[i];
            }
        }
        return null;
    }

    public static sc_PlayerSeat GetOccupiedSeatOfType(sc_PlayerSeat.SeatType seatType) {
        //For every seat in the list
        for (int i = 0; i < playerSeats_.Count; i++) {
            //Returns if the player seat is the same type that was invoked and if the player associated is not null
            if (playerSeats_[i].seatType == seatType && playerSeats_[i].currentPlayer != null) {
                return playerSeats_[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Gets the current player seat.
    /// </summary>
    /// <returns>The current player seat.</returns>
    public static sc_PlayerSeat GetCurrentPlayerSeat() {
        // current_ must be set. Returns null if its seat is not found.
        return GetPlayerSeat(current_.name);
    }

    public static void ClearPlayerSeats() {
        // current_ and the dealer flags are left as they are.
        playerSeats_.Clear();
        players_.Clear();
    }

    /// <summary>
    /// Registers the player seats.
    /// </summary>
    /// <param name="playerSeat">Player seat.</param>
    public static void RegisterPlayerSeat(sc_PlayerSeat playerSeat) {
        playerSeats_.Add(playerSeat);
    }

    /// <summary>
    /// Unregisters the player seat.
    /// </summary>
    /// <param name="playerSeat">Player seat.</param>
    public static void UnregisterPlayerSeat(sc_PlayerSeat playerSeat) {
        //Links the previous seat to the seat after the removed one
        for (int i = 0; i < playerSeats_.Count; i++) {
            // Points predecessors past the removed seat so the nextSeat ring stays closed.
            if (playerSeats_[i].nextSeat == playerSeat) {
                playerSeats_[i].nextSeat = playerSeat.nextSeat;
            }
        }
        playerSeats_.Remove(playerSeat);
    }

    /// <summary>
    /// Gets the player seat by player name.
    /// </summary>
    /// <returns>The player seat.</returns>
    /// <param name="playerName">Player name.</param>
    public static sc_PlayerSeat GetPlayerSeat(string playerName) {
        foreach (sc_PlayerSeat ps in playerSeats_) {
            // Lookups go by name, so seated players need unique names.
            if (ps.currentPlayer != null && ps.currentPlayer.name == playerName) {
                return ps;
            }
        }
        return null;
    }

    /// <summary>
    /// Gets the player pool.
    /// </summary>
    /// <returns>The player pool.</returns>
    /// <param name="playerName">Player name.</param>
    public static sc_CardPool GetPlayerPool(string playerName) {
        foreach (sc_PlayerSeat ps in playerSeats_) {
            if (ps.currentPlayer != null && ps.currentPlayer.name == playerName) {
                return ps.cardPool;
            }
        }
        return null;
    }

    /// <summary>
    /// Reset this instance.
    /// </summary>
    public static void Reset() {
        // Seats and current_ are kept.
        players_ = new List<Player>();
    }

}
