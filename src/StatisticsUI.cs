/*
 * Builds a statistics screen with single player, multiplayer and Bluetooth panels, each showing
 * counts, percentages and progress bars read from StatisticsManager.MyStatistics plus a stored
 * credit balance. Awake walks a fixed child hierarchy by name to cache the labels and bars, and
 * gathers the horizontal scroll view and the per-panel ones from StatsDragManager. It then calls
 * Reset and Fill in that order. Reset writes zero text and values and rewinds the scroll views.
 * Fill computes each ratio once and starts coroutines that count the labels, percentages and bars
 * up from zero over several frames. Fill reads the statistics at call time, so calling Reset then
 * Fill again replays the animation with current numbers.
 */
using UnityEngine;
using System.Collections;

public class StatisticsUI : MonoBehaviour
{

    // labels

    UILabel SinglePlayer2pWins;
    UILabel Multiplayer2pWins;
    UILabel Bluetooth2pWins;

    UILabel SinglePlayerTotalWins;

    UILabel SinglePlayer3pWins;
    UILabel Multiplayer3pWins;
    UILabel Bluetooth3pWins;

    UILabel  MultiplayerTotalWins;

    UILabel SinglePlayer4pWins;
    UILabel Multiplayer4pWins;
    UILabel Bluetooth4pWins;

    UILabel BluetoothTotalWins;

    UILabel SinglePlayed2p;
    UILabel SinglePlayed4p;
    UILabel SetteEMezzoSingle2p;
    UILabel SetteEMezzoSingle4p;
    UILabel SetteEMezzoMulti;
    UILabel SetteEMezzoBluetooth2p;
    UILabel SetteEMezzoBluetooth3p;
    UILabel SetteEMezzoBluetooth4p;
    UILabel SballatoSingle2p;
    UILabel SballatoSingle4p;
    UILabel SballatoMulti;
    UILabel SballatoBluetooth2p;
    UILabel SballatoBluetooth3p;
    UILabel SballatoBluetooth4p;

    /// <summary>
    /// Percent labels show a whole-number percentage followed by a % sign, written by FillPercent
    /// from the same ratio that drives the matching bar.
    /// </summary>
    UILabel SetteEMezzoSingle2pPercent;
    UILabel SballatoSingle2pPercent;
    UILabel SetteEMezzoSingle4pPercent;
    UILabel Multiplayer2pWinsPercent;
    UILabel Bluetooth2pWinsPercent;
    UILabel SinglePlayerTotalWinsPercent;
    UILabel SinglePlayer2pWinsPercent;
    UILabel SinglePlayer3pWinsPercent;
    UILabel Multiplayer3pWinsPercent;
    UILabel Bluetooth3pWinsPercent;
    UILabel MultiplayerTotalWinsPercent;
    UILabel SinglePlayer4pWinsPercent;
    UILabel Multiplayer4pWinsPercent;
    UILabel Bluetooth4pWinsPercent;
    UILabel BluetoothTotalWinsPercent;

    UILabel BriscoleSinglePercent;
    UILabel BriscoleMultiPercent;
    UILabel BriscoleBluetoothPercent;
    UILabel CarichiSinglePercent;
    UILabel CarichiMultiPercent;
    UILabel CarichiBluetoothPercent;
    UILabel PuntiSinglePercent;
    UILabel PuntiMultiPercent;
    UILabel PuntiBluetoothPercent;
    UILabel SballatoSingle4pPercent;
    UILabel SetteEMezzoMultiPercent;
    UILabel SballatoMultiPercent;
    UILabel SetteEMezzoBluetooth2pPercent;
    UILabel SetteEMezzoBluetooth3pPercent;
    UILabel SetteEMezzoBluetooth4pPercent;
    UILabel SballatoBluetooth2pPercent;
    UILabel SballatoBluetooth3pPercent;
    UILabel SballatoBluetooth4pPercent;

    /// <summary>
    /// Saldo labels show the credit balance read from BetterPrefs in Fill, not a figure from
    /// MyStatistics.
    /// </summary>
    UILabel SinglePlayerSaldo;
    UILabel MultiplayerSaldo;
    UILabel BluetoothSaldo;

    // Bars

