/*
 * Wraps Unity IAP as the game's purchase provider. Initialize registers every product id as
 * consumable and starts Unity IAP; OnInitialized then fills _currentProducts with the purchasable
 * items, which the lookup methods read. A purchase starts in PurchaseProduct. Unity IAP then calls
 * OnPurchaseFailed, or calls ProcessPurchase, which checks the receipt locally on mobile and macOS
 * and passes it to the validation callback. That callback must later call FinalizePurchase to
 * confirm the transaction and raise PurchaseComplete. _purchaseInProgress lets only one purchase
 * run at a time.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;

namespace DraroZo.Services.Client
{
	namespace Internal
	{
		public class UnityIAPProvider : IIAPProvider, IStoreListener
		{
			/// <summary>
			/// Becomes true only in OnInitialized; a failed initialization leaves it false.
			/// </summary>
			bool _isAvailable;
			/// <summary>
			/// Set after InitiatePurchase and cleared by the failed, deferred and processed paths;
			/// FinalizePurchase does not touch it.
			/// </summary>
			bool _purchaseInProgress;

			IStoreController _storeController;
			IAppleExtensions _appleExtensions;
			/// <summary>
			/// Null until Initialize, then empty until OnInitialized fills it; the lookup methods
			/// treat null as having no products.
			/// </summary>
			Dictionary<string, IAPData> _currentProducts;
			IAnalyticsService _analytics;

			/// <summary>
			/// Receives this provider as its last argument, so the handler can answer through
			/// FinalizePurchase.
			/// </summary>
			public PurchaseValidationHandler _validatePurchaseCallback;

			public UnityIAPProvider()
			{
				_isAvailable = false;
				_purchaseInProgress = false;
			}

			public bool IsAvailable { get { return _isAvailable; } }

			public event PurchaseResultHandler PurchaseComplete;
			public event InitializationEventHandler InitializationComplete;

			public void Initialize(string[] products, PurchaseValidationHandler validatePurchaseCallback, IAnalyticsService analytics)
			{
				_analytics = analytics;
				_validatePurchaseCallback = validatePurchaseCallback;
				_currentProducts = new Dictionary<string, IAPData>();

				var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

				// Each id is registered as Consumable, so repeat purchases of the same id are
				// allowed.
				for (int i = 0; i < products.Length; i++)
				{
					builder.AddProduct(products[i], ProductType.Consumable);
				}

				// Returns before setup finishes; the result arrives later through OnInitialized or
				// OnInitializeFailed.
				UnityPurchasing.Initialize(this, builder);
			}

			public void PurchaseProduct(string productId)
			{
				// A second request while one is pending is dropped silently, with no event raised.
				if (_purchaseInProgress)
				{
					return;
				}

				// _storeController is only assigned in OnInitialized, so this needs initialization
				// to have succeeded first.
				_storeController.InitiatePurchase(_storeController.products.WithID(productId));
				_purchaseInProgress = true;
			}

			public List<IAPData> RetrieveProducts()
			{
				if (_currentProducts == null)
				{
					return new List<IAPData>();
				}

				// Returns a new list, so callers can change it without affecting the dictionary.
				return new List<IAPData>(_currentProducts.Values);
			}

			public IAPData RetrieveProduct(string productId)
			{
				if (_currentProducts != null && _currentProducts.ContainsKey(productId))
				{
					return _currentProducts[productId];
				}

				return null;
			}

			public bool IsProductAvailable(string productId)
			{
				if (_currentProducts == null)
				{
					return false;
				}

				return _currentProducts.ContainsKey(productId);
			}

			public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
			{
				_storeController = controller;
				_appleExtensions = extensions.GetExtension<IAppleExtensions>();

				if (GameConfig.DebugAllFlag) { Debug.Log("Available items:"); }
				// Only items marked availableToPurchase get an entry; for any other item,
				// RetrieveProduct returns null and IsProductAvailable returns false.
				foreach (var item in controller.products.all)
				{
					if (item.availableToPurchase)
					{
						if (GameConfig.DebugAllFlag)
						{
							Debug.Log(string.Join(" - ", new[]
							{
								item.metadata.localizedTitle,
								item.metadata.localizedDescription,
								item.metadata.isoCurrencyCode,
								item.metadata.localizedPrice.ToString(),
								item.metadata.localizedPriceString,
								item.transactionID,
								item.receipt
							}));
						}

						var newIAPData = new IAPData();
						newIAPData.ProductId = item.definition.id;
						newIAPData.LocalizedPriceString = item.metadata.localizedPriceString;
						newIAPData.LocalizedName = item.metadata.localizedTitle;
						newIAPData.LocalizedDescription = item.metadata.localizedDescription;
						newIAPData.ISOCurrencyCode = item.metadata.isoCurrencyCode;
						newIAPData.LocalizedPrice = item.metadata.localizedPrice;

						// Dictionary.Add throws if an id is already present, so each product id
						// must appear only once in the controller's list.
						_currentProducts.Add(newIAPData.ProductId, newIAPData);
					}
					else
					{
						if (GameConfig.DebugAllFlag) { Debug.LogWarning("Item unavailable: " + item.ToString()); }
					}
				}

				_isAvailable = true;

				if (InitializationComplete != null) { InitializationComplete(InitializationResult.SUCCESSFUL); }
			}

			public void OnInitializeFailed(InitializationFailureReason error)
			{
				if (GameConfig.DebugAllFlag)
				{
					Debug.Log("Billing failed to initialize!");
				}

				// Stays UNKNOWN_ERROR for any reason the switch below does not name.
				var result = InitializationResult.UNKNOWN_ERROR;

				switch (error)
				{
					case InitializationFailureReason.AppNotKnown:
						if (GameConfig.DebugAllFlag) { Debug.LogError("Is your App correctly uploaded on the relevant publisher console?"); }
						result = InitializationResult.UNKNOWN_APP;
						break;
					case InitializationFailureReason.PurchasingUnavailable:
						if (GameConfig.DebugAllFlag) { Debug.Log("Billing disabled!"); }
						result = InitializationResult.PURCHASING_DISABLED;
						break;
					case InitializationFailureReason.NoProductsAvailable:
						if (GameConfig.DebugAllFlag) { Debug.Log("No products available for purchase!"); }
						result = InitializationResult.NO_PRODUCTS;
						break;
				}

				if (InitializationComplete != null) { InitializationComplete(result); }
			}

			public void OnPurchaseFailed(Product item, PurchaseFailureReason failureReason)
			{
				try
				{
					// An empty receipt or transaction id is sent to analytics as placeholder text;
					// any analytics exception is caught, so the flag is still cleared and the
					// event still fires.
					_analytics.LogPurchase(item.definition.id, item.metadata.localizedPrice, item.metadata.isoCurrencyCode, string.IsNullOrEmpty(item.receipt) ? "not available" : item.receipt, string.IsNullOrEmpty(item.transactionID) ? "unknown" : item.transactionID, failureReason.ToString());
				}
				catch (System.Exception ace)
				{
					Debug.LogError(string.Format("Unable to log analytics events from purchase with ID {0}, exception: {1} ", item.definition.id, ace.Message));
				}
				_purchaseInProgress = false;

				if (PurchaseComplete != null)
				{
					// The event is raised only for ids that were loaded into _currentProducts;
					// other ids only log an error.
					if (!_currentProducts.ContainsKey(item.definition.id))
					{
						Debug.LogError(string.Format("UnityIAPProvider -- Could not find IAP Data with ID {0}", item.definition.id));
					}
					else
					{
						PurchaseComplete(_currentProducts[item.definition.id], IAPPurchaseResult.FAILED);
					}
				}
			}

			void OnTransactionsRestored(bool success)
			{
				if (GameConfig.DebugAllFlag) { Debug.Log("Transactions restored."); }
			}

			void OnDeferred(Product item)
			{
				if (GameConfig.DebugAllFlag) { Debug.Log("Purchase deferred: " + item.definition.id); }
				// Clearing the flag lets a new purchase start while this one waits on the store.
				_purchaseInProgress = false;

				if (PurchaseComplete != null)
				{
					if (!_currentProducts.ContainsKey(item.definition.id))
					{
						Debug.LogError(string.Format("UnityIAPProvider -- Could not find IAP Data with ID {0}", item.definition.id));
					}
					else
					{
						PurchaseComplete(_currentProducts[item.definition.id], IAPPurchaseResult.DEFERRED);
					}
				}
			}

			/// <summary>
			/// Handles a purchase the store reports as made: it logs analytics, checks the receipt
			/// on supported platforms, and then passes the purchase to the validation callback.
			/// </summary>
			public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs purchaseEventData)
			{
				if (GameConfig.DebugAllFlag) { Debug.Log("Purchase OK: " + purchaseEventData.purchasedProduct.definition.id); }
				if (GameConfig.DebugAllFlag) { Debug.Log("Receipt: " + purchaseEventData.purchasedProduct.receipt); }
				// Cleared at the start, so the in-progress flag is reset on every return path
				// below.
				_purchaseInProgress = false;

				try
				{
					_analytics.LogPurchase(purchaseEventData.purchasedProduct.definition.id,
						purchaseEventData.purchasedProduct.metadata.localizedPrice,
						purchaseEventData.purchasedProduct.metadata.isoCurrencyCode,
						purchaseEventData.purchasedProduct.receipt,
						purchaseEventData.purchasedProduct.transactionID,
						"Success");
				}
				catch (System.Exception ace)
				{
					Debug.LogError(string.Format("Unable to log analytics events from purchase with ID {0}, exception: {1} ", purchaseEventData.purchasedProduct.definition.id, ace.Message));
				}


				// Built from the tangle data and the app identifier; receipts from another app id
				// fail validation.
				var validator = new CrossPlatformValidator(GooglePlayTangle.Data(), AppleTangle.Data(), Application.identifier);

				// The local receipt check runs only on Android, iPhone and macOS players; any
				// other platform goes straight to the validation callback.
				if (Application.platform == RuntimePlatform.Android ||
					Application.platform == RuntimePlatform.IPhonePlayer ||
					Application.platform == RuntimePlatform.OSXPlayer)
				{
					try
					{
						// Validate throws IAPSecurityException for a receipt it rejects; otherwise
						// the loop logs each receipt it contains.
						var result = validator.Validate(purchaseEventData.purchasedProduct.receipt);

						Debug.Log("Receipt is valid. Contents:");
						foreach (IPurchaseReceipt productReceipt in result)
						{
							Debug.Log(productReceipt.productID);
							Debug.Log(productReceipt.purchaseDate);
							Debug.Log(productReceipt.transactionID);

							GooglePlayReceipt google = productReceipt as GooglePlayReceipt;
							if (null != google)
							{
								Debug.Log(google.purchaseState);
								Debug.Log(google.purchaseToken);
							}

							AppleInAppPurchaseReceipt apple = productReceipt as AppleInAppPurchaseReceipt;
							if (null != apple)
							{
								Debug.Log(apple.originalTransactionIdentifier);
								Debug.Log(apple.subscriptionExpirationDate);
								Debug.Log(apple.cancellationDate);
								Debug.Log(apple.quantity);
							}
						}
					}
					catch (IAPSecurityException)
					{
						Debug.Log("Invalid receipt, not unlocking content");

						if (!_currentProducts.ContainsKey(purchaseEventData.purchasedProduct.definition.id))
						{
							Debug.LogError(string.Format("UnityIAPProvider -- Could not find IAP Data with ID {0}", purchaseEventData.purchasedProduct.definition.id));
						}
						else if (PurchaseComplete != null)
						{
							PurchaseComplete(_currentProducts[purchaseEventData.purchasedProduct.definition.id], IAPPurchaseResult.FAILED);
						}

						// Complete closes the transaction in Unity IAP, so a rejected receipt is
						// not delivered again and FinalizePurchase is not needed.
						return PurchaseProcessingResult.Complete;
					}
				}

				if (_validatePurchaseCallback != null)
				{
					_validatePurchaseCallback(
						purchaseEventData.purchasedProduct.definition.id,
						purchaseEventData.purchasedProduct.metadata.isoCurrencyCode,
						purchaseEventData.purchasedProduct.metadata.localizedPrice,
						purchaseEventData.purchasedProduct.receipt,
						purchaseEventData.purchasedProduct.transactionID,
						this);
				}
				else
				{
					Debug.LogError("UnityIAPProvider -- Missing callback to validate purchase");
				}

				// Pending keeps the transaction open until FinalizePurchase calls
				// ConfirmPendingPurchase.
				return PurchaseProcessingResult.Pending;
			}

			/// <summary>
			/// Confirms the pending transaction whether or not isValid is true; isValid only picks
			/// SUCCESSFUL or FAILED for the event.
			/// </summary>
			public void FinalizePurchase(string productId, bool isValid)
			{
				_storeController.ConfirmPendingPurchase(_storeController.products.WithID(productId));

				if (PurchaseComplete != null)
				{
					if (!_currentProducts.ContainsKey(productId))
					{
						Debug.LogError(string.Format("UnityIAPProvider -- Could not find IAP Data with ID {0}", productId));
					}
					else
					{
						PurchaseComplete(_currentProducts[productId], isValid ? IAPPurchaseResult.SUCCESSFUL : IAPPurchaseResult.FAILED);
					}
				}
			}
		}
	}
}
