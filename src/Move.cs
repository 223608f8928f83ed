using UnityEngine;
using System;
using SimpleJSON;

public class Move {
	public enum Type {
		FORCE_MOVE,
		PLAY_CARD,
		PLAY_LAST_CARD,
		INITIALIZE,
		END_MATCH,
		LAST_ROUND,
		BOT,
		CHAT_MESSAGE,
		ERROR,
		DEBUG,
		RECOVER,
		BET,
		ASK_CARD,
		STAY,
		CURR_PLAYER, // Aviso o usuario de qual eh o jogador da vez ao reconectar
		NEW_HAND, // Aviso os jogadores de uma nova mao, para que mudemos a cor das cartas
		NEW_DECK,
	}
	
	public int id;
	public Type type;
	public string sender_id;
	public string move = string.Empty;
	public string messageGUID = string.Empty;
	
	// Required to instanciate from JSON utils
	public Move() {}
	
	public Move(int i, Type t, string s, string m) {
		id = i;
		type = t;
		sender_id = s;
		move = m;
	}
	
	public JSONNode JSON {
		get {
			// A Move with an empty move string has no JSON form; callers get null and must handle
			// it.
			if (move.Equals(string.Empty)) return null;
			
			JSONClass join = new JSONClass();
			join["id"].AsInt = id;
			join["sender_id"] = sender_id;
			join["type"] = type.ToString();
			join["move"] = move;
			join["messageGUID"] = messageGUID;
			return join;
		}
	}
	
	public override string ToString() {
		return string.Format("========== MOVE ==========\nType: {0, -15}\nID: {1, -15}\nSenderID: {2, -15}\nMove: {3, -20}\nMessageGUID: {4, -25}", type, id, sender_id, move, messageGUID);
	}
	
	/// <summary>
	/// A forced move carries no payload, so its JSON property returns null.
	/// </summary>
	public static Move ForceMove() {
		Move m = new Move();
		m.type = Type.FORCE_MOVE;
		m.move = string.Empty;
		m.id = 0;
		m.sender_id = AppWarpManager.AppWarpID;
		m.messageGUID = string.Empty;
		return m;
	}
	
	public static Move FromJson(string move) {
		// Ancient AppWarp bug (RIP), needed fixes
		move = move.Replace(@"\", string.Empty);
		move = move.Replace("\"{", "{");
		move = move.Replace("}\"", "}");
		
		Move m = new Move();
		JSONNode json = SimpleJSON.JSON.Parse(move);
		// ToString keeps the move node as raw JSON text (with quotes for a string), not its
		// unquoted value.
		m.move = json["move"].ToString();
		// Enum.Parse throws on a type name not in Type, so both ends must share the same enum
		// names.
		m.type = (Type)Enum.Parse(typeof(Type), json["type"].Value);
		m.id = json["id"].AsInt;
		m.sender_id = json["sender_id"].Value;
		m.messageGUID = json["messageGUID"].Value;
		return m;
	}
}
