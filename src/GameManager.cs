/*
 * Runs a single level scene: it dresses the character from static fields, applies the saved
 * volumes, fades out the loading screen, then tracks stars, coins and tricks that other scripts
 * report during play. When the level ends, a coroutine animates the results panel, saves the best
 * star count and the coin total to PlayerPrefs, and reveals the exit, restart and next-level
 * buttons. The same object records gameplay into a GIF clip, shows it in a corner player that can
 * be enlarged, and exports the clip to a file and optionally uploads it to Giphy. All UI is
 * reached by path lookups under the object named "Canvas", so the hierarchy names used here must
 * exist. Level changes go through PrepareToLoad, which plays the loading animation and loads the
 * scene only when the logo spin finishes.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.Purchasing;
using EasyMobile;
using UnityEngine.SceneManagement;
using UnityEngine.Advertisements;

public class GameManager : MonoBehaviour 
{
    /// <summary>
    /// Set in Start rather than Awake, so other scripts must not read it before this object's Start
    /// has run.
    /// </summary>
    public static GameManager instance;
    [HideInInspector]
    public static string _themeName;
    [HideInInspector]
    public static Mesh _characterMesh;
    [HideInInspector]
    public static Material _characterMaterial;
    [HideInInspector]
    public static AnimationClip _trickAnim;
    /// <summary>
    /// Played by index 0 through 9 across this class, so the array needs at least ten entries or
    /// the sound calls throw.
    /// </summary>
    public AudioClip[] _clips;
    AudioSource _audioSource;
    Transform _canvas;
    Recorder _recorder;
    ClipPlayerUI _clipPlayer;
    /// <summary>
    /// Shown as "n/3" in the HUD and used to pick which star icons survive on the results panel.
    /// </summary>
    int _starsCount = 0;
    int _coinsCount = 0;
    [HideInInspector]
    public List<int> _tricks;
    int _frontFlipCoins = 10;
    int _backFlipCoins = 20;
    /// <summary>
    /// Coins earned by the tricks in _tricks, banked into _coinsCount by ShowTrickStates and reset
    /// with the list.
    /// </summary>
    [HideInInspector]
    public int _earnedCoins = 0;
    Coroutine _tricksCoroutine;
    /// <summary>
    /// The most recent recording; it is disposed before a new recording starts and before a scene
    /// load.
    /// </summary>
    AnimatedClip _clip;
    /// <summary>
    /// Holds only the move tween started by MoveClipToCenter; both clip-move methods refuse to
    /// start while it is playing.
    /// </summary>
    Tween _tween;
    /// <summary>
    /// Set by SendToGiphy or SaveGIF before an export and read when the export completes to decide
    /// whether to upload.
    /// </summary>
    bool _isExportToGiphy;

    void Start()
    {
        // Assigned before anything else here so that listeners and callbacks that go through the
        // static instance find this object.
        instance = this;
        _audioSource = GetComponent<AudioSource>();
        _recorder = Camera.main.GetComponent<Recorder>();
        _recorder.Setup(true, 500, 0, 15, 5f);
        SetUpCharacter();
        SetVolumeSettings();
        // _canvas must be found before any UI lookup below, and RemoveLoadBG depends on it, which
        // is why that call comes last.
        _canvas = GameObject.Find("Canvas").transform;
        _clipPlayer = _canvas.Find("ClipBG/ClipPlayerUI").GetComponent<ClipPlayerUI>();
        // The clip player's parent (ClipBG) holds the GIF, Giphy, Export and Exit buttons; GIF
        // starts out wired to enlarge the clip.
        _clipPlayer.transform.parent.Find("GIF").GetComponent<Button>().onClick.AddListener(MoveClipToCenter);
        _canvas.Find("PausePlayButton").GetComponent<Button>().onClick.AddListener(Pause);
        _canvas.Find("LevelComplete/Header/Text").GetComponent<Text>().text = LocalizationManager.instance.GetLocalizedValue("levelComplete");
        RemoveLoadBG();
    }

    void SetUpCharacter()
    {
        // The Animator is read before the mesh and material are swapped because the trick override
        // below needs its current controller.
        var anim = GameObject.Find("CharacterRoot/Character").GetComponent<Animator>();
        GameObject.Find("CharacterRoot/Character/Mesh").GetComponent<SkinnedMeshRenderer>().sharedMesh = _characterMesh;
        GameObject.Find("CharacterRoot/Character/Mesh").GetComponent<SkinnedMeshRenderer>().sharedMaterial = _characterMaterial;
        // Without a trick clip the character keeps the controller's own "Trick_0" animation.
        if (_trickAnim == null) return;
        // Wrapping the existing controller leaves every other state intact and replaces only the
        // clip in the "Trick_0" slot.
        var animatorOverrideController = new AnimatorOverrideController(anim.runtimeAnimatorController);
        anim.runtimeAnimatorController = animatorOverrideController;
        animatorOverrideController["Trick_0"] = _trickAnim;
    }

    void RemoveLoadBG()
    {
        // All of these tweens wait 0.5 seconds so the scene can settle before the loading screen
        // fades.
        _canvas.Find("LoadBG").GetComponent<Image>().DOFade(0.0f, 0.4f).SetDelay(0.5f);
        // The logo starts at full scale so that the elastic shrink to zero can be seen.
        _canvas.Find("LoadBG/GameLogo").localScale = Vector3.one;
        _canvas.Find("LoadBG/GameLogo").GetComponent<Image>().DOFade(0.0f, 0.4f).SetDelay(0.5f);
        _canvas.Find("LoadBG/GameLogo").DOScale(Vector3.zero, 0.6f).SetEase(Ease.InElastic, 1.5f, 0.4f).SetDelay(0.5f);
        // The overlay is deactivated only when the 0.6-second spin completes, so it blocks input
        // until then.
        _canvas.Find("LoadBG/GameLogo").DORotate(new Vector3(0.0f, 0.0f, -360.0f), 0.6f, RotateMode.LocalAxisAdd).OnComplete(DeactivateLoadBG).SetDelay(0.5f);
    }

    void DeactivateLoadBG()
    {
        _canvas.Find("LoadBG").gameObject.SetActive(false);
    }

    void SetVolumeSettings()
    {
        // Music comes from the "Music Volume" key, and every other AudioSource that the find call
        // returns gets "Sound Volume"; a missing key reads as 0.
        GameObject.Find("MusicBG").GetComponent<AudioSource>().volume = PlayerPrefs.GetFloat("Music Volume");
        AudioSource[] audioSources = GameObject.FindObjectsOfType<AudioSource>();
        for (int i = 0; i < audioSources.Length; i++)
        {
            if (audioSources[i].gameObject.name != "MusicBG")
                audioSources[i].volume = PlayerPrefs.GetFloat("Sound Volume");
        }
    }

    public void PlayStarCollectSound()
    {
        _audioSource.PlayOneShot(_clips[1]);
    }

    public void AddStar()
    {
        _starsCount++;
        // The denominator is fixed at 3, so the display reads 1/3, 2/3 and 3/3 as stars are
        // collected.
        _canvas.Find("Stars/Text").GetComponent<Text>().text = _starsCount + "/" + 3;
        // Yoyo with two loops tints and grows the label, then returns it to its starting colour
        // and scale.
        _canvas.Find("Stars/Text").GetComponent<Text>().DOColor(Color.yellow, 0.5f).SetLoops(2, LoopType.Yoyo);
        _canvas.Find("Stars/Text").DOScale(new Vector2(1.2f, 1.2f), 0.5f).SetLoops(2, LoopType.Yoyo);        
    }

    public void AddTrick(int trickID)
    {
        // With "JumpHelper" set to 1 the reward is halved by integer division, so a front flip
        // gives 5 coins instead of 10 and a back flip gives 10 instead of 20.
        switch (trickID)
        {
            case 0:
                _earnedCoins += PlayerPrefs.GetInt("JumpHelper") == 1 ? _frontFlipCoins / 2 : _frontFlipCoins;                
                break;
            case 1:
                _earnedCoins += PlayerPrefs.GetInt("JumpHelper") == 1 ? _backFlipCoins / 2 : _backFlipCoins;                
                break;
        }
        // Every ID is recorded, even one without a coin case, but WaitForTricksShow only labels
        // IDs 0 and 1.
        _tricks.Add(trickID);
    }

    public void ClearTricksList()
    {
        _tricks.Clear();
        _earnedCoins = 0;
    }

    public void StopTricksCoroutine()
    {
        // Completes and then kills every tween with id 3 (the combo labels) so they snap to their
        // final values instead of freezing midway.
        DOTween.Kill(3, true);
        if(_tricksCoroutine != null)
            StopCoroutine(_tricksCoroutine);
    }

    public void ShowTrickStates()
    {
        // An empty list means no combo to show, and no coin sound or HUD pulse is played.
        if (_tricks.Count == 0) return;
        // StartCoroutine runs the coroutine up to its first yield right away, so its copy of
        // _tricks is taken before ClearTricksList below empties the list.
        _tricksCoroutine = StartCoroutine(WaitForTricksShow());
        AddCoins(_earnedCoins);
        ClearTricksList();
    }

    IEnumerator WaitForTricksShow()
    {        
        // Later loop passes run after ClearTricksList has emptied _tricks, so they have to read
        // from this copy.
        List<int> newTricksList = new List<int>(_tricks);
        // Shows one label pair per trick type present, front flip (0) first and then back flip
        // (1); for tricks [0, 1, 0] it shows "2x" with the front-flip name, then 2.5 seconds later
        // "1x" with the back-flip name.
        for (int i = 0; i < 2; i++)
        {
            if (newTricksList.Contains(i))
            {
                int trickCount = 0;
                for (int x = 0; x < newTricksList.Count; x++)
                {
                    if (newTricksList[x] == i)
                        trickCount++;
                }
                string trickName = string.Empty;
                switch (i)
                {
                    case 0: trickName = LocalizationManager.instance.GetLocalizedValue("frontFlip"); break;
                    case 1: trickName = LocalizationManager.instance.GetLocalizedValue("backFlip"); break;
                }
                // Scale is reset to zero so the elastic pop-in plays again for the second trick
                // type.
                _canvas.Find("Combos/TrickCount").localScale = Vector3.zero;
                // Id 3 tags every combo tween so StopTricksCoroutine can finish them all at once.
                _canvas.Find("Combos/TrickCount").DOScale(Vector3.one, 0.3f).SetEase(Ease.OutElastic, 1.5f, 0.4f).SetId(3);
                _canvas.Find("Combos/TrickCount").GetComponent<Text>().DOFade(1, 0.3f).SetId(3);
                _canvas.Find("Combos/TrickCount").GetComponent<Text>().text = trickCount.ToString() + "x";

                _canvas.Find("Combos/TrickName").localScale = Vector3.zero;
                _canvas.Find("Combos/TrickName").DOScale(Vector3.one, 0.3f).SetEase(Ease.OutElastic, 1.5f, 0.4f).SetDelay(0.4f).SetId(3);
                _canvas.Find("Combos/TrickName").GetComponent<Text>().DOFade(1, 0.3f).SetDelay(0.4f).SetId(3);
                _canvas.Find("Combos/TrickName").GetComponent<Text>().text = trickName;

                // Scheduled at 2 and 2.4 seconds so the count and then the name fade out just
                // before the 2.5-second wait ends.
                _canvas.Find("Combos/TrickCount").DOScale(Vector3.one, 0.3f).SetEase(Ease.InElastic, 1.5f, 0.4f).SetDelay(2).SetId(3);
                _canvas.Find("Combos/TrickCount").GetComponent<Text>().DOFade(0, 0.3f).SetDelay(2).SetId(3);

                _canvas.Find("Combos/TrickName").DOScale(Vector3.one, 0.3f).SetEase(Ease.InElastic, 1.5f, 0.4f).SetDelay(2.4f).SetId(3);
                _canvas.Find("Combos/TrickName").GetComponent<Text>().DOFade(0, 0.3f).SetDelay(2.4f).SetId(3);
                yield return new WaitForSeconds(2.5f);
                yield return null;
            }
        }
    }

    public void AddCoins(int coinsCount)
    {
        _audioSource.PlayOneShot(_clips[0]);
        _coinsCount += coinsCount;
        _canvas.Find("Coins/Text").GetComponent<Text>().text = _coinsCount.ToString();
        // Completes any running coin pulse first so overlapping yoyo tweens cannot leave the label
        // stuck tinted or enlarged.
        DOTween.Kill(0, true);
        _canvas.Find("Coins/Text").GetComponent<Text>().DOColor(Color.yellow, 0.5f).SetLoops(2, LoopType.Yoyo).SetId(0);
        _canvas.Find("Coins/Text").DOScale(new Vector2(1.2f, 1.2f), 0.5f).SetLoops(2, LoopType.Yoyo).SetId(0);
    }

    public void ReduceCoints(int coinsCount)
    {
        // A reduction that would make the balance negative does nothing at all: with 5 coins, a
        // cost of 8 leaves 5 and plays no sound.
        if (_coinsCount - coinsCount < 0) return;

        _coinsCount -= coinsCount;
        _audioSource.PlayOneShot(_clips[0]);
        _canvas.Find("Coins/Text").GetComponent<Text>().text = _coinsCount.ToString();
        DOTween.Kill(0, true);
        _canvas.Find("Coins/Text").GetComponent<Text>().DOColor(Color.red, 0.5f).SetLoops(2, LoopType.Yoyo).SetId(0);
        _canvas.Find("Coins/Text").DOScale(new Vector2(1.2f, 1.2f), 0.5f).SetLoops(2, LoopType.Yoyo).SetId(0);
    }

    public void CompleteLevel()
    {
        StartCoroutine(WaitForLevelCompleteMenu());
        // Control is removed at once while the results coroutine runs over several seconds.
        GameObject.Find("CharacterRoot/Character").GetComponent<PlayerControllerScript>()._isUnderControl = false;
    }

    IEnumerator WaitForLevelCompleteMenu()
    {
        // The pause button is disabled before it fades so it cannot be pressed during the results
        // sequence.
        _canvas.Find("PausePlayButton").GetComponent<Button>().interactable = false;
        _canvas.Find("PausePlayButton").GetComponent<Image>().DOFade(0, 0.5f);
        _canvas.Find("PausePlayButton/Pause").GetComponent<Image>().DOFade(0, 0.5f);
        _canvas.Find("PausePlayButton/Play").GetComponent<Image>().DOFade(0, 0.5f);
        // Every scene except "Samurai_0" shifts the coin display left and shows the rewarded-ad
        // button next to it.
        if (SceneManager.GetActiveScene().name != "Samurai_0")
        {
            _canvas.Find("LevelComplete/Frame/Coins/MoneyPlatform").GetComponent<RectTransform>().localPosition = new Vector3(-160.0f, 0);
            _canvas.Find("LevelComplete/Frame/Coins/AdsButton").gameObject.SetActive(true);
        }
        _audioSource.PlayOneShot(_clips[4]);
        _canvas.Find("LevelComplete").gameObject.SetActive(true);
        _canvas.Find("LevelComplete/Header").GetComponent<Image>().DOFade(1, 1.0f);
        _canvas.Find("LevelComplete/Header/Text").GetComponent<Text>().DOFade(1, 1.0f);
        yield return new WaitForSeconds(1.0f);
        HideGifButton();
        _canvas.Find("LevelComplete/Frame").gameObject.SetActive(true);
        _canvas.Find("LevelComplete").GetComponent<RectTransform>().DOSizeDelta(new Vector2(700, 600), 0.5f);
        // Scaling x to zero collapses the HUD bars while their labels fade, leaving only the
        // icons, which then slide in.
        _canvas.Find("Stars/stretch").DOScale(new Vector3(0, 1), 1.0f);
        _canvas.Find("Stars/Text").GetComponent<Text>().DOFade(0, 1.0f);
        _canvas.Find("Coins/stretch").DOScale(new Vector3(0, 1), 1.0f);
        _canvas.Find("Coins/Text").GetComponent<Text>().DOFade(0, 1.0f);
        yield return new WaitForSeconds(1.0f);
        _canvas.Find("Stars/StarsIcons").GetComponent<RectTransform>().DOAnchorPosX(50.0f, 0.5f);
        _canvas.Find("Coins/icon").GetComponent<RectTransform>().DOAnchorPosX(50.0f, 0.5f);
        yield return new WaitForSeconds(0.5f);

        // Hides the icons for stars not earned; with 3 stars all icons stay, and with 0 the first
        // one fades out while the other two are disabled.
        switch (_starsCount)
        {
            case 0: _canvas.Find("Stars/StarsIcons").GetChild(0).GetComponent<Image>().DOFade(0, 0.5f);
                _canvas.Find("Stars/StarsIcons").GetChild(1).GetComponent<Image>().gameObject.SetActive(false);
                _canvas.Find("Stars/StarsIcons").GetChild(2).GetComponent<Image>().gameObject.SetActive(false);
                break;
            case 1:
                _canvas.Find("Stars/StarsIcons").GetChild(1).GetComponent<Image>().gameObject.SetActive(false);
                _canvas.Find("Stars/StarsIcons").GetChild(2).GetComponent<Image>().gameObject.SetActive(false);
                break;
            case 2:
                _canvas.Find("Stars/StarsIcons").GetChild(2).GetComponent<Image>().gameObject.SetActive(false);
                break;
        }
        // Each earned icon flies to its slot on the panel ("Star 1" to "Star 3"), and the slot
        // then pulses and shows its filled image; the third star plays a different sound from the
        // first two.
        for (int i = 0; i < _starsCount; i++)
        {
            _canvas.Find("Stars/StarsIcons").GetChild(i).DOMove(_canvas.Find("LevelComplete/Frame/Stars/Star " + (i + 1)).position, 0.4f);
            yield return new WaitForSeconds(0.3f);
            _audioSource.PlayOneShot(_clips[i < 2 ? 5 : 6]);
            _canvas.Find("Stars/StarsIcons").GetChild(i).GetComponent<Image>().DOFade(0, 0.1f);
            _canvas.Find("LevelComplete/Frame/Stars/Star " + (i + 1)).DOScale(new Vector3(1.5f, 1.5f, 1), 0.1f).SetLoops(2, LoopType.Yoyo);
            _canvas.Find("LevelComplete/Frame/Stars/Star " + (i + 1) + "/StarFilled").gameObject.SetActive(true);
        }
        yield return new WaitForSeconds(0.5f);
        _canvas.Find("Coins/icon").DOMove(_canvas.Find("LevelComplete/Frame/Coins/MoneyPlatform/Image").position, 0.5f);
        yield return new WaitForSeconds(0.5f);
        _canvas.Find("Coins/icon").GetComponent<Image>().DOFade(0, 0.1f);

        // When no coins were collected, the count-up animation is skipped entirely.
        if (_coinsCount > 0)
        {
            Tween[] countTweens = new Tween[3];
            // Every tween lasts 0.05 seconds per coin, so 40 coins count up over 2 seconds.
            countTweens[0] = _canvas.Find("LevelComplete/Frame/Coins/MoneyPlatform/Text").DOScale(new Vector3(1.3f, 1.3f), 0.05f * _coinsCount);
            countTweens[1] = _canvas.Find("LevelComplete/Frame/Coins/MoneyPlatform/Text").GetComponent<Text>().DOColor(Color.yellow, 0.05f * _coinsCount);
            int coinsToCount = 0;
            // Tweens a local integer from 0 to the total; the loop below reads it every frame.
            countTweens[2] = DOTween.To(() => coinsToCount, x => coinsToCount = x, _coinsCount, 0.05f * _coinsCount);

            bool isCounting = true;

            // Caps the volume at 0.4 while ticks play on each frame; it is restored when the count
            // reaches the total.
            if (PlayerPrefs.GetFloat("Sound Volume") > 0.4f) _audioSource.volume = 0.4f;

            while (isCounting)
            {
                // The label must hold an integer before this loop starts, because its text is
                // parsed each frame and a tick plays only when the tweened value differs from it.
                if (coinsToCount != int.Parse(_canvas.Find("LevelComplete/Frame/Coins/MoneyPlatform/Text").GetComponent<Text>().text))
                {
                    // Reaching the total ends the loop after this frame, restores the saved volume
                    // and plays the final pop.
                    if(coinsToCount == _coinsCount)
                    {
                        _audioSource.volume = PlayerPrefs.GetFloat("Sound Volume");
                        _audioSource.PlayOneShot(_clips[8]);
                        _canvas.Find("LevelComplete/Frame/Coins/MoneyPlatform/Text").localScale = new Vector3(1.5f, 1.5f);
                        _canvas.Find("LevelComplete/Frame/Coins/MoneyPlatform/Text").DOScale(new Vector3(1.0f, 1.0f), 0.5f).SetEase(Ease.InElastic, 1.5f, 0.4f).SetDelay(0.5f);
                        _canvas.Find("LevelComplete/Frame/Coins/MoneyPlatform/Text").GetComponent<Text>().DOColor(Color.white, 0.5f).SetDelay(0.5f);
                        isCounting = false;
                    }

                    _audioSource.PlayOneShot(_clips[7]);
                    _canvas.Find("LevelComplete/Frame/Coins/MoneyPlatform/Text").GetComponent<Text>().text = coinsToCount.ToString();
                }
                // A tap skips ahead: the value jumps to the total and the tweens are killed, so on
                // the next frame the branch above shows the total and ends the loop.
                if (Input.GetMouseButtonDown(0))
                {
                    coinsToCount = _coinsCount;
                    for (int i = 0; i < countTweens.Length; i++)
                    {
                        countTweens[i].Kill();
                    }
                }  
                yield return null;
            }            
        }
        // The key is built from the theme and the part of the scene name after its first
        // underscore, for example "Samurai_Level_3_Stars" for theme "Samurai" in scene
        // "Samurai_3"; the value is written only when it beats the stored best.
        if (_starsCount > PlayerPrefs.GetInt(_themeName + "_Level_" + SceneManager.GetActiveScene().name.Split('_')[1] + "_Stars"))
        {
            PlayerPrefs.SetInt(_themeName + "_Level_" + SceneManager.GetActiveScene().name.Split('_')[1] + "_Stars", _starsCount);
        }
        // The level's coins are added once to the saved total; a finished rewarded ad adds them a
        // second time in HandleShowResult.
        PlayerPrefs.SetInt("CoinsCount", PlayerPrefs.GetInt("CoinsCount") + _coinsCount);        

        yield return new WaitForSeconds(0.5f);
        _canvas.Find("LevelComplete/ExitButton").gameObject.SetActive(true);
        _canvas.Find("LevelComplete/ExitButton").localScale = Vector3.zero;
        _canvas.Find("LevelComplete/ExitButton").DOScale(Vector3.one, 0.5f).SetEase(Ease.OutElastic, 1.5f, 0.4f);
        yield return new WaitForSeconds(0.1f);
        // Each revealed button plays the same clip at a slightly higher pitch; PrepareToLoad
        // resets the pitch to 1.
        _audioSource.pitch = 1.05f;
        _audioSource.PlayOneShot(_clips[9]);
        yield return new WaitForSeconds(0.1f);

        _canvas.Find("LevelComplete/RestartButton").gameObject.SetActive(true);
        _canvas.Find("LevelComplete/RestartButton").localScale = Vector3.zero;
        _canvas.Find("LevelComplete/RestartButton").DOScale(Vector3.one, 0.5f).SetEase(Ease.OutElastic, 1.5f, 0.4f);
        yield return new WaitForSeconds(0.1f);
        _audioSource.pitch = 1.1f;
        _audioSource.PlayOneShot(_clips[9]);
        yield return new WaitForSeconds(0.1f);

        // The next-level button appears only if a scene named after the theme and the next number
        // can be loaded and this level's stored best is at least one star, so a level starred on
        // an earlier run unlocks it even after a zero-star run.
        if (Application.CanStreamedLevelBeLoaded(_themeName + "_" + (int.Parse(SceneManager.GetActiveScene().name.Split('_')[1]) + 1).ToString()))
        {
            if (PlayerPrefs.GetInt(_themeName + "_Level_" + SceneManager.GetActiveScene().name.Split('_')[1] + "_Stars") > 0)
            {
                _canvas.Find("LevelComplete/NextLevelButton").gameObject.SetActive(true);
                _canvas.Find("LevelComplete/NextLevelButton").localScale = Vector3.zero;
                _canvas.Find("LevelComplete/NextLevelButton").DOScale(Vector3.one, 0.5f).SetEase(Ease.OutElastic, 1.5f, 0.4f);
                yield return new WaitForSeconds(0.1f);
                _audioSource.pitch = 1.1f;
                _audioSource.PlayOneShot(_clips[9]);
            }
        }
    }

    public void Pause()
    {
        // Pause and Play swap the button's listener so the same button toggles between them; each
        // method only animates the two icons and the PauseFrame scale.
        _audioSource.PlayOneShot(_clips[3]);
        _canvas.Find("PausePlayButton").GetComponent<Button>().onClick.RemoveAllListeners();
        _canvas.Find("PausePlayButton").GetComponent<Button>().onClick.AddListener(Play);
        _canvas.Find("PausePlayButton/Pause").DOScale(0.1f, 0.2f);
        _canvas.Find("PausePlayButton/Pause").GetComponent<Image>().DOFade(0.0f, 0.2f);
        _canvas.Find("PausePlayButton/Play").DOScale(1.0f, 0.2f);
        _canvas.Find("PausePlayButton/Play").GetComponent<Image>().DOFade(1.0f, 0.2f);
        // The frame opens by scaling y to 1, and Play closes it by scaling y back to 0.
        _canvas.Find("PauseFrame").DOScale(new Vector3(1.5f, 1.0f, 1.0f), 0.2f);
    }

    public void Play()
    {
        _audioSource.PlayOneShot(_clips[3]);
        _canvas.Find("PausePlayButton").GetComponent<Button>().onClick.RemoveAllListeners();
        _canvas.Find("PausePlayButton").GetComponent<Button>().onClick.AddListener(Pause);
        _canvas.Find("PausePlayButton/Pause").DOScale(1.0f, 0.2f);
        _canvas.Find("PausePlayButton/Pause").GetComponent<Image>().DOFade(1.0f, 0.2f);
        _canvas.Find("PausePlayButton/Play").DOScale(0.1f, 0.2f);
        _canvas.Find("PausePlayButton/Play").GetComponent<Image>().DOFade(0.0f, 0.2f);
        _canvas.Find("PauseFrame").DOScale(new Vector3(1.5f, 0.0f, 1.0f), 0.2f);
    }

    /// <summary>
    /// Accepts 0 for the main menu, 1 to reload the current scene, and 2 for the next numbered
    /// scene of the current theme.
    /// </summary>
    public void PrepareToLoad(int levelToLoad)
    {
        // The recorded clip is disposed before the scene changes.
        if (_clip != null)
            _clip.Dispose();
        _audioSource.pitch = 1.0f;
        _audioSource.PlayOneShot(_clips[2]);
        GameObject.Find("MusicBG").GetComponent<AudioSource>().DOFade(0.0f, 0.4f);
        string levelName = string.Empty;
        switch (levelToLoad)
        {
            case 0: levelName = "MainMenu"; break;
            case 1: levelName = SceneManager.GetActiveScene().name; break;
            // For theme "Samurai" in scene "Samurai_3" this gives "Samurai_4", the same name the
            // results panel checked before offering the button.
            case 2: levelName = _themeName + "_" + (int.Parse(SceneManager.GetActiveScene().name.Split('_')[1]) + 1).ToString(); break;
        }
        _canvas.Find("LoadBG").gameObject.SetActive(true);
        _canvas.Find("LoadBG").GetComponent<Image>().DOFade(1.0f, 0.4f);
        _canvas.Find("LoadBG/GameLogo").localScale = Vector3.zero;
        _canvas.Find("LoadBG/GameLogo").GetComponent<Image>().DOFade(1.0f, 0.4f);
        _canvas.Find("LoadBG/GameLogo").DOScale(Vector3.one, 0.6f).SetEase(Ease.OutElastic, 1.5f, 0.4f);
        // The scene loads only after the 0.6-second logo spin completes, so the loading screen
        // covers the switch.
        _canvas.Find("LoadBG/GameLogo").DORotate(new Vector3(0.0f, 0.0f, -360.0f), 0.6f, RotateMode.LocalAxisAdd).OnComplete(() => LoadLevel(levelName));
    }

    void LoadLevel(string levelName)
    {
        SceneManager.LoadScene(levelName);
    }

    public void ShowAds()
    {
        // Nothing happens if the "rewardedVideo" placement is not ready, and no message is shown
        // in that case.
        if (Advertisement.IsReady("rewardedVideo"))
        {
            var options = new ShowOptions { resultCallback = HandleShowResult };
            Advertisement.Show("rewardedVideo", options);
        }
    }

    void HandleShowResult(ShowResult result)
    {
        switch (result)
        {
            case ShowResult.Finished:
                _audioSource.PlayOneShot(_clips[0]);
                // _coinsCount was already saved once by the results coroutine, so adding it here
                // doubles the reward; 30 coins become 60, matching the doubled label below.
                PlayerPrefs.SetInt("CoinsCount", PlayerPrefs.GetInt("CoinsCount") + _coinsCount);
                // The ad button is disabled and slides out while the coin display moves back to
                // the centre, reversing the shift made for non-"Samurai_0" scenes.
                _canvas.Find("LevelComplete/Frame/Coins/AdsButton").GetComponent<Button>().interactable = false;
                _canvas.Find("LevelComplete/Frame/Coins/AdsButton").GetComponent<RectTransform>().DOAnchorPosX(200.0f, 1.0f);
                _canvas.Find("LevelComplete/Frame/Coins/MoneyPlatform").GetComponent<RectTransform>().DOAnchorPosX(0.0f, 1.0f);
                _canvas.Find("LevelComplete/Frame/Coins/MoneyPlatform/Text").GetComponent<Text>().text = (_coinsCount * 2).ToString();
                _canvas.Find("LevelComplete/Frame/Coins/MoneyPlatform/Text").GetComponent<Text>().DOColor(Color.yellow, 0.5f).SetLoops(2, LoopType.Yoyo);
                _canvas.Find("LevelComplete/Frame/Coins/MoneyPlatform/Text").DOScale(new Vector2(1.5f, 1.5f), 0.5f).SetLoops(2, LoopType.Yoyo);
                break;
            // A skipped ad falls through with no reward and no message.
            case ShowResult.Failed:
                NativeUI.ShowToast(LocalizationManager.instance.GetLocalizedValue("adToast"));
                break;
        }
    }


    public void StartRecord()
    {
        // Starting a new recording releases the previous clip first, since only one clip is kept.
        if (_clip != null)
            _clip.Dispose();
        Gif.StartRecording(_recorder);
    }

    public void StopRecord()
    {
        // Ignored unless recording is active, so a stop without a start leaves _clip and the GIF
        // button unchanged.
        if (!Gif.IsRecording(_recorder))
            return;
        _clip = Gif.StopRecording(_recorder);
        // The new clip plays straight away in the corner player, and the GIF button becomes usable
        // to enlarge it.
        PlayClip();
        ShowGifButton();
    }

    public void PlayClip()
    {
        Gif.PlayClip(_clipPlayer, _clip, 0, true);
    }

    public void MoveClipToCenter()
    {
        // The guard looks only at the centre-move tween stored in _tween, so a second press during
        // that move is ignored.
        if (_tween != null && _tween.IsPlaying()) return;
        HideGifButton();
        GameObject.Find("CharacterRoot/Character").GetComponent<PlayerControllerScript>()._isUnderControl = false;
        // The clip frame moves to the LevelComplete panel's position and grows threefold; the
        // Export, Giphy and Exit buttons are activated only when the scale tween completes.
        _tween = _clipPlayer.transform.parent.GetComponent<RectTransform>().DOMove(_canvas.Find("LevelComplete").GetComponent<RectTransform>().position, 1.0f).SetEase(Ease.InOutCubic);
        _clipPlayer.transform.parent.GetComponent<RectTransform>().DOScale(Vector3.one * 3f, 1.0f).SetEase(Ease.InOutCubic).OnComplete(() => SwitchGifButtons(true));
        _clipPlayer.GetComponent<RawImage>().DOFade(1.0f, 0.3f);
        _clipPlayer.transform.parent.GetComponent<Image>().DOFade(1.0f, 0.3f);
        // The three action buttons slide to y = -50 with 0.2-second staggers after the one-second
        // enlarge.
        _clipPlayer.transform.parent.Find("Giphy").GetComponent<RectTransform>().DOAnchorPosY(-50.0f, 1.0f).SetEase(Ease.InOutCubic).SetDelay(1.0f);
        _clipPlayer.transform.parent.Find("Export").GetComponent<RectTransform>().DOAnchorPosY(-50.0f, 1.0f).SetEase(Ease.InOutCubic).SetDelay(1.2f);
        _clipPlayer.transform.parent.Find("Exit").GetComponent<RectTransform>().DOAnchorPosY(-50.0f, 1.0f).SetEase(Ease.InOutCubic).SetDelay(1.4f);
        // The GIF button's listener is rebound so that its next press shrinks the clip back
        // instead.
        _clipPlayer.transform.parent.Find("GIF").GetComponent<Button>().onClick.RemoveAllListeners();
        _clipPlayer.transform.parent.Find("GIF").GetComponent<Button>().onClick.AddListener(MoveClipToCorner);
    }

    public void MoveClipToCorner()
    {
        if (_tween != null && _tween.IsPlaying()) return;
        // Player control comes back at once while the buttons slide away first and the frame
        // returns to the corner one second later.
        GameObject.Find("CharacterRoot/Character").GetComponent<PlayerControllerScript>()._isUnderControl = true;

        _clipPlayer.transform.parent.Find("Giphy").GetComponent<RectTransform>().DOAnchorPosY(-500.0f, 1.0f).SetEase(Ease.InOutCubic);
        _clipPlayer.transform.parent.Find("Export").GetComponent<RectTransform>().DOAnchorPosY(-500.0f, 1.0f).SetEase(Ease.InOutCubic).SetDelay(0.2f);
        // The action buttons are deactivated, and the GIF button is shown again, only after the
        // last button has slid out, 1.4 seconds in.
        _clipPlayer.transform.parent.Find("Exit").GetComponent<RectTransform>().DOAnchorPosY(-500.0f, 1.0f).SetEase(Ease.InOutCubic).SetDelay(0.4f).OnComplete(() => {
                SwitchGifButtons(false);
                ShowGifButton();
            });
        // Corner placement is the fixed anchored position (200, 100) at scale 1, with the clip and
        // its background faded out.
        _clipPlayer.transform.parent.GetComponent<RectTransform>().DOAnchorPos(new Vector2(200, 100), 1.0f).SetEase(Ease.InOutCubic).SetDelay(1.0f);
        _clipPlayer.transform.parent.GetComponent<RectTransform>().DOScale(Vector3.one, 1.0f).SetEase(Ease.InOutCubic).SetDelay(1.0f);
        _clipPlayer.GetComponent<RawImage>().DOFade(0.0f, 0.3f).SetDelay(1.0f);
        _clipPlayer.transform.parent.GetComponent<Image>().DOFade(0.0f, 0.3f).SetDelay(1.0f);
        
        _clipPlayer.transform.parent.Find("GIF").GetComponent<Button>().onClick.RemoveAllListeners();
        _clipPlayer.transform.parent.Find("GIF").GetComponent<Button>().onClick.AddListener(MoveClipToCenter);
    }

    public void SwitchGifButtons(bool isActivate)
    {
        _clipPlayer.transform.parent.Find("Export").gameObject.SetActive(isActivate);
        _clipPlayer.transform.parent.Find("Giphy").gameObject.SetActive(isActivate);
        _clipPlayer.transform.parent.Find("Exit").gameObject.SetActive(isActivate);
    }

    public void ShowGifButton()
    {
        _clipPlayer.transform.parent.Find("GIF").GetComponent<Button>().interactable = true;
        _clipPlayer.transform.parent.Find("GIF").GetComponent<Image>().DOFade(1.0f, 0.5f);
    }

    public void HideGifButton()
    {
        _clipPlayer.transform.parent.Find("GIF").GetComponent<Button>().interactable = false;
        _clipPlayer.transform.parent.Find("GIF").GetComponent<Image>().DOFade(0.0f, 0.5f);
    }

    public void SendToGiphy()
    {
        // The flag must be set before the export starts because OnGifExportCompleted reads it to
        // choose between saving only and saving then uploading.
        _isExportToGiphy = true;
        ExportMyGif();
    }

    public void SaveGIF()
    {
        _isExportToGiphy = false;
        ExportMyGif();
    }

    void ExportMyGif()
    {
        // Saves 80 frames from frame 0 under the name "myGif"; progress and completion arrive
        // through the two callbacks below.
        string clipName = "myGif";            
        int startFrameIndex = 0;             
        int framesToSave = 80; 
        System.Threading.ThreadPriority priority = System.Threading.ThreadPriority.Normal;
        Gif.ExportGif(_clip, clipName, startFrameIndex, framesToSave, priority, OnGifExportProgress, OnGifExportCompleted);
        _canvas.Find("ExportWindow/Title").GetComponent<Text>().text = LocalizationManager.instance.GetLocalizedValue("exportProgress");
        _canvas.Find("ExportWindow").gameObject.SetActive(true);
        _canvas.Find("ExportWindow/Header/Save").gameObject.SetActive(true);
        // The clip's action buttons are locked until the export finishes, and until the upload
        // finishes when one follows.
        _clipPlayer.transform.parent.Find("Export").GetComponent<Button>().interactable = false;
        _clipPlayer.transform.parent.Find("Giphy").GetComponent<Button>().interactable = false;
        _clipPlayer.transform.parent.Find("Exit").GetComponent<Button>().interactable = false;
    }

    void OnGifExportProgress(AnimatedClip clip, float progress)
    {
        // The same slider shows export progress here and upload progress during a Giphy upload.
        _canvas.Find("ExportWindow/Frame/progressBar").GetComponent<Slider>().value = progress;
    }

    void OnGifExportCompleted(AnimatedClip clip, string path)
    {
        // The toast shows the saved file's path in both modes, before any upload begins.
        NativeUI.ShowToast(LocalizationManager.instance.GetLocalizedValue("gifExportedToast") + path);

        _canvas.Find("ExportWindow").gameObject.SetActive(false);
        _canvas.Find("ExportWindow/Header/Save").gameObject.SetActive(false);
        _clipPlayer.transform.parent.Find("Export").GetComponent<Button>().interactable = true;
        _clipPlayer.transform.parent.Find("Giphy").GetComponent<Button>().interactable = true;
        _clipPlayer.transform.parent.Find("Exit").GetComponent<Button>().interactable = true;
        // A plain save stops here with the buttons unlocked; a Giphy export relocks them for the
        // upload.
        if (!_isExportToGiphy)
            return;

        _clipPlayer.transform.parent.Find("Export").GetComponent<Button>().interactable = false;
        _clipPlayer.transform.parent.Find("Giphy").GetComponent<Button>().interactable = false;
        _clipPlayer.transform.parent.Find("Exit").GetComponent<Button>().interactable = false;
        _canvas.Find("ExportWindow/Title").GetComponent<Text>().text = LocalizationManager.instance.GetLocalizedValue("sendToGiphy");
        // The upload reads the file just written at path, so it can only start from this
        // completion callback.
        GiphyUploadParams content = new GiphyUploadParams()
        {
            localImagePath = path,
            tags = "clumsy jumper, example studio, android game, mobile game, ragdoll",
            sourcePostUrl = "YOUR_WEBSITE_ADDRESS",
            isHidden = false,
        };
        UploadToGiphyWithBetaKey(content);
    }

    private void UploadToGiphyWithBetaKey(GiphyUploadParams content)
    {
        // Reopens the progress window under the Giphy header, which the upload callbacks close
        // again.
        _canvas.Find("ExportWindow").gameObject.SetActive(true);
        _canvas.Find("ExportWindow/Header/Giphy").gameObject.SetActive(true);
         Giphy.Upload(content, OnGiphyUploadProgress, OnGiphyUploadCompleted, OnGiphyUploadFailed);
    }

    private void UploadToGiphyWithProductionKey(GiphyUploadParams content)
    {
         // Uses the same callbacks as the other upload path but passes explicit credentials to
         // Giphy.Upload.
         Giphy.Upload("Example Studio", "YOUR_GIPHY_API_KEY", content, OnGiphyUploadProgress, OnGiphyUploadCompleted, OnGiphyUploadFailed);
    }

    private void OnGiphyUploadProgress(float progress)
    {
        _canvas.Find("ExportWindow/Frame/progressBar").GetComponent<Slider>().value = progress;
    }

    private void OnGiphyUploadCompleted(string url)
    {
        // On success the returned URL is shown in a toast, the window closes, the buttons unlock,
        // and the URL is passed to the native share sheet.
        NativeUI.ShowToast(LocalizationManager.instance.GetLocalizedValue("giphySuccessToast") + url);
        _canvas.Find("ExportWindow").gameObject.SetActive(false);
        _canvas.Find("ExportWindow/Header/Giphy").gameObject.SetActive(false);
        _clipPlayer.transform.parent.Find("Export").GetComponent<Button>().interactable = true;
        _clipPlayer.transform.parent.Find("Giphy").GetComponent<Button>().interactable = true;
        _clipPlayer.transform.parent.Find("Exit").GetComponent<Button>().interactable = true;
        Sharing.ShareURL(url, string.Empty);
    }

    private void OnGiphyUploadFailed(string error)
    {
        // On failure the error text is appended to the toast and the buttons unlock, so the upload
        // can be retried.
        NativeUI.ShowToast(LocalizationManager.instance.GetLocalizedValue("giphyFailedToast") + error);
        _canvas.Find("ExportWindow").gameObject.SetActive(false);
        _canvas.Find("ExportWindow/Header/Giphy").gameObject.SetActive(false);
        _clipPlayer.transform.parent.Find("Export").GetComponent<Button>().interactable = true;
        _clipPlayer.transform.parent.Find("Giphy").GetComponent<Button>().interactable = true;
        _clipPlayer.transform.parent.Find("Exit").GetComponent<Button>().interactable = true;
    }

    public void SetIsOnUI(bool isOnUI)
    {
        // Player control is the inverse of the flag: it is turned off while isOnUI is true and
        // back on when it is false.
        GameObject.Find("CharacterRoot/Character").GetComponent<PlayerControllerScript>()._isUnderControl = !isOnUI; 
    }
}
