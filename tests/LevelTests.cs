/*
 * Plays the Samurai levels through the driver, scripting what a player and physics would do. A
 * swipe throws the hips, turn commands stand in for rotation, and move and hit commands stand in
 * for a landing on a numbered jump place. The tests then check state through components, texts,
 * PlayerPrefs and the captured console. The constructor resets GameManager's static choices so
 * that no test's character, theme or ad result reaches the next one.
 */
using System.IO;
using System.Linq;
using EasyMobile;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.UI;
using Xunit;

public class LevelTests : GameTest
{
    /// <summary>
    /// These GameManager fields are static and outlive a scene, so each test starts from the
    /// Samurai theme with no custom mesh, material or trick clip. Ads finish unless a test sets
    /// otherwise.
    /// </summary>
    public LevelTests()
    {
        GameManager._themeName = "Samurai";
        GameManager._characterMesh = null;
        GameManager._characterMaterial = null;
        GameManager._trickAnim = null;
        Advertisement.StandInResult = ShowResult.Finished;
    }

    static PlayerControllerScript Player => Get<PlayerControllerScript>("CharacterRoot/Character");
    static Rigidbody Hips => Get<Rigidbody>("PuppetMaster/Hips");

    // A swipe from the screen's middle, pulled left by `pull` pixels, then the flight up and away from the place.
    static void Jump(int pull = 150) =>
        Do("press 640 300", $"drag {640 - pull} 300", $"release {640 - pull} 300", "move PuppetMaster/Hips 3 4 0", "wait 0.1");

    /// <summary>
    /// Three orientations, each held for 0.05 s so a frame sees it. The tests below count one call
    /// as one back flip, worth 20 coins.
    /// </summary>
    static void BackFlip() => Do("turn PuppetMaster/Hips 60", "wait 0.05", "turn PuppetMaster/Hips 100", "wait 0.05", "turn PuppetMaster/Hips 270", "wait 0.05");

    // Physics' part of a landing: the hips over the place, then the character's contact with it.
    static void LandOn(int place) =>
        Do($"move PuppetMaster/Hips {6 * place} 1 0", "wait 0.05", $"hit CharacterRoot/Character Level/JumpPlaces/{place}/Landing", "wait 0.5");

    // From the start to the level's end: a back flip and a landing on 1, the trampoline on 2, the end on 3.
    static void PlayToTheEnd(int stars)
    {
        // Stars are added before the run because the level-complete screen reports the collected
        // count.
        for (int i = 0; i < stars; i++)
            Do("call GameManager.AddStar");
        // A single back flip before landing on 1 earns 20 coins, which is the figure the
        // end-of-level tests expect.
        Jump();
        BackFlip();
        LandOn(1);
        Jump();
        // Reaching x = 12, over place 2, is enough for the trampoline with no hit command. The
        // trampoline test below checks the resulting state.
        Do("move PuppetMaster/Hips 12 1 0", "wait 0.05");
        LandOn(3);
    }

    [Fact]
    public void LevelStartSetsCharacterVolumesTextsAndTheFirstPlace()
    {
        // The statics are set before Load, so the scene applies them to the character when it
        // starts.
        GameManager._characterMesh = new Mesh { name = "Ninja" };
        GameManager._trickAnim = new AnimationClip { name = "Twist" };
        PlayerPrefs.SetFloat("Sound Volume", 0.3f);
        PlayerPrefs.SetFloat("Music Volume", 0.6f);
        // Only 0.5 s of waiting leaves the loading background up; after a further second, 1.5 s in
        // all, it is gone.
        Load("Samurai_1", 0.5f);
        Assert.True(Active("Canvas/LoadBG"));
        Do("wait 1");

        Assert.False(Active("Canvas/LoadBG"));
        Assert.Equal("Ninja", Get<SkinnedMeshRenderer>("CharacterRoot/Character/Mesh").sharedMesh.name);
        Assert.Equal("Twist", ((AnimatorOverrideController)Get<Animator>("CharacterRoot/Character").runtimeAnimatorController)["Trick_0"].name);
        Assert.Equal(0.3f, Get<AudioSource>("GameManager").volume);
        Assert.Equal(0.6f, Get<AudioSource>("MusicBG").volume);
        Assert.Equal("Level complete!", Text("Canvas/LevelComplete/Header/Text"));
        Assert.Equal(0, Player._currentJumpPlace);
        Assert.Equal("Landing", Obj("CharacterRoot").transform.parent.name);
        // Layer 11 marks the next reachable landing. Places not yet reachable use layer 9 and the
        // DeathCollider tag, as the death test shows for place 2.
        Assert.Equal(11, Obj("Level/JumpPlaces/1/Landing").layer);
        Assert.True(Get<ParticleSystem>("Level/JumpPlaces/1/Zone").isPlaying);
    }

