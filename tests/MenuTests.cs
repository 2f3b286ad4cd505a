/*
 * Drives the main menu scene through GameTest's helpers. Each test seeds PlayerPrefs, loads the
 * scene with Load, acts through Do command strings (click, wait, set, call, scene), then checks
 * PlayerPrefs, UI state, texts and the last sound of each audio source. Saved values must be
 * written before Load, because the menu reads them while starting. The waits after clicks give
 * scene loads and fades time to finish before the asserts run.
 */
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MenuTests : GameTest
{
    /// <summary>
    /// Shared path prefix of the settings panel controls; each use appends the control's own path,
    /// so the prefix must keep its trailing slash.
    /// </summary>
    const string Settings = "Canvas/Settings/Settings Container/";

    [Fact]
    public void MenuStartSavesDefaultsAndShowsTheSavedState()
    {
        // Seeded before Load so start-up reads them: the star total shown later (2) comes from
        // this single level's saved stars.
        PlayerPrefs.SetInt("CoinsCount", 250);
        PlayerPrefs.SetInt("Samurai_Level_0_Stars", 2);
        Load("MainMenu");

        // A first start with empty PlayerPrefs writes the defaults asserted here, and the controls
        // then mirror them, e.g. quality 1 selects the Medium toggle.
        Assert.Equal(0.8f, PlayerPrefs.GetFloat("Sound Volume"));
        Assert.Equal(0.8f, PlayerPrefs.GetFloat("Music Volume"));
        // Select(PlayerPrefs.GetInt) maps each key to its saved int in order, so the arrays pair
        // up position by position: QualityID 1, Character 0 and Trick 0 owned, CountToRequest 4
        // after this one start, IsFirstTime 1.
        Assert.Equal(new[] { 1, 1, 1, 4, 1 }, new[] { "QualityID", "Character 0", "Trick 0", "CountToRequest", "IsFirstTime" }.Select(PlayerPrefs.GetInt));
        Assert.Equal(0.8f, Get<Slider>(Settings + "Sound Slider/Slider").value);
        Assert.True(Get<Toggle>(Settings + "Quality Toggles/Quality/Medium").isOn);
        Assert.False(Get<Toggle>(Settings + "JumpHelper/checkbox").isOn);
        Assert.Equal("Play", Text("Canvas/Play Button/Text"));
        Assert.Equal("Select level", Text("Canvas/Level Select/Header/Text"));
        Assert.Equal("2", Text("Canvas/Stars/Insert/amount"));
        Assert.Equal("250", Text("Canvas/Coins/Insert/amount"));
        // With no ThemeID saved, GetInt yields 0 and the Samurai scenery and its music are active.
        Assert.NotNull(GameObject.Find("SamuraiLevel"));
        Assert.Equal("Samurai music", LastSound("MusicBG"));
        // The grid holds one page of eight level cells.
        Assert.Equal(8, Obj("Canvas/Level Select/Grid").transform.childCount);
        Assert.False(Active("Canvas/LoadBG"));
    }

    [Fact]
    public void RatingIsAskedOnTheFifthStartThenEveryFifth()
    {
        // Each pass reloads the menu, and Output keeps all log text of the test, so the count of
        // "[rating]" markers is cumulative: integer division start / 5 expects 0 for starts 1–4, 1
        // for starts 5–9 and 2 at start 10.
        for (int start = 1; start <= 10; start++)
        {
            Load("MainMenu", 0.1f);
            int asked = Output.ToString().Split("[rating]").Length - 1;
            Assert.Equal(start / 5, asked);
        }
        // After the tenth start, which asks, the counter reads 5 again, while a single start
        // leaves it at 4.
        Assert.Equal(5, PlayerPrefs.GetInt("CountToRequest"));
    }

    [Fact]
    public void TextsAreRussianWhenTheDeviceIsAndChangeLanguageRereadsIt()
    {
        // The menu picks its texts from CurrentUICulture while starting, so the culture is set
        // before Load.
        CultureInfo.CurrentUICulture = CultureInfo.GetCultureInfo("ru-RU");
        Load("MainMenu");
        Assert.Equal("Играть", Text("Canvas/Play Button/Text"));

        CultureInfo.CurrentUICulture = CultureInfo.GetCultureInfo("en-GB");
        // ChangeLanguage is called with 0 after the culture is switched back; the asserts show it
        // rereads the culture and relabels both the play button and the theme-restriction title.
        Do("call MenuManager.ChangeLanguage 0");
        Assert.Equal("Play", Text("Canvas/Play Button/Text"));
        Assert.Equal("Collect more stars to open", Text("Canvas/ThemeRestriction/Title"));
    }

    [Fact]
    public void LevelGridOpensLevelsAfterStarsAndPagesByEight()
    {
        // Two stars on level 0 open level 1 only; level 2 stays locked.
        PlayerPrefs.SetInt("Samurai_Level_0_Stars", 2);
        Load("MainMenu");
        Do("click Canvas/Play Button", "wait 0.5");
        const string grid = "Canvas/Level Select/Grid/";

        Assert.Equal("1", Text(grid + "#0/LevelNum"));
        Assert.True(Obj(grid + "#0/star 2/StarFilled").activeSelf);
        Assert.False(Obj(grid + "#0/star 3/StarFilled").activeSelf);
        Assert.False(Obj(grid + "#1/Lock").activeSelf);
        Assert.True(Obj(grid + "#2/Lock").activeSelf);
        // A locked cell plays "deny", and no scene load follows even after 1.5 s.
        Do("click " + grid + "#2", "wait 1.5");
        Assert.Equal("deny", LastSound("MenuManager"));
        Assert.Equal("MainMenu", Do("scene"));
        // First of two pages, so only the right arrow shows.
        Assert.False(Obj("Canvas/Level Select/ArrowLeft").activeSelf);
        Assert.True(Obj("Canvas/Level Select/ArrowRight").activeSelf);

        Do("click Canvas/Level Select/ArrowRight", "wait 0.1");
        // The second page holds the remaining four levels, twelve in all, numbered from 9; its
        // third cell (level 11) carries the Work marker and the second radio dot is checked.
        Assert.Equal(4, Obj("Canvas/Level Select/Grid").transform.childCount);
        Assert.Equal("9", Text(grid + "#0/LevelNum"));
        Assert.True(Obj(grid + "#2/Work").activeSelf);
        Assert.False(Obj(grid + "#1/Work").activeSelf);
        Assert.True(Obj("Canvas/Level Select/ArrowLeft").activeSelf);
        Assert.False(Obj("Canvas/Level Select/ArrowRight").activeSelf);
        Assert.True(Obj("Canvas/Level Select/RadioGroup/#1/Checkmark").activeSelf);
    }

    [Fact]
    public void WorkLevelOnlyDeniesEvenWhenTheLevelBeforeHasStars()
    {
        // Levels 0–9 all get one star, so page two's third cell, level index 10, follows a level
        // with stars and would open if it were an ordinary level.
        for (int i = 0; i < 10; i++)
            PlayerPrefs.SetInt("Samurai_Level_" + i + "_Stars", 1);
        Load("MainMenu");
        Do("click Canvas/Play Button", "wait 0.5", "click Canvas/Level Select/ArrowRight", "wait 0.1");
        const string work = "Canvas/Level Select/Grid/#2";

        Assert.True(Obj(work + "/Work").activeSelf);
        // Work cells hide their stars.
        Assert.False(Obj(work + "/star 1").activeSelf);
        Do("click " + work, "wait 1.5");
        Assert.Equal("deny", LastSound("MenuManager"));
        Assert.Equal("MainMenu", Do("scene"));
    }

    [Fact]
    public void PlayingALevelGoesThroughTheShopInChooseMode()
    {
        Load("MainMenu");
        // Opening level 1 passes through ShopMenu first, where the main button reads "Choose";
        // pressing it then loads Samurai_0.
        Do("click Canvas/Play Button", "wait 0.5", "click Canvas/Level Select/Grid/#0", "wait 1.2");
        Assert.Equal("ShopMenu", Do("scene"));
        Assert.Equal("Choose", Text("Canvas/BuyButton/btn/Text"));

        Do("click Canvas/BuyButton/btn", "wait 1.2");
        Assert.Equal("Samurai_0", Do("scene"));
    }

    [Fact]
    public void ThemeArrowSwapsThemeAndALockedThemeIsBoughtWithCoins()
    {
        // 600 coins cover the 500-coin theme price, leaving 100 after the purchase.
        PlayerPrefs.SetInt("CoinsCount", 600);
        Load("MainMenu");
        // The right arrow moves from theme 0 to theme 1 (Viking), saves ThemeID 1 and, with no
        // further theme, hides itself.
        Do("click Canvas/ChangeEnvironment_Right", "wait 1.2");

        Assert.NotNull(GameObject.Find("VikingLevel"));
        Assert.Null(GameObject.Find("SamuraiLevel"));
        Assert.Equal("Viking music", LastSound("MusicBG"));
        Assert.Equal(1, PlayerPrefs.GetInt("ThemeID"));
        Assert.True(Obj("Canvas/ChangeEnvironment_Left").activeSelf);
        Assert.False(Obj("Canvas/ChangeEnvironment_Right").activeSelf);
        Assert.True(Active("Canvas/ThemeRestriction"));
        // Theme 1 needs 6 stars; with none saved, the restriction panel shows with its coin price.
        Assert.Equal("6", Text("Canvas/ThemeRestriction/StarsRequired"));
        Assert.Equal("500", Text("Canvas/ThemeRestriction/BuyButton/btn/Text"));
        Assert.True(Get<Button>("Canvas/ThemeRestriction/BuyButton/btn").interactable);

        Do("click Canvas/ThemeRestriction/BuyButton/btn");
        Assert.Equal(1, PlayerPrefs.GetInt("Theme_1_Opened"));
        // 600 − 500 = 100, saved and shown at once.
        Assert.Equal(100, PlayerPrefs.GetInt("CoinsCount"));
        Assert.Equal("100", Text("Canvas/Coins/Insert/amount"));
        Assert.False(Active("Canvas/ThemeRestriction"));
        Assert.False(Active("Canvas/RaycastBlockerTheme"));
    }

    [Fact]
    public void ThemeLockFollowsStarsCoinsAndTheOpenedFlag()
    {
        // 100 coins is below the 500 price: the price turns red, the button is not interactable,
        // and clicking it takes nothing.
        PlayerPrefs.SetInt("CoinsCount", 100);
        Load("MainMenu");
        Do("click Canvas/ChangeEnvironment_Right", "wait 1.2");
        Assert.Equal(Color.red, Get<Text>("Canvas/ThemeRestriction/BuyButton/btn/Text").color);
        Assert.False(Get<Button>("Canvas/ThemeRestriction/BuyButton/btn").interactable);
        Do("click Canvas/ThemeRestriction/BuyButton/btn");
        Assert.Equal(100, PlayerPrefs.GetInt("CoinsCount"));

        // ThemeID 1 stays saved from the arrow, so each reload below opens the Viking theme; the
        // opened flag alone lifts the lock.
        PlayerPrefs.SetInt("Theme_1_Opened", 1);
        Load("MainMenu");
        Assert.Equal("VikingLevel", GameObject.FindObjectsOfType<Transform>().First(t => t.name.EndsWith("Level")).name);
        Assert.False(Active("Canvas/ThemeRestriction"));

        PlayerPrefs.SetInt("Theme_1_Opened", 0);
        // Without the flag, three levels at 2 stars give 6, meeting the 6-star requirement.
        for (int i = 0; i < 3; i++)
            PlayerPrefs.SetInt("Samurai_Level_" + i + "_Stars", 2);
        Load("MainMenu");
        Assert.False(Active("Canvas/ThemeRestriction"));

        // A theme set whose first theme needs stars too: the arrow leads from it to a theme bought with coins.
        PlayerPrefs.SetInt("ThemeID", 0);
        PlayerPrefs.SetInt("Theme_1_Opened", 1);
        // LoadScene without a wait lets the star requirements be replaced before the menu runs;
        // with 7 needed for both themes, 6 stars lock theme 0, while theme 1 is still opened by
        // its flag.
        EngineLoop.LoadScene("MainMenu");
        Get<MenuManager>("MenuManager")._starsRequired = new[] { 7, 7 };
        Do("wait 2");
        Assert.True(Active("Canvas/RaycastBlockerTheme"));
        Do("click Canvas/ChangeEnvironment_Right", "wait 1.2");
        Assert.False(Active("Canvas/ThemeRestriction"));
        Assert.False(Active("Canvas/RaycastBlockerTheme"));
    }

    [Fact]
    public void SettingsSaveVolumesQualityAndJumpHelper()
    {
        Load("MainMenu");
        // Each set drives the control as a user would; its handler saves the value and applies it
        // to the matching AudioSource, sound to MenuManager's and music to MusicBG's.
        Do("set " + Settings + "Sound Slider/Slider 0.3", "set " + Settings + "Music Slider/Slider 0.6");
        Do("set " + Settings + "Quality Toggles/Quality/Max true", "set " + Settings + "JumpHelper/checkbox true");

        Assert.Equal(0.3f, PlayerPrefs.GetFloat("Sound Volume"));
        Assert.Equal(0.3f, Get<AudioSource>("MenuManager").volume);
        Assert.Equal(0.6f, PlayerPrefs.GetFloat("Music Volume"));
        Assert.Equal(0.6f, Get<AudioSource>("MusicBG").volume);
        Assert.Equal(2, PlayerPrefs.GetInt("QualityID"));
        Assert.Equal(1, PlayerPrefs.GetInt("JumpHelper"));

        // Zero volumes are saved before reloading to show that a stored 0 is kept and not replaced
        // by the 0.8 default.
        PlayerPrefs.SetFloat("Sound Volume", 0);
        PlayerPrefs.SetFloat("Music Volume", 0);
        Load("MainMenu");
        Assert.True(Get<Toggle>(Settings + "Quality Toggles/Quality/Max").isOn);
        Assert.True(Get<Toggle>(Settings + "JumpHelper/checkbox").isOn);
        Assert.Equal(0f, Get<AudioSource>("MenuManager").volume);
        Assert.Equal(0f, Get<AudioSource>("MusicBG").volume);
    }

    [Fact]
    public void PopupMenuOpensWithTheBlockerAndClosesAfterItsFade()
    {
        Load("MainMenu");
        // After 0.5 s the panel has fully faded in: header alpha 1.
        Do("click Canvas/Options Button", "wait 0.5");
        Assert.True(Active("Canvas/Settings"));
        Assert.True(Active("Canvas/RaycastBlocker"));
        Assert.Equal(1f, Get<Text>("Canvas/Settings/Header/Text").color.a);

        // Closing fades out before deactivating: at 0.2 s the panel is still active, and by 0.5 s
        // both it and the blocker are gone.
        Do("call MenuManager.CloseMenu Settings", "wait 0.2");
        Assert.True(Active("Canvas/Settings"));
        Do("wait 0.3");
        Assert.False(Active("Canvas/Settings"));
        Assert.False(Active("Canvas/RaycastBlocker"));
    }

    [Fact]
    public void MenuOpensTheShopAndTheStoreWhoseBackReturnsToTheMenu()
    {
        Load("MainMenu");
        // The scene switch comes between 0.9 s and 1.2 s after the click. Reached from the menu,
        // the shop shows "Purchased" for the owned starting character instead of "Choose".
        Do("click Canvas/Shop Button", "wait 0.9");
        Assert.Equal("MainMenu", Do("scene"));
        Do("wait 0.3");
        Assert.Equal("ShopMenu", Do("scene"));
        Assert.Equal("Purchased", Text("Canvas/BuyButton/btn/Text"));

        Load("MainMenu");
        // The store opened from the menu returns to the menu on Back.
        Do("call MenuManager.PrepareToStore", "wait 1.2");
        Assert.Equal("StoreMenu", Do("scene"));
        Do("click Canvas/BackButton", "wait 1.2");
        Assert.Equal("MainMenu", Do("scene"));
    }
}
