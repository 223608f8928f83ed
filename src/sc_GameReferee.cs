/*
 * Runs a card game with a dealer, bets, and hit/stand turns as a frame-driven state machine.
 * Update calls one logic step per frame: GameLogic_Local for Local and BlueTooth games,
 * GameLogic_Online for online games. Each step switches on currentPhase_ and, inside Playing, on
 * handPhase_. Most steps hand messages to the server and then call WaitAck. WaitAck parks the
 * machine in WaitingAcknowledgement until the handler has left the message manager's list, then
 * enters the stored next phase; Wait does the same through a TimedPause countdown. The online path
 * reads values that the warp connector's cache holds, acts on them once, and then nulls or empties
 * them so they are not applied twice.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

/// <summary>
/// MonoBehaviour that holds all table state for one game. Awake publishes it through
/// GameRefereeHelper.instance and OnDestroy clears that static, so other code reaches the live
/// referee through it.
/// </summary>
public class sc_GameReferee : MonoBehaviour {
	
	//This script acts as a game phase director, kinda. It goes through all the game phases in this loop
	/* 
	 *	(1) INITIAL SETUP
	 * Before the game starts, all the game variables are initializated
	 * 
	 *	(2) ROOM SETUP
	 * The room selection screen appears
	 * 
	 *	(3) PLAYER SETUP
	 * All the players, either human or AI, are placed at the corect seat.
	 * 
	 *	(4) DECK SETUP
	 *	The deck is reset, then it is shuffled
	 *
	 *	(5) PLAYING
	 *	This is the real core of the game loop. Here all the hands happen
	 *	This phase, is divided once more, in many active sub-loops.
	 *  
	 *	- (5.1) DEALER ASSIGNMENT
	 *	The dealer for the hand is assigned.
	 *  
	 *	- (5.2) CARD DISTRIBUTION
	 *  Is self explicativie, each player receives a card.
	 *  
	 *	- (5.3) BET POOL SETUP
	 *	If the dealer doesn't have a bet yet, a bet is placed automatically from him (low bet x1.5 * playerCount)
	 *  
	 *	- (5.4) MOVE SETUP
	 *	Now it is the turn of the current player to bet and then to decide between hit and stand.
	 *	If hit, the player receives a card. After that the system checks for busting the player.
	 *	If he stand, or was busted, it's time for a switch to next player.
	 *	If it is the dealer's turn and all the other players have busted, a switch to next player is performed without card draw.
	 */
	
	#region #### TYPES DEFINITIONS ####
	public enum GamePhases {
		/// <summary>
		/// Only Playing consults handPhase_. WaitingAcknowledgement and TimedPause are holding
		/// phases that later switch to a stored phase. OnlineHandChange is entered only from the
		/// online Playing step through Wait.
		/// </summary>
		InitialSetup, RoomSetup, PlayerSetup, DeckSetup, Playing, WaitingAcknowledgement, TimedPause, OnlineHandChange
	};
	public enum HandPhases {
		/// <summary>
		/// Sub-phases of Playing, advanced by GameLogic_Local. Idle and WaitOnlineHandResults do
		/// nothing when reached, so the hand stays there until ForceHandPhase is called. No
		/// assignment in this class sets HandCleanUp_online; it is reached only through
		/// ForceHandPhase.
		/// </summary>
		DealerAssignment, CardDistribution, BetPoolSetup, MoveSetup, WaitingBet, WaitingOthersMove, HitStand, ExecutingMove, SwitchToNextPlayer, CalculateHandResult, HandCleanUp, HandCleanUp_online, Idle, WaitOnlineHandResults
	};
	public enum GameType {
		/// <summary>
		/// Local and BlueTooth both run GameLogic_Local; Online runs GameLogic_Online plus the
		/// extra connection, countdown and bot handling in Update.
		/// </summary>
		Local, Online, BlueTooth
	}
	#endregion
	/// <summary>
	/// Per-seat stagger, in seconds, passed to each card distribution message. The card at index i
	/// is delayed by i times this value, so with four seats the delays are 0, 0.2, 0.4 and 0.6 s.
	/// </summary>
	private const float CARD_DISTRIBUTION_DELAY = 0.2f;
	
	/// <summary>
	/// WaitAck resets ackWaitRetryCount to 0, and WaitingAcknowledgement checks the count before
	/// incrementing it. When the game type is Online, the wait is therefore abandoned on the
	/// twelfth frame spent there, when the count reads 11.
	/// </summary>
	private const int ONLINE_ACK_WAIT_RETRY_COUNT = 10;
	
	/// <summary>
	/// Interval, in seconds, of the online Playing step: each time timer_onlineCardHold exceeds it,
	/// the timer restarts and onlineHold_cardMove is set back to false.
	/// </summary>
	private const float ONLINE_CARD_HIT_DELAY = 0.3f;
	
	public sc_LocalPlayServer server_;
	/// <summary>
	/// Every local-side game message is passed to this server with ReceiveMessage; online moves and
	/// bets go through server_.warpConnector instead.
	/// </summary>
	private SetteEMezzoServer server {
		get { return server_.server; }
	}
	
	public sc_Deck deck;
	public sc_CardPool dumpPool;
	public StatisticsManager statsManager;
	/// <summary>
	/// Not serialized; Update looks it up by scene object name on each frame until it is found.
	/// </summary>
	private AchievementsManager achievementsManager;
	
    /// <summary>
    /// The win popups (portrait and landscape) are shown by CheckIfPlayersMustLeave when only one
    /// player remains; the lose popups are shown by _showGameOverPopup.
    /// </summary>
    public sc_GUI_OutcomePopup_win outcomePopup_win;
	public sc_GUI_OutcomePopup_win outcomePopup_win_landscape;
	public sc_ConditionalShow outcomePopupWin_ConditionalShow;

    public sc_GUI_OutcomePopup_Lose outcomePopup_lose;
	public sc_GUI_OutcomePopup_Lose outcomePopup_lose_landscape;
	public sc_ConditionalShow outcomePopupLose_ConditionalShow;
    /// <summary>
    /// Online countdown for the local seat's turn; shown by Update only while 11 seconds or fewer
    /// remain of ONLINE_MOVE_MAX_WAITTIME.
    /// </summary>
    public GameObject turnTimer;

	/// <summary>
	/// Created in Awake and registered with the server as a client. Its ackWaitHandlers list is
	/// what WaitingAcknowledgement polls, and Update advances it with update(Time.deltaTime) after
	/// each logic step.
	/// </summary>
	private MessageManager messageManager_;
	
	/// <summary>
	/// Changed only through ChangePhase, except in ForceHandPhase, which writes it directly.
	/// </summary>
	private GamePhases currentPhase_;
	public GamePhases currentPhase {
		get { return currentPhase_; }
	}
	
	private GamePhases lastPhase;
	
	/// <summary>
	/// Written directly by the logic steps and by ForceHandPhase. Its value matters only while
	/// currentPhase_ is Playing.
	/// </summary>
	private HandPhases handPhase_;
	public HandPhases handPhase {
		get { return handPhase_; }
	}
	
	/// <summary>
	/// Phase that TimedPause switches to when timer_wait runs out; set together with timer_wait by
	/// Wait.
	/// </summary>
	private GamePhases resumedPhaseAfterPaused;
	
	private sc_Card playedCard;
	
	public GameType gameType;
	
	/// <summary>
	/// Countdown, in seconds, of the current TimedPause. It is checked for &lt;= 0 before the frame
	/// delta is subtracted, so the phase switch happens on the first frame after the timer has run
	/// out.
	/// </summary>
	private float timer_wait;
	/// <summary>
	/// Accumulates frame time in online Playing and restarts each time it passes
	/// ONLINE_CARD_HIT_DELAY.
	/// </summary>
	private float timer_onlineCardHold;
	/// <summary>
	/// Seconds the local seat has spent on its current online bet or move; only counts up while
	/// connected. It is reset to 0 when a bet or move is sent, or when the timeout forces one.
	/// </summary>
	private float timer_onlineMove;
	
	/// <summary>
	/// Player to make current before the next deck setup. CalculateHandResult sets it when a
	/// non-dealer has HasSetteEMezzoReale and the dealer does not; among several such players, the
	/// lowest playOrder is kept. CheckIfPlayersMustLeave and HandCleanUp null it if that player
	/// leaves.
	/// </summary>
	private Player dealerChange;
	/// <summary>
	/// Set when the deck ran empty and the dump pool was recycled during the hand. HandCleanUp then
	/// routes through DeckSetup and clears it.
	/// </summary>
	private bool deckFinishedThisHand;
	
	/// <summary>
	/// When true, each phase switch out of WaitingAcknowledgement is logged as an error so it
	/// stands out in the console.
	/// </summary>
	public bool debug_Mode;

	/// <summary>
	/// Static, so it is shared and reachable without a referee reference; this class only ever sets
	/// it to false.
	/// </summary>
	static public bool onlineHold_cardMove = false;
    /// <summary>
    /// True while a HideTimer coroutine is pending. Update then does not start another one, and
    /// shows 0 if the countdown window is entered again during the delay.
    /// </summary>
    private bool coroutine_hideTimer = false;
	
	// ONLINE CHECK BOOLEANS
    public bool onlineChecks_betSent;
    /// <summary>
    /// Online per-hand flags. betSent becomes true once the local seat's bet has been sent, so it
    /// is not resent every frame. moveSent becomes true once a Stand has been sent. Both are
    /// cleared in OnlineHandChange and when TimedPause resumes Playing.
    /// </summary>
    public bool onlineChecks_moveSent;
	// END ONLINE CHECK BOOLEANS
	
	private Dictionary<AckWaitHandler, GamePhases> ackWaitingList = new Dictionary<AckWaitHandler, GamePhases>();
	/// <summary>
	/// ackWaitingList maps each pending ack handler to the phase to enter when it completes;
	/// WaitingAcknowledgement clears the whole map once one entry resolves. waitList is emptied at
	/// the start of every Update, so it only gathers the GUIDs of messages sent by the current
	/// frame's step before they are wrapped in one AckWaitHandler.
	/// </summary>
	private List<Guid> waitList = new List<Guid>();
	
	/// <summary>
	/// Count of completed hands, incremented by HandCleanUp, HandCleanUp_online and
	/// OnlineHandChange. Online Playing only auto-posts a dealer bet once this is above 0, because
	/// InitialSetup sends the first one.
	/// </summary>
	private int numberOfGames_;
    public int numberOfGames {
        get { return numberOfGames_; }
    }
	
	private int ackWaitRetryCount;
	
    /// <summary>
    /// Seconds an online local-seat player has to bet or move. At 30 the bet is forced to
    /// minimum-value chips, or the move is forced to Stand; the on-screen countdown starts when 11
    /// or fewer remain.
    /// </summary>
    const float ONLINE_MOVE_MAX_WAITTIME = 30;

	/// <summary>
	/// Assigned from outside; online InitialSetup shows it with a waiting message while its object
	/// is inactive.
	/// </summary>
	[HideInInspector] public sc_Spinner spinner;
	
	/// <summary>
	/// The message manager must exist before the first Update registers it with the server; the
	/// static instance lets other code reach this referee.
	/// </summary>
	private void Awake() {
		messageManager_ = new MessageManager(this);
		GameRefereeHelper.instance = this;
	}
	
	/// <summary>
	/// Prevents the static from pointing at a destroyed referee after the scene unloads.
	/// </summary>
	private void OnDestroy() {
		GameRefereeHelper.instance = null;
	}
	
	// Use this for initialization
	private void Start () {
		// The countdown stays hidden until Update shows it during an online turn.
		turnTimer.SetActive(false); 
	}
	
    // Update is called once per frame
    private void Update()
    {
		// Each step collects its message GUIDs fresh; the achievements lookup below repeats every
		// frame until it succeeds.
		waitList.Clear();
		
		// Get the references from the scene, because iPhone doesn't allow saving scene objects to the prefs
		if (achievementsManager == null)
			achievementsManager = GameObject.Find("Achievements Manager").GetComponent<AchievementsManager>();
		
		// Local and Bluetooth tables share one logic path; online runs the connection, countdown
		// and bot upkeep first, then its own logic.
		if (gameType == GameType.Local || gameType == GameType.BlueTooth)
			GameLogic_Local();
		else {
			// Only while waiting in InitialSetup, and only if the spinner is hidden, so Show is
			// not called every frame.
			if (currentPhase == GamePhases.InitialSetup && !spinner.gameObject.activeSelf)
				spinner.Show("In attesa dei giocatori...");

            // Shows a spinner while the warp client reports DISCONNECTED and hides it once any
            // other state is seen. ShowingSpinner keeps each call from repeating every frame.
            if (AppWarpManager.WC != null && AppWarpManager.WC.GetConnectionState() == com.shephertz.app42.unity.wrapper.ConnectionState.DISCONNECTED)
            {
                if (!UIManager.ShowingSpinner)
                {
                    UIManager.ShowSpinner();
                }
            }
            else if (UIManager.ShowingSpinner)
            {
                UIManager.HideSpinner();
            }

            //if timer is active in local 
            if (ONLINE_MOVE_MAX_WAITTIME - timer_onlineMove > 0 && ONLINE_MOVE_MAX_WAITTIME - timer_onlineMove <= 11
                 && Players.current != null && Players.GetOccupiedSeatOfType((sc_PlayerSeat.SeatType.CurrentPlayer)) != null
         && Players.current == Players.GetOccupiedSeatOfType((sc_PlayerSeat.SeatType.CurrentPlayer)).currentPlayer)
            {
                // Reached when 0 < remaining <= 11 seconds, where remaining is 30 -
                // timer_onlineMove, and the current player is the one sitting in the CurrentPlayer
                // seat. The label shows the remaining time truncated by the int cast:
                // timer_onlineMove 22.4 gives 7.6, shown as "7". While a hide is pending it shows
                // 0 instead.
                turnTimer.gameObject.SetActive(true);
                if (!coroutine_hideTimer)
                    turnTimer.transform.GetChild(0).GetComponent<UILabel>().text = ((int)(ONLINE_MOVE_MAX_WAITTIME - timer_onlineMove)).ToString();
                else
                    turnTimer.transform.GetChild(0).GetComponent<UILabel>().text = 0.ToString();
            }
            else if(!coroutine_hideTimer)
            {
                // Outside the countdown window, the timer is hidden after 0.4 s; the flag keeps
                // only one hide coroutine running at a time.
                StartCoroutine(HideTimer(0.4f));
            }
            

			// Players the cache marks for bot conversion are converted once InitialSetup is over,
			// so they already exist. The loop runs backwards so RemoveAt does not shift entries
			// that have not been visited yet.
			if (server_.warpConnector.cache.botIDs != null && currentPhase != GamePhases.InitialSetup ) {
				Debug.Log ("Unity - Found players to convert to bot");
				for (int i = server_.warpConnector.cache.botIDs.Count - 1; i >= 0; --i) {
					Debug.Log(string.Format("Unity - Converting player with id {0} to bot...",server_.warpConnector.cache.botIDs[i]));
					ConvertToBot( server_.warpConnector.cache.botIDs[i] );
					server_.warpConnector.cache.botIDs.RemoveAt(i);
				}
				// Nulling the emptied list makes the check above fail on later frames until the
				// cache fills it again.
				if (server_.warpConnector.cache.botIDs.Count == 0) {
					server_.warpConnector.cache.botIDs = null;
				}
			}
			
			GameLogic_Online();
		}
		
		// The message manager runs after the logic step, so messages and ack handlers added this
		// frame are processed in the same frame.
		messageManager_.update(Time.deltaTime);
	}
	
	/// <summary>
	/// One frame's step of the local and Bluetooth game. Each case does its work once and then
	/// either changes phase, usually through WaitAck or Wait, or stays put so it is retried next
	/// frame.
	/// </summary>
	private void GameLogic_Local() {
		switch (currentPhase_) {
			// Registers the message manager, then charges the entry fee to the stored credit
			// (10000 when none is saved). Example: credit 10000, entry 2000 → the credit pref and
			// remote stat become 8000, StartingCredit becomes 8000, and BackupCredit keeps 10000,
			// which CheckIfPlayersMustLeave later uses to work out the amount earned. The
			// Bluetooth branch uses its own credit pref and does not write BackupCredit.
			case GamePhases.InitialSetup:
				Debug.Log ("Initial setup: "+Players.players.Count);
				
				server.RegisterClient(messageManager_);

				int playerCreditBackupAmount = 0;
				switch (gameType) {
					case GameType.Local:
					case GameType.Online:
						playerCreditBackupAmount = BetterPrefs.GetInt(AppData.Prefs.Credit_Normal, 10000);
					
						BetterPrefs.SetInt(AppData.Prefs.Credit_Normal, playerCreditBackupAmount - Options.playerEnterMoney);
					
						App42Manager.SendSingleStatToStorage( AppData.Prefs.Credit_Normal, playerCreditBackupAmount - Options.playerEnterMoney);
					
						BetterPrefs.SetInt(AppData.Prefs.StartingCredit, BetterPrefs.GetInt(AppData.Prefs.Credit_Normal, 10000));
					
						BetterPrefs.SetInt(AppData.Prefs.BackupCredit, playerCreditBackupAmount);
					break;
				case GameType.BlueTooth:
					playerCreditBackupAmount = BetterPrefs.GetInt(AppData.Prefs.Credit_Bluetooth, 10000);
					
					BetterPrefs.SetInt(AppData.Prefs.Credit_Bluetooth, playerCreditBackupAmount - Options.playerEnterMoney);
					
					App42Manager.SendSingleStatToStorage( AppData.Prefs.Credit_Bluetooth, playerCreditBackupAmount - Options.playerEnterMoney);
					
    				BetterPrefs.SetInt(AppData.Prefs.StartingCredit, BetterPrefs.GetInt(AppData.Prefs.Credit_Bluetooth, 10000));
					break;
				}
				
				// Without a room setup object the room step is skipped; otherwise RoomSetup waits
				// for it.
				if (GameObject.Find("Room Setup(Clone)") == null)
					ChangePhase(GamePhases.PlayerSetup);
				else
					ChangePhase(GamePhases.RoomSetup);
			break;
			
			case GamePhases.RoomSetup:
				Debug.Log ("Room setup: "+Players.players.Count);
				// Polled every frame; the table setup continues once the room setup component has
				// disabled itself.
				if (!GameObject.Find("Room Setup(Clone)").GetComponent<sc_RoomSetup>().enabled) {
					ChangePhase(GamePhases.PlayerSetup);
				}
			break;
			
			case GamePhases.PlayerSetup:
			// A table of 4 is created when no player list exists yet.
			if(Players.players == null) Players.NewGame(4);
			
				switch (gameType) {
				// Local: the local human joins directly if the table is empty, then three CPU
				// players join through the server. DeckSetup starts only after all three join
				// messages are acknowledged.
				case GameType.Local:
					//Test Bots
					
					if (Players.players.Count == 0) {
						Players.Join(new Player(AppWarpManager.AppWarpName, Player.PlayerType.LocalHuman, string.Empty ), this);
					}
					
					waitList.Add(server.ReceiveMessage(new Message_PlayerJoin( new Player( "Player 2", Player.PlayerType.LocalCPU, string.Empty ) ),false));
				
					waitList.Add(server.ReceiveMessage(new Message_PlayerJoin( new Player( "Player 3", Player.PlayerType.LocalCPU, string.Empty ) ),false));
				
					waitList.Add(server.ReceiveMessage(new Message_PlayerJoin( new Player( "Player 4", Player.PlayerType.LocalCPU, string.Empty ) ),false));
				
					WaitAck(new AckWaitHandler(waitList), GamePhases.DeckSetup);
					break;
				
				case GameType.BlueTooth:
					// Bluetooth: queued joins are forwarded once and the cache is nulled so they
					// are not joined again. Play can start as soon as at least 2 players are
					// listed.
					if (server_.warpConnector.cache.joinedPlayers != null && server_.warpConnector.cache.joinedPlayers.Count > 0) {
						foreach (Player p in server_.warpConnector.cache.joinedPlayers) {
							server.ReceiveMessage( new Message_PlayerJoin( p ), false );
						}
						server_.warpConnector.cache.joinedPlayers = null;
					}
					
					if (Players.players.Count >= 2) {
						Debug.Log ("Can start bluetooth game because at least 2 players joined.");
						ChangePhase( GamePhases.DeckSetup );
					}
					break;
				}
				break;
				
			case GamePhases.DeckSetup:
				// Play is disabled on every card before the deck is rebuilt.
				foreach (sc_Card c in deck.cards) {
					c.EnablePlay(false);
				}
			
				switch (gameType) {
				case GameType.Local:
					// Local: the deck is reset and shuffled, and every player with an AI brain
					// receives the new deck. handPhase_ is set to DealerAssignment so that Playing
					// begins a new hand, and the empty-deck flag is cleared.
					deck.Reset(false);
					string newDeckID = deck.Shuffle();
					foreach (Player p in Players.players) {
						if (p.AIBrain != null)
							p.AIBrain.NewDeck(deck);
					}
		
					ChangePhase(GamePhases.Playing);
		
					handPhase_ = HandPhases.DealerAssignment;
					deckFinishedThisHand = false;
					break;
				
				case GameType.BlueTooth:
					// Bluetooth waits for a deck id in the cache, then enters Playing only after
					// the deck configuration message is acknowledged.
					if (server_.warpConnector.cache.deckID != string.Empty) {
						handPhase_ = HandPhases.DealerAssignment;
					
						WaitAck(new AckWaitHandler(server.ReceiveMessage (new Message_DeckConfiguration( server_.warpConnector.cache.deckID ), false)), GamePhases.Playing);
					}
					break;
				}
			break;
			
			case GamePhases.Playing:
				switch (handPhase_) {
				case HandPhases.DealerAssignment:
					// With no dealer yet, a Local game sends a change-dealer message carrying
					// null. In Bluetooth, the host picks a random dealer and sends it; a non-host
					// waits for the dealer id from the cache. If neither case applies, the phase
					// stays and retries next frame.
					Player dealer = Players.GetDealer();
					
					if (dealer == null) {
						switch (gameType) {
						case GameType.Local:
							handPhase_ = HandPhases.CardDistribution;
							WaitAck(new AckWaitHandler(server.ReceiveMessage( new Message_ChangeDealer( dealer ), false )), GamePhases.Playing);
							break;
						
						case GameType.BlueTooth:
							if (!LocalMultiplayerManager.ImHost && server_.warpConnector.cache.newDealerID != string.Empty) {
								dealer = Players.GetPlayerWithName( server_.warpConnector.cache.newDealerID );
								handPhase_ = HandPhases.CardDistribution;
								WaitAck(new AckWaitHandler(server.ReceiveMessage( new Message_ChangeDealer( dealer ), false )), GamePhases.Playing);
							} else if (LocalMultiplayerManager.ImHost) {
								//Only the host decides the dealer, then sends it to everyone else
								handPhase_ = HandPhases.CardDistribution;
								Players.SelectRandomDealer();
								WaitAck(new AckWaitHandler(server.ReceiveMessage( new Message_ChangeDealer( Players.GetDealer() ), false )),GamePhases.Playing);
							}
							break;
						}
					}
					else {
						// With a dealer already set, the player with play order 1 is sent as the
						// new dealer. A money change of the currentBet of whoever GetDealer
						// returns after the change-dealer message has been handed to the server is
						// then sent. That player's currentBet is then zeroed, so BetPoolSetup
						// posts a fresh dealer bet.
						dealer = Players.GetPlayerWithPlayOrder(1);
						handPhase_ = HandPhases.CardDistribution;
						waitList.Add(server.ReceiveMessage( new Message_ChangeDealer( dealer ), false ));
						waitList.Add(server.ReceiveMessage( new Message_PlayerMoneyChange( Players.GetDealer().name, Players.GetDealer().currentBet , false ), false )); // We split correct bet and used money for game logic reasons. In the case of the dealer, that doesn't bet, he gets all negative because he doesn't negate anything from his own imaginary bet
						WaitAck(new AckWaitHandler(waitList), GamePhases.Playing);
						
						Players.GetDealer().currentBet = 0;
					}
					break;
				
				case HandPhases.CardDistribution:
					switch (gameType) {
					case GameType.Local:
					case GameType.BlueTooth:
						// Seat i in play order receives deck.cardPool.cards[i]. The reveal flag is
						// true for the local CurrentPlayer seat, or for a seat whose pool already
						// holds at least one card. Every player's lastOutcome is reset to Null for
						// the new hand.
						for (int i=0; i<Players.players.Count; i++) {
							Player p = Players.GetPlayerWithPlayOrder(i+1);
							
							List<sc_Card> pCard = new List<sc_Card>{
								deck.cardPool.cards[i]
							};
							
							bool isPlayer = ((int)Players.GetPlayerSeat(p.name).seatType == (int)sc_PlayerSeat.SeatType.CurrentPlayer
								|| !(Players.GetPlayerSeat(p.name).cardPool.cards.Count < 1));
							
							Message_DistributeCardToPlayer distributeMessage = new Message_DistributeCardToPlayer( pCard, p, isPlayer, i * CARD_DISTRIBUTION_DELAY );
							waitList.Add( distributeMessage.GUID );
							server.ReceiveMessage( distributeMessage, false );
							
							Players.players[i].lastOutcome = Player.HandOutcome.Null;
						}
						handPhase_ = HandPhases.BetPoolSetup;
					
						WaitAck(new AckWaitHandler(waitList), GamePhases.Playing);
						break;
					
					case GameType.Online:
						// Online variant driven by the cache. Each entry's key is an online id,
						// and the first two characters of its first string are passed to
						// deck.GetCard. cController starts at -1, so the first card's delay is 0.
						if (server_.warpConnector.cache.cardDistribution != null) {
							int cController = -1;
							foreach (KeyValuePair<string, List<string>> kvp in server_.warpConnector.cache.cardDistribution) {
								Debug.Log("----->CARD: "+kvp.Value[0][0]+" "+kvp.Value[0][1]);
								cController++;
								Player p = Players.GetPlayerWithOnlineID( kvp.Key );
								List<sc_Card> pCard = new List<sc_Card>{
									deck.GetCard( kvp.Value[0][0], kvp.Value[0][1] )
								};
							
							bool isPlayer = ((int)Players.GetPlayerSeat(p.name).seatType == (int)sc_PlayerSeat.SeatType.CurrentPlayer
								|| !(Players.GetPlayerSeat(p.name).cardPool.cards.Count < 1));
							    
							Message_DistributeCardToPlayer distributeMessage = new Message_DistributeCardToPlayer( pCard, p, isPlayer, cController * CARD_DISTRIBUTION_DELAY);
							waitList.Add( distributeMessage.GUID );
							server.ReceiveMessage( distributeMessage, false );
							
							p.lastOutcome = Player.HandOutcome.Null;
							}
							
							handPhase_ = HandPhases.BetPoolSetup;
							WaitAck(new AckWaitHandler(waitList), GamePhases.Playing);
						}
						break;
					}
				break;
				
				case HandPhases.BetPoolSetup:
					// A dealer with no bet posts (int)(low bet * 1.5) * player count, capped at
					// the dealer's money. The cast comes before the multiplication: a low bet of 5
					// with 4 players gives (int)7.5 = 7, then 28. Local and Bluetooth send both
					// the bet and a matching negative money change; online sends only the bet
					// through the warp connector.
					if (Players.GetDealer().currentBet == 0) {
						int betValue = (int)(Rules.GetBetValue(Rules.BetValues.Low) * 1.5f) * Players.players.Count;
						if (betValue > Players.GetDealer().money) {
							betValue = Players.GetDealer().money;
						}
						
						handPhase_ = HandPhases.MoveSetup;

						switch (gameType) {
						case GameType.Local:
						case GameType.BlueTooth:
							waitList.Add(server.ReceiveMessage( new Message_PlayerBet( Players.GetDealer().name, betValue) ,false));
							waitList.Add(server.ReceiveMessage( new Message_PlayerMoneyChange( Players.GetDealer().name, -betValue , false) ,false));
							break;
						
						case GameType.Online:
							waitList.Add( server_.warpConnector.SendMessageToWARP( new Message_PlayerBet( Players.GetDealer().name, betValue ), Players.GetDealer().onlineID, false ) );
							break;
						}
						WaitAck(new AckWaitHandler( waitList ), GamePhases.Playing);
					} else {
						handPhase_ = HandPhases.MoveSetup;
					}
				break;

				case HandPhases.MoveSetup:
                    // Every local player type counts as local here, including CPU players. A
                    // locally driven non-dealer goes to WaitingBet. The dealer goes to HitStand,
                    // unless every other player has busted, in which case the turn is passed on.
                    bool humanToPlay = false;
                    if (Players.current.playerType == Player.PlayerType.LocalHuman || Players.current.playerType == Player.PlayerType.LocalDebug || Players.current.playerType == Player.PlayerType.LocalCPU)
                    {
                        humanToPlay = true;
                    }

                    if (humanToPlay)
                    {
						if (!Players.current.isDealer) {
							handPhase_ = HandPhases.WaitingBet;
						} else {
							bool othersHaveAllBusted = true;
							for (int i=0; othersHaveAllBusted && i<Players.players.Count; i++) {
								if (!Players.players[i].isDealer && !Rules.HasBusted( Players.players[i] ))
									othersHaveAllBusted = false;
							}
							if (!othersHaveAllBusted)
								handPhase_ = HandPhases.HitStand;
							else
								handPhase_ = HandPhases.SwitchToNextPlayer;
						}
						
						//HERE THE CHECK ABOUT DECK EMPTYNESS IS DONE
						if (deck.IsEmpty()) {
							// The dealer skip is decided above first. If the deck is empty now,
							// the dump pool is recycled into it and the hand is flagged so cleanup
							// reshuffles. Clearing the move stops a leftover Hit or Stand from
							// being applied to this turn.
							deck.Recycle( dumpPool, true );
							deckFinishedThisHand = true;
						}
						
						Players.current.SetMove(Player.Moves.Null);
					} else {
						handPhase_ = HandPhases.WaitingOthersMove;
					}
				break;
				
				case HandPhases.WaitingOthersMove:
					// Polled each frame; returns to MoveSetup once the player in the current seat
					// is a LocalHuman.
					if((int)Players.GetCurrentPlayerSeat().currentPlayer.playerType == (int)Player.PlayerType.LocalHuman) {
						handPhase_ = HandPhases.MoveSetup;
					}
				break;
				
				case HandPhases.WaitingBet:
					// Sums the bets of all non-dealers. If they already cover the dealer's bet, a
					// current player with no bet is skipped. Example: dealer bet 60, earlier bets
					// 40 and 20 → 60 >= 60, so the next player with 0 passes. Otherwise the step
					// waits for a positive, confirmed bet.
					int allPlayerBet = 0;
					for(int i=0; i<Players.players.Count; i++) {
						if(!Players.players[i].isDealer) {
							allPlayerBet += Players.players[i].currentBet;
						}
					}
					if(allPlayerBet >= Players.GetDealer().currentBet && Players.current.currentBet == 0 && !Players.current.isDealer) {
						handPhase_ = HandPhases.SwitchToNextPlayer;
						WaitAck(new AckWaitHandler(server.ReceiveMessage( new Message_NextPlayer() ,false)), GamePhases.Playing);
					} else {
						// The bet GUID is recorded before sending so the ack wait includes it.
						// Local and Bluetooth also send the matching negative money change; online
						// sends only the bet through the warp connector.
						if(Players.current.currentBet > 0 && Players.current.confirmedBet) {
							cMessage message = new Message_PlayerBet(Players.current.name, Players.current.currentBet);
							waitList.Add(message.GUID);
							switch (gameType) {
							case GameType.Local:
							case GameType.BlueTooth:
								server.ReceiveMessage( message, false );
								
								message = new Message_PlayerMoneyChange( Players.current.name, -Players.current.currentBet, false );
								waitList.Add(message.GUID);
								server.ReceiveMessage( message, false );
								break;
						
							default:
								bool onlineIsPlayer = Players.current.playerType == Player.PlayerType.LocalHuman;
								server_.warpConnector.SendMessageToWARP( message, Players.current.onlineID, onlineIsPlayer );
								break;
							}
						
							handPhase_ = HandPhases.HitStand;
							WaitAck(new AckWaitHandler(waitList), GamePhases.Playing);
						}
					}
					break;
				
				case HandPhases.HitStand:
					// Waits until the current player has chosen Hit or Stand, then sends the move
					// message and continues from the branch below.
					if(Players.current.lastMove == Player.Moves.Hit || Players.current.lastMove == Player.Moves.Stand) {
						Message_PlayerMove moveMessage = new Message_PlayerMove( Players.current.name, Players.current.lastMove );
						waitList.Add( moveMessage.GUID );
						switch(gameType) {
						case GameType.Local:
						case GameType.BlueTooth:
							server.ReceiveMessage( moveMessage, false );
							break;
						
						default:
							bool onlineIsPlayer = Players.current.playerType == Player.PlayerType.LocalHuman;
							server_.warpConnector.SendMessageToWARP( moveMessage, Players.current.onlineID, onlineIsPlayer );
							break;
						}
						
						// On Hit in non-online games, the first card of the deck pool is moved to
						// the current seat's pool. Each CPU brain is then told about
						// deck.cardPool.GetFirstCard() as read after that move message was handed
						// to the server. On Stand, the turn passes and the move is cleared.
						if(Players.current.lastMove == Player.Moves.Hit) {
							//First we add card to the player pool
							if (gameType != GameType.Online) {
								Message_MoveCard distributeMessage = new Message_MoveCard( deck.cardPool.GetFirstCard(), Players.GetCurrentPlayerSeat().cardPool, true, 0 );   
								waitList.Add( distributeMessage.GUID );
								server.ReceiveMessage( distributeMessage, false );
							}
						
						//We remeber the new played card for the AI
						handPhase_ = HandPhases.ExecutingMove;
						
						foreach(Player p in Players.players) {
							if(p.playerType == Player.PlayerType.LocalCPU){
								if (p.AIBrain != null)
									p.AIBrain.RemeberPlayedCard(deck.cardPool.GetFirstCard(), true);
							}
						}
						
						} else {
							handPhase_ = HandPhases.SwitchToNextPlayer;
							Players.current.SetMove(Player.Moves.Null);
						}
						
						WaitAck(new AckWaitHandler(waitList), GamePhases.Playing);
					}
				
				break;
				
				case HandPhases.ExecutingMove:
					//HERE THE CHECK FOT THE PLAYER HUMAN OR AI IS DONE
                    bool humanIsPlaying = false;
                    if (Players.current.playerType == Player.PlayerType.LocalHuman || Players.current.playerType == Player.PlayerType.LocalDebug || Players.current.playerType == Player.PlayerType.LocalCPU)
                    {
                        humanIsPlaying = true;
                    }

                    //WE DO PROCEDE ONLY IF LERPING HAS FINISHED
                    bool isLerping = false;
                    for (int i = 0; !isLerping && i < deck.cards.Count; i++)
                    {
                        if (deck.cards[i].GetComponent<sc_Lerper>().enabled)
                        {
                            isLerping = true;
                        }
                    }

                    if (humanIsPlaying)
                    {
                        if (!isLerping)
                        {
                            Player.Moves playerLastMove = Players.current.lastMove;
                            switch (playerLastMove)
                            {
                                case Player.Moves.Hit:
                                    // A bust or a sette e mezzo ends the turn: the first card is
                                    // revealed if still covered, and CPU brains are told about it.
                                    // Any other total returns to HitStand for another choice.
                                    bool has_busted = Rules.HasBusted(Players.current);
                                    if (has_busted || Rules.HasSetteEMezzo(Players.current))
                                    {
                                        if (Players.GetCurrentPlayerSeat().cardPool.cards[0].currentStatus == sc_Card.CardStatus.Covered)
                                        {
                                            Players.GetCurrentPlayerSeat().cardPool.cards[0].Flip();
                                        }
                                        
                                        //We remeber the new played card to the AI
                                        foreach (Player p in Players.players)
                                        {
                                            if (p.playerType == Player.PlayerType.LocalCPU && p.AIBrain != null)
                                            {
                                                p.AIBrain.RemeberPlayedCard(Players.GetCurrentPlayerSeat().cardPool.cards[0], true);
                                            }

                                        }
                                        
                                        handPhase_ = HandPhases.SwitchToNextPlayer;

                                        if (has_busted)
                                        {
                                            // We need the player amount of money changed ONLY locally to have the player see the taken chips were really taken in the "outcome money" when he eventually loses this hand
                                            waitList.Add(server.ReceiveMessage(new Message_PlayerMoneyChange(Players.GetDealer().name, Players.current.currentBet, true) /* local == true*/, false));
                                            WaitAck(new AckWaitHandler(waitList), GamePhases.Playing); // Pay the dealer BEFORE resetting his money to 0. Otherwise, he would be chosen the playerWithMostMoney (because he has 0 money when the money is received) and you'd have to wait 2-3 seconds
                                            // The bet is zeroed so that CalculateHandResult does
                                            // not pay the dealer for this player a second time,
                                            // since busted players are skipped there.
                                            Players.current.currentBet = 0;

                                            // Chips animate to the dealer seat's spawn point only
                                            // if this seat has a chips manager.
                                            if (Players.GetCurrentPlayerSeat().GetComponentsInChildren<sc_ChipsManager>().Length > 0)
                                            {
                                                Players.GetCurrentPlayerSeat().GetComponentsInChildren<sc_ChipsManager>()[0].PayTo(Players.GetPlayerSeat(Players.GetDealer().name).GetComponentsInChildren<sc_ChipsManager>()[0].transform.Find("SpawnPoint").transform, true, 0f);
                                            }

                                            Players.current.lastOutcome = Player.HandOutcome.Busted;

											Players.current.currentGameStats.sballato += 1;
                                        }

                                        // Each sette e mezzo counts in the player's stats; a
                                        // leaderboard point of 1 is sent only when the seat
                                        // belongs to a LocalHuman.
                                        if (Rules.HasSetteEMezzo(Players.current))
                                        {
											if(Players.GetPlayerSeat(Players.current.name).currentPlayer.playerType ==  Player.PlayerType.LocalHuman)
											{
												App42Manager.SendScore(AppData.Leaderboards.LEADERBOARD_SETTEEMEZZO, 1);
											}
                                            Players.current.currentGameStats.setteEMezzo += 1;
                                        }
                                    }
                                    else
                                    {
                                        handPhase_ = HandPhases.HitStand;
                                    }
						
                                    //HERE THE CHECK ABOUT DECK EMPTYNESS IS DONE
						
                                    if (deck.IsEmpty())
                                    {
                                        deck.Recycle(dumpPool, true);
                                        deckFinishedThisHand = true;
                                    }
						
                                    Players.current.SetMove(Player.Moves.Null);
							
                                    break;
                                // HitStand routes Stand straight to SwitchToNextPlayer, so this
                                // branch only logs.
                                case Player.Moves.Stand:
							Debug.LogError("ERRORE NON DOVREI ARRIVARE A QUESTO PUNTO");
							break;
						}
					}
				}
					
				break;
				
				case HandPhases.SwitchToNextPlayer:
					switch(gameType) {
					case GameType.Local:
					case GameType.BlueTooth:
						// In local play, the hand ends after the player whose playOrder equals the
						// player count; for 4 players, playOrder 4 leads to CalculateHandResult,
						// and any lower order returns to MoveSetup.
						if(Players.current.playOrder == Players.players.Count) {
							handPhase_ = HandPhases.CalculateHandResult;
						} else {
							handPhase_ = HandPhases.MoveSetup;
						}
						
						WaitAck(new AckWaitHandler(server.ReceiveMessage( new Message_NextPlayer() ,false)), GamePhases.Playing);
						//Because server reponse to the switch to next player message is instantaneous, the system doesn't wait at all
						//And somehow jumps to the playerMoveSetup directly. This waiting system is useful just to skip a frame.
						break;
					
					case GameType.Online:
						// Online goes to WaitOnlineHandResults after the last player or the
						// dealer. That phase has no work, so the hand waits there.
						bool onlineIsPlayer = Players.current.playerType == Player.PlayerType.LocalHuman;
						if(Players.current.playOrder == Players.players.Count || Players.current.isDealer) {
							handPhase_ = HandPhases.WaitOnlineHandResults;
							Debug.Log("A");
						} else {
							Debug.Log("B");
							handPhase_ = HandPhases.MoveSetup;
						}
						
						WaitAck(new AckWaitHandler(server_.warpConnector.SendMessageToWARP( new Message_NextPlayer(), Players.current.onlineID, onlineIsPlayer)), GamePhases.Playing);
						//Because server reponse to the switch to next player message is instantaneous, the system doesn't wait at all
						//And somehow jumps to the playerMoveSetup directly. This waiting system is useful just to skip a frame.
						break;
				}
				
				
				break;
				
				case HandPhases.CalculateHandResult:
					// Settles every non-dealer against the dealer. dealerChange is reset first so
					// that only this hand's results can pick the next current player.
					Player handDealer = Players.GetDealer();
				
					dealerChange = null;
				
					foreach(Player p in Players.players) {
						if(!p.isDealer) {
							// Each non-dealer's first card is revealed, and the CPU brains among
							// that player's opponents are told about it.
							if(Players.GetPlayerPool(p.name).cards[0].currentStatus == sc_Card.CardStatus.Covered){
								Players.GetPlayerPool(p.name).cards[0].Flip();
							}
							
							
                            //We remeber the new played card for the AI too, here so that noone stays with the unflipped card
                            foreach (Player op in p.opponents)
                            {
								if (op.playerType == Player.PlayerType.LocalCPU && op.AIBrain != null) // WORKAROUND TO PREVENT THE WEIRD OUT OF RANGE EXCEPTION
                                    op.AIBrain.RemeberPlayedCard(Players.GetPlayerPool(p.name).cards[0], true);
									
                            }
							
							if(Rules.BeatsDealer(p)) {
								//The player is actually beating him for real (alright, not for real, who cares)
								bool additionalReq = false;
								
								// With additionalReq false, a winner is credited twice the bet and
								// the dealer is charged the bet locally. Example: bet 20 → player
								// +40, dealer -20 with the local flag.
								int amountWon = p.currentBet * 2;
								if (additionalReq)
                                    amountWon += p.currentBet;

								Message_PlayerMoneyChange message;
							
								message = new Message_PlayerMoneyChange( p.name, amountWon, false );
								waitList.Add(message.GUID);
								server.ReceiveMessage( message, false );
								
								message = new Message_PlayerMoneyChange( handDealer.name, -p.currentBet, true );
								waitList.Add(message.GUID);
								server.ReceiveMessage( message, false );
								
								if (additionalReq) {
									message = new Message_PlayerMoneyChange( handDealer.name, -p.currentBet, false );
									waitList.Add(message.GUID);
									server.ReceiveMessage( message, false );
								}
							
								// A winning sette e mezzo reale against a dealer without one makes
								// the player a candidate for dealerChange; among several
								// candidates, the lowest playOrder wins.
								if (Rules.HasSetteEMezzoReale(p) && !Rules.HasSetteEMezzoReale( Players.GetDealer() )) {
									if (dealerChange == null || p.playOrder < dealerChange.playOrder ) {
										dealerChange = p;
									}
								}
								
								//Win (if player didn't pass)
								if (p.currentBet > 0)
								{
									p.lastOutcome = Player.HandOutcome.Won;
									//Animazione pagamento fiches
									Players.GetPlayerSeat(p.name).GetComponentsInChildren<sc_ChipsManager>()[0].PayTo(Players.GetPlayerSeat(p.name).GetComponentsInChildren<sc_ChipsManager>()[0].transform.Find("SpawnPoint").transform, true, 1.2f);
					                p.currentGameStats.moneyWon += amountWon;

                                    if (Players.GetPlayerSeat(p.name).currentPlayer.playerType == Player.PlayerType.LocalHuman && p.money == 0)
                                    {
                                        AchievementsManager.UnlockAchievement(AchievementsManager.Achievement.AllInAndWin);
                                    }
								}
                                else
                                    p.lastOutcome = Player.HandOutcome.Passed;
							} else {
								// Busted players were already charged in ExecutingMove, so only
								// losing players who did not bust pay their bet to the dealer
								// here.
								if (!Rules.HasBusted(p)) {
								//The player lost, but he didn't bust himself, so we need to pay the dealer
									bool additionalReq = false;
									int amountWon = p.currentBet;
									
									if (additionalReq && !Rules.HasSetteEMezzoReale(p))
                                        amountWon += p.currentBet;
                                    
									Message_PlayerMoneyChange message;
									
									if (additionalReq) {
										message = new Message_PlayerMoneyChange( p.name , -amountWon, false );
										waitList.Add(message.GUID);
										server.ReceiveMessage( message, false );
									}
										
									message = new Message_PlayerMoneyChange( handDealer.name, amountWon, true );
									waitList.Add(message.GUID);
									server.ReceiveMessage( message, false );
								
									
									// A loser with a bet sends chips to the dealer's seat. A sette
									// e mezzo reale loser can still become the dealerChange
									// candidate under the same lowest-playOrder rule.
									if (p.currentBet > 0)
									{
										p.lastOutcome = Player.HandOutcome.Lose;
										Players.GetPlayerSeat(p.name).GetComponentsInChildren<sc_ChipsManager>()[0].PayTo(Players.GetPlayerSeat(Players.GetDealer().name).GetComponentsInChildren<sc_ChipsManager>()[0].transform.Find("SpawnPoint").transform, true, 1.2f);

										if (Rules.HasSetteEMezzoReale(p) && !Rules.HasSetteEMezzoReale( Players.GetDealer() )) {
											if (dealerChange == null || p.playOrder < dealerChange.playOrder ) {
												dealerChange = p;
											}
										}
									}
                                    else
                                        p.lastOutcome = Player.HandOutcome.Passed;	
								}
							}
							
							// Bets and confirmations are cleared so the next hand starts from
							// zero.
							p.currentBet = 0;
							p.confirmedBet = false;
						}
					}
					
					//Wait for the players to see the evaluation result
					Debug.Log ("Finished game number: "+numberOfGames_);
					// Wait sets a 3 s pause that resumes Playing at HandCleanUp. If money messages
					// are pending, WaitAck moves to WaitingAcknowledgement with TimedPause as its
					// target, so the 3 s count starts only after the acks.
					Wait (3, GamePhases.Playing);
					
					handPhase_ = HandPhases.HandCleanUp;
					
					if (waitList.Count > 0) {
						WaitAck (new AckWaitHandler (waitList), GamePhases.TimedPause);
					}
				break;
				
				case HandPhases.WaitOnlineHandResults:
				break;
				
				case HandPhases.HandCleanUp:
				// Records the hand in statistics and progress achievements, counts it, and empties
				// every seat's pool into the dump pool one last card at a time.
				statsManager.HandEnd( this );
				
				//Update achievements with progressables
				if (achievementsManager != null)
					achievementsManager.UpdateProgressables();
					
				numberOfGames_++;
				
				foreach (Player p in Players.players) {
					while (Players.GetPlayerPool( p.name ).cards.Count > 0) {
						dumpPool.AddCard( Players.GetPlayerPool( p.name ).GetLastCard(), true, false );
					}
				}
				
				//PLAYERS EVAL
				bool dealerLeft;
				// Players below the minimum bet leave before the next hand is planned; dealerLeft
				// reports whether the dealer was among them.
				CheckIfPlayersMustLeave( out dealerLeft );
				
				// A new deck setup is needed when fewer cards remain than players (3 players, 2
				// cards left), when the deck was recycled this hand, when the dealer left, or when
				// dealerChange is set. A dealerChange player who has left is discarded. Otherwise
				// the next hand deals from the same deck.
				if(deck.cardPool.cards.Count < Players.players.Count || deckFinishedThisHand || dealerLeft || dealerChange != null) {
					if (dealerChange != null && Players.GetPlayerWithName(dealerChange.name) == null) {
						dealerChange = null;
					}
					
					if (dealerChange != null) {
						Players.SetCurrentPlayer( dealerChange );
					}
					
					deckFinishedThisHand = false;
					WaitAck(new AckWaitHandler(server.ReceiveMessage( new Message_NewHand() ,false)), GamePhases.DeckSetup);
				}
				else {
					handPhase_ = HandPhases.CardDistribution;
					WaitAck(new AckWaitHandler(server.ReceiveMessage( new Message_NewHand() , false)), GamePhases.Playing);
				}
				break;
				
				case HandPhases.HandCleanUp_online:
					Debug.Log("ONLINE CLEANUP");
				// Same statistics, count and card dump as HandCleanUp, using the overload with two
				// extra float arguments for the dump.
				statsManager.HandEnd( this );
				
				//Update achievements with progressables
				if (achievementsManager != null)
					achievementsManager.UpdateProgressables();
					
				numberOfGames_++;
				
				foreach (Player p in Players.players) {
					while (Players.GetPlayerPool( p.name ).cards.Count > 0) {
						dumpPool.AddCard( Players.GetPlayerPool( p.name ).GetLastCard(), true, false, 0f, 1f);
					}
				}

				//PLAYERS EVAL
				bool dealerLeftOnline;
				CheckIfPlayersMustLeave( out dealerLeftOnline );

				
				// When the server's dealer differs from the local one, dealerChange is set to the
				// server's dealer. This sends the flow through DeckSetup.
				if (server_.warpConnector.cache.newDealerID != Players.GetDealer().onlineID) {
						dealerChange = Players.GetPlayerWithOnlineID(server_.warpConnector.cache.newDealerID);
				}
				
				// A departed dealer or a dealer mismatch goes through DeckSetup. Otherwise the
				// next hand is dealt after the cache's dealer id is applied with a change-dealer
				// message.
				if(dealerLeftOnline || dealerChange != null) {
					if (dealerChange != null)
						Players.SetCurrentPlayer( dealerChange );
					WaitAck(new AckWaitHandler(server.ReceiveMessage( new Message_NewHand() ,false)), GamePhases.DeckSetup);
				}
				else {
					handPhase_ = HandPhases.CardDistribution;
					WaitAck(new AckWaitHandler(	server.ReceiveMessage( new Message_ChangeDealer( Players.GetPlayerWithOnlineID(server_.warpConnector.cache.newDealerID) ), false)), GamePhases.Playing);
				}
				break;
			
				case HandPhases.Idle:
				break;
				}
			break;
			
			case GamePhases.WaitingAcknowledgement:
				//Waiting ack flags management.
				bool ackWaitIsStillActive = false;
				// Each pending handler is searched for, by reference, in the message manager's
				// list. The flag is not reset between entries, so once one entry is found still
				// listed, the rest are treated as still waiting for this frame.
				foreach(KeyValuePair<AckWaitHandler, GamePhases> kvp in ackWaitingList) {
					for (int i=0; !ackWaitIsStillActive && i<messageManager_.ackWaitHandlers.Count; i++) {
						if (messageManager_.ackWaitHandlers[i] == kvp.Key) {
							ackWaitIsStillActive = true;
						}
					}
					
					// A handler missing from the manager's list, or an online wait past its retry
					// limit, switches to its stored phase and stops the scan.
					if (!ackWaitIsStillActive || (gameType == GameType.Online && ackWaitRetryCount > ONLINE_ACK_WAIT_RETRY_COUNT)) {
						
						if (debug_Mode) {
							Debug.LogError("*gameReferee DEBUG MODE* --> Switching to phase: "+kvp.Value+(kvp.Value == GamePhases.Playing ? " ("+handPhase_+")" : string.Empty));
						}
						ChangePhase(kvp.Value);
						break;
					}
				}
				// Once any wait resolves, the whole map is cleared, including other entries. The
				// retry counter then grows by one per frame.
				if (!ackWaitIsStillActive || (gameType == GameType.Online && ackWaitRetryCount > ONLINE_ACK_WAIT_RETRY_COUNT)) {
					ackWaitingList.Clear();
				}
				ackWaitRetryCount++;
			break;
			
			case GamePhases.TimedPause:
				// The local pause counts down in real frame time and then resumes the phase stored
				// by Wait.
				if (timer_wait <= 0) {
					ChangePhase(resumedPhaseAfterPaused);
				} else {
					timer_wait -= Time.deltaTime;
				}
			break;
		}
	}
	
	/// <summary>
	/// One frame's step of the online game. It mostly turns values from the warp connector's cache
	/// into local server messages. It sends the local seat's bet and moves, with timeouts, and
	/// moves into OnlineHandChange and TimedPause when hand outcomes arrive.
	/// </summary>
	private void GameLogic_Online() {
		switch(currentPhase_) {
			case GamePhases.InitialSetup:
				// InitialSetup repeats every frame, so the count check keeps the manager from
				// being registered twice.
				if (server.registeredClients.Count == 0) {
					server.RegisterClient(messageManager_);
				}
				
				// Once at least 2 joined players are cached, each one joins and the entry fee is
				// charged as in the local setup. The cache is then nulled so the joins and the fee
				// happen once.
				if (server_.warpConnector.cache.joinedPlayers != null && server_.warpConnector.cache.joinedPlayers.Count >= 2) {
					Debug.Log ("ONLINE LOGIC -> Creating online players...");
					foreach (Player p in server_.warpConnector.cache.joinedPlayers) {
						server.ReceiveMessage( new Message_PlayerJoin( p ), true );
					}
				
				int playerCreditBackupAmount = 0;
				switch (gameType) {
					case GameType.Local:
					case GameType.Online:
						playerCreditBackupAmount = BetterPrefs.GetInt(AppData.Prefs.Credit_Normal, 10000);
					
						BetterPrefs.SetInt(AppData.Prefs.Credit_Normal, playerCreditBackupAmount - Options.playerEnterMoney);
					
						App42Manager.SendSingleStatToStorage( AppData.Prefs.Credit_Normal, playerCreditBackupAmount - Options.playerEnterMoney);
					
						BetterPrefs.SetInt(AppData.Prefs.StartingCredit, BetterPrefs.GetInt(AppData.Prefs.Credit_Normal, 10000));
					
						BetterPrefs.SetInt(AppData.Prefs.BackupCredit, playerCreditBackupAmount);
					break;
				case GameType.BlueTooth:
					playerCreditBackupAmount = BetterPrefs.GetInt(AppData.Prefs.Credit_Bluetooth, 10000);
					
					BetterPrefs.SetInt(AppData.Prefs.Credit_Bluetooth, playerCreditBackupAmount - Options.playerEnterMoney);
					
					App42Manager.SendSingleStatToStorage( AppData.Prefs.Credit_Bluetooth, playerCreditBackupAmount - Options.playerEnterMoney);
					
					BetterPrefs.SetInt(AppData.Prefs.StartingCredit, BetterPrefs.GetInt(AppData.Prefs.Credit_Bluetooth, 10000));
					break;
				}
						
						
						server_.warpConnector.cache.joinedPlayers = null;
					}
					
					// A cached deck id configures the deck once; it is then cleared and play is
					// disabled on all cards.
					if (server_.warpConnector.cache.deckID != string.Empty) {
						Debug.Log ("ONLINE LOGIC -> Creating deck...");
						server.ReceiveMessage( new Message_DeckConfiguration( server_.warpConnector.cache.deckID ), true );
						server_.warpConnector.cache.deckID = string.Empty;
					
						foreach (sc_Card c in deck.cards) {
							c.EnablePlay(false);
						}
					}
					
					// A cached dealer id resets the current player before the dealer is set, then
					// the id is cleared.
					if (server_.warpConnector.cache.newDealerID != string.Empty) {
						Players.ResetCurrentPlayer();
						Debug.Log ("ONLINE LOGIC -> Setting dealer...");
						Player dealer = Players.GetPlayerWithOnlineID( server_.warpConnector.cache.newDealerID );
						server.ReceiveMessage( new Message_ChangeDealer( dealer ), true );
						server_.warpConnector.cache.newDealerID = string.Empty;
					}
					
					// Cards are matched to players by online id. cController starts at -1, so the
					// first card has delay 0 and later ones step by 0.2 s.
					if (server_.warpConnector.cache.cardDistribution != null) {
						Debug.Log ("ONLINE LOGIC -> Distributing cards...");
						int cController = -1;
						foreach (KeyValuePair<string, List<string>> kvp in server_.warpConnector.cache.cardDistribution) {
							cController ++;
							Player p = Players.GetPlayerWithOnlineID( kvp.Key );
                            // When the id is unknown, the fallback takes the first opponent of any
                            // player holding cards whose first opponent holds none; the last match
                            // in the loop wins.
                            if (p == null) {
                               foreach (Player onlinePlayer in Players.players)
                               {
                                    if (Players.GetPlayerPool(onlinePlayer.name).cards.Count > 0
                                        && Players.GetPlayerPool(onlinePlayer.opponents[0].name).cards.Count == 0)
                                    {
                                        p = onlinePlayer.opponents[0];
                                    }
                               }
                                   
                                // With exactly two players and still no match, each player found
                                // in the distribution makes p that player's first opponent.
                                if (p == null && Players.players.Count == 2)
                                {
                                    //Need to check if the reason p is null is because they have swapped seats - 
                                    //This only occurs when there is 2 in the game (since otherwie the players who swapped seats would be detectable as shown above)
                                    foreach (Player onlinePlayer in Players.players)
                                    {
                                        foreach(KeyValuePair<string, List<string>> kvpp in server_.warpConnector.cache.cardDistribution) {
                                            if (Players.GetPlayerWithOnlineID(kvpp.Key) != null
                                                && Players.GetPlayerWithOnlineID(kvpp.Key) == onlinePlayer)
                                            {
                                                p = onlinePlayer.opponents[0];
                                            }
                                        }
                                    }
                                }
                            }
							Debug.Log("----->CARD: "+kvp.Value[0][0]+" "+kvp.Value[0][1]+" to  player "+p);
							List<sc_Card> pCard = new List<sc_Card>{				// ONLINE -> pCard is a List<sc_Card>
								deck.GetCard( kvp.Value[0][0], kvp.Value[0][1] )	// SINGLE -> pCard is a sc_Card
							};
							
							// The reveal flag is true for the local seat or for a seat that
							// already holds a card. AI brains only remember cards dealt with that
							// flag.
							bool isPlayer = ((int)Players.GetPlayerSeat(p.name).seatType == (int)sc_PlayerSeat.SeatType.CurrentPlayer
								|| !(Players.GetPlayerPool(p.name).cards.Count < 1));
							
							Message_DistributeCardToPlayer distributeMessage = new Message_DistributeCardToPlayer( pCard, p, isPlayer, (cController * CARD_DISTRIBUTION_DELAY) );
							server.ReceiveMessage( distributeMessage, true );
							
						    foreach (Player pl in Players.players)
                            {
                                if(pl.AIBrain != null && isPlayer)
                                    pl.AIBrain.RemeberPlayedCard(pCard[0], true);
							}
						
						}
						// Nulled so the same distribution is not dealt again on the next frame.
						server_.warpConnector.cache.cardDistribution = null;
					}
					
					//We Wait until the host sends a new bet, to proceed
					if(Players.players.Count >= 2) {
						// Same opening dealer bet as the local BetPoolSetup, capped at the
						// dealer's money. It is sent through the warp connector, then play starts
						// and the spinner is hidden. This runs on every InitialSetup frame once 2
						// or more players are listed.
						int betValue = (int)(Rules.GetBetValue(Rules.BetValues.Low) * 1.5f) * Players.players.Count;
						if (betValue > Players.GetDealer().money) {
							betValue = Players.GetDealer().money;
						}
						
						server_.warpConnector.SendMessageToWARP( new Message_PlayerBet( Players.GetDealer().name, betValue), Players.GetDealer().onlineID, false);
						
						ChangePhase(GamePhases.Playing);
						SpinnerHelper.instance.Hide();
					}
				break;
			
				case GamePhases.Playing:
					// From the second hand on, a dealer with no bet gets the opening bet applied
					// locally: the bet and an equal negative money change.
					if (Players.GetDealer().currentBet == 0 && numberOfGames_ > 0) {
						int betValue = (int)(Rules.GetBetValue(Rules.BetValues.Low) * 1.5f) * Players.players.Count;
						if (betValue > Players.GetDealer().money) {
							betValue = Players.GetDealer().money;
						}
						server.ReceiveMessage( new Message_PlayerBet( Players.GetDealer().name, betValue), true );
						server.ReceiveMessage( new Message_PlayerMoneyChange( Players.GetDealer().name, -betValue, false), true ); // We split correct bet and used money for game logic reasons. In the case of the dealer, that doesn't bet, he gets all negative because he doesn't negate anything from his own imaginary bet
					}
					
					//THE CURRENT PLAYER IS A PLAYER, AND DIDN'T SENT THE BET
					if (!onlineChecks_betSent && Players.current == Players.GetOccupiedSeatOfType( sc_PlayerSeat.SeatType.CurrentPlayer).currentPlayer && !Players.current.isDealer)
                    {
                        // We need to check if AppWarp is still Online
                        if(AppWarpManager.WC.GetConnectionState() != com.shephertz.app42.unity.wrapper.ConnectionState.DISCONNECTED)
                        {
						    // The timer counts only while the client is not DISCONNECTED. At 30 s,
						    // two minimum-value bets are placed and confirmed, and the chips
						    // animate one per second (three chips start at 0, 1 and 2 s).
						    timer_onlineMove += Time.deltaTime;
                        }
						if (timer_onlineMove >= ONLINE_MOVE_MAX_WAITTIME )
						{
							Players.current.PlaceBet( Rules.BetValues.Min, null );
							Players.current.PlaceBet( Rules.BetValues.Min, null );
							Players.current.confirmedBet = true;
							sc_ChipsManager chipsManager = Players.GetCurrentPlayerSeat().GetComponentInChildren<sc_ChipsManager>();
							List<Rules.BetValues> chips = chipsManager.GetFichesToAmount( Players.current.currentBet );
							for (int i=0; i<chips.Count; ++i) {
								chipsManager.Bet ( chips[i], Players.current, (i*1f), 1f);
							}
							timer_onlineMove = 0;
						}
						//Because timeout has occurred, we let the player bet the minimum bet
					}
					
					// The confirmed bet of a locally driven current player is sent once per hand;
					// the flag blocks a resend and the move timer restarts.
					if (!onlineChecks_betSent && Players.current.currentBet > 0 && Players.current.confirmedBet && !Players.current.isDealer) {
						if (Players.current.playerType == Player.PlayerType.LocalHuman || Players.current.playerType == Player.PlayerType.LocalDebug || Players.current.playerType == Player.PlayerType.LocalCPU) {
							timer_onlineMove = 0;
							Debug.Log ("Sending bet to server: "+Players.current.name+" amount "+Players.current.currentBet);
							server_.warpConnector.SendMessageToWARP( new Message_PlayerBet( Players.current.name, Players.current.currentBet ), Players.current.onlineID, Players.current.playerType == Player.PlayerType.LocalHuman );
							onlineChecks_betSent = true;
						}
					}
				
				// A deck id that arrives mid-hand reconfigures the deck and clears both the id and
				// the newDeck flag.
				if(server_.warpConnector.cache.deckID != string.Empty)
				 {
				  Debug.Log("ONLINE LOGIC -> New Deck!!");
				  Debug.LogError("PROVA");
				  server.ReceiveMessage( new Message_DeckConfiguration( server_.warpConnector.cache.deckID ), true );
				  server_.warpConnector.cache.deckID = string.Empty;
				  server_.warpConnector.cache.newDeck = false;
				 }
				
					// Once the bet is sent, or for the dealer, the same 30 s timeout forces a
					// Stand for the local seat's player.
					if (onlineChecks_betSent || Players.current.isDealer) {
						if (Players.current == Players.GetOccupiedSeatOfType(sc_PlayerSeat.SeatType.CurrentPlayer).currentPlayer) {
	                        // We need to check if AppWarp is still Online
	                        if(AppWarpManager.WC.GetConnectionState() != com.shephertz.app42.unity.wrapper.ConnectionState.DISCONNECTED)
	                        {
								timer_onlineMove += Time.deltaTime;
	                        }
							if (timer_onlineMove >= ONLINE_MOVE_MAX_WAITTIME )
							{
								Players.current.SetMove(Player.Moves.Stand);
								timer_onlineMove = 0;
							}
						}
					}
					
					
									
					if (!onlineChecks_moveSent) {
						// A Hit or Stand from a locally driven player with a confirmed bet, or
						// from the dealer, is sent and the move is cleared. A Hit leaves moveSent
						// false so later hits can still be sent. A Stand sets moveSent and also
						// sends NextPlayer.
						if (Players.current.lastMove == Player.Moves.Stand || Players.current.lastMove == Player.Moves.Hit) {
							if (Players.current.confirmedBet || Players.current.isDealer) {
								if(Players.current.playerType == Player.PlayerType.LocalHuman || Players.current.playerType == Player.PlayerType.LocalDebug || Players.current.playerType == Player.PlayerType.LocalCPU) {
									Debug.Log ("Sending Move to server: "+Players.current.name+" move "+Players.current.lastMove);
									timer_onlineMove = 0;
									server_.warpConnector.SendMessageToWARP( new Message_PlayerMove( Players.current.name, Players.current.lastMove ), Players.current.onlineID, Players.current.playerType == Player.PlayerType.LocalHuman );
									
									if(Players.current.lastMove == Player.Moves.Stand ) {
										onlineChecks_moveSent = true;
										Players.current.SetMove(Player.Moves.Null);
										server_.warpConnector.SendMessageToWARP( new Message_NextPlayer(), Players.current.onlineID, false);
									}else Players.current.SetMove(Player.Moves.Null);
									
								}
							}
 						}
					}
					
					// Outcomes are applied every frame while the cache holds them; they are
					// cleared only in OnlineHandChange.
					if(server_.warpConnector.cache.playersOutcome != null) {
						foreach (KeyValuePair<string, Player.HandOutcome> kvp in server_.warpConnector.cache.playersOutcome) {
							Player p = Players.GetPlayerWithOnlineID(kvp.Key);
							p.lastOutcome = kvp.Value;
						}
					}
				
					timer_onlineCardHold += Time.deltaTime;
					if (timer_onlineCardHold > ONLINE_CARD_HIT_DELAY) {
					 timer_onlineCardHold = 0;
					 onlineHold_cardMove = false;
					}

					// Arriving outcomes end the turn loop: after a 2.1 s pause OnlineHandChange
					// runs, and the hold flag and move timer are reset.
					if(server_.warpConnector.cache.playersOutcome != null) {
						Wait(2.1f, GamePhases.OnlineHandChange);
						onlineHold_cardMove = false;
						timer_onlineMove = 0; //I'm just making sure the timer gets resetted
					}
				
				break;
				
				case GamePhases.OnlineHandChange:
					// Applies the hand's results. Each player's outcome is set and an unrevealed
					// first card is flipped. A losing non-dealer's chips go to the dealer and that
					// bet is added to the dealer's currentBet. A winner's chips go to their own
					// seat's spawn point.
					Debug.Log ("ONLINE LOGIC -> Hand change");
				if(server_.warpConnector.cache.playersOutcome != null) {
					foreach (KeyValuePair<string, Player.HandOutcome> kvp in server_.warpConnector.cache.playersOutcome) {
						Player p = Players.GetPlayerWithOnlineID(kvp.Key);
						p.lastOutcome = kvp.Value;
						if(Players.GetPlayerPool(p.name).cards.Count > 0 && Players.GetPlayerPool(p.name).cards[0].currentStatus != sc_Card.CardStatus.Visible && Players.GetPlayerPool(p.name).cards[0].currentStatus != sc_Card.CardStatus.FlippingToVisible) Players.GetPlayerPool(p.name).cards[0].Flip();
						if(p.lastOutcome == Player.HandOutcome.Lose && !p.isDealer) //THE PLAYER LOST
						{
							Players.GetPlayerSeat(p.name).GetComponentsInChildren<sc_ChipsManager>()[0].PayTo(Players.GetPlayerSeat(Players.GetDealer().name).GetComponentsInChildren<sc_ChipsManager>()[0].transform.Find("SpawnPoint").transform,true, 0.96000004f);
                            Players.GetDealer().currentBet += p.currentBet;
                            //The player won the hand
						}else if(p.lastOutcome == Player.HandOutcome.Won)
						{
							Players.GetPlayerSeat(p.name).GetComponentsInChildren<sc_ChipsManager>()[0].PayTo(Players.GetPlayerSeat(p.name).GetComponentsInChildren<sc_ChipsManager>()[0].transform.Find("SpawnPoint").transform, true, 0.96000004f);
						}
					}
					server_.warpConnector.cache.playersOutcome = null;
				}
					
				// Money values from the cache replace the local amounts outright.
				if(server_.warpConnector.cache.playersMoney != null) {
						foreach (KeyValuePair<string, int> kvp in server_.warpConnector.cache.playersMoney) {
							Player p = Players.GetPlayerWithOnlineID(kvp.Key);
							p.money = kvp.Value;
						}
						server_.warpConnector.cache.playersMoney = null;
					}
					// Read after the losses were added. Example: dealer bet 60 and losers betting
					// 20 and 10 → 90, which becomes the dealer's next opening bet.
					int lastDealerbet = Players.GetDealer().currentBet;
					
					if(server_.warpConnector.cache.amountWon != null){
					 server_.warpConnector.cache.amountWon = null;
					}
				 if(server_.warpConnector.cache.deckID != string.Empty)
				 {
				  Debug.Log("ONLINE LOGIC -> New Deck!!");
				  Debug.LogError("PROVA");
				  server.ReceiveMessage( new Message_DeckConfiguration( server_.warpConnector.cache.deckID ), true );
				  server_.warpConnector.cache.deckID = string.Empty;
				  server_.warpConnector.cache.newDeck = false;
				 }
					
				// Counts the hand as HandCleanUp does. Cards are dumped with true as the third
				// argument exactly when the card is Visible or FlippingToVisible.
				statsManager.HandEnd( this );
				
				//Update achievements with progressables
				if (achievementsManager != null)
					achievementsManager.UpdateProgressables();
				
				numberOfGames_++;
				
				foreach (Player p in Players.players) {
					while (Players.GetPlayerPool( p.name ).cards.Count > 0 ){
                     //Serve in caso qualche giocatore lasci il gioco durante la partita, se trova una carta in piu la ricicla, che sia visibile o covered
                        dumpPool.AddCard( Players.GetPlayerPool( p.name ).GetLastCard(), true, (Players.GetPlayerPool( p.name ).GetLastCard().currentStatus == sc_Card.CardStatus.Visible || Players.GetPlayerPool( p.name ).GetLastCard().currentStatus == sc_Card.CardStatus.FlippingToVisible));
					}
				}

                //We're back at CardDistribution without waiting the ack so we need to refil the pool cards
                if (server_.warpConnector.cache.cardDistribution != null)
                {
                    // Cards for the next hand come from the cache, each delayed by 2 s plus 0.2 s
                    // per index: 2.0, 2.2, 2.4 and so on.
                    Debug.Log("ONLINE LOGIC -> Distributing cards...");
                    int cController = -1;
                    foreach (KeyValuePair<string, List<string>> kvp in server_.warpConnector.cache.cardDistribution)
                    {
                        cController ++;
                        Player p = Players.GetPlayerWithOnlineID(kvp.Key);
                        Debug.Log("----->CARD: " + kvp.Value[0][0] + " " + kvp.Value[0][1] + " to  player " + p);
                        List<sc_Card> pCard = new List<sc_Card>{				// ONLINE -> pCard is a List<sc_Card>
                                deck.GetCard( kvp.Value[0][0], kvp.Value[0][1] )	// SINGLE -> pCard is a sc_Card
                            };

                        // A covered card counts for the local seat, or for a seat that already
                        // holds a card.
                        bool isPlayer = (pCard[0].currentStatus == sc_Card.CardStatus.Covered || pCard[0].currentStatus == sc_Card.CardStatus.FlippingToCovered)
                            //If player is a player controllable by the local user
                            && ((int)Players.GetPlayerSeat(p.name).seatType == (int)sc_PlayerSeat.SeatType.CurrentPlayer
                                || !(Players.GetPlayerPool(p.name).cards.Count < 1));

                        // A card that is already showing counts for any seat other than the local
                        // one. The card is revealed, and AI brains remember it, when either flag
                        // is true.
                        bool isOpponetCard = (pCard[0].currentStatus == sc_Card.CardStatus.Visible || pCard[0].currentStatus == sc_Card.CardStatus.FlippingToVisible)
                            //If player is an opponent (not controlled by the local user)
                            && !((int)Players.GetPlayerSeat(p.name).seatType == (int)sc_PlayerSeat.SeatType.CurrentPlayer);

							
                        Message_DistributeCardToPlayer distributeMessage = new Message_DistributeCardToPlayer(pCard, p, (isPlayer || isOpponetCard), 2f + (cController * CARD_DISTRIBUTION_DELAY));
                        server.ReceiveMessage(distributeMessage, false);
						
                        foreach (Player pl in Players.players)
                        {
                            if (pl.AIBrain != null && (isPlayer || isOpponetCard))
                                pl.AIBrain.RemeberPlayedCard( pCard[0] , true);
                        }
                    }

                    server_.warpConnector.cache.cardDistribution = null;
                }

                bool dealerLeftBlue;
				// After the leave check, any covered first card is flipped. Every player's bet,
				// confirmation and move are cleared, and the online flags reset for the new hand.
				CheckIfPlayersMustLeave( out dealerLeftBlue );
				foreach (Player p in Players.players) {
                    if (Players.GetPlayerPool(p.name).cards.Count > 0 && Players.GetPlayerPool(p.name).cards[0].currentStatus == sc_Card.CardStatus.Covered)
                    {
                        Players.GetPlayerPool(p.name).cards[0].Flip();
                    }
					p.currentBet = 0;
					p.confirmedBet = false;
                    p.SetMove(Player.Moves.Null);
                    onlineChecks_moveSent = false;
                    onlineChecks_betSent = false;
				}
				// A change-dealer message is sent only when the cached dealer differs from the
				// current one; the id is cleared either way.
				if(server_.warpConnector.cache.newDealerID != string.Empty) {
					Debug.Log ("ONLINE LOGIC -> Setting dealer...");
					Player dealer = Players.GetPlayerWithOnlineID( server_.warpConnector.cache.newDealerID );
					if(dealer != Players.GetDealer()) {
						Debug.Log("Changing dealer with player: "+dealer.name);
						server.ReceiveMessage( new Message_ChangeDealer( dealer ), true );
					}
					server_.warpConnector.cache.newDealerID = string.Empty;
				}
					
					// If the carried dealer bet is below the minimum, the standard opening bet is
					// used instead, capped at the dealer's money.
					if(lastDealerbet < Rules.GetMinBet()) {
						lastDealerbet = (int)(Rules.GetBetValue(Rules.BetValues.Low) * 1.5f) * Players.players.Count;
						if (lastDealerbet > Players.GetDealer().money) {
							lastDealerbet = Players.GetDealer().money;
						}
					}
					
					server_.warpConnector.SendMessageToWARP( new Message_PlayerBet( Players.GetDealer().name, lastDealerbet), Players.GetDealer().onlineID, false);
					// After sending the dealer bet, a 2.2 s pause leads back to Playing.
					// NextPlayer is sent in the same frame for the current player.
					Wait (2.2f, GamePhases.Playing);
					server_.warpConnector.SendMessageToWARP( new Message_NextPlayer(), Players.current.onlineID, false);
				break;
			
			
				case GamePhases.TimedPause:
				// During the last 0.8 s of a pause that resumes Playing, outcomes are cleared on
				// every frame.
				if(timer_wait <= 0.8f && resumedPhaseAfterPaused == GamePhases.Playing){
					//Change CurrentBet and last online outcome so that Chips and bet board don't appear
					foreach (Player p in Players.players) {
						p.lastOutcome = Player.HandOutcome.Null;
					}
				}
				
				if (timer_wait <= 0) {
					ChangePhase(resumedPhaseAfterPaused);
					
					//For online games when this phase ends we check if all the
                    //players are still in game and we also reset some variables to make sure time outs work before each hand
					if (resumedPhaseAfterPaused == GamePhases.Playing) {
                        // On resuming Playing: leave check, outcomes and moves cleared, bets
                        // cleared on every chips manager in the scene, and both online flags reset
                        // so the timeouts work for the next hand.
                        bool dealerHasLeft;
						CheckIfPlayersMustLeave( out dealerHasLeft );
                        foreach (Player p in Players.players)
                        {
                            p.lastOutcome = Player.HandOutcome.Null;
                            p.SetMove(Player.Moves.Null);
                        }

                        foreach (sc_ChipsManager cm in FindObjectsOfType<sc_ChipsManager>()) {
                                cm.ClearBets();
                        }
						
                        onlineChecks_moveSent = false;
                        onlineChecks_betSent = false;
                    }
                }
                else {
                    timer_wait -= Time.deltaTime;
                }
                break;
        }
    }
	
	
	#region #### PUBLIC METHODS ####
	/// <summary>
	/// Remembers the previous phase and switches phase. handPhase_ is left unchanged, so Playing
	/// resumes at whatever hand phase was set before.
	/// </summary>
	public void ChangePhase(GamePhases newPhase) {
		lastPhase = currentPhase_;
		currentPhase_ = newPhase;
	}
	
	/// <summary>
	/// Starts a timed pause that switches to nextPhase once timeAmount seconds of frame time have
	/// passed in TimedPause.
	/// </summary>
	private void Wait(float timeAmount, GamePhases nextPhase) {
		timer_wait = timeAmount;
		resumedPhaseAfterPaused = nextPhase;
		
		ChangePhase(GamePhases.TimedPause);
	}
	
	/// <summary>
	/// Jumps straight into Playing at the given hand phase. Pending waits are dropped from
	/// ackWaitingList, but the message manager's handler list is not changed.
	/// </summary>
	public void ForceHandPhase(HandPhases handPhase) {
		currentPhase_ = GamePhases.Playing;
		handPhase_ = handPhase;
		ackWaitingList.Clear();
	}
	
	/// <summary>
	/// The same handler object is stored in both the manager's list and the map, because
	/// WaitingAcknowledgement matches them by reference. The phase is only changed when not already
	/// waiting, so lastPhase keeps the phase from before the wait. The retry count restarts for
	/// every new wait.
	/// </summary>
	public void WaitAck(AckWaitHandler waitHandler, GamePhases nextPhase) {
		messageManager_.ackWaitHandlers.Add( waitHandler );
		ackWaitingList[waitHandler] = nextPhase;
		
		if (currentPhase_ != sc_GameReferee.GamePhases.WaitingAcknowledgement)
			ChangePhase (sc_GameReferee.GamePhases.WaitingAcknowledgement);
		
		ackWaitRetryCount = 0;
	}
	
	public void CardClickHandler(sc_Card clickedCard) {
		playedCard = clickedCard;
	}
	/// <summary>
	/// Removes players below the minimum bet. It ends the game when one player remains or when the
	/// local seat runs out of money. It reports whether the dealer left, and in that case picks a
	/// new dealer.
	/// </summary>
	private void CheckIfPlayersMustLeave(out bool dealerLeft) {
		dealerLeft = false;
		int dealerPlayOrder = 0;
		bool returnedToMenu = false;
		
		//Check for the players who got out with the money
		for (int i=0; i<Players.players.Count; i++) {
			if (Players.players[i].money < Rules.GetMinBet()) {
				// Only seats other than the local CurrentPlayer seat are removed. i-- keeps the
				// loop from skipping the player that moves into the freed index. A dealer leaves
				// only when their currentBet is also below the minimum, and their play order is
				// kept for the successor.
				if ((int)Players.GetPlayerSeat( Players.players[i].name ).seatType != (int)sc_PlayerSeat.SeatType.CurrentPlayer) {
					if (!Players.players[i].isDealer) {
						//Not the dealer
						if (dealerChange != null && dealerChange == Players.players[i])
							dealerChange = null;
						
						Players.RemovePlayerFromPlay( (Player)Players.players[i] );
						i--;
					} else if(Players.players[i].currentBet < Rules.GetMinBet()) {
						//The dealer has lost all his money and there's no bet at hand
						dealerPlayOrder = Players.players[i].playOrder;
						if (dealerChange != null && dealerChange == Players.players[i])
							dealerChange = null;
						Players.RemovePlayerFromPlay( (Player)Players.players[i] );
						i--;
						dealerLeft = true;
					}
					// A single remaining player ends the game with a win for the local seat, and
					// the game is paused.
					if(Players.players.Count == 1) {
						GamePauser.Pause();
						Player wonPlayer = Players.GetOccupiedSeatOfType( sc_PlayerSeat.SeatType.CurrentPlayer ).currentPlayer;
                        // Outside online games, a winning dealer's unsettled bet is added to the
                        // stored credit.
                        if (wonPlayer.isDealer && wonPlayer.currentBet > 0 && gameType != GameType.Online)
                        {
                            if (gameType == GameType.Local || gameType == GameType.Online){BetterPrefs.SetInt(AppData.Prefs.Credit_Normal, BetterPrefs.GetInt(AppData.Prefs.Credit_Normal, 10000) + wonPlayer.currentBet);
                            }else if (gameType == GameType.BlueTooth){BetterPrefs.SetInt(AppData.Prefs.Credit_Bluetooth, BetterPrefs.GetInt(AppData.Prefs.Credit_Bluetooth, 10000) + wonPlayer.currentBet);
                            }
                            wonPlayer.currentBet = 0;
							
                        }

						if (gameType == GameType.Local || gameType == GameType.Online) {

							
							
							//Send money to Server
							int playerCreditBackupAmount = BetterPrefs.GetInt(AppData.Prefs.Credit_Normal, 10000);
							
							// Earnings are the stored credit minus BackupCredit: 13500 - 10000 =
							// 3500 goes to the Local or Online leaderboard, then statistics are
							// stored.
							int amountEarned = playerCreditBackupAmount - BetterPrefs.GetInt(AppData.Prefs.BackupCredit, 0);
							if (gameType == GameType.Local)
							{
								App42Manager.SendScore(AppData.Leaderboards.LEADERBOARD_SINGLE, amountEarned);
							}
							else if (gameType == GameType.Online)
							{
								App42Manager.SendScore(AppData.Leaderboards.LEADERBOARD_MULTI, amountEarned);
							}
							
							App42Manager.SendStatsToStorage();
						}
						
						if(gameType == GameType.Online) {
							AppWarpManager.WC.UnsubscribeRoom(AppWarpManager.CurrentRoomID);
							AppWarpManager.LeaveRoom();
						}
		                outcomePopup_win.Show( wonPlayer , gameType);
						outcomePopup_win_landscape.Show(Players.GetOccupiedSeatOfType( sc_PlayerSeat.SeatType.CurrentPlayer ).currentPlayer , gameType);
						outcomePopupWin_ConditionalShow.objectToShowIsActive = true;
					}
				} else if (!Players.players[i].isDealer || Players.players[i].currentBet < Rules.GetMinBet())  {
					// The local seat is out of money and is not a dealer holding at least a
					// minimum bet. The game pauses, this component stops updating, the room and
					// lobby are left, and the lose popup follows after 3 s. returnedToMenu then
					// skips the dealer reassignment.
					GamePauser.Pause();
					this.enabled = false;
					AppWarpManager.WC.UnsubscribeRoom( AppWarpManager.CurrentRoomID );
					AppWarpManager.LeaveRoom();
					AppWarpManager.WC.LeaveLobby();
					StartCoroutine(_showGameOverPopup());
					returnedToMenu = true;
				}
			}
		}
		
		//Update the dealer
		if (dealerLeft && !returnedToMenu) {
			try {
				// The new dealer is the player one play order before the old dealer, at least 1:
				// old order 3 gives 2, and old order 1 stays 1. If this throws a
				// NullReferenceException, a random dealer is chosen when any players remain.
				Players.SetDealer( Players.GetPlayerWithPlayOrder( Mathf.Max(1, dealerPlayOrder-1) ), gameType == GameType.Online );
			} catch (NullReferenceException) {
				if(Players.players.Count > 0){
                    Players.SelectRandomDealer();
				}
			}
		}
	}
	#endregion
	
	/// <summary>
	/// Seconds that _ConvertToBot waits before converting a player.
	/// </summary>
	const float BOT_CONVERSION_DELAY = 1.2f;
	
	/// <summary>
	/// Makes the player with this online id a LocalCPU and sets its AI movement delay range. An
	/// unknown id is ignored.
	/// </summary>
	private void ConvertToBot(string playerOnlineID) {
		if (Players.GetPlayerWithOnlineID( playerOnlineID ) != null) {
			Players.GetPlayerWithOnlineID( playerOnlineID ).ChangePlayerType( Player.PlayerType.LocalCPU, this );
			Players.GetPlayerWithOnlineID( playerOnlineID ).AIBrain.ChangeMovementDelayRange( 2.3f, 0.4f );
		}
	}
	
	/// <summary>
	/// Draws the referee icon at this object's position in the editor scene view.
	/// </summary>
	private void OnDrawGizmos() {
		Gizmos.DrawIcon(transform.position, "referee", true);
	}
	
	private void OnDrawGizmosSelected() {
	}
	#region CORUTINE FROM GUI POPUP (for disconnected players)

	/// <summary>
	/// Shows the lose popups for the local seat's player after a 3 s delay. playerRank equals the
	/// number of players still listed: 4 starting and 3 left gives rank 3.
	/// </summary>
	IEnumerator _showGameOverPopup()
    {
		yield return new WaitForSeconds(3.0f);
		
        GamePauser.Pause();
		int playerRank = Players.startingPlayers - (Players.startingPlayers - Players.players.Count) ;
        outcomePopup_lose.Show(Players.GetOccupiedSeatOfType(sc_PlayerSeat.SeatType.CurrentPlayer).currentPlayer, gameType,playerRank );
		outcomePopup_lose_landscape.Show(Players.GetOccupiedSeatOfType( sc_PlayerSeat.SeatType.CurrentPlayer ).currentPlayer , gameType, playerRank);
		outcomePopupLose_ConditionalShow.objectToShowIsActive = true;
    }

	/// <summary>
	/// Converts a player to a bot after BOT_CONVERSION_DELAY seconds.
	/// </summary>
	IEnumerator _ConvertToBot(string playerOnlineID)
    {
		yield return new WaitForSeconds(BOT_CONVERSION_DELAY);
		
        ConvertToBot(playerOnlineID);
    }

    /// <summary>
    /// The flag stays set for the whole delay. This stops Update from starting duplicate hide
    /// coroutines, and makes the label show 0 if the countdown window returns before the hide
    /// completes.
    /// </summary>
    IEnumerator HideTimer(float delay)
    {
        coroutine_hideTimer = true;

        yield return new WaitForSeconds(delay);

        turnTimer.SetActive(false);
        coroutine_hideTimer = false;
    }


	#endregion
}
