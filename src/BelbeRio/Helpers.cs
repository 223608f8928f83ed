// Imported by sc_GUI_OutcomePopup_win and sc_GUI_PlayerCreditLabel, which take nothing from it
// that is not found elsewhere; declared so that their using directive resolves.
namespace BelbeRio.Helpers
{
}
