using UnityEngine;

// The yes/no popup, one copy per orientation (UIElements.Confirmations). Show writes the question
// and hands the two buttons their actions, the way UIManager.ShowSpinner hands its cancel button
// one; either answer then hides both copies. A null action only closes the popup.
public class ConfirmationPopup : MonoBehaviour
{
    public UILabel text;
    public UIButton yes;
    public UIButton no;

    public void Show(string question, EventDelegate onYes, EventDelegate onNo)
    {
        text.text = question;
        SetAction(yes, onYes);
        SetAction(no, onNo);
        gameObject.SetActive(true);
    }

    private static void SetAction(UIButton button, EventDelegate action)
    {
        button.onClick.Clear();
        if (action != null)
            button.onClick.Add(action);
        button.onClick.Add(new EventDelegate(UIManager.HideConfirm));
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }
}
