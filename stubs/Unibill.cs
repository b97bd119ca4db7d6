// Stand-in for the Unibill billing plugin, which no registry serves: only the members that UnibillHelper calls.
// It sells nothing: no item holds a receipt but one that a test's own call sets, and the store's callbacks fire only
// from Initialise or from a test's own call.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using UnityEngine;

namespace Unibill
{
	public enum UnibillState
	{
		SUCCESS,
		CRITICAL_ERROR
	}

	public enum PurchaseFailureReason
	{
		SYSTEM_NOT_READY,
		SYSTEM_NOT_AVAILABLE,
		ALREADY_OWNED,
		ITEM_NOT_AVAILABLE,
		INVALID_RECEIPT,
		CANCELLED,
		PAYMENT_DECLINED,
		UNKNOWN
	}

	public class PurchasableItem
	{
		public string LocalId;
		public string receipt;
	}

	public class PurchaseEvent
	{
		public PurchasableItem PurchasedItem;
		public string Receipt;
	}

	public class PurchaseFailedEvent
	{
		public PurchaseFailureReason Reason;
	}

	public interface IAppleExtensions
	{
		event Action<string> onAppReceiptRefreshed;
		event Action onAppReceiptRefreshFailed;
	}

	public static class Unibiller
	{
		public static Action<UnibillState> onBillerReady;
		public static Action<bool> onTransactionsRestored;
		public static Action<PurchaseFailedEvent> onPurchaseFailed;
		public static Action<PurchaseEvent> onPurchaseCompleteEvent;
		public static Action<PurchasableItem> onPurchaseDeferred;
		public static PurchasableItem[] AllPurchasableItems;

		public static void Initialise()
		{
			List<object> ids = Impl.MiniJSON.jsonDecode(((TextAsset)Resources.Load("unibillInventory.json")).text) as List<object>;
			if (ids == null)
			{
				onBillerReady?.Invoke(UnibillState.CRITICAL_ERROR);
				return;
			}
			AllPurchasableItems = ids.Select(id => new PurchasableItem { LocalId = (string)id }).ToArray();
			onBillerReady?.Invoke(UnibillState.SUCCESS);
		}

		public static IAppleExtensions getAppleExtensions()
		{
			return new AppleExtensions();
		}

		public static int GetPurchaseCount(PurchasableItem item)
		{
			return string.IsNullOrEmpty(item.receipt) ? 0 : 1;
		}

		// No App Store here: its events never fire.
		private class AppleExtensions : IAppleExtensions
		{
#pragma warning disable 67
			public event Action<string> onAppReceiptRefreshed;
			public event Action onAppReceiptRefreshFailed;
#pragma warning restore 67
		}
	}
}

namespace Unibill.Impl
{
	// Hands on to System.Text.Json: objects become Dictionary<string, object>, arrays List<object>, numbers double.
	public static class MiniJSON
	{
		public static object jsonDecode(string json)
		{
			try
			{
				using (JsonDocument document = JsonDocument.Parse(json))
				{
					return ToObject(document.RootElement);
				}
			}
			catch (JsonException)
			{
				return null;
			}
		}

		private static object ToObject(JsonElement element)
		{
			switch (element.ValueKind)
			{
				case JsonValueKind.Object:
					return element.EnumerateObject().ToDictionary(property => property.Name, property => ToObject(property.Value));
				case JsonValueKind.Array:
					return element.EnumerateArray().Select(ToObject).ToList();
				case JsonValueKind.String:
					return element.GetString();
				case JsonValueKind.Number:
					return element.GetDouble();
				case JsonValueKind.True:
				case JsonValueKind.False:
					return element.GetBoolean();
				default:
					return null;
			}
		}
	}
}
