/*
 * Models store purchase receipts parsed from JSON. IAPReceipt carries the store name, the
 * transaction id and the raw payload string. The Google and Apple subclasses fill these from JSON
 * and wrap the payload lazily in a store-specific payload object, whose data holds the order and
 * product details.
 */
using Newtonsoft.Json;
using System;
using UnityEngine;

[Serializable]
public class IAPGooglePayload
{
    public string json;
    public string signature;
    public PayloadData data;

    public IAPGooglePayload() { }

    public IAPGooglePayload(string value)
    {
        FromJson(value);
    }
    private void FromJson(string value)
    {
        // The payload's json field is itself a JSON string, so it is parsed a second time into
        // PayloadData.
        JsonConvert.PopulateObject(value, this);
        // convert...again! 
        data = JsonConvert.DeserializeObject<PayloadData>(json);
    }
}

[Serializable]
public class IAPApplePayload
{
    public string json;
    public string signature;
    public PayloadData data;

    public IAPApplePayload() { }

    public IAPApplePayload(string value)
    {
        // Keeps the raw string as json. The data field starts as an empty PayloadData, and its
        // fields hold only what callers set afterward.
        json = value;
        data = new PayloadData();
    }
}

[Serializable]
public class PayloadData
{
    public string orderId;
    public string packageName;
    public string productId;
    public ulong purchaseTime;
    public int purchaseState;
    public string purchaseToken;

    public PayloadData()
    {
    }
}

[Serializable]
public class IAPReceipt
{
    public string Store;
    public string TransactionID;
    public string Payload;
    public IAPReceipt() { }
}

[Serializable]
public class IAPGoogleReceipt : IAPReceipt
{
    private IAPGooglePayload m_payloadData;

    public IAPGoogleReceipt(string value)
    {
        JsonConvert.PopulateObject(value, this);

        Debug.Log("IAPGoogleReceipt Store: " + Store);
        // Concatenating PayloadData runs its getter, so the payload object is built from Payload
        // here, after PopulateObject has set it.
        Debug.Log("IAPGoogleReceipt PayloadData: " + PayloadData);
    }

    public IAPGooglePayload PayloadData
    {
        get
        {
            if (m_payloadData == null)
            {
                m_payloadData = new IAPGooglePayload(Payload);
            }
            return m_payloadData;
        }
    }
}

[Serializable]
public class IAPAppleReceipt : IAPReceipt
{
    private IAPApplePayload m_payloadData;

    public IAPAppleReceipt(string value, string productId)
    {
        JsonConvert.PopulateObject(value, this);

        Debug.Log("IAPAppleReceipt Store: " + Store);
        Debug.Log("IAPAppleReceipt PayloadData: " + PayloadData);
        // Runs after the log line above has created the payload object, and writes the caller's
        // productId into that object's data.
        UpdateProductId(productId);
    }

    public IAPApplePayload PayloadData
    {
        get
        {
            if (m_payloadData == null)
            {
                m_payloadData = new IAPApplePayload(Payload);
            }
            return m_payloadData;
        }
    }
   
    private void UpdateProductId(string productId)
    {
        // update data with productId since normal IAP receipt for iOS is not provide product id in receipt payload.
        this.PayloadData.data.productId = productId;
    }
}