    [Fact]
    public void SwipeAimsThePointsAndReleaseThrowsTheHipsAlongTheAim()
    {
        Load("Samurai_1");
        // The drag pulls 150 px left of the press. At that pull the first aim point is opaque, the
        // second half-faded and the third hidden.
        Do("press 640 300", "drag 490 300");
        Assert.Equal(1f, Get<SpriteRenderer>("CharacterRoot/Character/ThrowingPoints/Point 0").color.a, 3);
        Assert.Equal(0.5f, Get<SpriteRenderer>("CharacterRoot/Character/ThrowingPoints/Point 1").color.a, 3);
        Assert.True(Get<SpriteRenderer>("CharacterRoot/Character/ThrowingPoints/Point 2").color.a <= 0);
        Assert.True(Get<Animator>("CharacterRoot/Character").GetBool("ready"));

        Do("release 490 300");
        // A 150 px pull gives 12 × 150 / 300 = 6 units/s. With x above 5.9, almost all of it
        // points right, opposite the pull.
        Assert.Equal(12 * 150 / 300f, Hips.velocity.magnitude, 2);
        Assert.True(Hips.velocity.x > 5.9f);
        Assert.True(Player._isFlying);
        Assert.True(Gif.IsRecording(Get<Recorder>("Main Camera")));
        Assert.False(Get<Button>("Canvas/ClipBG/GIF").interactable);
        Assert.Null(Obj("CharacterRoot").transform.parent);
    }

    [Fact]
    public void HoldingSpinsTheHipsAndPassedAnglesCountFlips()
    {
        Load("Samurai_1");
        Jump();
        // A press right of the screen's middle (900 > 640) spins the hips with negative z. A press
        // on the left side (300) spins them the other way.
        Do("press 900 300", "wait 0.1");
        Assert.True(Hips.angularVelocity.z < 0);
        Do("release 900 300", "press 300 300", "wait 0.5");
        Assert.True(Hips.angularVelocity.z > 0);
        Do("release 300 300");

        BackFlip();
        Assert.Equal(20, Get<GameManager>("GameManager")._earnedCoins);
        // After the back flip's 20 coins, the turns to 100 and 80 add 10 more. _tricks still holds
        // one trick in its first slot.
        Do("turn PuppetMaster/Hips 100", "wait 0.05", "turn PuppetMaster/Hips 80", "wait 0.05");
        Assert.Equal(30, Get<GameManager>("GameManager")._earnedCoins);
        Assert.Equal(new[] { 1, 0 }, Get<GameManager>("GameManager")._tricks);
    }

    [Fact]
    public void JumpHelperSpinsByItselfAndHalvesFlipPay()
    {
        // With the helper on, the hips spin by themselves, and the same moves pay half: 10 + 5
        // against 20 + 10 without it.
        PlayerPrefs.SetInt("JumpHelper", 1);
        Load("Samurai_1");
        Jump();
        Do("turn PuppetMaster/Hips 330", "wait 0.1");
        Assert.True(Hips.angularVelocity.z < 0);
        Do("turn PuppetMaster/Hips 200", "wait 0.3");
        Assert.True(Hips.angularVelocity.z > 0);

        BackFlip();
        Do("turn PuppetMaster/Hips 100", "wait 0.05", "turn PuppetMaster/Hips 80", "wait 0.05");
        Assert.Equal(10 + 5, Get<GameManager>("GameManager")._earnedCoins);
    }

