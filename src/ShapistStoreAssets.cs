/*
 * Defines the store catalog for Soomla: one lifetime (non-consumable) good, bought through the
 * market under the product id for 2.99, with no currencies, currency packs or categories.
 * GetVersion reports 0.
 */
using UnityEngine;
using Soomla.Store;
 
public class ShapistStoreAssets : IStoreAssets {
 	public const string FULL_GAME_PRODUCT_ID = "fullshapist65";

    public static VirtualGood FULL_GAME_NONCONS = new LifetimeVG(
		"Full Game", 							// name
		"full game with 65 puzzles",								// description
		FULL_GAME_PRODUCT_ID,		// item id
		new PurchaseWithMarket(FULL_GAME_PRODUCT_ID, 2.99));   
	public int GetVersion() {
		return 0;
	}

    /** Virtual Currencies **/

    public VirtualCurrency[] GetCurrencies() {
        return new VirtualCurrency[]{};
    }
    
    /** Virtual Goods **/
    
    public VirtualGood[] GetGoods() {
        return new VirtualGood[] { FULL_GAME_NONCONS };
    }

    public VirtualCurrencyPack[] GetCurrencyPacks() {
        return new VirtualCurrencyPack[] {};   
    }

    public VirtualCategory[] GetCategories() {
        return new VirtualCategory[] {};
    }

}
