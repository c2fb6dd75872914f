// Stand-in for Unity IAP (UnityEngine.Purchasing): products, their definitions, metadata and the store's enums.
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
	public enum ProductType
	{
		Consumable
	}

	public enum InitializationFailureReason
	{
		NoProductsAvailable
	}

	public enum PurchaseFailureReason
	{
		ExistingPurchasePending,
		ProductUnavailable,
		PaymentDeclined
	}

	public enum PurchaseProcessingResult
	{
		Complete,
		Pending
	}

	public class ProductDefinition
	{
		public ProductDefinition(string id, string storeSpecificId)
		{
			this.id = id;
			this.storeSpecificId = storeSpecificId;
		}

		public string id { get; private set; }

		public string storeSpecificId { get; private set; }
	}

	// The store here has no price list, so prices are empty and the game shows its own.
	public class ProductMetadata
	{
		public ProductMetadata(string priceString, string currencyCode, decimal localizedPrice)
		{
			localizedPriceString = priceString;
			isoCurrencyCode = currencyCode;
			this.localizedPrice = localizedPrice;
		}

		public string localizedPriceString { get; private set; }

		public string isoCurrencyCode { get; private set; }

		public decimal localizedPrice { get; private set; }
	}

	public class Product
	{
		internal Product(ProductDefinition definition, ProductMetadata metadata)
		{
			this.definition = definition;
			this.metadata = metadata;
			// Every product is offered here, while in Unity IAP the store sets this from whether
			// it actually sells the item.
			availableToPurchase = true;
		}

		public ProductDefinition definition { get; private set; }

		public ProductMetadata metadata { get; private set; }

		public bool availableToPurchase { get; internal set; }

		public string transactionID { get; internal set; }

		public string receipt { get; internal set; }
	}

	public class ProductCollection
	{
		private readonly Dictionary<string, Product> mById = new Dictionary<string, Product>();

		internal ProductCollection(IEnumerable<Product> products)
		{
			foreach (Product product in products)
			{
				mById[product.definition.id] = product;
			}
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
