using UnityEngine;

// The "AI Root" object of the game scene: each frame it hands every CPU player's AIBrain the
// frame time, which is what makes the AI bet and move. GamePauser disables it while paused.
public class sc_AIRoot : MonoBehaviour
{
    private void Update()
    {
        for (int i = 0; i < Players.players.Count; i++)
        {
            if (Players.players[i].AIBrain != null)
                Players.players[i].AIBrain.Update(Time.deltaTime);
        }
    }
}
