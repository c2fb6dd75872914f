// Stand-in for Unity IAP (UnityEngine.Purchasing): the store answers every purchase as declined, unless a test approves one.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace UnityEngine.Purchasing
{
	public interface IPurchasingModule
	{
	}

	public interface IExtensionProvider
	{
	}

	public interface IStoreController
	{
		ProductCollection products { get; }

		void InitiatePurchase(Product product);
	}

	public interface IStoreListener
	{
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);

		void OnInitializeFailed(InitializationFailureReason error);

		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);

		void OnPurchaseFailed(Product i, PurchaseFailureReason p);
	}

	public class StandardPurchasingModule : IPurchasingModule
	{
		private static StandardPurchasingModule mInstance;

		private StandardPurchasingModule()
		{
		}

		public static StandardPurchasingModule Instance()
		{
			if (mInstance == null)
			{
				mInstance = new StandardPurchasingModule();
			}
			return mInstance;
		}
	}

	public class ConfigurationBuilder
	{
		private readonly List<ProductDefinition> mProducts = new List<ProductDefinition>();

		private ConfigurationBuilder()
		{
		}

		public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
		{
			// Both modules are ignored in this stub, while Unity IAP configures the stores that
			// they name.
			return new ConfigurationBuilder();
		}

		public ConfigurationBuilder AddProduct(string id, ProductType type)
		{
			// The product type is ignored here, and the store-specific id is always the id itself,
			// while Unity IAP keeps the type and can take a separate id for each store.
			mProducts.RemoveAll(p => p.id == id);
			mProducts.Add(new ProductDefinition(id, id));
			return this;
		}

		internal List<ProductDefinition> Definitions
		{
			get { return mProducts; }
		}
	}

	public static class UnityPurchasing
	{
		private static bool mApproveNext;

		// The store initializes with the products the builder registered; with none it fails as Unity IAP does.
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			if (builder.Definitions.Count == 0)
			{
				listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
				return;
			}
			List<Product> products = new List<Product>();
			foreach (ProductDefinition definition in builder.Definitions)
			{
				products.Add(new Product(definition, new ProductMetadata(string.Empty, string.Empty, 0m)));
			}
			StoreController controller = new StoreController(listener, new ProductCollection(products));
			// Here the listener is called before Initialize returns, while Unity IAP calls it
			// later, once the store has replied.
			listener.OnInitialized(controller, controller);
		}

		// For tests only: the next purchase started is paid (ProcessPurchase gets the product with a receipt) instead of declined.
		public static void ApproveNextPurchase()
		{
			mApproveNext = true;
		}

		internal static bool TakeApproval()
		{
			bool approved = mApproveNext;
			mApproveNext = false;
			return approved;
		}
	}

	internal class StoreController : IStoreController, IExtensionProvider
	{
		private readonly IStoreListener mListener;
		private readonly ProductCollection mProducts;
		private readonly List<Product> mPending = new List<Product>();

		public StoreController(IStoreListener listener, ProductCollection products)
		{
			mListener = listener;
			mProducts = products;
		}

		public ProductCollection products
		{
			get { return mProducts; }
		}

		public void InitiatePurchase(Product product)
		{
			if (product == null || mProducts.WithID(product.definition.id) != product || !product.availableToPurchase)
			{
				mListener.OnPurchaseFailed(product, PurchaseFailureReason.ProductUnavailable);
				return;
			}
			if (mPending.Count > 0)
			{
				mListener.OnPurchaseFailed(product, PurchaseFailureReason.ExistingPurchasePending);
				return;
			}
			// The whole purchase runs inside InitiatePurchase here, so ProcessPurchase or
			// OnPurchaseFailed is called before this method returns, while Unity IAP reports the
			// outcome later, once the store answers.
			if (!UnityPurchasing.TakeApproval())
			{
				mListener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
				return;
			}
			product.transactionID = Guid.NewGuid().ToString("N");
			product.receipt = MakeReceipt(product);
			if (mListener.ProcessPurchase(new PurchaseEventArgs(product)) == PurchaseProcessingResult.Pending)
			{
				mPending.Add(product);
			}
		}

		private static string MakeReceipt(Product product)
		{
			string order = JsonConvert.SerializeObject(new Dictionary<string, object>
			{
				{ "orderId", product.transactionID },
				{ "productId", product.definition.storeSpecificId },
				{ "purchaseTime", DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() },
				{ "purchaseState", 0 },
				{ "purchaseToken", product.transactionID }
			});
			string payload = JsonConvert.SerializeObject(new Dictionary<string, string> { { "json", order }, { "signature", string.Empty } });
			return JsonConvert.SerializeObject(new Dictionary<string, string> { { "Store", "TestStore" }, { "TransactionID", product.transactionID }, { "Payload", payload } });
		}
	}
}
