/*
 * Starts an in-app purchase on tap and handles the purchase result events that belong to this
 * button. A tap is ignored unless the menu is Open, a connection is on, no purchase button is
 * active and this button is not already active. When a tap goes through, the menu is set to
 * Openning and the activity indicator runs until a result arrives. Success flags the game as
 * pre-bought and runs the purchase coroutine; cancel sets the menu back to Open.
 */
using UnityEngine;

public class BuyTextButton : MenuTextButton
{
    public bool isBuying = false;

	void Start()
	{
        // The handlers subscribe once in Start, and every button listening to the same purchase
        // object receives every result.
        Shapist.purchase.OnSuccess += OnSuccess;
        Shapist.purchase.OnCancel += OnCancel;
	}

    protected override void OnTapHandler(object sender, System.EventArgs e)
    {
        if (isActive || Shapist.purchase.activeButton != null || Shapist.menu.status != Menu.Status.Open || !Shapist.connectionIsOn)
            return;
        
        Debug.Log("PURCHASE. START");

        isActive = true;
        Shapist.menu.status = Menu.Status.Openning;

        Handheld.StartActivityIndicator();
        Shapist.purchase.StartPurchase(gameObject);
    }

    void OnSuccess(object sender, PurchaseStateChangeEventArgs e)
    {
        // Results for other buttons' game objects are skipped.
        if (e.button != gameObject)
            return;

        Debug.Log("PURCHASE. SUCCESS");
        Shapist.progression.fullGameIsPreBought = true;

        isActive = false;
        Handheld.StopActivityIndicator();

        StartCoroutine(Shapist.purchase.BuyOnTheSpot());
    }

    void OnCancel(object sender, PurchaseStateChangeEventArgs e)
    {
        if (e.button != gameObject)
            return;

        Debug.Log("PURCHASE. CANCLE");
        
        isActive = false;
        Handheld.StopActivityIndicator();

        Shapist.menu.status = Menu.Status.Open;
    }
}
