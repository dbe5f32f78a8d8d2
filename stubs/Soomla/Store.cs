// Stands in for the Soomla Store billing SDK (namespace Soomla.Store): the store catalog types and a
// market. There is no market behind it: it answers every purchase and every restore as NOT paid
// (cancelled), half a second of game time after the request. Only a test's own call to
// SoomlaStore.AnswerPaidForTests(true) makes it answer paid; nothing else changes the answer.
using System;
using UnityEngine;

namespace Soomla.Store {
	public interface IStoreAssets {
		VirtualGood[] GetGoods();
	}

	public class VirtualCurrency { }
	public class VirtualCurrencyPack { }
	public class VirtualCategory { }

	public class PurchaseWithMarket {
		public PurchaseWithMarket(string productId, double price) { }
	}

	public class VirtualGood {
		public string ItemId;
	}

	public class LifetimeVG : VirtualGood {
		public LifetimeVG(string name, string description, string itemId, PurchaseWithMarket purchaseType) {
			ItemId = itemId;
		}
	}

	public static class SoomlaStore {
		static IStoreAssets storeAssets;
		static bool answersPaid;
		static Action pendingAnswer;
		static float answerTime;

		public static void Initialize(IStoreAssets assets) {
			storeAssets = assets;
		}

		/// <summary>Buys a good of the catalog; onAnswer gets whether it was paid.</summary>
		public static void BuyItem(string itemId, Action<bool> onAnswer) {
			bool paid = answersPaid && Array.Exists(storeAssets.GetGoods(), g => g.ItemId == itemId);
			Answer(() => onAnswer(paid));
		}

		/// <summary>onAnswer gets whether an earlier purchase was restored.</summary>
		public static void RestoreTransactions(Action<bool> onAnswer) {
			bool paid = answersPaid;
			Answer(() => onAnswer(paid));
		}

		/// <summary>
		/// For tests only (internal, seen by the test project alone): makes the market answer paid
		/// (true) or not paid (false).
		/// </summary>
		internal static void AnswerPaidForTests(bool paid) {
			answersPaid = paid;
		}

		static void Answer(Action answer) {
			pendingAnswer = answer;
			answerTime = Time.time + 0.5f;
			EngineLoop.Ticked -= Tick;
			EngineLoop.Ticked += Tick;
		}

		static void Tick() {
			if (pendingAnswer != null && Time.time >= answerTime) {
				Action answer = pendingAnswer;
				pendingAnswer = null;
				EngineLoop.Ticked -= Tick;
				answer();
			}
		}
	}
}
