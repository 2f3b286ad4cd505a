/*
 * Checks the coin store against StandInStore: purchases fail unless PayNextPurchase was called
 * first, and each paid pack adds its coins to CoinsCount and the display.
 */
using System.Reflection;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

public class StoreTests : GameTest
{
    [Fact]
    public void CoinPacksShowPricesAndGiveCoinsOnlyWhenPaid()
    {
        StoreManager._isToShop = false;
        PlayerPrefs.SetInt("CoinsCount", 30);
        // Store, menu, then store again: the second store visit must still show the prices and
        // balance.
        Load("StoreMenu");
        Load("MainMenu");
        Load("StoreMenu");
        Assert.Equal("0.99", Text("Canvas/Packs/Pack 0/Price"));
        Assert.Equal("19.99", Text("Canvas/Packs/Pack 4/Price"));
        Assert.Equal("30", Text("Canvas/Coins/Insert/amount"));

        // Unpaid purchase: logged as failed, coins unchanged.
        Do("click Canvas/Packs/Pack 3");
        Assert.Contains("OnPurchaseFailed", Output.ToString());
        Assert.Equal(30, PlayerPrefs.GetInt("CoinsCount"));

        StandInStore.PayNextPurchase();
        Do("click Canvas/Packs/Pack 4");
        // Pack 4 adds 50000: 30 + 50000 = 50030. Pack 0 then adds 1000.
        Assert.Equal(50030, PlayerPrefs.GetInt("CoinsCount"));
        Assert.Equal("50030", Text("Canvas/Coins/Insert/amount"));
        StandInStore.PayNextPurchase();
        Do("click Canvas/Packs/Pack 0");
        Assert.Equal(51030, PlayerPrefs.GetInt("CoinsCount"));
    }

    [Fact]
    public void StoreThatCannotInitialiseShowsErrorAndSellsNothing()
    {
        // The static controller and the price table are saved, emptied for this test and restored
        // in finally, so later tests still see an initialised store.
        FieldInfo controller = typeof(PurchaserManager).GetField("m_StoreController", BindingFlags.Static | BindingFlags.NonPublic);
        object kept = controller.GetValue(null);
        var prices = new System.Collections.Generic.Dictionary<string, decimal>(StandInStore.Prices);
        controller.SetValue(null, null);
        StandInStore.Prices.Clear();
        try
        {
            Load("StoreMenu");
            Assert.Equal("Error", Text("Canvas/Packs/Pack 2/Price"));
            Do("click Canvas/Packs/Pack 2");
            Assert.Contains("Not initialized", Output.ToString());
            Assert.Equal(0, PlayerPrefs.GetInt("CoinsCount"));
        }
        finally
        {
            controller.SetValue(null, kept);
            foreach (var price in prices)
                StandInStore.Prices[price.Key] = price.Value;
        }
    }
}
