using System;
using System.Collections;
using Soomla.Store;
using UnityEngine;

/// <summary>
/// Runs the full-game purchase and its restore through the store. The button that asked is kept in
/// activeButton until the store answers; OnSuccess or OnCancel then reach every button, with the one
/// that asked.
/// </summary>
public class Purchase : MonoBehaviour {
	public GameObject activeButton;
	public event EventHandler<PurchaseStateChangeEventArgs> OnSuccess;
	public event EventHandler<PurchaseStateChangeEventArgs> OnCancel;
	bool isInitialized;

	/// <summary>
	/// Sets up the store with the game's catalog. Runs once.
	/// </summary>
	public void Initialize() {
		if (isInitialized) {
			return;
		}
		isInitialized = true;
		SoomlaStore.Initialize(new ShapistStoreAssets());
	}

	public void StartPurchase(GameObject button) {
		activeButton = button;
		SoomlaStore.BuyItem(ShapistStoreAssets.FULL_GAME_PRODUCT_ID, OnStoreAnswer);
	}

	public void StartRestore(GameObject button) {
		activeButton = button;
		SoomlaStore.RestoreTransactions(OnStoreAnswer);
	}

	/// <summary>
	/// activeButton is cleared before the event, so a handler already sees no purchase running. A
	/// purchase whose scene is gone has no one to tell.
	/// </summary>
	void OnStoreAnswer(bool isPaid) {
		if (this == null) {
			return;
		}
		PurchaseStateChangeEventArgs e = new PurchaseStateChangeEventArgs(activeButton);
		activeButton = null;
		EventHandler<PurchaseStateChangeEventArgs> handler = isPaid ? OnSuccess : OnCancel;
		if (handler != null) {
			handler(this, e);
		}
	}

	/// <summary>
	/// Unlocks the paid levels once the game is paid. Where the buy button stands on the first paid
	/// level, its BuyCo does it with the button's animation, on the button itself; otherwise the game
	/// is marked bought and the menu, held in Openning while the store answered, is open again.
	/// </summary>
	public IEnumerator BuyOnTheSpot() {
		BuyButton buyButton = Shapist.levelManager.firstNotFreeLevel.buyButton;
		if (buyButton != null && buyButton.gameObject.activeInHierarchy) {
			yield return buyButton.StartCoroutine(buyButton.BuyCo());
		} else {
			Shapist.progression.fullGameIsBought = true;
			if (Shapist.menu.status == Menu.Status.Openning) {
				Shapist.menu.status = Menu.Status.Open;
			}
		}
	}
}
