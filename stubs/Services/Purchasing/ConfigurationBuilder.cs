// Stand-in for Unity IAP's ConfigurationBuilder and StandardPurchasingModule: the product list handed to the store.
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
  public class StandardPurchasingModule
  {
    static StandardPurchasingModule sInstance;

    StandardPurchasingModule()
    {
    }

    public static StandardPurchasingModule Instance()
    {
      if (sInstance == null)
      {
        sInstance = new StandardPurchasingModule();
      }
      return sInstance;
    }
  }

  public class ConfigurationBuilder
  {
    readonly HashSet<ProductDefinition> mProducts = new HashSet<ProductDefinition>();

    ConfigurationBuilder()
    {
    }

    public HashSet<ProductDefinition> products { get { return mProducts; } }

    /// <summary>
    /// Ignores the module and returns an empty builder; Unity IAP takes store settings from the
    /// given modules.
    /// </summary>
    public static ConfigurationBuilder Instance(StandardPurchasingModule module)
    {
      return new ConfigurationBuilder();
    }

    public ConfigurationBuilder AddProducts(IEnumerable<ProductDefinition> products)
    {
      foreach (ProductDefinition definition in products)
      {
        mProducts.Add(new ProductDefinition(definition.id, definition.type));
      }
      return this;
    }
  }
}
