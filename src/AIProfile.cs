using System;
using UnityEngine;

/// <summary>
/// This is the AI Player profile. It is used to build an AI player.
/// A template of an AIProfile is timposed on profile construction.
/// AI Profiles are initialised at the initial game bootstrap
/// routines, and swapped around player base on the player skill.
/// </summary>
public class AIProfile {
	// Enums that make up the 'pieces' of an AIPlayer profile
	public enum BetPolicy {PlayMin,Random,CalculateOdds, OldSetteEMezzoGame};
	
	// The settings that define the AI profile ************
	// Handling of cards
	public BetPolicy betPolicy = BetPolicy.OldSetteEMezzoGame; // How much should this player bet on start of a game turn
	// Move timing/delay
	public float moveDelay = 1f; // delay at the start of a move (in seconds)
	/// <summary>
	/// The delay is drawn uniformly within plus or minus this value around moveDelay.
	/// </summary>
	public float moveDelay_range = 0.2f; // the delay variations (random +- this value)
	// AI Decision attributes
	public float MAX_RISK_ACCEPTANCE = 0.52f;  // How much risk would this AI accept for his move (values 0 to 1)
	/// <summary>
	/// Scales MAX_RISK_ACCEPTANCE by (1 + DARE_FACTOR) when daring and by (1 - DARE_FACTOR) when
	/// cautious.
	/// </summary>
	public float DARE_FACTOR = .1f; // The percentage of Max Risk Acceptance this AI will accept to over dare (values 0 to 1)
	public float MIN_WIN_ACCEPTANCE = .25f;   // How much win probability will make this AI risk[valid range 0 to 1]
	public float BLUFF_PROBABILITY = .2f; // The probability this AI has to be bad in bets (values 0 to 1)
	// Knowledge Management
	public float CHEAT_PROBABILITY = .1f; // The probability this AI will know the next card of the deck (values 0 to 1)
	public float CARD_REMEMBER_PROBABILITY = 1f; // The probability that this AI will remember played cards (values 0 to 1)
	/// <summary>
	/// AIBrain never reads this flag; foreseeing is governed only by CHEAT_PROBABILITY.
	/// </summary>
	public bool TRY_TO_FORESEE_CARD = true;
    
    // for SetteEMezzo Betting
    public float betK = 1;



	
	// Constructors
	public AIProfile() {
		
	}
	
	// Static profile builders
	// Helper methods that contruct some standard / template profiles for use
	// Templates are used extensively from the AI Manager. get game for use
	public static AIProfile template_low () {
		// Cautious template: no bluffing or cheating, a high risk ceiling, and it can forget 10%
		// of played cards.
		AIProfile profile = new AIProfile();
        profile.betPolicy = BetPolicy.OldSetteEMezzoGame;
        profile.BLUFF_PROBABILITY = 0f;
        profile.DARE_FACTOR = .05f;
        profile.MAX_RISK_ACCEPTANCE = .65f;
        profile.MIN_WIN_ACCEPTANCE = .2f;
        profile.CHEAT_PROBABILITY = 0f;
        profile.CARD_REMEMBER_PROBABILITY = 0.9f;
        profile.TRY_TO_FORESEE_CARD = false;
        return profile;
	}
	
	public static AIProfile template_mid () {
		AIProfile profile = new AIProfile();
        profile.betPolicy = BetPolicy.OldSetteEMezzoGame;
        profile.BLUFF_PROBABILITY = 0f;
        profile.DARE_FACTOR = .05f;
        profile.MAX_RISK_ACCEPTANCE = .55f;
        profile.MIN_WIN_ACCEPTANCE = .2f;
        profile.CHEAT_PROBABILITY = 0f;
        profile.CARD_REMEMBER_PROBABILITY = 0.99f;
        profile.TRY_TO_FORESEE_CARD = true;
        return profile;
	}	
	
	/// <summary>
	/// Hardest template: a lower risk ceiling but more daring, 15% peeking, and perfect card
	/// memory.
	/// </summary>
	public static AIProfile template_high() {
		return new AIProfile() {
            betPolicy = BetPolicy.OldSetteEMezzoGame,
            BLUFF_PROBABILITY = 0.2f,
            DARE_FACTOR = .2f,
            MAX_RISK_ACCEPTANCE = .45f,
            MIN_WIN_ACCEPTANCE = .2f,
            CHEAT_PROBABILITY = 0.15f,
            CARD_REMEMBER_PROBABILITY = 1f,
            TRY_TO_FORESEE_CARD = true
		};
	}

}