    [Fact]
    public void LandingMovesTargetCameraAndPaysTheShownTricks()
    {
        Load("Samurai_1");
        Jump();
        BackFlip();
        BackFlip();
        LandOn(1);

        // Two back flips pay 2 × 20 = 40, shown once as "2x" with the trick's name.
        Assert.Equal("40", Text("Canvas/Coins/Text"));
        Assert.Equal("2x", Text("Canvas/Combos/TrickCount"));
        Assert.Equal("Back flip", Text("Canvas/Combos/TrickName"));
        Assert.Equal(1, Player._currentJumpPlace);
        Assert.False(Player._isFlying);
        Assert.False(Player._isOnSpawningPoint);
        Assert.False(Get<ParticleSystem>("Level/JumpPlaces/1/Zone").isPlaying);
        Assert.True(Get<ParticleSystem>("Level/JumpPlaces/2/Zone").isPlaying);
        Assert.Equal(11, Obj("Level/JumpPlaces/2/Landing").layer);
        Assert.Equal("Finish", Obj("Level/JumpPlaces/2/Landing").tag);
        Assert.False(Gif.IsRecording(Get<Recorder>("Main Camera")));
        Assert.NotNull(Get<ClipPlayerUI>("Canvas/ClipBG/ClipPlayerUI").Clip);
        Assert.True(Get<Button>("Canvas/ClipBG/GIF").interactable);
        // The camera reaches x = 6, place 1's position, within 0.6 s after the landing.
        Do("wait 0.6");
        Assert.Equal(6f, Obj("Main Camera").transform.position.x, 2);
    }

    [Fact]
    public void TrampolineThrowsTheCharacterUpAndKeepsItsSpawnPoint()
    {
        Load("Samurai_1");
        Jump();
        LandOn(1);
        Jump();
        // Only the move over place 2 happens here, with no hit. The trampoline alone advances to
        // place 2 and throws the hips up at more than 8 units/s.
        Do("move PuppetMaster/Hips 12 1 0", "wait 0.05");

        Assert.Equal(2, Player._currentJumpPlace);
        Assert.True(Player._isFlying);
        Assert.True(Player._isOnSpawningPoint);
        Assert.True(Hips.velocity.y > 8);
        Assert.Equal(11, Obj("Level/JumpPlaces/3/Landing").layer);
        Assert.Equal("LevelEnd", Obj("Level/JumpPlaces/3/Landing").tag);
    }

    [Fact]
    public void TiltedPlatformKillsAndDeathRollsBackToTheSpawnPoint()
    {
        Load("Samurai_1");
        Jump();
        BackFlip();
        LandOn(1);
        Assert.Equal("20", Text("Canvas/Coins/Text"));
        // Tilting the landing 50 degrees makes the hips' state machine log its death transition,
        // read back from the captured console.
        Do("turn Level/JumpPlaces/1/Landing 50", "wait 0.05");
        Assert.Contains("[fsm] Hips: ALWAYS DEATH", Output.ToString());
        Assert.Null(Obj("CharacterRoot").transform.parent);

        // Death goes back to place 0 at (0, 0.1, 0), drops the 20 earned coins and makes place 2
        // deadly again.
        Do("call PlayerControllerScript._isDead true", "wait 0.5", "call PlayerControllerScript.Death", "wait 1.1");
        Assert.Equal(0, Player._currentJumpPlace);
        Assert.False(Player._isDead);
        Assert.Equal("0", Text("Canvas/Coins/Text"));
        Assert.Equal(0f, Player.transform.position.x, 3);
        Assert.Equal(0.1f, Player.transform.position.y, 3);
        Assert.Equal(0f, Player.transform.position.z, 3);
        Assert.Equal(11, Obj("Level/JumpPlaces/1/Landing").layer);
        Assert.True(Get<ParticleSystem>("Level/JumpPlaces/1/Zone").isPlaying);
        Assert.Equal(9, Obj("Level/JumpPlaces/2/Landing").layer);
        Assert.Equal("DeathCollider", Obj("Level/JumpPlaces/2/Landing").tag);
        Assert.False(Get<ParticleSystem>("Level/JumpPlaces/2/Zone").isPlaying);
        Assert.Equal(0f, Obj("Main Camera").transform.position.x, 2);

        // Taking 10 from a balance of 0 still shows "0".
        Do("call GameManager.ReduceCoints 10");
        Assert.Equal("0", Text("Canvas/Coins/Text"));

        // From the spawn point at x = 0, a jump adds no sideways (z) speed.
        Do("move PuppetMaster/Hips 0 1 0");
        Jump();
        Assert.Equal(0f, Hips.velocity.z, 3);
    }

