/*
 * Shows the CoinsCount pref and the five coin pack prices on the store screen, and adds a pack's
 * coins to that pref when GiveItem is called. Leaving slides the LoadToBack cover to x 0 while
 * MusicBG fades, then loads the shop or the menu as _isToShop says.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.SceneManagement;

public class StoreManager : MonoBehaviour {
    [HideInInspector]
    public static bool _isToShop = false;

    private static readonly int[] _coinsAmount = { 1000, 2000, 5000, 10000, 50000 };

    private Transform _canvasTransform;

    private void Start() {
        this._canvasTransform = GameObject.Find("Canvas").transform;
        this.UpdateCoinsValue();
        for(int i = 0; i < _coinsAmount.Length; ++i) {
            this._canvasTransform.Find("Packs/Pack " + i + "/Price").GetComponent<Text>().text = PurchaserManager.Instance.GetItemPrice(i);
        }
    }

    private void UpdateCoinsValue() {
        this._canvasTransform.Find("Coins/Insert/amount").GetComponent<Text>().text = PlayerPrefs.GetInt("CoinsCount").ToString();
    }

    //Coins of a bought pack, 0 - 1000coins ... 4 - 50000coins
    public void GiveItem(int itemID) {
        // Pack 2 adds 5000, so 1200 coins become 6200. An id outside 0 to 4 throws before the pref
        // changes.
        PlayerPrefs.SetInt("CoinsCount", PlayerPrefs.GetInt("CoinsCount") + _coinsAmount[itemID]);
        this.UpdateCoinsValue();
    }

    public void PrepareToBack() {
        // The scene loads only from OnComplete, once the one-second slide has ended.
        GameObject.Find("LoadToBack").GetComponent<RectTransform>().DOLocalMoveX(0f, 1f).SetEase(Ease.OutCubic).OnComplete(ToBack);
        GameObject.Find("MusicBG").GetComponent<AudioSource>().DOFade(0, 1f);
    }

    //Back to the shop when the store was opened from it, else to the menu
    public void ToBack() {
        SceneManager.LoadScene(_isToShop ? "ShopMenu" : "MainMenu");
    }
}
