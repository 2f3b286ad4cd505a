/*
 * Drives the shop scene through GameTest's helpers. Swipes are a press and release 40 px apart
 * horizontally, and a leftward drag moves to the next item. Each test then checks the buy-button
 * text, PlayerPrefs purchases and spending, spawned character meshes and trick animation clips.
 * ShopManager keeps its mode in static fields, so the constructor resets them before every test
 * and marks character 0 and trick 0 owned, as the menu's first start does.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ShopTests : GameTest
{
    public ShopTests()
    {
        // Static state outlives a test, so an earlier test's choose mode or target scene would
        // otherwise change the button labels.
        ShopManager._isToGame = false;
        ShopManager._sceneName = null;
        PlayerPrefs.SetInt("Character 0", 1);
        PlayerPrefs.SetInt("Trick 0", 1);
    }

    /// <summary>
    /// A 40 px drag; the 19 px drag in the browsing test does not change the selection.
    /// </summary>
    static void SwipeLeft() => Do("press 700 300", "release 660 300", "wait 0.6");
    static void SwipeRight() => Do("press 660 300", "release 700 300", "wait 0.6");

    /// <summary>
    /// Reads the clip the override controller maps to the Trick_0 slot, i.e. the trick that
    /// animator is set to play.
    /// </summary>
    static AnimationClip TrickClip(string path) =>
        ((AnimatorOverrideController)Get<Animator>(path).runtimeAnimatorController)["Trick_0"];

    [Fact]
    public void ShopStartShowsModeResourcesLabelsAndTrickPreviews()
    {
        PlayerPrefs.SetInt("StarsCount", 4);
        PlayerPrefs.SetInt("CoinsCount", 70);
        // After 0.1 s the back label is still faded (alpha below 0.5); one more second brings it
        // to 1.
        Load("ShopMenu", 0.1f);
        Assert.True(Get<Text>("Canvas/BackButton/Text").color.a < 0.5f);
        Do("wait 1");

        // Outside choose mode, the owned character 0 reads "Purchased" and cannot be pressed, and
        // the section button names the other section, "Tricks".
        Assert.Equal("Purchased", Text("Canvas/BuyButton/btn/Text"));
        Assert.False(Get<Button>("Canvas/BuyButton/btn").interactable);
        Assert.Equal("4", Text("Canvas/Stars/Insert/amount"));
        Assert.Equal("70", Text("Canvas/Coins/Insert/amount"));
        Assert.Equal("Tricks", Text("Canvas/ChangeShopButton/btn/Text"));
        Assert.Equal("Back", Text("Canvas/BackButton/Text"));
        Assert.Equal("or", Text("Canvas/CharacterRestriction/OrText"));
        Assert.Equal("Salto", TrickClip("Tricks/ShopTrick 0").name);
        Assert.Equal("Twist", TrickClip("Tricks/ShopTrick 1").name);
        Assert.Equal(1f, Get<Text>("Canvas/BackButton/Text").color.a);
        // Character 0 is centred at x 0.
        Assert.Equal(0f, Obj("Characters").transform.position.x, 3);
    }

    [Fact]
    public void SwipingBrowsesCharactersAndALockedThemeIsBoughtInTheShop()
    {
        PlayerPrefs.SetInt("CoinsCount", 550);
        Load("ShopMenu");
        // 19 px is under the swipe threshold, so character 0 stays selected.
        Do("press 700 300", "release 681 300", "wait 0.6");
        Assert.Equal("Purchased", Text("Canvas/BuyButton/btn/Text"));

        SwipeLeft();
        // Character 1 costs 100 and 550 coins cover it, so the price is white and no store link
        // shows.
        Assert.Equal("100", Text("Canvas/BuyButton/btn/Text"));
        Assert.Equal(Color.white, Get<Text>("Canvas/BuyButton/btn/Text").color);
        Assert.False(Obj("Canvas/BuyButton/StoreButton").activeSelf);
        // The next character ahead is already spawned with its own mesh and material, 2.5 units to
        // the right.
        var spawned = Get<SkinnedMeshRenderer>("Characters/ShopCharacter 2/CharacterMesh");
        Assert.Equal("Viking", spawned.sharedMesh.name);
        Assert.Equal("Viking", spawned.sharedMaterial.name);
        Assert.Equal(2.5f, spawned.transform.position.x, 3);

        SwipeLeft();
        // Two steps away, character 0 has been removed.
        Assert.Null(GameObject.Find("Characters/ShopCharacter 0"));
        Assert.Equal("300", Text("Canvas/BuyButton/btn/Text"));
        // Character 2 belongs to the locked Viking theme, so buying it first needs the theme: 6
        // stars or 500 coins.
        Assert.True(Active("Canvas/CharacterRestriction"));
        Assert.True(Active("Canvas/RaycastBlockerCharacter"));
        Assert.Equal("6", Text("Canvas/CharacterRestriction/StarsRequired"));
        Assert.Equal("500", Text("Canvas/CharacterRestriction/BuyButton/btn/Text"));
        Assert.True(Get<Button>("Canvas/CharacterRestriction/BuyButton/btn").interactable);

        Do("click Canvas/CharacterRestriction/BuyButton/btn");
        // The shop's theme purchase writes the same flag as the menu's; 550 − 500 = 50.
        Assert.Equal(1, PlayerPrefs.GetInt("Theme_1_Opened"));
        Assert.Equal(50, PlayerPrefs.GetInt("CoinsCount"));
        Assert.Equal("50", Text("Canvas/Coins/Insert/amount"));
        Assert.False(Active("Canvas/CharacterRestriction"));
        Assert.False(Active("Canvas/RaycastBlockerCharacter"));

        SwipeRight();
        Assert.NotNull(GameObject.Find("Characters/ShopCharacter 0"));
        // Back on character 1, its 100 price exceeds the 50 left: the price is red and the store
        // button appears.
        Assert.Equal(Color.red, Get<Text>("Canvas/BuyButton/btn/Text").color);
        Assert.True(Obj("Canvas/BuyButton/StoreButton").activeSelf);
    }

    [Fact]
    public void TricksSectionShowsPricesAndChooseOrSelected()
    {
        // Trick 0 (chosen by default) and trick 2 are owned.
        PlayerPrefs.SetInt("Trick 2", 1);
        Load("ShopMenu");
        Do("click Canvas/ChangeShopButton/btn", "wait 1");
        Assert.Equal("Characters", Text("Canvas/ChangeShopButton/btn/Text"));
        // The chosen trick reads "Selected" and is not pressable; an owned but unchosen trick
        // reads "Choose", and an unowned one shows its price.
        Assert.Equal("Selected", Text("Canvas/BuyButton/btn/Text"));
        Assert.False(Get<Button>("Canvas/BuyButton/btn").interactable);

        SwipeLeft();
        Assert.Equal("150", Text("Canvas/BuyButton/btn/Text"));
        // Previews load one ahead: trick 2's clip is already set while trick 1 is centred.
        Assert.Equal("Cartwheel", TrickClip("Tricks/ShopTrick 2").name);
        SwipeLeft();
        Assert.Equal("Choose", Text("Canvas/BuyButton/btn/Text"));

        Do("click Canvas/ChangeShopButton/btn", "wait 1");
        Assert.Equal("Tricks", Text("Canvas/ChangeShopButton/btn/Text"));
        // Switching back to characters recentres the list at x 0.
        Assert.Equal(0f, Obj("Characters").transform.position.x, 3);
    }

    [Fact]
    public void BuyingTakesTheItemsOwnPriceOnceAndChoosingIsFree()
    {
        // 260 − 100 for character 1 = 160, then − 150 for trick 1 = 10.
        PlayerPrefs.SetInt("CoinsCount", 260);
        Load("ShopMenu");
        SwipeLeft();
        Do("click Canvas/BuyButton/btn");
        Assert.Equal(1, PlayerPrefs.GetInt("Character 1"));
        Assert.Equal(160, PlayerPrefs.GetInt("CoinsCount"));
        Assert.Equal("160", Text("Canvas/Coins/Insert/amount"));
        Assert.Equal("buy", LastSound("ShopManager"));
        Assert.Equal("Purchased", Text("Canvas/BuyButton/btn/Text"));

        Do("click Canvas/ChangeShopButton/btn", "wait 1");
        SwipeLeft();
        Do("click Canvas/BuyButton/btn");
        Assert.Equal(1, PlayerPrefs.GetInt("Trick 1"));
        // Buying a trick also chooses it.
        Assert.Equal(1, PlayerPrefs.GetInt("ChoosenTrick"));
        Assert.Equal(10, PlayerPrefs.GetInt("CoinsCount"));

        SwipeRight();
        // Choosing the owned trick 0 costs nothing, so coins stay at 10.
        Do("click Canvas/BuyButton/btn");
        Assert.Equal(0, PlayerPrefs.GetInt("ChoosenTrick"));
        Assert.Equal(10, PlayerPrefs.GetInt("CoinsCount"));
    }

    [Fact]
    public void BuyingShortOfCoinsOnlyDenies()
    {
        PlayerPrefs.SetInt("CoinsCount", 120);
        Load("ShopMenu");
        Do("click Canvas/ChangeShopButton/btn", "wait 1");
        SwipeLeft();
        SwipeLeft();
        // Trick 2 costs 400 against 120 coins: only the "choose" sound plays, nothing is saved and
        // the price stays.
        Do("click Canvas/BuyButton/btn");

        Assert.Equal("choose", LastSound("ShopManager"));
        Assert.Equal(0, PlayerPrefs.GetInt("Trick 2"));
        Assert.Equal(120, PlayerPrefs.GetInt("CoinsCount"));
        Assert.Equal("400", Text("Canvas/BuyButton/btn/Text"));
    }

    [Fact]
    public void ChoosingStartsTheLevelWithTheCentredCharacterAndChosenTrick()
    {
        // Choose mode targeting Samurai_1.
        ShopManager._isToGame = true;
        ShopManager._sceneName = "Samurai_1";
        GameManager._themeName = "Samurai";
        PlayerPrefs.SetInt("Character 1", 1);
        PlayerPrefs.SetInt("ChoosenTrick", 2);
        Load("ShopMenu");
        SwipeLeft();
        Do("click Canvas/BuyButton/btn", "wait 1.2");

        Assert.Equal("Samurai_1", Do("scene"));
        // The level's character takes the centred shop character's mesh and material (character 1,
        // Ninja) and the saved chosen trick (2, Cartwheel).
        var mesh = Get<SkinnedMeshRenderer>("CharacterRoot/Character/Mesh");
        Assert.Equal("Ninja", mesh.sharedMesh.name);
        Assert.Equal("Ninja", mesh.sharedMaterial.name);
        Assert.Equal("Cartwheel", TrickClip("CharacterRoot/Character").name);
    }

    [Fact]
    public void ShopOpensTheStoreWhoseBackReturnsAndGoesToTheMenu()
    {
        Load("ShopMenu");
        SwipeLeft();
        // The store button shows because character 1's price of 100 exceeds the balance when no
        // coins are saved.
        Do("click Canvas/BuyButton/StoreButton", "wait 1.2");
        Assert.Equal("StoreMenu", Do("scene"));
        Do("click Canvas/BackButton", "wait 1.2");
        Assert.Equal("ShopMenu", Do("scene"));

        // After a wait, the second Back goes from the shop to the main menu.
        Do("wait 1", "click Canvas/BackButton", "wait 1.2");
        Assert.Equal("MainMenu", Do("scene"));
    }
}