    [Fact]
    public void SoundsAndAnimationEventsDoTheirPart()
    {
        Load("Samurai_1");
        // With true the hit sound is the fall clip; without it, a clip whose name starts with "hit
        // " plays.
        Do("call PlayerControllerScript.PlayHitSound true");
        Assert.Equal("fall", LastSound("CharacterRoot/Character"));
        Do("call PlayerControllerScript.PlayHitSound");
        Assert.StartsWith("hit ", LastSound("CharacterRoot/Character"));
        Do("call PlayerControllerScript.PlayLandingSound");
        Assert.Equal("landing", LastSound("CharacterRoot/Character"));
        // A 340 px pull shows the third aim point, which ClearPointsSprites then hides.
        Do("press 640 300", "drag 300 300", "call PlayerControllerScript.ClearPointsSprites");
        Assert.Equal(0f, Get<SpriteRenderer>("CharacterRoot/Character/ThrowingPoints/Point 2").color.a);
        Do("call PlayerControllerScript.SetParentToNull");
        Assert.Null(Obj("CharacterRoot").transform.parent);
    }

    [Fact]
    public void StarsCountUpToThree()
    {
        Load("Samurai_1");
        // Two AddStar calls show "2/3".
        Do("call GameManager.AddStar", "call GameManager.AddStar", "call GameManager.PlayStarCollectSound");
        Assert.Equal("2/3", Text("Canvas/Stars/Text"));
        Assert.Equal("star", LastSound("GameManager"));
    }

    [Fact]
    public void ReachingTheEndSavesStarsAndCoinsAndOffersTheNextLevel()
    {
        PlayerPrefs.SetInt("CoinsCount", 100);
        Load("Samurai_1");
        // The stored 100 coins plus 20 earned make 120 once the 7 s count-up ends, and 2 stars are
        // saved for level 1.
        PlayToTheEnd(stars: 2);
        Assert.False(Player._isUnderControl);
        Assert.False(Get<Button>("Canvas/PausePlayButton").interactable);
        Do("wait 7");

        Assert.Equal(2, PlayerPrefs.GetInt("Samurai_Level_1_Stars"));
        Assert.Equal(120, PlayerPrefs.GetInt("CoinsCount"));
        Assert.Equal("20", Text("Canvas/LevelComplete/Frame/Coins/MoneyPlatform/Text"));
        Assert.True(Active("Canvas/LevelComplete/Frame/Stars/Star 2/StarFilled"));
        Assert.False(Active("Canvas/LevelComplete/Frame/Stars/Star 3/StarFilled"));
        Assert.True(Active("Canvas/LevelComplete/ExitButton"));
        Assert.True(Active("Canvas/LevelComplete/RestartButton"));
        Assert.True(Active("Canvas/LevelComplete/NextLevelButton"));
        Assert.True(Active("Canvas/LevelComplete/Frame/Coins/AdsButton"));
    }

    [Fact]
    public void LevelCompleteKeepsBestStarsAndOffersOnlyWhatItsConditionsAllow()
    {
        // A stored best of 3 stars stays 3 after a run with 1.
        PlayerPrefs.SetInt("Samurai_Level_1_Stars", 3);
        Load("Samurai_1");
        PlayToTheEnd(stars: 1);
        Do("wait 7");
        Assert.Equal(3, PlayerPrefs.GetInt("Samurai_Level_1_Stars"));

        Load("Samurai_2");
        // Samurai_2 finished with 0 stars offers restart but no next level.
        PlayToTheEnd(stars: 0);
        Do("wait 7");
        Assert.True(Active("Canvas/LevelComplete/RestartButton"));
        Assert.False(Active("Canvas/LevelComplete/NextLevelButton"));

        // Samurai_9 with one star saves it and still offers no next level, but keeps the ad
        // button.
        Load("Samurai_9");
        PlayToTheEnd(stars: 1);
        Do("wait 7");
        Assert.Equal(1, PlayerPrefs.GetInt("Samurai_Level_9_Stars"));
        Assert.True(Active("Canvas/LevelComplete/RestartButton"));
        Assert.False(Active("Canvas/LevelComplete/NextLevelButton"));
        Assert.True(Active("Canvas/LevelComplete/Frame/Coins/AdsButton"));

        // Completing Samurai_0 directly shows the exit button and no ad button.
        Load("Samurai_0");
        Do("call GameManager.CompleteLevel", "wait 7");
        Assert.True(Active("Canvas/LevelComplete/ExitButton"));
        Assert.False(Active("Canvas/LevelComplete/Frame/Coins/AdsButton"));
    }

