/*
 * Menu button that starts a purchase restore and reacts to the shared purchase events meant for
 * this button.
 */
using UnityEngine;

public class RestoreTextButton : MenuTextButton {

	void Start () {
		Shapist.purchase.OnSuccess += OnSuccess;
		Shapist.purchase.OnCancel += OnCancel;
    }

    protected override void OnTapHandler(object sender, System.EventArgs e) {
        // Refuses while a restore is running, while another purchase button is busy, when the menu
        // is not open or when there is no connection.
        if (isActive || Shapist.purchase.activeButton != null || Shapist.menu.status != Menu.Status.Open || !Shapist.connectionIsOn) {
			return;
		}
		Debug.Log("RESTORE. START");
		isActive = true;
		// Marking the menu as Openning keeps other buttons that check this state from acting while
		// the restore runs.
		Shapist.menu.status = Menu.Status.Openning;
        Handheld.StartActivityIndicator ();
        Shapist.purchase.StartRestore(gameObject);
    }
    void OnSuccess (object sender, PurchaseStateChangeEventArgs e) {
        // Purchase events are shared by all buttons, so only events carrying this button's object
        // are handled.
        if (e.button == gameObject) {
			Debug.Log("RESTORE. SUCCESS");
			Shapist.progression.fullGameIsPreBought = true;
			isActive = false;
			Handheld.StopActivityIndicator();
			StartCoroutine(Shapist.purchase.BuyOnTheSpot());
        }
    }
	void OnCancel (object sender, PurchaseStateChangeEventArgs e) {
        if (e.button == gameObject) {
			Debug.Log("RESTORE. CANCLE");
			isActive = false;
			Handheld.StopActivityIndicator();
			Shapist.menu.status = Menu.Status.Open;
		}
	}
}
