/*
 * Reads a purchase receipt string: it parses the outer JSON, then the string in its Payload field,
 * then the string in that payload's json field, and copies six fields of the last one into json as
 * text. A null or empty receipt leaves all six fields null.
 */
using System;

/// <summary> The Google Play purchase in a Unity IAP receipt: {"Payload": "{\"json\": \"{...}\", ...}"}. </summary>
public class GooglePurchaseData
{
    public class PurchaseJson
    {
        public string autoRenewing;
        public string orderId;
        public string packageName;
        public string productId;
        public string purchaseTime;
        public string purchaseState;
    }

    public PurchaseJson json = new PurchaseJson();

    public GooglePurchaseData(string receipt)
    {
        if (string.IsNullOrEmpty(receipt))
            return;

        JSONObject payload = new JSONObject(new JSONObject(receipt)["Payload"].str);
        JSONObject purchase = new JSONObject(payload["json"].str);

        json.autoRenewing = GetValue(purchase, "autoRenewing");
        json.orderId = GetValue(purchase, "orderId");
        json.packageName = GetValue(purchase, "packageName");
        json.productId = GetValue(purchase, "productId");
        json.purchaseTime = GetValue(purchase, "purchaseTime");
        json.purchaseState = GetValue(purchase, "purchaseState");
    }

    // Google writes numbers and booleans unquoted: all are kept as their text.
    private static string GetValue(JSONObject purchase, string field)
    {
        if (!purchase.HasField(field))
            return string.Empty;

        JSONObject value = purchase[field];
        // Strings are taken without quotes, and a number or boolean is written back as its JSON
        // text, so purchaseTime stays digits; a missing field gives an empty string.
        return value.type == JSONObject.Type.STRING ? value.str : value.ToString();
    }
}