    [Fact]
    public void TapSkipsTheCountUp()
    {
        Load("Samurai_1");
        PlayToTheEnd(stars: 0);
        // At 3.2 s the coin count-up is still running; a tap jumps it to 20 and saves the coins at
        // once.
        Do("wait 3.2");
        Assert.NotEqual("20", Text("Canvas/LevelComplete/Frame/Coins/MoneyPlatform/Text"));
        Do("press 640 300", "release 640 300", "wait 0.05");
        Assert.Equal("20", Text("Canvas/LevelComplete/Frame/Coins/MoneyPlatform/Text"));
        Assert.Equal(20, PlayerPrefs.GetInt("CoinsCount"));
    }

    [Fact]
    public void PauseButtonTogglesPauseAndPlay()
    {
        Load("Samurai_1");
        // Pausing opens the pause frame to full height and shows the Play icon. A second click
        // closes and hides them again, with the pause sound.
        Do("click Canvas/PausePlayButton", "wait 0.3");
        Assert.Equal(1f, Obj("Canvas/PauseFrame").transform.localScale.y, 3);
        Assert.Equal(1f, Get<Image>("Canvas/PausePlayButton/Play").color.a, 3);
        Do("click Canvas/PausePlayButton", "wait 0.3");
        Assert.Equal(0f, Obj("Canvas/PauseFrame").transform.localScale.y, 3);
        Assert.Equal(0f, Get<Image>("Canvas/PausePlayButton/Play").color.a, 3);
        Assert.Equal("pause", LastSound("GameManager"));
    }

    [Fact]
    public void LeavingLoadsTheMenuTheSameOrTheNextLevel()
    {
        PlayerPrefs.SetInt("Samurai_Level_1_Stars", 1);
        Load("Samurai_1");
        // With one stored star for level 1, Restart reloads Samurai_1, Next level loads Samurai_2
        // between 0.5 s and 0.7 s after the click, and Exit opens MainMenu.
        Do("call GameManager.CompleteLevel", "wait 6", "click Canvas/LevelComplete/RestartButton", "wait 0.7");
        Assert.Equal("Samurai_1", Do("scene"));
        Do("wait 1", "call GameManager.CompleteLevel", "wait 6", "click Canvas/LevelComplete/NextLevelButton", "wait 0.5");
        Assert.Equal("Samurai_1", Do("scene"));
        Do("wait 0.2");
        Assert.Equal("Samurai_2", Do("scene"));
        Do("wait 1", "call GameManager.CompleteLevel", "wait 6", "click Canvas/LevelComplete/ExitButton", "wait 0.7");
        Assert.Equal("MainMenu", Do("scene"));
    }

    [Fact]
    public void FinishedAdDoublesTheCoinsAndAFailedOneToasts()
    {
        Load("Samurai_1");
        PlayToTheEnd(stars: 1);
        // A failed ad only toasts and leaves the saved 20 coins. A finished one doubles them to
        // 40, and a third click adds nothing.
        Advertisement.StandInResult = ShowResult.Failed;
        Do("wait 7", "click Canvas/LevelComplete/Frame/Coins/AdsButton");
        Assert.Contains("[toast] The ad could not be shown.", Output.ToString());
        Assert.Equal(20, PlayerPrefs.GetInt("CoinsCount"));

        Advertisement.StandInResult = ShowResult.Finished;
        Do("click Canvas/LevelComplete/Frame/Coins/AdsButton");
        Assert.Equal(40, PlayerPrefs.GetInt("CoinsCount"));
        Assert.Equal("40", Text("Canvas/LevelComplete/Frame/Coins/MoneyPlatform/Text"));
        Do("click Canvas/LevelComplete/Frame/Coins/AdsButton");
        Assert.Equal(40, PlayerPrefs.GetInt("CoinsCount"));
    }

