// Stand-in for Unity IAP (UnityEngine.Purchasing): products, their definitions, metadata and the store's enums.
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
	public enum ProductType
	{
		Consumable,
		NonConsumable,
		Subscription
	}

	public enum InitializationFailureReason
	{
		PurchasingUnavailable,
		NoProductsAvailable,
		AppNotKnown
	}

	public enum PurchaseFailureReason
	{
		PurchasingUnavailable,
		ExistingPurchasePending,
		ProductUnavailable,
		SignatureInvalid,
		UserCancelled,
		PaymentDeclined,
		DuplicateTransaction,
		Unknown
	}

	public enum PurchaseProcessingResult
	{
		Complete,
		Pending
	}

	public class ProductDefinition
	{
		public ProductDefinition(string id, string storeSpecificId, ProductType type)
		{
			this.id = id;
			this.storeSpecificId = storeSpecificId;
			this.type = type;
		}

		public string id { get; private set; }

		public string storeSpecificId { get; private set; }

		public ProductType type { get; private set; }
	}

	// The store here has no price list, so prices are empty and the game shows its own.
	public class ProductMetadata
	{
		public ProductMetadata(string priceString, string title, string description, string currencyCode, decimal localizedPrice)
		{
			localizedPriceString = priceString;
			localizedTitle = title;
			localizedDescription = description;
			isoCurrencyCode = currencyCode;
			this.localizedPrice = localizedPrice;
		}

		public string localizedPriceString { get; private set; }

		public string localizedTitle { get; private set; }

		public string localizedDescription { get; private set; }

		public string isoCurrencyCode { get; private set; }

		public decimal localizedPrice { get; private set; }
	}

	public class Product
	{
		internal Product(ProductDefinition definition, ProductMetadata metadata)
		{
			this.definition = definition;
			this.metadata = metadata;
			availableToPurchase = true;
		}

		public ProductDefinition definition { get; private set; }

		public ProductMetadata metadata { get; private set; }

		public bool availableToPurchase { get; internal set; }

		public string transactionID { get; internal set; }

		public string receipt { get; internal set; }

		public bool hasReceipt
		{
			get { return !string.IsNullOrEmpty(receipt); }
		}
	}

	public class ProductCollection
	{
		private readonly Dictionary<string, Product> mById = new Dictionary<string, Product>();
		private readonly List<Product> mAll = new List<Product>();

		internal ProductCollection(IEnumerable<Product> products)
		{
			foreach (Product product in products)
			{
				mById[product.definition.id] = product;
				mAll.Add(product);
			}
		}

		public Product[] all
		{
			get { return mAll.ToArray(); }
		}

		public Product WithID(string id)
		{
			Product product;
			return id != null && mById.TryGetValue(id, out product) ? product : null;
		}
	}

	public class PurchaseEventArgs
	{
		internal PurchaseEventArgs(Product purchasedProduct)
		{
			this.purchasedProduct = purchasedProduct;
		}

		public Product purchasedProduct { get; private set; }
	}
}