    UIProgressBar SinglePlayer2pWinsBar;
    /// <summary>
    /// Progress bars take the fill fraction computed in Fill; FillBar animates them from 0 up to
    /// that fraction.
    /// </summary>
    UIProgressBar Multiplayer2pWinsBar;
    UIProgressBar Bluetooth2pWinsBar;

    UIProgressBar SinglePlayerTotalWinsBar;

    UIProgressBar SinglePlayer3pWinsBar;
    UIProgressBar Multiplayer3pWinsBar;
    UIProgressBar Bluetooth3pWinsBar;

    UIProgressBar  MultiplayerTotalWinsBar;

    UIProgressBar SinglePlayer4pWinsBar;
    UIProgressBar Multiplayer4pWinsBar;
    UIProgressBar Bluetooth4pWinsBar;

    UIProgressBar BluetoothTotalWinsBar;

    UIProgressBar BriscoleSingleBar;
    UIProgressBar BriscoleMultiBar;
    UIProgressBar BriscoleBluetoothBar;
    UIProgressBar CarichiSingleBar;
    UIProgressBar CarichiMultiBar;
    UIProgressBar CarichiBluetoothBar;
    UIProgressBar PuntiSingleBar;
    UIProgressBar PuntiMultiBar;
    UIProgressBar PuntiBluetoothBar;
    UIProgressBar SetteEMezzoSingle2pBar;
    UIProgressBar SballatoSingle2pBar;
    UIProgressBar SetteEMezzoSingle4pBar;
    UIProgressBar SballatoSingle4pBar;
    UIProgressBar SetteEMezzoMultiBar;
    UIProgressBar SballatoMultiBar;
    UIProgressBar SetteEMezzoBluetooth2pBar;
    UIProgressBar SetteEMezzoBluetooth3pBar;
    UIProgressBar SetteEMezzoBluetooth4pBar;
    UIProgressBar SballatoBluetooth2pBar;
    UIProgressBar SballatoBluetooth3pBar;
    UIProgressBar SballatoBluetooth4pBar;

    // scrolls

    UIScrollView[] scrolls;

