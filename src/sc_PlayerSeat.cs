using UnityEngine;

/// <summary>
/// A seat at the table. Each seat enters Players' list when it wakes and leaves it when destroyed;
/// nextSeat links the seats in a ring that Players walks to set the play order. The seat's card
/// pool, chips manager and player info are its children.
/// </summary>
public class sc_PlayerSeat : MonoBehaviour
{
    public enum SeatType { CurrentPlayer, Opponent, Remote, NotPlaying }

    public SeatType seatType;
    public Player currentPlayer;
    public sc_PlayerSeat nextSeat;
    public sc_CardPool cardPool;

    void Awake()
    {
        if (cardPool == null)
            cardPool = GetComponentInChildren<sc_CardPool>();
        Players.RegisterPlayerSeat(this);
    }

    void OnDestroy()
    {
        Players.UnregisterPlayerSeat(this);
    }
}
