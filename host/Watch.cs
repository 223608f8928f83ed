// The start: what the screen would show, on the console. Label texts once they settle (counters
// roll for a while), cards as they turn face up, who sits at each seat, whose turn it is, and the
// buttons that can be tapped, by the names a line of input may give. Only the orientation on
// screen counts: the other copy of the UI is culled by the camera.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Host
{
    static class Watch
    {
        const float Settle = 0.25f;

        sealed class Shown
        {
            public string text, printed;
            public float since;
            public int seen;
        }

        static readonly Dictionary<UILabel, Shown> labels = new Dictionary<UILabel, Shown>();
        static readonly HashSet<sc_Card> faceUp = new HashSet<sc_Card>();
        static readonly Dictionary<sc_PlayerSeat, Player> seated = new Dictionary<sc_PlayerSeat, Player>();
        static readonly Shown buttons = new Shown();
        static Player turn;
        static int frame;

        public static void Reset()
        {
            labels.Clear();
            faceUp.Clear();
            seated.Clear();
            buttons.text = buttons.printed = null;
            turn = null;
        }

        public static void Poll()
        {
            Poll(false);
        }

        public static void Flush()
        {
            Poll(true);
        }

        static void Poll(bool flush)
        {
            frame++;
            float now = Time.time;
            string offScreen = UnityEngine.Screen.width > UnityEngine.Screen.height ? "Portrait" : "Landscape";

            foreach (sc_PlayerSeat seat in UnityEngine.Object.FindObjectsOfType<sc_PlayerSeat>())
            {
                Player before;
                seated.TryGetValue(seat, out before);
                if (before != seat.currentPlayer && seat.currentPlayer != null)
                    Console.WriteLine("[seat] " + seat.name + ": " + Who(seat.currentPlayer));
                seated[seat] = seat.currentPlayer;
            }
            if (Players.current != turn && Players.current != null)
                Console.WriteLine("[turn] " + Who(Players.current));
            turn = Players.current;

            foreach (sc_Card card in UnityEngine.Object.FindObjectsOfType<sc_Card>())
            {
                if (card.currentStatus != sc_Card.CardStatus.Visible)
                    faceUp.Remove(card);
                else if (faceUp.Add(card))
                    Console.WriteLine("[card] " + card.name + " face up" + Holder(card));
            }

            foreach (UILabel label in UnityEngine.Object.FindObjectsOfType<UILabel>())
            {
                if (!label.enabled || OffScreen(label.transform, offScreen))
                    continue;
                Shown shown;
                if (!labels.TryGetValue(label, out shown))
                    labels[label] = shown = new Shown();
                shown.seen = frame;
                if (Settled(shown, label.text, now, flush) && shown.text.Length > 0)
                    Console.WriteLine("[" + Path(label.transform) + "] " + shown.text);
            }
            foreach (UILabel gone in labels.Where(l => l.Value.seen != frame).Select(l => l.Key).ToList())
                labels.Remove(gone);

            List<string> taps = new List<string>();
            foreach (UIButton button in UnityEngine.Object.FindObjectsOfType<UIButton>())
            {
                if (button.isEnabled && !OffScreen(button.transform, offScreen))
                    taps.Add(TapName(button.gameObject));
            }
            // A set that comes back after any change, however short (the move buttons hide while a
            // hit card is dealt), is listed again: it may be tapped again.
            string set = string.Join(", ", taps);
            if (set != buttons.text)
                buttons.printed = null;
            if (Settled(buttons, set, now, flush) && !flush)
                Console.WriteLine("[buttons] " + (buttons.text.Length > 0 ? buttons.text : "(none)"));
        }

        // True once, when a changed text has stayed the same for a moment (or at the flush).
        static bool Settled(Shown shown, string text, float now, bool flush)
        {
            if (shown.text != text)
            {
                shown.text = text;
                shown.since = now;
            }
            if (shown.text == shown.printed || (now - shown.since < Settle && !flush))
                return false;
            shown.printed = shown.text;
            return true;
        }

        static bool OffScreen(Transform t, string offScreen)
        {
            for (; t != null; t = t.parent)
            {
                if (t.name == offScreen || t.name.EndsWith(" " + offScreen))
                    return true;
            }
            return false;
        }

        static string Path(Transform t)
        {
            string path = t.name;
            for (int i = 1; i < 3 && t.parent != null; i++)
            {
                t = t.parent;
                path = t.name + "/" + path;
            }
            return path;
        }

        // The shortest path (name, "Parent/Name", ...) by which GameObject.Find reaches the object.
        static string TapName(GameObject go)
        {
            string path = go.name;
            for (Transform t = go.transform; GameObject.Find(path) != go && t.parent != null; )
            {
                t = t.parent;
                path = t.name + "/" + path;
            }
            return path;
        }

        static string Holder(sc_Card card)
        {
            if (card.cardPool == null)
                return string.Empty;
            sc_PlayerSeat seat = card.cardPool.GetComponent<sc_PlayerSeat>();
            if (seat == null || seat.currentPlayer == null)
                return " (" + card.cardPool.name + ")";
            return " (" + Who(seat.currentPlayer) + ")";
        }

        static string Who(Player player)
        {
            return player.name + (player.playerType == Player.PlayerType.LocalHuman ? " (you)" : string.Empty);
        }
    }
}
