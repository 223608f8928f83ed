/*
 * Each frame, once the pool's card count changes and the last card's lerper is disabled, it moves
 * a target left of the parent by a share of card widths and eases this object toward it.
 */
using UnityEngine;

public class sc_CardPoolPosFixer : MonoBehaviour {

public sc_CardPool cardPool;
public float fixingSpeed = 1.5f;
public int maxShiftCardCount;
public float shiftPercentage;

private int lastCardsCount = 0;
private Vector3 targetPosition = Vector3.zero;

public sc_ScreenResManager screenResManager;

    void Start()
    {
        targetPosition = transform.position;
    }

	// Update is called once per frame
	void Update () {
        if (cardPool.cards.Count!=lastCardsCount || screenResManager.signal_ChangedScreenRes)
        {
            // Until the last card's lerper is disabled, lastCardsCount stays stale, so the check
            // repeats.
            if ((cardPool.GetLastCard() != null && !cardPool.GetLastCard().GetComponent<sc_Lerper>().enabled) || screenResManager.signal_ChangedScreenRes)
            {

                float shiftFactor = 0;
                // Example: shiftPercentage 0.5, maxShiftCardCount 3, five cards gives 0.5*min(4,3)
                // = 1.5 card widths.
                shiftFactor = shiftPercentage*Mathf.Min(Mathf.Max(0,cardPool.cards.Count-1),maxShiftCardCount);

                // An empty pool keeps the previous target.
                if (cardPool.cards.Count > 0)
                {
                    Vector3 parentPos = Vector3.zero;
                    if (transform.parent != null)
                        parentPos = transform.parent.position;

                    targetPosition = parentPos + Vector3.left * shiftFactor * cardPool.CalculateCardSize().x;
                }

                if (!screenResManager.signal_ChangedScreenRes)
                {
                    lastCardsCount = cardPool.cards.Count;
                }
            }
        }
        if (transform.position != targetPosition)
        {
            transform.position = Vector3.Lerp(transform.position,targetPosition,Time.deltaTime * fixingSpeed);
        }
	}
}