    /// <summary>
    /// Every lookup uses Transform.Find with an exact child name, so renaming or moving an object
    /// in the hierarchy makes Find return null and the next Find or GetComponent call on it throws.
    /// </summary>
    void Awake()
    {
        // scroll first points at the single-player panel and is reassigned below for the
        // multiplayer and Bluetooth panels, each of which holds a Stats block and a Saldo block.
        Transform scroll = transform.Find("Horizontal").Find("Single Player").Find("Scroll View");
        // The Drag child must carry a StatsDragManager; only its public drags array is read here.
        StatsDragManager drag = transform.Find("Drag").GetComponent<StatsDragManager>();

        // Slot 0 holds the outer horizontal scroll view and slots 1 to n follow drag.drags in
        // order, so Reset can rewind all of them in one loop; three entries in drags give a
        // four-element array.
        scrolls = new UIScrollView[drag.drags.Length + 1];
        scrolls[0] = transform.Find("Horizontal").GetComponent<UIScrollView>();

        for (int i = 0; i < drag.drags.Length; i++)
        {
            // Each UIDragScrollView names the UIScrollView it forwards drags to, and that scroll
            // view is the one stored.
            scrolls[i + 1] = drag.drags[i].scrollView;
        }

        Transform main = scroll.Find("Stats");

        Transform sub = main.Find("2p_handsPlayed");

        sub = main.Find("2p_handsWon");
        // Each stat row is a child holding Total, Percent and Bar children; this three-lookup
        // pattern repeats for every row below.
        SinglePlayer2pWins = sub.Find("Total").GetComponent<UILabel>();
        SinglePlayer2pWinsPercent = sub.Find("Percent").GetComponent<UILabel>();
        SinglePlayer2pWinsBar = sub.Find("Bar").GetComponent<UIProgressBar>();

        sub = main.Find("2p_setteEMezzo");
        SetteEMezzoSingle2p = sub.Find("Total").GetComponent<UILabel>();
        SetteEMezzoSingle2pPercent = sub.Find("Percent").GetComponent<UILabel>();
        SetteEMezzoSingle2pBar = sub.Find("Bar").GetComponent<UIProgressBar>();

        sub = main.Find("2p_sballato");
        SballatoSingle2p = sub.Find("Total").GetComponent<UILabel>();
        SballatoSingle2pPercent = sub.Find("Percent").GetComponent<UILabel>();
        SballatoSingle2pBar = sub.Find("Bar").GetComponent<UIProgressBar>();

        sub = main.Find("4p_handsWon");
        SinglePlayer4pWins = sub.Find("Total").GetComponent<UILabel>();
        SinglePlayer4pWinsPercent = sub.Find("Percent").GetComponent<UILabel>();
        SinglePlayer4pWinsBar = sub.Find("Bar").GetComponent<UIProgressBar>();

        sub = main.Find("4p_setteEMezzo");
        SetteEMezzoSingle4p = sub.Find("Total").GetComponent<UILabel>();
        SetteEMezzoSingle4pPercent = sub.Find("Percent").GetComponent<UILabel>();
        SetteEMezzoSingle4pBar = sub.Find("Bar").GetComponent<UIProgressBar>();

        sub = main.Find("4p_sballato");
        SballatoSingle4p = sub.Find("Total").GetComponent<UILabel>();
        SballatoSingle4pPercent = sub.Find("Percent").GetComponent<UILabel>();
        SballatoSingle4pBar = sub.Find("Bar").GetComponent<UIProgressBar>();

        // The balance row sits beside Stats under the same Scroll View and has only a Total label,
        // with no percent or bar.
        main = scroll.Find("Saldo");
        sub = main.Find("Saldo").Find("Total");
        SinglePlayerSaldo = sub.GetComponent<UILabel>();

        //MULTIPLAYER
        scroll = transform.Find("Horizontal").Find("Multiplayer").Find("Scroll View");

        // The multiplayer Stats block has only 2p rows: wins, SetteEMezzo and Sballato.
        main = scroll.Find("Stats");

        sub = main.Find("2p_handsWon");
        Multiplayer2pWins = sub.Find("Total").GetComponent<UILabel>();
        Multiplayer2pWinsPercent = sub.Find("Percent").GetComponent<UILabel>();
        Multiplayer2pWinsBar = sub.Find("Bar").GetComponent<UIProgressBar>();

        sub = main.Find("2p_setteEMezzo");
        SetteEMezzoMulti = sub.Find("Total").GetComponent<UILabel>();
        SetteEMezzoMultiPercent = sub.Find("Percent").GetComponent<UILabel>();
        SetteEMezzoMultiBar = sub.Find("Bar").GetComponent<UIProgressBar>();

        sub = main.Find("2p_sballato");
        SballatoMulti = sub.Find("Total").GetComponent<UILabel>();
        SballatoMultiPercent = sub.Find("Percent").GetComponent<UILabel>();
        SballatoMultiBar = sub.Find("Bar").GetComponent<UIProgressBar>();

        main = scroll.Find("Saldo");
        sub = main.Find("Saldo").Find("Total");
        MultiplayerSaldo = sub.GetComponent<UILabel>();

        //BLUETOOTH
        scroll = transform.Find("Horizontal").Find("Bluetooth").Find("Scroll View");

        // The Bluetooth Stats block has 2p, 3p and 4p rows for wins, SetteEMezzo and Sballato,
        // nine rows in all.
        main = scroll.Find("Stats");

        sub = main.Find("2p_handsWon");
        Bluetooth2pWins = sub.Find("Total").GetComponent<UILabel>();
        Bluetooth2pWinsPercent = sub.Find("Percent").GetComponent<UILabel>();
        Bluetooth2pWinsBar = sub.Find("Bar").GetComponent<UIProgressBar>();

        sub = main.Find("2p_setteEMezzo");
        SetteEMezzoBluetooth2p = sub.Find("Total").GetComponent<UILabel>();
        SetteEMezzoBluetooth2pPercent = sub.Find("Percent").GetComponent<UILabel>();
        SetteEMezzoBluetooth2pBar = sub.Find("Bar").GetComponent<UIProgressBar>();

        sub = main.Find("2p_sballato");
        SballatoBluetooth2p = sub.Find("Total").GetComponent<UILabel>();
        SballatoBluetooth2pPercent = sub.Find("Percent").GetComponent<UILabel>();
        SballatoBluetooth2pBar = sub.Find("Bar").GetComponent<UIProgressBar>();

        sub = main.Find("3p_handsWon");
        Bluetooth3pWins = sub.Find("Total").GetComponent<UILabel>();
        Bluetooth3pWinsPercent = sub.Find("Percent").GetComponent<UILabel>();
        Bluetooth3pWinsBar = sub.Find("Bar").GetComponent<UIProgressBar>();

        sub = main.Find("3p_setteEMezzo");
        SetteEMezzoBluetooth3p = sub.Find("Total").GetComponent<UILabel>();
        SetteEMezzoBluetooth3pPercent = sub.Find("Percent").GetComponent<UILabel>();
        SetteEMezzoBluetooth3pBar = sub.Find("Bar").GetComponent<UIProgressBar>();

        sub = main.Find("3p_sballato");
        SballatoBluetooth3p = sub.Find("Total").GetComponent<UILabel>();
        SballatoBluetooth3pPercent = sub.Find("Percent").GetComponent<UILabel>();
        SballatoBluetooth3pBar = sub.Find("Bar").GetComponent<UIProgressBar>();

        sub = main.Find("4p_handsWon");
        Bluetooth4pWins = sub.Find("Total").GetComponent<UILabel>();
        Bluetooth4pWinsPercent = sub.Find("Percent").GetComponent<UILabel>();
        Bluetooth4pWinsBar = sub.Find("Bar").GetComponent<UIProgressBar>();

        sub = main.Find("4p_setteEMezzo");
        SetteEMezzoBluetooth4p = sub.Find("Total").GetComponent<UILabel>();
        SetteEMezzoBluetooth4pPercent = sub.Find("Percent").GetComponent<UILabel>();
        SetteEMezzoBluetooth4pBar = sub.Find("Bar").GetComponent<UIProgressBar>();

        sub = main.Find("4p_sballato");
        SballatoBluetooth4p = sub.Find("Total").GetComponent<UILabel>();
        SballatoBluetooth4pPercent = sub.Find("Percent").GetComponent<UILabel>();
        SballatoBluetooth4pBar = sub.Find("Bar").GetComponent<UIProgressBar>();

        main = scroll.Find("Saldo");
        sub = main.Find("Saldo").Find("Total");
        BluetoothSaldo = sub.GetComponent<UILabel>();



        // Reset has to run before Fill: when a stat is zero, the fill coroutines never enter their
        // loop and never write, so the zero text or value left by Reset is what stays on screen.
        Reset();
        Fill();
    }

