using UnityEngine;

public class sc_Button_MoneyBuyActions : MonoBehaviour {

    public ButtonActions buttonAction;                  //What the button will do
    public GameObject[] moneyBuyPopups;                 //Array of GO containing the zooming popups
    public GameObject[] hideWhenPopupIsVisible;         //Array of GO that will be hidden when the popup is visible
    public Transform[] popupAnchorPosition;            //Array of Transform that will be displayed at pixel pos

    //Actions linked to the button
    public enum ButtonActions {
        PopupOpen,
        PopupClose,
        /// <summary>
        /// WatchVideo and BuyCredit have no case in OnClick, so those buttons do nothing here.
        /// </summary>
        WatchVideo,
        BuyCredit,
    }

    // Use this for initialization
    void Start() {
    }

    /// <summary>
    /// On a button click, open/close the popups
    /// </summary>
    void OnClick() {
        switch (buttonAction) {
            case ButtonActions.PopupOpen:
                for (int i = 0; i < moneyBuyPopups.Length; i++) {
                    // Only inactive popups are opened. The hide list is processed once for each
                    // popup opened.
                    if (moneyBuyPopups[i].gameObject != null && moneyBuyPopups[i].activeSelf == false) {
                        moneyBuyPopups[i].SetActive(true);
                        foreach (GameObject go in hideWhenPopupIsVisible) {
                            // Objects with a UIButton stay visible but are disabled; all other
                            // objects are hidden.
                            if ((go.GetComponent<UIButton>() == null) && go.activeSelf) go.SetActive(false);
                            else if (go.GetComponent<UIButton>() != null) go.GetComponent<UIButton>().isEnabled = false;
                        }
                    }
                }
                break;
            case ButtonActions.PopupClose:
                for (int i = 0; i < moneyBuyPopups.Length; i++) {
                    // Reverses the open action: hidden objects are shown again and UIButtons are
                    // enabled again.
                    if (moneyBuyPopups[i].gameObject != null && moneyBuyPopups[i].activeSelf == true) {
                        moneyBuyPopups[i].SetActive(false);
                        foreach (GameObject go in hideWhenPopupIsVisible) {
                            if ((go.GetComponent<UIButton>() == null) && !go.activeSelf) go.SetActive(true);
                            else if (go.GetComponent<UIButton>() != null) go.GetComponent<UIButton>().isEnabled = true;
                        }
                    }
                }
                break;
        }
    }
}
