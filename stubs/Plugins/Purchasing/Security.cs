// Stands in for Unity IAP's receipt validation (UnityEngine.Purchasing.Security): the validator accepts
// only a Google Play receipt for this app whose purchase data carries a valid signature by the key in
// GooglePlayTangle (the stand-in store's key); anything else throws IAPSecurityException.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace UnityEngine.Purchasing.Security
{
    public class IAPSecurityException : Exception
    {
        public IAPSecurityException(string message) : base(message) { }
    }

    public interface IPurchaseReceipt
    {
        string productID { get; }
    }

    /// <summary>
    /// Only the product, transaction and package are kept here, while Unity IAP's GooglePlayReceipt
    /// also carries the purchase date, state and token.
    /// </summary>
    public class GooglePlayReceipt : IPurchaseReceipt
    {
        public string productID { get; private set; }
        public string transactionID { get; private set; }
        public string packageName { get; private set; }

        internal GooglePlayReceipt(string productID, string transactionID, string packageName)
        {
            this.productID = productID;
            this.transactionID = transactionID;
            this.packageName = packageName;
        }
    }

    // The public key of the stand-in store.
    public static class GooglePlayTangle
    {
        public static byte[] Data() { return StoreKey.PublicKey(); }
    }

    // There is no Apple store here: no root certificate.
    public static class AppleTangle
    {
        public static byte[] Data() { return new byte[0]; }
    }

    public class CrossPlatformValidator
    {
        readonly byte[] googlePublicKey;
        readonly string appId;

        public CrossPlatformValidator(byte[] googlePublicKey, byte[] appleRootCert, string appBundleId)
        {
            // The Apple root certificate is dropped, so no Apple receipt can validate, while Unity
            // IAP uses it to check App Store receipts.
            this.googlePublicKey = googlePublicKey;
            appId = appBundleId;
        }

        public IPurchaseReceipt[] Validate(string unityIAPReceipt)
        {
            Dictionary<string, string> receipt = ReadObject(unityIAPReceipt, "receipt");
            if (Field(receipt, "Store") != StoreStandIn.StoreName)
                throw new IAPSecurityException("Unsupported store: " + Field(receipt, "Store"));

            Dictionary<string, string> payload = ReadObject(Field(receipt, "Payload"), "payload");
            string json = Field(payload, "json");
            byte[] signature;
            try
            {
                signature = Convert.FromBase64String(Field(payload, "signature") ?? string.Empty);
            }
            catch (FormatException)
            {
                throw new IAPSecurityException("Signature is not base64");
            }
            if (json == null || !StoreKey.Verify(googlePublicKey, json, signature))
                throw new IAPSecurityException("Invalid signature");

            Dictionary<string, string> purchase = ReadObject(json, "purchase data");
            if (Field(purchase, "packageName") != appId)
                throw new IAPSecurityException("Receipt is for another application: " + Field(purchase, "packageName"));
            if (string.IsNullOrEmpty(Field(purchase, "productId")))
                throw new IAPSecurityException("Receipt names no product");

            return new IPurchaseReceipt[] { new GooglePlayReceipt(Field(purchase, "productId"), Field(purchase, "orderId"), appId) };
        }

        static Dictionary<string, string> ReadObject(string json, string what)
        {
            if (string.IsNullOrEmpty(json)) throw new IAPSecurityException("Empty " + what);
            try
            {
                Dictionary<string, string> result = JsonSerializer.Deserialize<Dictionary<string, string>>(json);
                if (result == null) throw new IAPSecurityException("Malformed " + what);
                return result;
            }
            catch (JsonException)
            {
                throw new IAPSecurityException("Malformed " + what);
            }
        }

        static string Field(Dictionary<string, string> obj, string name)
        {
            string value;
            return obj.TryGetValue(name, out value) ? value : null;
        }
    }

    // The stand-in store's signing key, made once a process: receipts it signs verify against its public key.
    static class StoreKey
    {
        static RSA key;

        static RSA Key
        {
            get
            {
                if (key == null) key = RSA.Create(2048);
                return key;
            }
        }

        internal static byte[] PublicKey() { return Key.ExportSubjectPublicKeyInfo(); }

        internal static string Sign(string data)
        {
            return Convert.ToBase64String(Key.SignData(Encoding.UTF8.GetBytes(data), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
        }

        internal static bool Verify(byte[] publicKey, string data, byte[] signature)
        {
            if (publicKey == null || publicKey.Length == 0) return false;
            try
            {
                using (RSA rsa = RSA.Create())
                {
                    rsa.ImportSubjectPublicKeyInfo(publicKey, out _);
                    return rsa.VerifyData(Encoding.UTF8.GetBytes(data), signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                }
            }
            catch (CryptographicException)
            {
                return false;
            }
        }
    }
}
