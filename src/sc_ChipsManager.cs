using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The chips of one seat: a chip appears at spawnPoint and slides onto the bet pool, where the chips
/// pile up; PayTo sends the pile to another spot (the dealer, or back to the winner).
/// A chip is a GameObject named after its value, with a sprite renderer, a "Value" child and a lerper.
/// </summary>
public class sc_ChipsManager : MonoBehaviour
{
    private const float CHIP_SPEED = 2f;
    private const float CHIP_STACK_OFFSET = 0.02f;

    public Transform spawnPoint;
    public Transform betPool;

    private List<GameObject> instantiatedChips_ = new List<GameObject>();
    public List<GameObject> instantiatedChips { get { return instantiatedChips_; } }
    public int chipsCount { get { return instantiatedChips_.Count; } }

    void Awake()
    {
        if (spawnPoint == null)
            spawnPoint = transform.Find("SpawnPoint");
        if (betPool == null)
            betPool = transform;
    }

    /// <summary>
    /// Spawns one chip of the bet value and moves it onto the pile after delay seconds.
    /// </summary>
    public void Bet(Rules.BetValues betValue, Player player, float delay, float scale)
    {
        int value = Rules.GetBetValue(betValue, player);
        GameObject chip = new GameObject("Chip_" + value);
        chip.AddComponent<SpriteRenderer>();
        GameObject label = new GameObject("Value");
        label.transform.parent = chip.transform;
        chip.transform.parent = transform;
        chip.transform.position = spawnPoint.position;
        chip.transform.localScale = Vector3.one * scale;

        sc_Lerper lerper = chip.AddComponent<sc_Lerper>();
        lerper.enabled = false;
        lerper.targetScale = scale;
        lerper.Go(betPool, Vector3.up * CHIP_STACK_OFFSET * instantiatedChips_.Count, delay, CHIP_SPEED * Options.animationSpeedMultiplier);
        instantiatedChips_.Add(chip);
    }

    /// <summary>
    /// The chips that make an amount, largest first, from the table's chip values; a rest smaller
    /// than the smallest chip is left out.
    /// </summary>
    public List<Rules.BetValues> GetFichesToAmount(int amount)
    {
        List<Rules.BetValues> fiches = new List<Rules.BetValues>();
        Rules.BetValues[] values = { Rules.BetValues.High, Rules.BetValues.Mid, Rules.BetValues.Low, Rules.BetValues.Min };
        foreach (Rules.BetValues v in values)
        {
            int chipValue = Rules.GetBetValue(v, null);
            while (chipValue > 0 && amount >= chipValue)
            {
                fiches.Add(v);
                amount -= chipValue;
            }
        }
        return fiches;
    }

    public void ClearBets()
    {
        foreach (GameObject chip in instantiatedChips_)
            Destroy(chip);
        instantiatedChips_.Clear();
    }

    /// <summary>
    /// Sends the whole pile to target after delay seconds; the chips leave this seat at once and,
    /// with destroyOnArrival, vanish when they get there.
    /// </summary>
    public void PayTo(Transform target, bool destroyOnArrival, float delay)
    {
        List<GameObject> paid = new List<GameObject>(instantiatedChips_);
        instantiatedChips_.Clear();
        foreach (GameObject chip in paid)
            chip.GetComponent<sc_Lerper>().Go(target, Vector3.zero, delay, CHIP_SPEED * Options.animationSpeedMultiplier);
        if (destroyOnArrival)
            StartCoroutine(DestroyOnArrival(paid));
    }

    private IEnumerator DestroyOnArrival(List<GameObject> chips)
    {
        yield return null;
        while (chips.Exists(c => c != null && c.GetComponent<sc_Lerper>().enabled))
            yield return null;
        foreach (GameObject chip in chips)
            Destroy(chip);
    }
}