    /// <summary>
    /// Writes "0", "0%" or a bar value of 0 to the fields listed here, sets the three balance
    /// labels to "0" and rewinds each cached scroll view. It changes no statistics data and stops
    /// no running fill coroutines.
    /// </summary>
    public void Reset()
    {
        SinglePlayer2pWins.text = "0";
        SinglePlayer4pWins.text = "0";

        SetteEMezzoSingle2p.text = "0";
        SballatoSingle2p.text = "0";
        SetteEMezzoSingle4p.text = "0";
        SballatoSingle4p.text = "0";

        SinglePlayer2pWinsPercent.text = "0%";
        SinglePlayer4pWinsPercent.text = "0%";

        SetteEMezzoSingle2pPercent.text = "0%";
        SetteEMezzoSingle4pPercent.text = "0%";

        SinglePlayer2pWinsBar.value = 0;
        SinglePlayer4pWinsBar.value = 0;

        SballatoSingle2pBar.value = 0;
        SballatoSingle4pBar.value = 0;

        Multiplayer2pWins.text = "0";

        SetteEMezzoMulti.text = "0";
        SballatoMulti.text =  "0";
        
        Multiplayer2pWinsPercent.text = "0%";

        SetteEMezzoMultiPercent.text =  "0%";
        SballatoMultiPercent.text =  "0%";

        Multiplayer2pWinsBar.value = 0;

        SetteEMezzoMultiBar.value = 0;
        SballatoMultiBar.value = 0;

        Bluetooth2pWins.text = "0";
        Bluetooth3pWins.text = "0";
        Bluetooth4pWins.text = "0";

        SetteEMezzoBluetooth2p.text = "0";
        SballatoBluetooth2p.text = "0";
        
        SetteEMezzoBluetooth3p.text = "0";
        SballatoBluetooth3p.text = "0";
        
        SetteEMezzoBluetooth4p.text = "0";
        SballatoBluetooth4p.text = "0";

        Bluetooth2pWinsPercent.text = "0%";
        Bluetooth3pWinsPercent.text = "0%";
        Bluetooth4pWinsPercent.text = "0%";

        SetteEMezzoBluetooth2pPercent.text = "0%";
        SetteEMezzoBluetooth3pPercent.text = "0%";
        SetteEMezzoBluetooth4pPercent.text = "0%";

        SballatoBluetooth2pPercent.text = "0%";
        SballatoBluetooth3pPercent.text = "0%";
        SballatoBluetooth4pPercent.text = "0%";

        Bluetooth2pWinsBar.value = 0;
        Bluetooth3pWinsBar.value = 0;
        Bluetooth4pWinsBar.value = 0;
        
        SetteEMezzoBluetooth2pBar.value = 0;
        SetteEMezzoBluetooth3pBar.value = 0;
        SetteEMezzoBluetooth4pBar.value = 0;
        
        SballatoBluetooth2pBar.value = 0;
        SballatoBluetooth3pBar.value = 0;
        SballatoBluetooth4pBar.value = 0;

        SinglePlayerSaldo.text = "0";
        MultiplayerSaldo.text = "0";
        BluetoothSaldo.text = "0";

        // Horizontal scroll view first, then the per-panel ones in the order StatsDragManager
        // lists them; each goes back to its start position.
        for (int i = 0; i < scrolls.Length; i++)
        {
            scrolls[i].ResetPosition();
        }
    }

