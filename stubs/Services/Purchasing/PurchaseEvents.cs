// Stand-in for Unity IAP's PurchaseEventArgs and its result and failure enums.
namespace UnityEngine.Purchasing
{
  public class PurchaseEventArgs
  {
    internal PurchaseEventArgs(Product purchasedProduct)
    {
      this.purchasedProduct = purchasedProduct;
    }

    public Product purchasedProduct { get; private set; }
  }

  /// <summary>
  /// Only Pending here; Unity IAP also defines Complete (0).
  /// </summary>
  public enum PurchaseProcessingResult
  {
    Pending = 1
  }

  public enum PurchaseFailureReason
  {
    PurchasingUnavailable = 0,
    ExistingPurchasePending = 1,
    ProductUnavailable = 2,
    SignatureInvalid = 3,
    UserCancelled = 4,
    PaymentDeclined = 5,
    DuplicateTransaction = 6,
  }

  public enum InitializationFailureReason
  {
    NoProductsAvailable = 1,
  }
}
