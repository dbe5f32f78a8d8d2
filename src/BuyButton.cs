/*
 * Drives the button that buys the full game. A recognized tap starts a purchase through
 * Shapist.purchase and shows signal waves while it runs. The shared success and cancel events,
 * filtered to this GameObject, end the busy state. isBuying blocks repeated taps and stops the
 * signal coroutine. BuyCo marks the game bought, removes the button and recolors locked levels.
 * RemoveCo fades the coin and returns the object to the Stool pool, whose spawn event resets the
 * coin alpha and the flag for reuse.
 */
using System.Collections;
using TouchScript.Gestures;
using UnityEngine;

public class BuyButton : MonoBehaviour
{
    public Level level;
    public GameObject coin;
    public GameObject noConnection;
    
    private Gesture tapGesture;
    private bool isBuying;

    private bool sendingVisualSignals;
    public float wavesFrequency = 3f;



	void Start ()
    {
        tapGesture = GetComponent<TapGesture>();
        tapGesture.StateChanged += OnTapHandler;
        // The purchase events are shared; each handler compares e.button with this GameObject so
        // only the button that started the purchase reacts.
        Shapist.purchase.OnSuccess += OnSuccess;
        Shapist.purchase.OnCancel += OnCancel;
        noConnection.SetActive (false);

        // Pooled instances get their coin alpha and busy flag reset on each spawn, since RemoveCo
        // faded the coin to zero before despawning.
        if (GetComponent <Stool.PoolObject>()) {
            GetComponent <Stool.PoolObject>().stateChanged += OnSpawnHandler;
        }
	}

    void Update ()
    {
        noConnection.SetActive(!Shapist.connectionIsOn);
    }
    void OnSpawnHandler (object sender, Stool.PoolObjectStateChangeEventArgs e)
    {
        if (e.state == Stool.PoolObject.SpawnState.Spawned) {
            LeanTween.cancel(gameObject);
            Color c = coin.renderer.material.color;
            c.a = 1; coin.renderer.material.color = c;
            isBuying = false;
        }
    }

    void OnTapHandler (object sender, GestureStateChangeEventArgs e){
        if (e.State == Gesture.GestureState.Recognized) {
            // Ignores the tap when the game is bought, this button is busy, another button holds
            // the active purchase, or there is no connection, so only one purchase runs at a time.
            if (Shapist.progression.fullGameIsBought || isBuying || Shapist.purchase.activeButton != null || !Shapist.connectionIsOn) {
                return;
            }
			isBuying = true;
			Shapist.menu.status = Menu.Status.Openning;
			Handheld.StartActivityIndicator ();
            StartCoroutine (SendSignalsVisually());
            Shapist.purchase.StartPurchase(gameObject);
        }
    }

    void OnSuccess (object sender, PurchaseStateChangeEventArgs e)
    {
        if (e.button == this.gameObject) {
            Debug.Log ("PURCHASE. SUCCESS");
            Shapist.progression.fullGameIsPreBought = true;
            isBuying = false;
			Shapist.menu.status = Menu.Status.Openning;
            Handheld.StopActivityIndicator ();
            // Hands the rest of the purchase to the purchase object's BuyOnTheSpot coroutine, run
            // on this component.
            StartCoroutine (Shapist.purchase.BuyOnTheSpot());

        }
    }

    void OnCancel (object sender, PurchaseStateChangeEventArgs e)
    {
        if (e.button == this.gameObject) {
            Debug.Log ("PURCHASE. CANCLE");
            isBuying = false;
            Shapist.menu.status = Menu.Status.Open;
            Handheld.StopActivityIndicator ();
        }
    }

    IEnumerator SendSignalsVisually ()
    {
        float timeBetweenSignals = 3;
        // Emits a burst of waves every 3 seconds of frame time; isBuying is checked every frame,
        // and the coroutine ends as soon as it turns false.
        while (!Shapist.progression.fullGameIsBought || isBuying) {
            float timeTaken = 0;
            StartCoroutine (ShowSignalWaves ());
            while (timeTaken < timeBetweenSignals) {
                yield return new WaitForEndOfFrame();
                timeTaken += Time.deltaTime;
                if (!isBuying) {
                    yield return 0;
                    yield break;
                }
            }
        }
        yield return 0;
    }

    IEnumerator ShowSignalWaves ()
    {
		// Three waves 0.4 s and then 0.3 s apart, each placed 0.05 units above the button, since
		// down times -1 points up.
		IconManager.Show (IconManager.Type.SignalWave, transform.position + Vector3.down * 0.05f * -1f);
		yield return new WaitForSeconds(0.4f);
		IconManager.Show (IconManager.Type.SignalWave, transform.position + Vector3.down * 0.05f * -1f);
		yield return new WaitForSeconds(0.3f);
		IconManager.Show (IconManager.Type.SignalWave, transform.position + Vector3.down * 0.05f * -1f);

    }

    IEnumerator ShowWaves ()
    {  
       // Idle waves repeat every wavesFrequency seconds until the game is bought or pre-bought,
       // skipped while a purchase runs or there is no connection.
       while (!Shapist.progression.fullGameIsBought && !Shapist.progression.fullGameIsPreBought && !Shapist.progression.fullGameIsBought) {
            if (!isBuying && Shapist.connectionIsOn) {
                IconManager.Show (IconManager.Type.Wave, transform.position + Vector3.down * 0.05f * -1f);
            }
            yield return new WaitForSeconds (wavesFrequency);
        }
    }

    void OnEnable ()
    { 
        // Started on every enable, because Unity stops an object's coroutines when it is
        // deactivated.
        StartCoroutine (ShowWaves ());
    }

	public IEnumerator BuyCo ()
	{
		Shapist.progression.fullGameIsBought = true;


        Remove();
        // If the last trial level has been played, the first paid level runs its unlocking
        // construction; otherwise only its locked block fades to the free material color.
        if (Shapist.levelManager.lastLevelForTrial.hasBeenPlayedBefore) {
            Shapist.levelManager.firstNotFreeLevel.ConstructAsUnlocking ();
        }
        else {
            Shapist.levelManager.firstNotFreeLevel.AnimateLockedBlockColor (Shapist.levelManager.levelMaterialFree.color);
        }

		yield return new WaitForSeconds (0.5f);
		// After half a second, every other still-locked level in every chapter fades to the free
		// color.
		foreach (Chapter chapter in Shapist.levelManager.chapters) {
			foreach (Level lvl in chapter.levels) {
				if (level != lvl && lvl.status == Level.Status.Locked) {
					lvl.AnimateLockedBlockColor (Shapist.levelManager.levelMaterialFree.color);
				}
                // For chapters whose first level is not in the free version and whose avatar is
                // dimmed, the dim color becomes the free level material; assigning isDim again
                // reapplies that color through its setter.
                if (!chapter.levels [0].isIncludedInAFreeVersion && chapter.avatar.isDim) {
                    chapter.avatar.dimMaterial = Shapist.levelManager.levelMaterialFree;
                    chapter.avatar.isDim = true;
                }
			}
		}

		Shapist.menu.status = Menu.Status.Open;
        isBuying = false;

    }

    IEnumerator RemoveCo ()
    {
    	LeanTween.alpha(coin, 0, 0.25f);
		IconManager.Show (IconManager.Type.SignalWave, transform.position + Vector3.down * 0.05f * -1f);

		// Waits two seconds, well past the 0.25 s coin fade, before returning the object to the
		// pool.
		yield return new WaitForSeconds (2);
		
		Stool.PoolManager.Despawn (gameObject);
    }

    public void Remove ()
    {
        StartCoroutine (RemoveCo());
    }
}