    /// <summary>
    /// Reads the counts from StatisticsManager.MyStatistics and, for each row, starts FillLabel for
    /// the count, FillBar for the ratio and FillPercent for the ratio times 100 rounded to an int.
    /// The coroutines all run on this MonoBehaviour at the same time, so the screen animates
    /// together: about ten frames for large values and fewer for small ones.
    /// </summary>
    public void Fill()
    {
        StartCoroutine(FillLabel(SinglePlayer2pWins, StatisticsManager.MyStatistics.SingleWins2p));
        StartCoroutine(FillLabel(SinglePlayer4pWins, StatisticsManager.MyStatistics.SingleWins4p));

        // The ratio is set to 0 without dividing whenever the numerator is 0, which also covers a
        // games-played total of 0 before any game. For example, 3 wins out of 4 played gives 0.75,
        // a bar at 0.75 and a label of 75%.
        float value = StatisticsManager.MyStatistics.SingleWins2p == 0 ? 0 : (float)StatisticsManager.MyStatistics.SingleWins2p / (float)StatisticsManager.MyStatistics.SinglePlayed2p;
        StartCoroutine(FillBar(SinglePlayer2pWinsBar, value));
        // The percent uses the same ratio as the bar, rounded to the nearest whole number, so bar
        // and text agree.
        StartCoroutine(FillPercent(SinglePlayer2pWinsPercent, Mathf.RoundToInt(value * 100)));

        value = StatisticsManager.MyStatistics.SingleWins4p == 0 ? 0 : (float)StatisticsManager.MyStatistics.SingleWins4p / (float)StatisticsManager.MyStatistics.SinglePlayed4p;
        StartCoroutine(FillBar(SinglePlayer4pWinsBar, value));
        StartCoroutine(FillPercent(SinglePlayer4pWinsPercent, Mathf.RoundToInt(value * 100)));

        // Single-player SetteEMezzo and Sballato ratios divide by the same 2p or 4p games-played
        // count as the win ratio for that player number.
        StartCoroutine(FillLabel(SetteEMezzoSingle2p, StatisticsManager.MyStatistics.SingleSetteEMezzo2p));
        value = StatisticsManager.MyStatistics.SingleSetteEMezzo2p == 0 ? 0 : (float)StatisticsManager.MyStatistics.SingleSetteEMezzo2p / (float)StatisticsManager.MyStatistics.SinglePlayed2p;
        StartCoroutine(FillBar(SetteEMezzoSingle2pBar, value));
        StartCoroutine(FillPercent(SetteEMezzoSingle2pPercent, Mathf.RoundToInt(value * 100)));
        
        StartCoroutine(FillLabel(SetteEMezzoSingle4p, StatisticsManager.MyStatistics.SingleSetteEMezzo4p));
        value = StatisticsManager.MyStatistics.SingleSetteEMezzo4p == 0 ? 0 : (float)StatisticsManager.MyStatistics.SingleSetteEMezzo4p / (float)StatisticsManager.MyStatistics.SinglePlayed4p;
        StartCoroutine(FillBar(SetteEMezzoSingle4pBar, value));
        StartCoroutine(FillPercent(SetteEMezzoSingle4pPercent, Mathf.RoundToInt(value * 100)));

        StartCoroutine(FillLabel(SballatoSingle2p, StatisticsManager.MyStatistics.SingleSballato2p));
        value = StatisticsManager.MyStatistics.SingleSballato2p == 0 ? 0 : (float)StatisticsManager.MyStatistics.SingleSballato2p / (float)StatisticsManager.MyStatistics.SinglePlayed2p;
        StartCoroutine(FillBar(SballatoSingle2pBar, value));
        StartCoroutine(FillPercent(SballatoSingle2pPercent, Mathf.RoundToInt(value * 100)));

        StartCoroutine(FillLabel(SballatoSingle4p, StatisticsManager.MyStatistics.SingleSballato4p));
        value = StatisticsManager.MyStatistics.SingleSballato4p == 0 ? 0 : (float)StatisticsManager.MyStatistics.SingleSballato4p / (float)StatisticsManager.MyStatistics.SinglePlayed4p;
        StartCoroutine(FillBar(SballatoSingle4pBar, value));
        StartCoroutine(FillPercent(SballatoSingle4pPercent, Mathf.RoundToInt(value * 100)));

        StartCoroutine(FillLabel(Multiplayer2pWins, StatisticsManager.MyStatistics.MultiWins2p));
        // All three multiplayer ratios divide by MultiPlayed2p.
        value = StatisticsManager.MyStatistics.MultiWins2p == 0 ? 0 : (float)StatisticsManager.MyStatistics.MultiWins2p / (float)StatisticsManager.MyStatistics.MultiPlayed2p;
        StartCoroutine(FillBar(Multiplayer2pWinsBar, value));
        StartCoroutine(FillPercent(Multiplayer2pWinsPercent, Mathf.RoundToInt(value * 100)));
        
        StartCoroutine(FillLabel(SetteEMezzoMulti, StatisticsManager.MyStatistics.MultiSetteEMezzo));
        value = StatisticsManager.MyStatistics.MultiSetteEMezzo == 0 ? 0 : (float)StatisticsManager.MyStatistics.MultiSetteEMezzo / (float)StatisticsManager.MyStatistics.MultiPlayed2p;
        StartCoroutine(FillBar(SetteEMezzoMultiBar, value));
        StartCoroutine(FillPercent(SetteEMezzoMultiPercent, Mathf.RoundToInt(value * 100)));

        StartCoroutine(FillLabel(SballatoMulti, StatisticsManager.MyStatistics.MultiSballato));
        value = StatisticsManager.MyStatistics.MultiSballato == 0 ? 0 : (float)StatisticsManager.MyStatistics.MultiSballato / (float)StatisticsManager.MyStatistics.MultiPlayed2p;
        StartCoroutine(FillBar(SballatoMultiBar, value));
        StartCoroutine(FillPercent(SballatoMultiPercent, Mathf.RoundToInt(value * 100)));


        StartCoroutine(FillLabel(Bluetooth2pWins, StatisticsManager.MyStatistics.BTWins2p));
        StartCoroutine(FillLabel(Bluetooth3pWins, StatisticsManager.MyStatistics.BTWins3p));
        StartCoroutine(FillLabel(Bluetooth4pWins, StatisticsManager.MyStatistics.BTWins4p));
        // Each Bluetooth win ratio divides by the games-played count for its own player number:
        // BTPlayed2p, BTPlayed3p or BTPlayed4p.
        value = StatisticsManager.MyStatistics.BTWins2p == 0 ? 0 : (float)StatisticsManager.MyStatistics.BTWins2p / (float)StatisticsManager.MyStatistics.BTPlayed2p;
        StartCoroutine(FillBar(Bluetooth2pWinsBar, value));
        StartCoroutine(FillPercent(Bluetooth2pWinsPercent, Mathf.RoundToInt(value * 100)));
        value = StatisticsManager.MyStatistics.BTWins3p == 0 ? 0 : (float)StatisticsManager.MyStatistics.BTWins3p / (float)StatisticsManager.MyStatistics.BTPlayed3p;
        StartCoroutine(FillBar(Bluetooth3pWinsBar, value));
        StartCoroutine(FillPercent(Bluetooth3pWinsPercent, Mathf.RoundToInt(value * 100)));
        value = StatisticsManager.MyStatistics.BTWins4p == 0 ? 0 : (float)StatisticsManager.MyStatistics.BTWins4p / (float)StatisticsManager.MyStatistics.BTPlayed4p;
        StartCoroutine(FillBar(Bluetooth4pWinsBar, value));
        StartCoroutine(FillPercent(Bluetooth4pWinsPercent, Mathf.RoundToInt(value * 100)));

        StartCoroutine(FillLabel(SetteEMezzoBluetooth2p, StatisticsManager.MyStatistics.BTSetteEMezzo2p));
        // Unlike the Bluetooth win ratios above, the Bluetooth SetteEMezzo and Sballato ratios
        // here and below divide by the single BTPlayed total for every player number.
        value = StatisticsManager.MyStatistics.BTSetteEMezzo2p == 0 ? 0 : (float)StatisticsManager.MyStatistics.BTSetteEMezzo2p / (float)StatisticsManager.MyStatistics.BTPlayed;
        StartCoroutine(FillBar(SetteEMezzoBluetooth2pBar, value));
        StartCoroutine(FillPercent(SetteEMezzoBluetooth2pPercent, Mathf.RoundToInt(value * 100)));

        StartCoroutine(FillLabel(SetteEMezzoBluetooth3p, StatisticsManager.MyStatistics.BTSetteEMezzo3p));
        value = StatisticsManager.MyStatistics.BTSetteEMezzo3p == 0 ? 0 : (float)StatisticsManager.MyStatistics.BTSetteEMezzo3p / (float)StatisticsManager.MyStatistics.BTPlayed;
        StartCoroutine(FillBar(SetteEMezzoBluetooth3pBar, value));
        StartCoroutine(FillPercent(SetteEMezzoBluetooth3pPercent, Mathf.RoundToInt(value * 100)));

        StartCoroutine(FillLabel(SetteEMezzoBluetooth4p, StatisticsManager.MyStatistics.BTSetteEMezzo4p));
        value = StatisticsManager.MyStatistics.BTSetteEMezzo4p == 0 ? 0 : (float)StatisticsManager.MyStatistics.BTSetteEMezzo4p / (float)StatisticsManager.MyStatistics.BTPlayed;
        StartCoroutine(FillBar(SetteEMezzoBluetooth4pBar, value));
        StartCoroutine(FillPercent(SetteEMezzoBluetooth4pPercent, Mathf.RoundToInt(value * 100)));

        StartCoroutine(FillLabel(SballatoBluetooth2p, StatisticsManager.MyStatistics.BTSballato2p));
        value = StatisticsManager.MyStatistics.BTSballato2p == 0 ? 0 : (float)StatisticsManager.MyStatistics.BTSballato2p / (float)StatisticsManager.MyStatistics.BTPlayed;
        StartCoroutine(FillBar(SballatoBluetooth2pBar, value));
        StartCoroutine(FillPercent(SballatoBluetooth2pPercent, Mathf.RoundToInt(value * 100)));
        
        StartCoroutine(FillLabel(SballatoBluetooth3p, StatisticsManager.MyStatistics.BTSballato3p));
        value = StatisticsManager.MyStatistics.BTSballato3p == 0 ? 0 : (float)StatisticsManager.MyStatistics.BTSballato3p / (float)StatisticsManager.MyStatistics.BTPlayed;
        StartCoroutine(FillBar(SballatoBluetooth3pBar, value));
        StartCoroutine(FillPercent(SballatoBluetooth3pPercent, Mathf.RoundToInt(value * 100)));
        
        StartCoroutine(FillLabel(SballatoBluetooth4p, StatisticsManager.MyStatistics.BTSballato4p));
        value = StatisticsManager.MyStatistics.BTSballato4p == 0 ? 0 : (float)StatisticsManager.MyStatistics.BTSballato4p / (float)StatisticsManager.MyStatistics.BTPlayed;
        StartCoroutine(FillBar(SballatoBluetooth4pBar, value));
        StartCoroutine(FillPercent(SballatoBluetooth4pPercent, Mathf.RoundToInt(value * 100)));

        // The three balance labels show the same stored credit, read through BetterPrefs with
        // 10000 as the default argument and formatted with the N format and
        // ScoreFormatter.SCORE_FORMAT. They are set at once, without a coroutine.
        SinglePlayerSaldo.text = BetterPrefs.GetInt(AppData.Prefs.Credit_Normal, 10000).ToString("N", ScoreFormatter.SCORE_FORMAT);
        MultiplayerSaldo.text = BetterPrefs.GetInt(AppData.Prefs.Credit_Normal, 10000).ToString("N", ScoreFormatter.SCORE_FORMAT);
        BluetoothSaldo.text = BetterPrefs.GetInt(AppData.Prefs.Credit_Normal, 10000).ToString("N", ScoreFormatter.SCORE_FORMAT);
    }

