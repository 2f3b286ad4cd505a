/*
 * Drives the Samurai tutorial levels with scripted input and engine steps, then checks hint text,
 * control flags, time scale, the helper window and saved preferences. Each test loads a level,
 * feeds commands through Do and reads scene objects by path. The NPC test instead steps the engine
 * frame by frame and watches animator flags.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class TutorialTests : GameTest
{
    /// <summary>
    /// Set in the constructor so each test runs with this theme before Load is called.
    /// </summary>
    public TutorialTests() => GameManager._themeName = "Samurai";

    static PlayerControllerScript Player => Get<PlayerControllerScript>("CharacterRoot/Character");
    static string Hint => Text("Canvas/TutorialText/Text");
    /// <summary>
    /// A press and release at one point with no drag between them, which the tutorial takes as a
    /// tap.
    /// </summary>
    static void Tap() => Do("press 640 300", "release 640 300");

    [Fact]
    public void TutorialHintsSlowMotionAndTheJumpHelperOffer()
    {
        Load("Samurai_0", 0.5f);
        Assert.Equal("Jump from platform to platform", Hint);
        Assert.False(Player._isUnderControl);
        Assert.Equal(0f, Get<SpriteRenderer>("Tutorial/Finger").color.a);
        Assert.Equal(0f, Get<SpriteRenderer>("Tutorial/Points/Arrow 0").color.a);
        // Each tap moves on to the next hint in this order. One more tap after the loop gives
        // control to the player.
        foreach (string hint in new[] { "Touch the screen and hold", "Drag away to aim", "The longer the swipe, the higher the jump", "Release to jump!" })
        {
            Tap();
            Assert.Equal(hint, Hint);
        }
        Tap();
        Assert.True(Player._isUnderControl);

        // Aims and releases a jump by dragging left, then moves the hips and waits a second. After
        // that the game is expected to be frozen on the flip hint.
        Do("press 640 300", "drag 500 300", "release 500 300", "move PuppetMaster/Hips 3 4 0", "wait 1");
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal("Hold the left or right side to flip", Hint);
        Assert.True(Player._isUnderControl);
        Assert.True(Get<Image>("Canvas/TapLeft").color.a < 1);
        Tap();
        Do("wait 1");
        Assert.Equal(1f, Time.timeScale);
        // Compared to five decimal places, because float time steps are not exact.
        Assert.Equal(0.02f, Time.fixedDeltaTime, 5);

        Do("move PuppetMaster/Hips 6 1 0", "wait 0.05", "hit CharacterRoot/Character Level/JumpPlaces/1/Landing", "wait 0.1");
        Assert.True(Active("Canvas/HelperWindow"));
        Assert.True(Active("Canvas/HelperRaycastBlocker"));
        Assert.False(Player._isUnderControl);
        Do("click Canvas/HelperWindow/YesButton");
        Assert.Equal(1, PlayerPrefs.GetInt("JumpHelper"));
        Assert.True(Player._isHelperActive);
        Assert.True(Player._isUnderControl);
        Assert.False(Active("Canvas/HelperWindow"));
    }

    [Fact]
    public void HelperIsOfferedOnTheFourthDeathOnTheFirstPlaceAndNoSavesItOff()
    {
        Load("Samurai_0", 1);
        // The window must stay hidden before each of the four deaths and show only after the
        // fourth.
        for (int death = 1; death <= 4; death++)
        {
            Assert.False(Active("Canvas/HelperWindow"));
            // _isDead is set before Death is called, and the waits let the death handling finish.
            Do("call PlayerControllerScript._isDead true", "wait 0.1", "call PlayerControllerScript.Death", "wait 2");
        }
        Assert.True(Active("Canvas/HelperWindow"));
        Do("click Canvas/HelperWindow/NoButton");
        Assert.Contains("JumpHelper = 0", Do("prefs"));
        Assert.True(Player._isUnderControl);
        Assert.False(Active("Canvas/HelperRaycastBlocker"));
    }

    [Fact]
    public void IdleNpcTriggersARandomStateEveryFewSeconds()
    {
        Load("Samurai_1", 0);
        var animator = Get<Animator>("NPC");
        var seen = new List<float> { 0 };
        // 3600 frames at 1/60 s each is one simulated minute.
        for (int frame = 1; frame <= 60 * 60; frame++)
        {
            EngineLoop.Step(1 / 60f);
            // The animator takes each trigger, so it is read and cleared on the frame it is set.
            foreach (string state in Enumerable.Range(0, 8).Select(n => "state_" + n).Where(animator.GetBool))
            {
                Assert.Matches("state_[0-2]", state);
                seen.Add(frame / 60f);
                animator.SetBool(state, false);
            }
        }
        Assert.True(seen.Count > 6);
        // Gaps are measured from the seeded 0, so every trigger must come 2 to 10 seconds after
        // the previous one.
        Assert.All(seen.Zip(seen.Skip(1), (last, next) => next - last), gap => Assert.InRange(gap, 2f, 10f));
    }
}
