// Stand-in for Unity IAP's local receipt validation (CrossPlatformValidator, IPurchaseReceipt, IAPSecurityException): rejects every receipt.
using System;

namespace UnityEngine.Purchasing.Security
{
  public interface IPurchaseReceipt
  {
    string productID { get; }
  }

  public class IAPSecurityException : Exception
  {
    public IAPSecurityException()
    {
    }

    public IAPSecurityException(string message) : base(message)
    {
    }
  }

  /// <summary>
  /// Stays in force: it holds no key and decodes nothing, so it rejects every receipt, as the real
  /// validator does for a receipt it cannot verify with the keys it was given.
  /// </summary>
  public class CrossPlatformValidator
  {
    readonly byte[] mGooglePublicKey;
    readonly byte[] mAppleRootCert;
    readonly string mAppBundleId;

    public CrossPlatformValidator(byte[] googlePublicKey, byte[] appleRootCert, string appBundleId)
    {
      mGooglePublicKey = googlePublicKey;
      mAppleRootCert = appleRootCert;
      mAppBundleId = appBundleId;
    }

    /// <summary>Always throws IAPSecurityException: no receipt can be verified by the stand-in.</summary>
    public IPurchaseReceipt[] Validate(string unityIAPReceipt)
    {
      throw new IAPSecurityException("Receipt could not be verified (stand-in validator: no receipt passes)");
    }
  }
}
