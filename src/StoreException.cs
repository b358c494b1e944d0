/*
 * Exception that carries a Unity IAP purchase failure reason, plus a readable reason name used to
 * build its message.
 */
using System;
using UnityEngine.Purchasing;

public class StoreException : Exception
{
	public StoreException(PurchaseFailureReason reason)
	{
		FailureReason = reason;
	}
	
	public PurchaseFailureReason	FailureReason	{ get; private set; }
	
	public string	FailureReasonName
	{
		get
		{
			// Reasons not listed here fall through to "Unknown". For example, UserCancelled gives
			// the Message "Purchase failed: UserCancelled".
			switch(FailureReason)
			{
				case PurchaseFailureReason.PurchasingUnavailable:	return "PurchasingUnavailable";
				case PurchaseFailureReason.ExistingPurchasePending:	return "ExistingPurchasePending";
				case PurchaseFailureReason.ProductUnavailable:	return "ProductUnavailable";
				case PurchaseFailureReason.SignatureInvalid: return "SignatureInvalid";
				case PurchaseFailureReason.UserCancelled: return "UserCancelled";
				case PurchaseFailureReason.PaymentDeclined: return "PaymentDeclined";
				case PurchaseFailureReason.DuplicateTransaction: return "DuplicateTransaction";
			}
			return "Unknown";
		}
	}
	
	public override string	Message	{ get { return "Purchase failed: " + FailureReasonName; } }
}
