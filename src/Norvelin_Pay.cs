/*
 * StartPay looks the product up in the list from Resources, fills the board's texts and keeps the
 * game's order id. Either pay button then raises onAliPay or onWxPay with that id and with the
 * name, description and price as they stand on the board.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;

public class Norvelin_Pay : Norvelin_Board
{
    // The product list that ships in Resources: product id to name, description and price.
    private const string ProductListPath = "data/ProductList";

    public event Action<string, string, string, string> onAliPay = delegate { };
    public event Action<string, string, string, string> onWxPay = delegate { };
    public event Action onPayCancel = delegate { };

    [SerializeField]
    private Text product_name;
    [SerializeField]
    private Text product_description;
    [SerializeField]
    private Text price;
    [SerializeField]
    private Button alipay;
    [SerializeField]
    private Button wxpay;
    [SerializeField]
    private Button cancel;

    private string orderId;

    private class Product
    {
        public string name;
        public string description;
        public string price;
    }

    protected void Awake()
    {
        // The texts are read at click time, so the event carries whatever StartPay last put on the
        // board, and orderId is null before the first StartPay.
        alipay.onClick.AddListener(() => onAliPay(orderId, product_name.text, product_description.text, price.text));
        wxpay.onClick.AddListener(() => onWxPay(orderId, product_name.text, product_description.text, price.text));
        cancel.onClick.AddListener(() => onPayCancel());
    }

    // developmentPayload is the game's order id. A product not on the list shows its id and no price.
    public void StartPay(string productId, string productType, string developmentPayload)
    {
        // The list is loaded and parsed again on each StartPay. The lookup is case-sensitive, so
        // an id that differs only in case gets the fallback product.
        Dictionary<string, Product> products = JsonConvert.DeserializeObject<Dictionary<string, Product>>(Resources.Load<TextAsset>(ProductListPath).text);
        Product product;
        if (!products.TryGetValue(productId, out product))
        {
            product = new Product { name = productId, description = string.Empty, price = string.Empty };
        }
        product_name.text = product.name;
        product_description.text = product.description;
        price.text = product.price;
        orderId = developmentPayload;
        Show();
    }
}
