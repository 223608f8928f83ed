// The start: what a single-player match needs beyond the game scene's objects. The in-game settings
// popup shown for the screen's orientation is closed by its Resume button, as the scene wires a
// UI event to the popup's sc_DeactivateObjectOnRequest (the settings code itself only hides the
// portrait copy).
using UnityEngine;

namespace Host
{
    public static partial class Scenes
    {
        static void ClosedByResume(GameObject popup, GameObject resume)
        {
            resume.GetComponent<UIButton>().onClick.Add(new EventDelegate(popup.AddComponent<sc_DeactivateObjectOnRequest>(), "Deactivate"));
        }
    }
}
