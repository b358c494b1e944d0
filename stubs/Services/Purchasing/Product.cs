// Stand-in for Unity IAP's Product, ProductDefinition, ProductType, ProductMetadata and ProductCollection (values the stand-in store fills in).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
  /// <summary>
  /// No Subscription value here, unlike Unity IAP's ProductType, which also has it.
  /// </summary>
  public enum ProductType
  {
    Consumable = 0,
    NonConsumable = 1
  }

  public class ProductDefinition
  {
    public ProductDefinition(string id, ProductType type)
    {
      this.id = id;
      this.type = type;
    }

    public string id { get; private set; }
    public ProductType type { get; private set; }

    // Definitions are the same product when their ids match, so a set holds one definition per id.
    public override bool Equals(object obj)
    {
      var other = obj as ProductDefinition;
      return other != null && string.Equals(id, other.id, StringComparison.Ordinal);
    }

    public override int GetHashCode()
    {
      return id == null ? 0 : id.GetHashCode();
    }
  }

  public class ProductMetadata
  {
    internal ProductMetadata(string priceString, string currencyCode, decimal price)
    {
      localizedPriceString = priceString;
      isoCurrencyCode = currencyCode;
      localizedPrice = price;
    }

    public string localizedPriceString { get; private set; }
    public string isoCurrencyCode { get; private set; }
    public decimal localizedPrice { get; private set; }
  }

  public class Product
  {
    internal Product(ProductDefinition definition, ProductMetadata metadata, string receipt, string transactionID)
    {
      this.definition = definition;
      this.metadata = metadata;
      this.receipt = receipt;
      this.transactionID = transactionID;
      // Always true in this stub, whereas Unity IAP's store sets availableToPurchase per product.
      availableToPurchase = true;
    }

    public ProductDefinition definition { get; private set; }
    public ProductMetadata metadata { get; private set; }
    public bool availableToPurchase { get; private set; }
    public string receipt { get; private set; }
    public string transactionID { get; private set; }
    public bool hasReceipt { get { return !string.IsNullOrEmpty(receipt); } }
  }

  public class ProductCollection
  {
    readonly List<Product> mProducts = new List<Product>();

    internal ProductCollection()
    {
    }

    /// <summary>A new array each time, in the order the products were added.</summary>
    public Product[] all { get { return mProducts.ToArray(); } }

    public Product WithID(string id)
    {
      return mProducts.FirstOrDefault(p => p.definition.id == id);
    }

    internal void Add(Product product)
    {
      mProducts.Add(product);
    }
  }
}