    /// <summary>
    /// Counts a label up from 0 to value, one step per frame. The step is value / 10 but at least
    /// 1, each intermediate value is rounded to a whole number, and the last step snaps to value
    /// exactly. For example, value 40 gives step 4 and shows 4, 8, … 36, 40 over ten frames. Value
    /// 3 uses step 1 and takes three frames. Value 0 never enters the loop and leaves the label
    /// untouched.
    /// </summary>
    IEnumerator FillLabel(UILabel label, int value)
    {
        float v = 0;
        float step = value / 10f;
        if (step < 1) step = 1;

        while (v < value)
        {
            if (v + step < value)
            {
                v = Mathf.RoundToInt(v + step);
            }
            else
            {
                v = value;
            }

            // v is a float holding whole numbers; the N format with UIElements.SCORE_FORMAT
            // decides the separators and decimal digits shown.
            label.text = v.ToString("N", UIElements.SCORE_FORMAT);
            // Yielding 0 resumes the loop on the next frame, so each step stays on screen for one
            // frame.
            yield return 0;
        }
    }

    /// <summary>
    /// Same count-up as FillLabel, but with an int counter and plain text plus a % sign. For
    /// example, value 50 gives step 5 and shows 5%, 10%, … 50%. Values below 10 advance by 1 each
    /// frame, and 0 leaves the label untouched.
    /// </summary>
    IEnumerator FillPercent(UILabel label, int value)
    {
        int v = 0;
        float step = value / 10f;
        if (step < 1) step = 1;

        while (v < value)
        {
            if (v + step < value)
            {
                v = Mathf.RoundToInt(v + step);
            }
            else
            {
                v = value;
            }

            label.text = v.ToString() + "%";
            yield return 0;
        }
    }

    /// <summary>
    /// Advances the bar by value / 10 per frame without rounding, with a floor of 0.01 so small
    /// ratios still finish quickly; the last step snaps to value exactly. For example, 0.75 gives
    /// step 0.075 and reaches 0.75 in about ten frames, while 0.05 uses step 0.01 and takes about
    /// five. A ratio of 0 skips the loop and leaves the bar as it was.
    /// </summary>
    IEnumerator FillBar(UIProgressBar bar, float value)
    {
        float v = 0;
        float step = value / 10f;
        if (step < 0.01f) step = 0.01f;

        while (v < value)
        {
            if (v + step < value)
            {
                v += step;
            }
            else
            {
                v = value;
            }

            bar.value = v;
            yield return 0;
        }
    }
}
