/*
 * Singleton that bridges Unity IAP and the game as the store's listener. Initialize starts Unity
 * IAP once, and OnInitialized then completes AsyncSubjects holding the controller, the extensions
 * and availability. Calls made before that, such as Purchase or RestorePurchases, wait on
 * mStoreController and run as soon as the store is ready. Only one purchase may be active at a
 * time. Store purchase callbacks are deferred one frame and handed to the IListener. The
 * listener's result or error completes the observable returned by Purchase when the product id
 * matches.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using UniRx;

public class StoreManager : SingletonObject<StoreManager>, IStoreListener
{
	public delegate	void	PurchaseEvent(PurchaseEventArgs e);
	
	public event PurchaseEvent	OnPurchase;
	
	/// <summary>
	/// Latest product list. ReactiveProperty replays the current array to new subscribers and
	/// starts empty before initialization.
	/// </summary>
	private	ReactiveProperty<Product[]>	mProducts = new ReactiveProperty<Product[]>(new Product[]{});
	/// <summary>
	/// Completed once, in OnInitialized. Subscribers attached before or after that both receive the
	/// controller.
	/// </summary>
	private	AsyncSubject<IStoreController>	mStoreController = new AsyncSubject<IStoreController>();
	private	AsyncSubject<IExtensionProvider> mExtensionProvider = new AsyncSubject<IExtensionProvider>();
	private	AsyncSubject<bool>	mPurchasingAvailable = new AsyncSubject<bool>();
	/// <summary>
	/// Non-null while a purchase awaits its outcome. mActivePurchaseId holds that product's id, so
	/// results for other products do not complete it.
	/// </summary>
	private	AsyncSubject<Product>	mActivePurchase = null;
	private	string					mActivePurchaseId = null;
	
	/// <summary>
	/// mInitStarted is set when Initialize is called. mInitialized stops a repeated OnInitialized
	/// from emitting into subjects that are already completed.
	/// </summary>
	private bool	mInitStarted = false;
	private	bool	mInitialized = false;
	
	private	IListener	mListener = null;
	
	public interface IListener
	{
		IObservable<Product> ProcessPurchase(Product purchasedProduct);
		
		void OnPurchaseFailed(Product item, PurchaseFailureReason r);
	}
	
	public IObservable<bool> purchasingAvailable { get { return mPurchasingAvailable; } }
	
	protected override void OnAwake()
	{
	}
	
	public void Initialize(IListener listener, HashSet<ProductDefinition> products = null)
	{
		// Later calls are ignored, including their listener and product set.
		if (mInitStarted)
		{
			return;
		}
		mInitStarted = true;
		mListener = listener;
		
		var builder = ConfigurationBuilder.Instance(
			StandardPurchasingModule.Instance());
		
		if (products != null)
		{
			builder.AddProducts(products);
		}
		
		UnityPurchasing.Initialize(this, builder);
	}
	
	public bool HasBeenInitialized()
	{
		// Reports whether initialization was requested, not whether the store has finished
		// initializing.
		return mInitStarted;
	}
	
	public IObservable<Product[]> RetrieveProducts(HashSet<ProductDefinition> products)
	{
		if (!mInitStarted && mListener != null)
		{
			Initialize(mListener, products);
			return mProducts;
		}
		
		// Waits for the controller, then fetches the extra products. On success it replaces the
		// whole array with every product the controller now holds.
		mStoreController.Subscribe(store => {
			store.FetchAdditionalProducts(products,
				() => {
					Debug.Log("[StoreManager] retrieved products");
					mProducts.Value = store.products.all;
				},
				(err) => { Debug.Log("[StoreManager] failed to retrieve additional products"); });
		});
		
		return mProducts;
	}
	
	public IObservable<Product>	GetProductInfo(string id)
	{
		return mProducts.Select(products => {
			// Emits null when no product has the id, and emits again whenever the product list
			// changes.
			return products.SingleOrDefault(p => p.definition.id == id);
		});
	}
	
	public IObservable<Product> Purchase(Product product)
	{
		if (mActivePurchase != null)
		{
			// A second purchase while one is pending fails at once with ExistingPurchasePending
			// instead of starting.
			return Observable.Throw<Product>(new StoreException(PurchaseFailureReason.ExistingPurchasePending));
		}

		mActivePurchase = new AsyncSubject<Product>();
		mActivePurchaseId = product.definition.id;
		
		mStoreController.Subscribe(store => {
			store.InitiatePurchase(product);
		});
		
		return mActivePurchase;
	}
	
	public IObservable<Product> Purchase(string productId)
	{
		// First takes only the current product list, so an unknown id completes empty rather than
		// waiting for a later list.
		return GetProductInfo(productId)
			.First()
				.Where(p => p != null)
				.SelectMany(product => Purchase(product));
	}
	
	public void ConfirmPendingPurchase(Product product)
	{
		// Before initialization there is no controller, so the confirmation is skipped.
		if (mStoreController.IsCompleted)
		{
			mStoreController.Value.ConfirmPendingPurchase(product);
		}
	}
	
	public IObservable<bool> RestorePurchases()
	{
		var pResult = new AsyncSubject<bool>();
		// Sends every product that already holds a receipt to the listener on the next frame. It
		// then emits true without waiting for that processing.
		mStoreController.Subscribe(store => {
			foreach( Product item in store.products.all )
			{
				if (item.hasReceipt)
				{
					StartCoroutine(DoProcessPurchase(item));
				}
			}
			
			pResult.OnNext(true);
			pResult.OnCompleted();
		});
		return pResult;
	}
	
	public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
	{
		// Only the first call publishes. The controller, extensions and availability subjects
		// complete in that order, after the product list is filled.
		if (mInitialized) return;
		mInitialized = true;
		
		mProducts.Value = controller.products.all;
		mStoreController.OnNext(controller);
		mStoreController.OnCompleted();
		mExtensionProvider.OnNext(extensions);
		mExtensionProvider.OnCompleted();
		mPurchasingAvailable.OnNext(true);
		mPurchasingAvailable.OnCompleted();
	}
	
	public void OnInitializeFailed(InitializationFailureReason error)
	{
		// Availability completes with false. The controller subject stays incomplete, so calls
		// waiting on it remain pending.
		mPurchasingAvailable.OnNext(false);
		mPurchasingAvailable.OnCompleted();
	}
	
	public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
	{	
		// Have to defer the actual processing to the next frame. We must throw when the active purchase
		// is still in progress, which will happen if we report processing as complete right away. The
		// thing that's waiting for this will try to show a loading spinner, but catch the exception 
		// when trying to stop it, which will cause another crash
		StartCoroutine(DoProcessPurchase(e.purchasedProduct));
		
		// Pending keeps the purchase unconfirmed until ConfirmPendingPurchase is called for that
		// product.
		return PurchaseProcessingResult.Pending;
	}
	
	private IEnumerator DoProcessPurchase(Product p)
	{
		// Waits one frame before handing the product to the listener.
		yield return null;
		
		ProcessPurchase(p);
	}
	
	void ProcessPurchase(Product purchasedProduct)
	{
		if (mListener != null)
		{
			string productId = purchasedProduct.definition.id;
			
			var obs = mListener.ProcessPurchase(purchasedProduct);
			// A null result from the listener means nothing here completes the active purchase.
			if (obs != null)
			{
				obs.Subscribe(
					(result) => {
						// For example, an active purchase of a product "gems" is completed only by
						// a result for "gems"; restored products with other ids leave it pending.
						if ((mActivePurchase != null) && (mActivePurchaseId == productId))
						{
							// The field is cleared before emitting, so a subscriber can start a
							// new purchase from inside its handler.
							var pResult = mActivePurchase;
							mActivePurchase = null;
							
							pResult.OnNext(result);
							pResult.OnCompleted();
						}
					},
					(err) => {
						if ((mActivePurchase != null) && (mActivePurchaseId == productId))
						{
							var pResult = mActivePurchase;
							mActivePurchase = null;
							
							pResult.OnError(err);
						}
					});
			}
		}
	}
	
	public void OnPurchaseFailed(Product item, PurchaseFailureReason r)
	{
		// A duplicate transaction is processed as a purchase right away, without the frame delay,
		// and is not reported to the listener as a failure.
		if (r == PurchaseFailureReason.DuplicateTransaction)
		{
			ProcessPurchase(item);
			return;
		}
		
		if (mListener != null)
		{
			mListener.OnPurchaseFailed(item, r);
		}
		
		// The listener hears about every failure, but the active purchase errors only if its
		// product id matches.
		if ((mActivePurchase != null) && (mActivePurchaseId == item.definition.id))
		{
			var pResult = mActivePurchase;
			mActivePurchase = null;
			
			pResult.OnError(new StoreException(r));
		}
	}
}