    [Fact]
    public void GifClipEnlargesSavesAndUploads()
    {
        Load("Samurai_1");
        Jump();
        Do("wait 1");
        LandOn(1);
        // Enlarging the clip to three times its scale takes control from the player until Exit
        // shrinks it back.
        Do("click Canvas/ClipBG/GIF", "wait 1.1");
        Assert.False(Player._isUnderControl);
        Assert.True(Active("Canvas/ClipBG/Export"));
        Assert.Equal(3f, Obj("Canvas/ClipBG").transform.localScale.x, 3);

        Do("click Canvas/ClipBG/Export");
        Assert.True(Active("Canvas/ExportWindow"));
        Assert.False(Get<Button>("Canvas/ClipBG/Export").interactable);
        Do("wait 0.1");
        string path = Path.Combine(Application.persistentDataPath, "myGif.gif");
        Assert.Contains("[toast] GIF saved: " + path, Output.ToString());
        // A GIF file's standard header begins with "GIF8", so this shows a GIF was written.
        Assert.Equal("GIF8", new string(File.ReadAllBytes(path).Take(4).Select(b => (char)b).ToArray()));
        Assert.False(Active("Canvas/ExportWindow"));

        Do("click Canvas/ClipBG/Giphy", "wait 0.1");
        Assert.Contains("[share] file://", Output.ToString());
        Assert.Contains("[toast] Uploaded to Giphy: file://", Output.ToString());
        Assert.True(Get<Button>("Canvas/ClipBG/Exit").interactable);

        Do("click Canvas/ClipBG/Exit", "wait 2.1");
        Assert.True(Player._isUnderControl);
        Assert.False(Active("Canvas/ClipBG/Export"));
        Assert.Equal(1f, Obj("Canvas/ClipBG").transform.localScale.x, 3);
    }

    [Fact]
    public void ExportKeepsTheRecordersLastFramesAndAMissingFileFailsTheUpload()
    {
        Load("Samurai_1");
        Jump();
        Do("wait 6");
        LandOn(1);
        Do("click Canvas/ClipBG/GIF", "wait 1.1", "click Canvas/ClipBG/Giphy");
        string path = Path.Combine(Application.persistentDataPath, "myGif.gif");
        // Polls in 0.01 s steps, up to 600 of them (6 s), until the save toast appears.
        for (int frame = 0; frame < 600 && !Output.ToString().Contains("GIF saved"); frame++)
            Do("wait 0.01");
        Assert.Contains("GIF saved", Output.ToString());
        byte[] gif = File.ReadAllBytes(path);
        // Counts the GIF graphic control extensions, bytes 0x21 0xF9 0x04, as one per frame. After
        // more than 6 s of flight the file holds 15 × 5 = 75 frames.
        int frames = Enumerable.Range(0, gif.Length - 2).Count(i => gif[i] == 0x21 && gif[i + 1] == 0xF9 && gif[i + 2] == 4);
        Assert.Equal(15 * 5, frames);

        // Deleting the saved file before the upload reads it makes the upload fail with a toast,
        // with no share and a closed export window.
        File.Delete(path);
        Do("wait 0.1");
        Assert.Contains("[toast] Upload failed: ", Output.ToString());
        Assert.DoesNotContain("[share]", Output.ToString());
        Assert.False(Active("Canvas/ExportWindow"));
    }

    [Fact]
    public void PointerOverUiTurnsControlOffAndOn()
    {
        Load("Samurai_1");
        // While the pointer is over UI the player has no control, so a full swipe does not throw.
        Do("call GameManager.SetIsOnUI true");
        Assert.False(Player._isUnderControl);
        Do("press 640 300", "drag 400 300", "release 400 300");
        Assert.False(Player._isFlying);
        Do("call GameManager.SetIsOnUI false");
        Assert.True(Player._isUnderControl);
    }
}
