// Stand-in for Unity IAP's receipt validation (UnityEngine.Purchasing.Security) and the GooglePlayTangle/AppleTangle classes that
// Unity IAP generates from the store keys: there are no store keys on this machine (the tangles hold no data), so the validator
// refuses every receipt with IAPSecurityException.
using System;

namespace UnityEngine.Purchasing.Security
{
    public class IAPSecurityException : Exception
    {
        public IAPSecurityException()
        {
        }

        public IAPSecurityException(string message) : base(message)
        {
        }
    }

    public interface IPurchaseReceipt
    {
        string productID { get; }

        DateTime purchaseDate { get; }

        string transactionID { get; }
    }

    public enum GooglePurchaseState
    {
        Purchased,
        Cancelled,
        Refunded
    }

    public class GooglePlayReceipt : IPurchaseReceipt
    {
        public string productID { get; set; }

        public string transactionID { get; set; }

        public string purchaseToken { get; set; }

        public DateTime purchaseDate { get; set; }

        public GooglePurchaseState purchaseState { get; set; }
    }

    public class AppleInAppPurchaseReceipt : IPurchaseReceipt
    {
        public string productID { get; set; }

        public string transactionID { get; set; }

        public string originalTransactionIdentifier { get; set; }

        public DateTime purchaseDate { get; set; }

        public DateTime subscriptionExpirationDate { get; set; }

        public DateTime cancellationDate { get; set; }

        public int quantity { get; set; }
    }

    public class CrossPlatformValidator
    {
        private readonly string _appBundleId;

        /// <summary>
        /// Both key arrays are ignored here. Unity's validator uses them to check Google Play and
        /// Apple receipts.
        /// </summary>
        public CrossPlatformValidator(byte[] googlePublicKey, byte[] appleRootCert, string appBundleId)
        {
            _appBundleId = appBundleId;
        }

        public IPurchaseReceipt[] Validate(string unityIAPReceipt)
        {
            throw new IAPSecurityException("No store keys on this machine: the receipt for " + _appBundleId + " cannot be validated");
        }
    }

    public class GooglePlayTangle
    {
        public static byte[] Data()
        {
            return new byte[0];
        }
    }

    public class AppleTangle
    {
        public static byte[] Data()
        {
            return new byte[0];
        }
    }
}
