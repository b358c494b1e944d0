// Stand-in for Unity IAP's IStoreListener, IStoreController and IExtensionProvider (the billing service's interfaces).
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
  public interface IStoreListener
  {
    void OnInitialized(IStoreController controller, IExtensionProvider extensions);
    void OnInitializeFailed(InitializationFailureReason error);
    PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
    void OnPurchaseFailed(Product i, PurchaseFailureReason p);
  }

  public interface IStoreController
  {
    ProductCollection products { get; }
    void InitiatePurchase(Product product);
    void FetchAdditionalProducts(HashSet<ProductDefinition> products, Action successCallback, Action<InitializationFailureReason> failCallback);
    void ConfirmPendingPurchase(Product product);
  }

  /// <summary>The stand-in store has no store-specific extensions; the game only passes this on.</summary>
  public interface IExtensionProvider
  {
  }
}
