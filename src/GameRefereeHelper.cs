// The referee of the running match: sc_GameReferee sets it in Awake and clears it in OnDestroy,
// so it is null outside the game scene.
public static class GameRefereeHelper
{
    public static sc_GameReferee instance;
}

// Imported by AppWarpManager; the referee helpers it reads (GameRefereeHelper) are global, as
// their other callers do not import this namespace.
namespace SetteEMezzoLogic.Referee
{
}
