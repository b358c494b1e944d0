// Stand-in for Unity IAP's UnityPurchasing and the store controller: a store that answers unpaid (see StandInStore).
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
  public static class UnityPurchasing
  {
    /// <summary>
    /// Starts the stand-in store. On the next frame the listener gets OnInitialized with every
    /// requested product (priced as StandInStore says), or OnInitializeFailed(NoProductsAvailable)
    /// when no product was requested.
    /// </summary>
    public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
    {
      if (listener == null || builder == null)
      {
        Debug.LogError("[UnityPurchasing] Initialize needs a listener and a builder");
        return;
      }
      var controller = new StandInStoreController(listener);
      controller.AddProducts(builder.products);
      StoreCallbackQueue.Post(() =>
      {
        if (controller.products.all.Length == 0)
        {
          listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
        }
        else
        {
          listener.OnInitialized(controller, controller);
        }
      });
    }
  }

  /// <summary>
  /// The controller of the stand-in store. Every purchase is declined (PaymentDeclined) unless a
  /// test armed it with StandInStore.ApproveNextPurchase. The catalogue products never carry a
  /// receipt, so a restore finds nothing.
  /// </summary>
  internal sealed class StandInStoreController : IStoreController, IExtensionProvider
  {
    readonly IStoreListener mListener;
    readonly ProductCollection mProducts = new ProductCollection();
    readonly List<Product> mPendingTransactions = new List<Product>();
    bool mPurchaseInProgress;

    internal StandInStoreController(IStoreListener listener)
    {
      mListener = listener;
    }

    public ProductCollection products { get { return mProducts; } }

    internal void AddProducts(IEnumerable<ProductDefinition> definitions)
    {
      foreach (ProductDefinition definition in definitions)
      {
        if (definition == null || string.IsNullOrEmpty(definition.id) || mProducts.WithID(definition.id) != null)
        {
          continue;
        }
        mProducts.Add(new Product(new ProductDefinition(definition.id, definition.type), StandInStore.MetadataFor(), null, null));
      }
    }

    public void FetchAdditionalProducts(HashSet<ProductDefinition> products, Action successCallback, Action<InitializationFailureReason> failCallback)
    {
      StoreCallbackQueue.Post(() =>
      {
        if (products == null)
        {
          if (failCallback != null)
          {
            failCallback(InitializationFailureReason.NoProductsAvailable);
          }
          return;
        }
        AddProducts(products);
        if (successCallback != null)
        {
          successCallback();
        }
      });
    }

    public void InitiatePurchase(Product product)
    {
      if (product == null || product.definition == null)
      {
        Debug.LogWarning("[UnityPurchasing] Trying to purchase a null product");
        return;
      }
      string productId = product.definition.id;
      StandInStore.RecordPurchaseRequest(productId);

      Product listed = mProducts.WithID(productId);
      if (listed == null || !listed.availableToPurchase)
      {
        StoreCallbackQueue.Post(() => mListener.OnPurchaseFailed(product, PurchaseFailureReason.ProductUnavailable));
        return;
      }
      if (mPurchaseInProgress)
      {
        StoreCallbackQueue.Post(() => mListener.OnPurchaseFailed(listed, PurchaseFailureReason.ExistingPurchasePending));
        return;
      }

      mPurchaseInProgress = true;
      string receipt;
      if (!StandInStore.TakeApproval(productId, out receipt))
      {
        PurchaseFailureReason reason = StandInStore.TakeRefusal();
        StoreCallbackQueue.Post(() =>
        {
          mPurchaseInProgress = false;
          mListener.OnPurchaseFailed(listed, reason);
        });
        return;
      }

      // The approved purchase is a new Product carrying the test's receipt; the catalogue entry
      // stays without a receipt.
      var purchased = new Product(listed.definition, listed.metadata, receipt, StandInStore.NewTransactionId());
      StoreCallbackQueue.Post(() =>
      {
        mPurchaseInProgress = false;
        PurchaseProcessingResult result = mListener.ProcessPurchase(new PurchaseEventArgs(purchased));
        if (result == PurchaseProcessingResult.Pending)
        {
          mPendingTransactions.Add(purchased);
        }
      });
    }

    public void ConfirmPendingPurchase(Product product)
    {
      if (product == null || product.definition == null)
      {
        Debug.LogWarning("[UnityPurchasing] Unable to confirm a null product");
        return;
      }
      mPendingTransactions.RemoveAll(p => p.definition.id == product.definition.id && p.transactionID == product.transactionID);
      StandInStore.RecordConfirmation(product.definition.id);
    }
  }
}
