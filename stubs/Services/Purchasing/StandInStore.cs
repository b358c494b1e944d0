// Host side of the stand-in billing service (not part of Unity IAP): one price for every product, the one test-armed purchase, and what the game asked for.
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
  public static class StandInStore
  {
    static readonly List<string> sPurchaseRequests = new List<string>();
    static readonly List<string> sConfirmedPurchases = new List<string>();
    static string sApprovedProductId;
    static string sApprovedReceipt;
    static int sNextTransaction = 1;
    static bool sCancelNext;

    /// <summary>
    /// TEST ONLY. Arms exactly one purchase: the next InitiatePurchase of this product id reaches
    /// the listener's ProcessPurchase with a Product that carries this receipt and a new transaction
    /// id, instead of failing with PaymentDeclined. A second call replaces the armed purchase. This
    /// is the only way a purchase gets through the stand-in store. Receipt validation stays in force
    /// (CrossPlatformValidator rejects every receipt).
    /// </summary>
    public static void ApproveNextPurchase(string productId, string receipt)
    {
      sApprovedProductId = productId;
      sApprovedReceipt = receipt;
    }

    /// <summary>
    /// TEST ONLY. The player closes the store's payment dialog: the next InitiatePurchase fails with
    /// UserCancelled instead of PaymentDeclined. Nothing is paid either way.
    /// </summary>
    public static void CancelNextPurchase() { sCancelNext = true; }

    internal static PurchaseFailureReason TakeRefusal()
    {
      bool cancel = sCancelNext;
      sCancelNext = false;
      return cancel ? PurchaseFailureReason.UserCancelled : PurchaseFailureReason.PaymentDeclined;
    }

    /// <summary>Product ids passed to InitiatePurchase, in order.</summary>
    public static IReadOnlyList<string> PurchaseRequests { get { return sPurchaseRequests; } }

    /// <summary>Product ids passed to ConfirmPendingPurchase, in order.</summary>
    public static IReadOnlyList<string> ConfirmedPurchases { get { return sConfirmedPurchases; } }

    /// <summary>Forgets the armed purchase and the recorded requests.</summary>
    public static void Reset()
    {
      sPurchaseRequests.Clear();
      sConfirmedPurchases.Clear();
      sApprovedProductId = null;
      sApprovedReceipt = null;
      sNextTransaction = 1;
      sCancelNext = false;
    }

    internal static ProductMetadata MetadataFor()
    {
      return new ProductMetadata("$0.99", "USD", 0.99m);
    }

    internal static bool TakeApproval(string productId, out string receipt)
    {
      receipt = null;
      if (sApprovedProductId == null || sApprovedProductId != productId)
      {
        return false;
      }
      receipt = sApprovedReceipt;
      sApprovedProductId = null;
      sApprovedReceipt = null;
      return true;
    }

    internal static string NewTransactionId()
    {
      return "standin-transaction-" + (sNextTransaction++);
    }

    internal static void RecordPurchaseRequest(string productId)
    {
      sPurchaseRequests.Add(productId);
    }

    internal static void RecordConfirmation(string productId)
    {
      sConfirmedPurchases.Add(productId);
    }
  }
}
