/*
 * Queues game messages and applies each one to the static Players state, the deck and the scene,
 * using the referee passed in at construction. Messages arrive through ReceiveMessage, usually
 * from SetteEMezzoServer, and are either handled at once or appended to messageQueue_. update then
 * handles the head of the queue, one message per call. After a queued non-ack message is handled,
 * update sends a Message_Ack back through the server, so RegisterWithServer must have been called
 * first. Incoming acks tick off entries in ackWaitHandlers_.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class MessageManager{
	/// <summary>
	/// Pending messages in arrival order; index 0 is always the next one update handles.
	/// </summary>
	private List<cMessage> messageQueue_;
	public List<cMessage> messageQueue{get{return messageQueue_;}}
	
	/// <summary>
	/// Each handler pairs waitingGuids with an acknowledged array at matching positions, and it is
	/// dropped once every position is true.
	/// </summary>
	private List<AckWaitHandler> ackWaitHandlers_;
	public List<AckWaitHandler> ackWaitHandlers{get{return ackWaitHandlers_;}}
	
	private SetteEMezzoServer server;
	private sc_GameReferee gameReferee;
	
	public MessageManager(sc_GameReferee gameReferee){
		messageQueue_ = new List<cMessage>();
		ackWaitHandlers_ = new List<AckWaitHandler>();
		this.gameReferee = gameReferee;
	}
	
	/// <summary>
	/// Handles at most one message per call, so five queued messages need five calls. The ack is
	/// appended at the tail of the queue, so index 0 still points at the processed message when it
	/// is removed.
	/// </summary>
	public void update (float elapsedSeconds) {
		if(messageQueue_.Count > 0){
			bool processedMessage = ProcessMessage(messageQueue_[0]);

			// Acks are never acknowledged. The server dispatches each ack to every client, this
			// one included, so acking an ack would loop forever. Messages that ProcessMessage does
			// not handle get no ack either.
			if(processedMessage==true && !(messageQueue_[0] is Message_Ack)){
				server.ReceiveMessage(new Message_Ack(messageQueue_[0]));
			}
			
			messageQueue_.RemoveAt(0);								
		}
	}
	
	/// <summary>
	/// With processImmediately the message skips the queue and is handled now, so it is never
	/// acknowledged.
	/// </summary>
	public void ReceiveMessage(cMessage message, bool processImmediately){
		if(!processImmediately){
            messageQueue_.Add(message);
		}else{
            ProcessMessage(message);
        }
	}
	
	/// <summary>
	/// Dispatches on the exact runtime type name, so a subclass of a listed message falls through
	/// to default. Every listed type returns true even when its handler changes nothing.
	/// </summary>
	bool ProcessMessage(cMessage message){
		switch (message.GetType().Name) {
		case "Message_PlayerJoin":
			Message_PlayerJoin m_PlayerJoin = (Message_PlayerJoin)message;
			Players.Join(m_PlayerJoin.player, gameReferee);
			return true;

		case "Message_DistributeCardToPlayer":
			Message_DistributeCardToPlayer m_Distribute = (Message_DistributeCardToPlayer)message;
			// If the recipient has no pool, no card is added, yet the message still counts as
			// handled and is acked.
			sc_CardPool toPool = Players.GetPlayerPool(m_Distribute.toPlayer.name);
			if (toPool != null) {
				foreach (sc_Card card in m_Distribute.cards) {
					toPool.AddCard(card, true, m_Distribute.flipCards, m_Distribute.delayBetweenCards, 1);
					
					// AI remember new played card
					if (m_Distribute.toPlayer.playerType == Player.PlayerType.LocalCPU) {
						m_Distribute.toPlayer.AIBrain.RemeberPlayedCard(card, false);
					}
					
					if (gameReferee.deck.audioSource != null && Options.audio_soundFX) {
						gameReferee.deck.audioSource.Play();
					}
					
					if (toPool == Players.GetOccupiedSeatOfType(sc_PlayerSeat.SeatType.CurrentPlayer)) {
						if ((card.currentStatus == sc_Card.CardStatus.Covered && !m_Distribute.flipCards)
						    || (card.currentStatus == sc_Card.CardStatus.Visible && m_Distribute.flipCards))
						{
							Debug.LogError("FLIP!!!!!!?????");
						}
					}
				}
			}
			return true;

		case "Message_ChangeDealer":
			Message_ChangeDealer m_ChangeDealer = (Message_ChangeDealer)message;
			// A null player means a random dealer. The second SetDealer argument is true only in
			// online games.
			if (m_ChangeDealer.player == null) {
				Players.SelectRandomDealer();
			} 
			else {
				Players.SetDealer(m_ChangeDealer.player, gameReferee.gameType==sc_GameReferee.GameType.Online);
			}
			// Moves the deck anchor to the chip spawn point on the dealer's seat. Any exception
			// from these lookups is swallowed, and the anchor stays where it was.
			try{
				if(Players.GetPlayerSeat(Players.GetDealer().name).GetComponentInChildren<sc_ChipsManager>()!=null)
				gameReferee.deck.anchorPos = Players.GetPlayerSeat(Players.GetDealer().name).GetComponentInChildren<sc_ChipsManager>().spawnPoint.transform;	
			}catch{}
			return true;
			
		case "Message_Ack":
			Message_Ack m_Ack = (Message_Ack)message;
			for(int i=0; i<ackWaitHandlers_.Count; i++){
				// Every handler is scanned, so one ack GUID can tick entries in several handlers.
				for(int j=0; j<ackWaitHandlers_[i].waitingGuids.Count; j++){
					if(m_Ack.messageGuid==ackWaitHandlers_[i].waitingGuids[j]){
						ackWaitHandlers_[i].acknowledged[j]=true;
					}
				}
				bool areAllAcknowledged = true;
				for(int k=0; areAllAcknowledged==true && k<ackWaitHandlers_[i].acknowledged.Length; k++){
					if(ackWaitHandlers_[i].acknowledged[k]==false){
						areAllAcknowledged=false;
					}
				}
				if(areAllAcknowledged==true){
					// After RemoveAt the next handler shifts into index i. The i-- makes the loop
					// revisit that index instead of skipping it.
					ackWaitHandlers_.RemoveAt(i);
					i--;
				}
			}
			return true;
			
			
		case "Message_MoveCard":
			Message_MoveCard m_MoveCard = (Message_MoveCard)message;
			m_MoveCard.toPool.AddCard(m_MoveCard.card, true, m_MoveCard.flipCard, m_MoveCard.delay, 1.0f);
			return true;	
			
		case "Message_NextPlayer":
			Message_NextPlayer m_NextPlayer = (Message_NextPlayer)message;
			if (m_NextPlayer.specificPlayer == null) {
				Players.NextPlayer();
				Debug.Log("Switching to next player");
				
				// When the turn reaches the dealer and their only card is covered or turning
				// covered, that card is flipped. The dealer is the current seat at this point.
				if (Players.current.isDealer) {
					sc_CardPool pool = Players.GetPlayerPool(Players.current.name);
					if (pool.cards.Count == 1) {
						if (pool.cards[0].currentStatus == sc_Card.CardStatus.Covered || pool.cards[0].currentStatus == sc_Card.CardStatus.FlippingToCovered) {
							Players.GetCurrentPlayerSeat().cardPool.GetLastCard().Flip();
						}
					}
				}
			} 
			else {
				Players.SetCurrentPlayer(m_NextPlayer.specificPlayer);
				Debug.Log("Switching to specific player: " + m_NextPlayer.specificPlayer.name);
				
				if (m_NextPlayer.specificPlayer != null && m_NextPlayer.specificPlayer.isDealer) {
					sc_CardPool pool = Players.GetPlayerPool(m_NextPlayer.specificPlayer.name);
					if (pool.cards.Count == 1) {
						if (pool.cards[0].currentStatus == sc_Card.CardStatus.Covered || pool.cards[0].currentStatus == sc_Card.CardStatus.FlippingToCovered) {
							Players.GetCurrentPlayerSeat().cardPool.GetLastCard().Flip();
						}
					}
				}
			}
			
			// Both online send flags are cleared on every turn change, whichever branch ran.
			gameReferee.onlineChecks_moveSent = false;
			gameReferee.onlineChecks_betSent = false;
			return true;	
			
		case "Message_NewHand":
			// Bets are cleared only outside online games. In an online game the message is acked
			// but changes nothing.
			if (gameReferee.gameType != sc_GameReferee.GameType.Online) {
				sc_ChipsManager[] chipsManagers = UnityEngine.Object.FindObjectsOfType<sc_ChipsManager>();
				foreach (sc_ChipsManager chipManager in chipsManagers) {
					chipManager.ClearBets();
				}
			}
			return true;	

		case "Message_ChangeCurrentPlayer":
			Message_ChangeCurrentPlayer m_ChangeCurrentPlayer = (Message_ChangeCurrentPlayer)message;
			Players.SetCurrentPlayer(m_ChangeCurrentPlayer.player);
			return true;	

		case "Message_PlayerBet":
			Message_PlayerBet m_Bet = (Message_PlayerBet)message;
			// The bet replaces currentBet rather than adding to it.
			Players.GetPlayerWithName(m_Bet.playerName).currentBet = m_Bet.betAmount;
            // Chips are animated only online, and only for a seated, non-dealer player who is
            // neither LocalDebug nor LocalCPU.
            if (gameReferee.gameType == sc_GameReferee.GameType.Online && Players.GetPlayerSeat(m_Bet.playerName) != null && Players.GetPlayerSeat(m_Bet.playerName).seatType != sc_PlayerSeat.SeatType.NotPlaying && !Players.GetPlayerWithName(m_Bet.playerName).isDealer && Players.GetPlayerWithName(m_Bet.playerName).playerType != Player.PlayerType.LocalDebug && Players.GetPlayerWithName(m_Bet.playerName).playerType != Player.PlayerType.LocalCPU)
            {
                if (m_Bet != null && Players.GetPlayerSeat(m_Bet.playerName) != null)
                {
                    sc_ChipsManager chipManager = Players.GetPlayerSeat(m_Bet.playerName).GetComponentInChildren<sc_ChipsManager>();
                    // The amount is split into chip values, and chip i gets a delay of i, so three
                    // chips get 0, 1 and 2.
                    List<Rules.BetValues> betToken = chipManager.GetFichesToAmount(m_Bet.betAmount);
                    for (int i = 0; i < betToken.Count; i++)
                    {
                        chipManager.Bet(betToken[i], Players.GetPlayerWithName(m_Bet.playerName), (float)i * 1.0f, 1.0f);
                    }
                }
            }
			return true;	
			
		case "Message_PlayerMove":
			Message_PlayerMove m_Move = (Message_PlayerMove)message;
			Players.GetPlayerWithName(m_Move.playerName).SetMove(m_Move.move);
			if (m_Move.move == Player.Moves.Hit && gameReferee.deck.audioSource != null && Options.audio_soundFX) {
				gameReferee.deck.audioSource.Play();
			}
			return true;	
			
		case "Message_PlayerMoneyChange":
			Message_PlayerMoneyChange m_MoneyChange = (Message_PlayerMoneyChange)message;
			// moneyAmount is a signed delta: money 500 with -100 becomes 400. With toBetPool set,
			// the delta goes to currentBet instead.
			if (!m_MoneyChange.toBetPool) {
				Players.GetPlayerWithName(m_MoneyChange.playerName).money += m_MoneyChange.moneyAmount;
			} else {
				Players.GetPlayerWithName(m_MoneyChange.playerName).currentBet += m_MoneyChange.moneyAmount;
			}
			return true;
			
		case "Message_DeckConfiguration":
			Message_DeckConfiguration m_DeckConfiguration = (Message_DeckConfiguration)message;
			// The deck is reset before the brains are told, so each AI brain gets the new deck.
			gameReferee.deck.Reset(m_DeckConfiguration.deckConfig);
			
			foreach (Player player in Players.players) {
				if (player.AIBrain != null) {
					player.AIBrain.NewDeck(gameReferee.deck);
				}
			}
			return true;	
			
		default:
			// Unhandled types return false, so update removes them without an ack.
			return false;
		}
	}
	
	/// <summary>
	/// Called from SetteEMezzoServer.RegisterClient, and update needs it before it can ack
	/// anything.
	/// </summary>
	public void RegisterWithServer(SetteEMezzoServer server){
		this.server = server;
	}
	
}
