/*
 * Sets up Unity IAP with five consumable coin packs and maps the item indexes 0 to 4 to their
 * product ids, for reading prices, buying and granting. Initialization is asynchronous.
 * OnInitialized stores the controller and extensions in static fields, and until then the price
 * and buy calls report an error. The static fields survive across instances, so Awake starts
 * initialization only while no controller is stored, while Instance always points to the latest
 * instance. A completed purchase is granted through the StoreManager component on Instance and
 * then marked Complete.
 */
using System;
using UnityEngine;
using UnityEngine.Purchasing;

public class PurchaserManager : MonoBehaviour, IStoreListener
{
    private static IStoreController m_StoreController;
    private static IExtensionProvider m_StoreExtensionProvider;

    /// <summary>
    /// These ids must match the products defined in the store. Index 0 to 4 follows this order in
    /// every switch.
    /// </summary>
    public static string coins1000 = "1000coins";
    public static string coins2000 = "2000coins";
    public static string coins5000 = "5000coins";
    public static string coins10000 = "10000coins";
    public static string coins50000 = "50000coins";

    public static PurchaserManager Instance { get; set; }

    void Awake()
    {
        Instance = this;
        if (m_StoreController == null)
        {
            this.InitializePurchasing();
        }
    }

    public void InitializePurchasing()
    {
        if (IsInitialized())
        {
            return;
        }
        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
        builder.AddProduct(coins1000, ProductType.Consumable);
        builder.AddProduct(coins2000, ProductType.Consumable);
        builder.AddProduct(coins5000, ProductType.Consumable);
        builder.AddProduct(coins10000, ProductType.Consumable);
        builder.AddProduct(coins50000, ProductType.Consumable);
        UnityPurchasing.Initialize(this, builder);
    }

    private bool IsInitialized()
    {
        // Both the controller and the extension provider must be set, and only OnInitialized sets
        // them.
        return m_StoreController != null && m_StoreExtensionProvider != null;
    }

    /// <summary>
    /// Returns the store's localized price for index 0 to 4. It returns the localized "error" text
    /// before initialization or for any other index.
    /// </summary>
    public string GetItemPrice(int itemID)
    {
        if (!IsInitialized())
        {
            return LocalizationManager.instance.GetLocalizedValue("error");
        }
        switch (itemID)
        {
            case 0:
                return m_StoreController.products.WithID(coins1000).metadata.localizedPrice.ToString();
            case 1:
                return m_StoreController.products.WithID(coins2000).metadata.localizedPrice.ToString();
            case 2:
                return m_StoreController.products.WithID(coins5000).metadata.localizedPrice.ToString();
            case 3:
                return m_StoreController.products.WithID(coins10000).metadata.localizedPrice.ToString();
            case 4:
                return m_StoreController.products.WithID(coins50000).metadata.localizedPrice.ToString();
            default:
                return LocalizationManager.instance.GetLocalizedValue("error");
        }
    }

    /// <summary>
    /// The currency code is read from the 10000-coin product, so this needs a stored controller.
    /// </summary>
    public string GetCurrencyCode()
    {
        return m_StoreController.products.WithID(coins10000).metadata.isoCurrencyCode.ToString();
    }

    /// <summary>
    /// An index outside 0 to 4 matches no case and buys nothing.
    /// </summary>
    public void BuyItem(int itemID)
    {
        switch (itemID)
        {
            case 0:
                {
                    BuyProductID(coins1000);
                    break;
                }
            case 1:
                {
                    BuyProductID(coins2000);
                    break;
                }
            case 2:
                {
                    BuyProductID(coins5000);
                    break;
                }
            case 3:
                {
                    BuyProductID(coins10000);
                    break;
                }
            case 4:
                {
                    BuyProductID(coins50000);
                    break;
                }
        }
    }

    void BuyProductID(string productId)
    {
        if (IsInitialized())
        {
            Product product = m_StoreController.products.WithID(productId);
            // The purchase starts only for a product that exists and is available. The result
            // arrives later in ProcessPurchase or OnPurchaseFailed.
            if (product != null && product.availableToPurchase)
            {
                Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));
                m_StoreController.InitiatePurchase(product);
            }
            else
            {
                Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
            }
        }
        else
        {
            Debug.Log("BuyProductID FAIL. Not initialized.");
        }
    }

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        Debug.Log("OnInitialized: PASS");
        m_StoreController = controller;
        m_StoreExtensionProvider = extensions;
    }

    /// <summary>
    /// On failure the fields stay null, so later price and buy calls keep reporting an error.
    /// </summary>
    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
    }

    /// <summary>
    /// Grants the pack whose id matches exactly, calling GiveItem with the index used by BuyItem.
    /// </summary>
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        if (String.Equals(args.purchasedProduct.definition.id, coins1000, StringComparison.Ordinal))
        {
            Instance.GetComponent<StoreManager>().GiveItem(0);
        }
        else if (String.Equals(args.purchasedProduct.definition.id, coins2000, StringComparison.Ordinal))
        {
            Instance.GetComponent<StoreManager>().GiveItem(1);
        }
        else if (String.Equals(args.purchasedProduct.definition.id, coins5000, StringComparison.Ordinal))
        {
            Instance.GetComponent<StoreManager>().GiveItem(2);
        }
        else if (String.Equals(args.purchasedProduct.definition.id, coins10000, StringComparison.Ordinal))
        {
            Instance.GetComponent<StoreManager>().GiveItem(3);
        }
        else if (String.Equals(args.purchasedProduct.definition.id, coins50000, StringComparison.Ordinal))
        {
            Instance.GetComponent<StoreManager>().GiveItem(4);
        }
        else
        {
            Debug.Log(string.Format("ProcessPurchase: FAIL. Unrecognized product: '{0}'", args.purchasedProduct.definition.id));
        }
        // Complete is returned even for an unrecognized id, so the store treats every transaction
        // as finished.
        return PurchaseProcessingResult.Complete;
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));
    }
}
