/*
 * Runs a swipe-driven shop scene where the player browses characters and tricks, buys them with
 * coins and, in game mode, picks one to play with. Start finds the scene objects, sets the buy
 * button for browse or game mode, shows the coin and star counts, fades the UI in and applies
 * saved volumes. Update turns a horizontal drag into a swipe, and the swipe methods slide a row of
 * up to three named child objects, spawning the next neighbour and destroying the one that leaves.
 * Ownership, theme unlocks, the chosen trick and the coin balance are all kept in PlayerPrefs
 * keys. The buy button's listener is rebuilt on each change of item or section, and the transition
 * methods hand the choice to GameManager before loading the next scene.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.SceneManagement;

public class ShopManager : MonoBehaviour {
    [HideInInspector]
    public static bool _isToGame = false;

    /// <summary>
    /// Taken from this object in Start; all shop sound effects play through it as one-shots.
    /// </summary>
    private AudioSource _audioSource;

    public AudioClip[] _clips; // 0 - music for catalog, 1 - textures change, 2 - buy, 3 - choose

    [Header("Characters Vars")]
    public GameObject _shopCharacterPrefab;
    /// <summary>
    /// All Characters arrays are indexed by the same character ID, and the swipe bounds come from
    /// _charactersMeshes.Length, so the other arrays need at least that many entries.
    /// </summary>
    public Mesh[] _charactersMeshes;
    public Material[]   _charactersMaterials;
    public int[]        _charactersPrice;
    public int[]        _characterStarsRequired;
    public int[]        _characterCoinsRequired;
    /// <summary>
    /// Theme number per character, used to build the PlayerPrefs key "Theme_N_Opened" that can lift
    /// the star restriction.
    /// </summary>
    public int[]        _characterTheme;

    [Header("Tricks Vars")]
    public GameObject _shopTricksPrefab;
    /// <summary>
    /// Its length sets how many tricks can be browsed, and its indices are what "Trick N" and
    /// "ChoosenTrick" in PlayerPrefs refer to.
    /// </summary>
    public AnimationClip[] _tricksAnimationClips;
    public int[]           _tricksPrice;

    /// <summary>
    /// Found by name in Start; every method below depends on these three being set first.
    /// </summary>
    private Transform _canvasTransform;
    private Transform _charactersTransform;
    private Transform _tricksTransform;

    /// <summary>
    /// Current item indices; they index the arrays and also name the child objects, e.g.
    /// "ShopCharacter 2" or "ShopTrick 1".
    /// </summary>
    private int _currentCharacterID = 0;
    private int _currentTrickID     = 0;

    [HideInInspector]
    public static string _sceneName;

    /// <summary>
    /// Minimum horizontal drag in screen pixels, since Input.mousePosition is in pixels;
    /// _changeTime is the duration in seconds of each slide between items.
    /// </summary>
    public float SWIPE_THRESHOLD    = 20f;
    public float _changeTime        = 0.5f;

    /// <summary>
    /// The press position is stored in _fingerUp and the release position in _fingerDown, so
    /// release minus press gives the drag direction.
    /// </summary>
    private Vector2 _fingerDown;
    private Vector2 _fingerUp;
    /// <summary>
    /// Routes swipes and buy-button setup to the characters row when true and to the tricks row
    /// when false.
    /// </summary>
    private bool _isCharacterSection = true;

    /// <summary>
    /// _swipeTween holds the last slide to the centre and is shared by both rows; _changeTween
    /// holds the last section switch. Both are checked with IsPlaying to ignore input during an
    /// animation.
    /// </summary>
    private Tween _swipeTween;
    private Tween _changeTween;

    // Start is called before the first frame update
    private void Start() {
        // The order of calls matters: the transforms must be found before SetUpStartSettings and
        // SetStartState use them.
        this._audioSource       = GetComponent<AudioSource>();
        this._canvasTransform   = GameObject.Find("Canvas").transform;
        this._charactersTransform   = GameObject.Find("Characters").transform;
        this._tricksTransform       = GameObject.Find("Tricks").transform;
        this.SetUpStartSettings();
        this.UpdateResourcesValues();
        this.SetStartState();
        // Runs last, so it also covers AudioSource objects already present when Start runs.
        this.SetVolumeSettings();
    }

    //Set up if it's game or store
    public void SetUpStartSettings() {
        //To GAme
        if(_isToGame) {
            // In game mode the button is live from the start, labelled "choose", and starts the
            // game with the current character.
            this._canvasTransform.Find("BuyButton/btn").GetComponent<Button>().interactable = true;
            this._canvasTransform.Find("BuyButton/btn/Text").GetComponent<Text>().text = LocalizationManager.instance.GetLocalizedValue("choose");

            // Clears any listeners before adding PrepareToGame, so a single click triggers it
            // once.
            this._canvasTransform.Find("BuyButton/btn").GetComponent<Button>().onClick.RemoveAllListeners();
            this._canvasTransform.Find("BuyButton/btn").GetComponent<Button>().onClick.AddListener(delegate {
                this.PrepareToGame();
            });
        // To Store
        } else {
            // In browse mode the button starts disabled and labelled "purchased".
            this._canvasTransform.Find("BuyButton/btn").GetComponent<Button>().interactable = false;
            this._canvasTransform.Find("BuyButton/btn/Text").GetComponent<Text>().text = LocalizationManager.instance.GetLocalizedValue("purchased");
        }

        // The scene must already contain "ShopTrick 0" and "ShopTrick 1", and
        // _tricksAnimationClips needs at least two clips. Each gets its own
        // AnimatorOverrideController so that replacing the "Trick_0" clip changes only that
        // object, not the shared controller asset.
        Animator anim = this._tricksTransform.Find("ShopTrick 0").GetComponent<Animator>();
        AnimatorOverrideController animatorOverrideController = new AnimatorOverrideController(anim.runtimeAnimatorController);
        anim.runtimeAnimatorController = animatorOverrideController;
        animatorOverrideController["Trick_0"] = this._tricksAnimationClips[0];

        anim = this._tricksTransform.Find("ShopTrick 1").GetComponent<Animator>();
        animatorOverrideController = new AnimatorOverrideController(anim.runtimeAnimatorController);
        anim.runtimeAnimatorController = animatorOverrideController;
        animatorOverrideController["Trick_0"] = this._tricksAnimationClips[1];

        // The shop opens on the characters row, so the switch button offers "tricks".
        this._canvasTransform.Find("ChangeShopButton/btn/Text").GetComponent<Text>().text = LocalizationManager.instance.GetLocalizedValue("tricks");
        this._canvasTransform.Find("BackButton/Text").GetComponent<Text>().text           = LocalizationManager.instance.GetLocalizedValue("back");

        this._canvasTransform.Find("CharacterRestriction/Title").GetComponent<Text>().text = LocalizationManager.instance.GetLocalizedValue("themeRestriction");
        this._canvasTransform.Find("CharacterRestriction/OrText").GetComponent<Text>().text = LocalizationManager.instance.GetLocalizedValue("or");
    }

    //Set audio sources' volume to PlayerPrefs's volume
    private void SetVolumeSettings() {
        // PlayerPrefs.GetFloat returns 0 for a missing key, so without saved settings these
        // sources are silent. The scene needs an object named "MusicBG" with an AudioSource.
        GameObject.Find("MusicBG").GetComponent<AudioSource>().volume = PlayerPrefs.GetFloat("Music Volume");

        AudioSource[] sources = FindObjectsOfType<AudioSource>();
        for(int i = 0; i < sources.Length; ++i) {
            // Every source other than the background music gets the sound-effects volume,
            // including this object's own source.
            if(sources[i].gameObject.name != "MusicBG") {
                sources[i].volume = PlayerPrefs.GetFloat("Sound Volume");
            }
        }
    }

    //Update coins and stars values
    public void UpdateResourcesValues() {
        // Shows the saved star and coin totals; keys that were never saved show 0.
        this._canvasTransform.Find("Stars/Insert/amount").GetComponent<Text>().text = PlayerPrefs.GetInt("StarsCount").ToString();
        this._canvasTransform.Find("Coins/Insert/amount").GetComponent<Text>().text = PlayerPrefs.GetInt("CoinsCount").ToString();
    }

    //Transition set up
    private void SetStartState() {
        // Slides the characters row from wherever the scene placed it to x = 0 over one second.
        this._charactersTransform.DOMoveX(0f, 1f).SetEase(Ease.OutQuint);
        // The zero-duration fades first make every Image and Text transparent at once, so the
        // one-second fades that follow start from alpha 0 and the whole canvas fades in.
        for(int i = 0; i < this._canvasTransform.GetComponentsInChildren<Image>().Length; ++i) {
            this._canvasTransform.GetComponentsInChildren<Image>()[i].DOFade(0, 0f);
        }
        for(int i = 0; i < this._canvasTransform.GetComponentsInChildren<Text>().Length; ++i) {
            this._canvasTransform.GetComponentsInChildren<Text>()[i].DOFade(0, 0f);
        }
        for(int i = 0; i < this._canvasTransform.GetComponentsInChildren<Image>().Length; ++i) {
            this._canvasTransform.GetComponentsInChildren<Image>()[i].DOFade(1, 1f);
        }
        for(int i = 0; i < this._canvasTransform.GetComponentsInChildren<Text>().Length; ++i) {
            this._canvasTransform.GetComponentsInChildren<Text>()[i].DOFade(1, 1f);
        }
    }

    // Update is called once per frame
    private void Update() {
        // Handles only mouse button 0; both vectors are reset to the press point so a release
        // always measures from the latest press.
        if (Input.GetMouseButtonDown(0)) {
            this._fingerUp = Input.mousePosition;
            this._fingerDown = Input.mousePosition;
        }
        if (Input.GetMouseButtonUp(0)) {
            this._fingerDown = Input.mousePosition;
            // Example: press at x = 100 and release at x = 130 gives +30, which is above the
            // default threshold of 20, so it counts as a right swipe. A release at x = 110 gives
            // +10 and does nothing.
            if (Mathf.Abs(this._fingerDown.x-this._fingerUp.x) > this.SWIPE_THRESHOLD) {
                // A drag to the right shows the previous item and a drag to the left shows the
                // next one, in whichever row is active.
                if (this._fingerDown.x-this._fingerUp.x > 0) {
                    if(this._isCharacterSection) this.OnSwipeRightCharacter();
                    else this.OnSwipeRightTrick();
                }
                else if (this._fingerDown.x-this._fingerUp.x < 0) {
                    if(this._isCharacterSection) this.OnSwipeLeftCharacter();
                    else this.OnSwipeLeftTrick();
                }
                // After a swipe the stored press point is moved to the release point.
                this._fingerUp = this._fingerDown;
            }
        }
    }

    //Reaction for swipe left, load next shop character prefab & destroy last
    private void OnSwipeLeftCharacter() {
        // Already at the last character, so there is no next one to show.
        if(this._currentCharacterID == this._charactersMeshes.Length-1) return;
        if(this._swipeTween != null && this._swipeTween.IsPlaying()) return;
        // The ID is advanced first; every object name below is relative to the new ID.
        this._currentCharacterID++;
        this._audioSource.PlayOneShot(this._clips[1]);
        // Rebuilds the buy button for the new character before the slide starts.
        this.CheckButtonCharacters();

        // Row layout: previous at x = -2.5, current at 0, next at 2.5, with objects entering and
        // leaving at ±5. Example: moving from 1 to 2 sends "ShopCharacter 0" to -5, 1 to -2.5 and
        // 2 to 0, then spawns 3 at x = 5 and slides it to 2.5. When the new ID is 1, no
        // "ShopCharacter -1" exists, so Find returns null and the else branch runs.
        if(this._charactersTransform.Find("ShopCharacter " + (this._currentCharacterID-2))) {
            GameObject characterToDestroy = this._charactersTransform.Find("ShopCharacter " + (this._currentCharacterID-2)).gameObject;
            this._charactersTransform.Find("ShopCharacter " + (this._currentCharacterID-2)).transform.DOMoveX(-5f, this._changeTime).SetEase(Ease.InOutCubic);
            // The outgoing object is destroyed only when the centre slide completes; both tweens
            // last _changeTime, so it has finished leaving by then.
            this._swipeTween = this._charactersTransform.Find("ShopCharacter " + this._currentCharacterID).transform.DOMoveX(0f, this._changeTime).SetEase(Ease.InOutCubic).OnComplete(()=>DestroyShopCharacter(characterToDestroy));
        }else {
            this._swipeTween = this._charactersTransform.Find("ShopCharacter " + this._currentCharacterID).transform.DOMoveX(0f, this._changeTime).SetEase(Ease.InOutCubic);
        }

        // The old centre object must exist as "ShopCharacter " + (ID - 1), which holds because
        // every earlier swipe spawned or kept it.
        this._charactersTransform.Find("ShopCharacter " + (this._currentCharacterID-1)).transform.DOMoveX(-2.5f, this._changeTime).SetEase(Ease.InOutCubic);

        // At the last character no right neighbour is spawned, so only two objects remain in the
        // row.
        if(this._currentCharacterID != this._charactersMeshes.Length-1) {
            //Load prefab
            GameObject shopPrefab = Instantiate(this._shopCharacterPrefab, this._charactersTransform);
            shopPrefab.name = "ShopCharacter " + (this._currentCharacterID+1);
            // Spawned off-screen on the right at x = 5 and height 2.25, then slid into the right
            // slot.
            shopPrefab.transform.position = new Vector3(5f, 2.25f, 0);
            // Set mesh
            shopPrefab.GetComponentInChildren<SkinnedMeshRenderer>().sharedMesh = this._charactersMeshes[this._currentCharacterID+1];
            // Set material
            shopPrefab.GetComponentInChildren<SkinnedMeshRenderer>().sharedMaterial = this._charactersMaterials[this._currentCharacterID+1];
            shopPrefab.transform.DOMoveX(2.5f, this._changeTime).SetEase(Ease.InOutCubic);
        }

        //Characters theme checks by stars count
        if(this._characterStarsRequired[this._currentCharacterID] > PlayerPrefs.GetInt("StarsCount") && PlayerPrefs.GetInt("Theme_" + this._characterTheme[this._currentCharacterID] + "_Opened") == 0) {
            // The raycast blocker is enabled together with the restriction panel and disabled with
            // it in the else branch.
            this._canvasTransform.Find("RaycastBlockerCharacter").gameObject.SetActive(true);
            this._canvasTransform.Find("CharacterRestriction").gameObject.SetActive(true);
            this._canvasTransform.Find("CharacterRestriction/StarsRequired").GetComponent<Text>().text = this._characterStarsRequired[this._currentCharacterID].ToString();
            this._canvasTransform.Find("CharacterRestriction/BuyButton/btn/Text").GetComponent<Text>().text = this._characterCoinsRequired[this._currentCharacterID].ToString();
            this._canvasTransform.Find("CharacterRestriction/BuyButton/btn/Text").GetComponent<Text>().color = PlayerPrefs.GetInt("CoinsCount") >= this._characterCoinsRequired[this._currentCharacterID] ? Color.white : Color.red;
            this._canvasTransform.Find("CharacterRestriction/BuyButton/btn").GetComponent<Button>().interactable = PlayerPrefs.GetInt("CoinsCount") >= this._characterCoinsRequired[this._currentCharacterID];
        }
        else {
            this._canvasTransform.Find("RaycastBlockerCharacter").gameObject.SetActive(false);
            this._canvasTransform.Find("CharacterRestriction").gameObject.SetActive(false);
        }
    }

    //Reaction for swipe right, load prev shop character prefab & destroy last
    private void OnSwipeRightCharacter() {
        // Mirror of OnSwipeLeftCharacter with the signs reversed: index 0 has no previous
        // character.
        if(this._currentCharacterID == 0) return;
        if(this._swipeTween != null && this._swipeTween.IsPlaying()) return;
        this._currentCharacterID--;
        this._audioSource.PlayOneShot(this._clips[1]);
        this.CheckButtonCharacters();

        //Tweening next and last characters
        if(this._charactersTransform.Find("ShopCharacter " + (this._currentCharacterID+2))) {
            GameObject characterToDestroy = this._charactersTransform.Find("ShopCharacter " + (this._currentCharacterID+2)).gameObject;
            this._charactersTransform.Find("ShopCharacter " + (this._currentCharacterID+2)).transform.DOMoveX(5f, this._changeTime).SetEase(Ease.InOutCubic);
            this._swipeTween = this._charactersTransform.Find("ShopCharacter " + this._currentCharacterID).transform.DOMoveX(0f, this._changeTime).SetEase(Ease.InOutCubic).OnComplete(()=>DestroyShopCharacter(characterToDestroy));
        }else {
            this._swipeTween = this._charactersTransform.Find("ShopCharacter " + this._currentCharacterID).transform.DOMoveX(0f, this._changeTime).SetEase(Ease.InOutCubic);
        }

        this._charactersTransform.Find("ShopCharacter " + (this._currentCharacterID+1)).transform.DOMoveX(2.5f, this._changeTime).SetEase(Ease.InOutCubic);

        // At index 0 there is no left neighbour to spawn.
        if(this._currentCharacterID != 0) {
            //Load prefab
            GameObject shopPrefab = Instantiate(this._shopCharacterPrefab, this._charactersTransform);
            shopPrefab.name = "ShopCharacter " + (this._currentCharacterID-1);
            shopPrefab.transform.position = new Vector3(-5f, 2.25f, 0);
            // Set mesh
            shopPrefab.GetComponentInChildren<SkinnedMeshRenderer>().sharedMesh = this._charactersMeshes[this._currentCharacterID-1];
            // Set material
            shopPrefab.GetComponentInChildren<SkinnedMeshRenderer>().sharedMaterial = this._charactersMaterials[this._currentCharacterID-1];
            shopPrefab.transform.DOMoveX(-2.5f, this._changeTime).SetEase(Ease.InOutCubic);
        }

        //Characters theme checks by stars count
        if(this._characterStarsRequired[this._currentCharacterID] > PlayerPrefs.GetInt("StarsCount") && PlayerPrefs.GetInt("Theme_" + this._characterTheme[this._currentCharacterID] + "_Opened") == 0) {
            this._canvasTransform.Find("RaycastBlockerCharacter").gameObject.SetActive(true);
            this._canvasTransform.Find("CharacterRestriction").gameObject.SetActive(true);
            this._canvasTransform.Find("CharacterRestriction/StarsRequired").GetComponent<Text>().text = this._characterStarsRequired[this._currentCharacterID].ToString();
            this._canvasTransform.Find("CharacterRestriction/BuyButton/btn/Text").GetComponent<Text>().text = this._characterCoinsRequired[this._currentCharacterID].ToString();
            this._canvasTransform.Find("CharacterRestriction/BuyButton/btn/Text").GetComponent<Text>().color = PlayerPrefs.GetInt("CoinsCount") >= this._characterCoinsRequired[this._currentCharacterID] ? Color.white : Color.red;
            this._canvasTransform.Find("CharacterRestriction/BuyButton/btn").GetComponent<Button>().interactable = PlayerPrefs.GetInt("CoinsCount") >= this._characterCoinsRequired[this._currentCharacterID];
        }else {
            this._canvasTransform.Find("RaycastBlockerCharacter").gameObject.SetActive(false);
            this._canvasTransform.Find("CharacterRestriction").gameObject.SetActive(false);
        }
    }

    //Checking what should be in this object, add or remove listener functions
    private void CheckButtonCharacters() {
        // Clears the listener from the previous item first; otherwise each swipe would stack
        // another handler on the same button.
        this._canvasTransform.Find("BuyButton/btn").GetComponent<Button>().onClick.RemoveAllListeners();
        //Check if it's opened
        if(PlayerPrefs.GetInt("Character " + this._currentCharacterID) == 1) {
            this._canvasTransform.Find("BuyButton/StoreButton").gameObject.SetActive(false);
            this._canvasTransform.Find("BuyButton/btn/Text").GetComponent<Text>().color = Color.white;

            // An owned character can be chosen only in game mode; in browse mode the button is
            // disabled.
            if(_isToGame) {
                this._canvasTransform.Find("BuyButton/btn/Text").GetComponent<Text>().text = LocalizationManager.instance.GetLocalizedValue("choose");
                this._canvasTransform.Find("BuyButton/btn").GetComponent<Button>().interactable = true;
                this._canvasTransform.Find("BuyButton/btn").GetComponent<Button>().onClick.AddListener(delegate {
                    this.PrepareToGame();
                });
            }else {
                this._canvasTransform.Find("BuyButton/btn/Text").GetComponent<Text>().text = LocalizationManager.instance.GetLocalizedValue("purchased");
                this._canvasTransform.Find("BuyButton/btn").GetComponent<Button>().interactable = false;
            }
        //Or if it's not avaible yet
        }else {
            // Example: 30 coins and a price of 50 gives -20, so the store shortcut appears and the
            // price turns red. The button stays clickable, and BuyItem then rejects the purchase
            // with a sound.
            this._canvasTransform.Find("BuyButton/StoreButton").gameObject.SetActive(PlayerPrefs.GetInt("CoinsCount") - _charactersPrice[this._currentCharacterID] < 0 ? true : false);
            this._canvasTransform.Find("BuyButton/btn/Text").GetComponent<Text>().color         = PlayerPrefs.GetInt("CoinsCount") - _charactersPrice[this._currentCharacterID] < 0 ? Color.red : Color.white;
            this._canvasTransform.Find("BuyButton/btn/Text").GetComponent<Text>().text          = this._charactersPrice[this._currentCharacterID].ToString();
            this._canvasTransform.Find("BuyButton/btn").GetComponent<Button>().interactable     = true;
            // The delegate reads _currentCharacterID when clicked, not when added. This matches
            // because the listener is rebuilt on every change of character.
            this._canvasTransform.Find("BuyButton/btn").GetComponent<Button>().onClick.AddListener(delegate { this.BuyItem(true, this._currentCharacterID); });
        }
    }

    /// <summary>
    /// Called from a slide's OnComplete callback to remove the character that left the row.
    /// </summary>
    public void DestroyShopCharacter(GameObject characterToDestroy) {
        Destroy(characterToDestroy);
    }

    /// <summary>
    /// Unlocks the current character's theme, so the star restriction no longer applies to
    /// characters with that theme number. It deducts _characterCoinsRequired without checking the
    /// balance; the swipe methods enable CharacterRestriction/BuyButton/btn only when CoinsCount
    /// covers that price.
    /// </summary>
    public void BuyTheme() {
        this._audioSource.PlayOneShot(this._clips[2]);
        PlayerPrefs.SetInt("Theme_" + this._characterTheme[this._currentCharacterID] + "_Opened", 1);
        PlayerPrefs.SetInt("CoinsCount", PlayerPrefs.GetInt("CoinsCount") - this._characterCoinsRequired[this._currentCharacterID]);

        this._canvasTransform.Find("RaycastBlockerCharacter").gameObject.SetActive(false);
        this._canvasTransform.Find("CharacterRestriction").gameObject.SetActive(false);

        this._canvasTransform.Find("Coins/Insert/amount").GetComponent<Text>().text = PlayerPrefs.GetInt("CoinsCount").ToString();
        // Two yoyo loops turn the coin text red and back over 0.6 seconds in total; the scale
        // tween grows the text to 1.3.
        this._canvasTransform.Find("Coins/Insert/amount").GetComponent<Text>().DOColor(Color.red, 0.3f).SetLoops(2, LoopType.Yoyo);
        this._canvasTransform.Find("Coins/Insert/amount").DOScale(new Vector3(1.3f, 1.3f, 1.3f), 0.3f);
    }

    //Next and previous tricks
    //==============================================================================================================
    private void OnSwipeLeftTrick() {
        // Same row logic as the character swipes, using "ShopTrick N" objects and
        // _tricksAnimationClips for the bounds.
        if(this._currentTrickID == this._tricksAnimationClips.Length-1) return;
        if(this._swipeTween != null && this._swipeTween.IsPlaying()) return;

        this._currentTrickID++;
        this._audioSource.PlayOneShot(this._clips[1]);
        this.CheckButtonTricks();

        // When the new ID is 1, no "ShopTrick -1" exists, so only the slide to the centre is
        // stored.
        if(this._tricksTransform.Find("ShopTrick " + (this._currentTrickID-2))) {
            GameObject trickToDestroy = this._tricksTransform.Find("ShopTrick " + (this._currentTrickID-2)).gameObject;
            this._tricksTransform.Find("ShopTrick " + (this._currentTrickID-2)).transform.DOMoveX(-5f, this._changeTime).SetEase(Ease.InOutCubic);
            this._swipeTween = this._tricksTransform.Find("ShopTrick " + this._currentTrickID).transform.DOMoveX(0f, this._changeTime).SetEase(Ease.InOutCubic).OnComplete(()=>DestroyShopTrick(trickToDestroy));
        }else {
            this._swipeTween = this._tricksTransform.Find("ShopTrick " + this._currentTrickID).transform.DOMoveX(0f, this._changeTime).SetEase(Ease.InOutCubic);
        }

        this._tricksTransform.Find("ShopTrick " + (this._currentTrickID-1)).transform.DOMoveX(-2.5f, this._changeTime).SetEase(Ease.InOutCubic);

        // Example with three clips: moving from 0 to 1 spawns "ShopTrick 2"; moving from 1 to 2
        // spawns nothing, because 2 is the last index.
        if(this._currentTrickID != this._tricksAnimationClips.Length-1) {
            //Load prefab
            GameObject shopPrefab = Instantiate(this._shopTricksPrefab, this._tricksTransform);
            shopPrefab.name = "ShopTrick " + (this._currentTrickID+1);
            shopPrefab.transform.position = new Vector3(5f, 2.25f, 0);

            // Set animation
            Animator anim = shopPrefab.GetComponent<Animator>();
            // The trick prefab shares one controller, so each spawned copy gets its own override
            // that puts its trick's clip in place of "Trick_0".
            AnimatorOverrideController animatorOverrideController = new AnimatorOverrideController(anim.runtimeAnimatorController);
            anim.runtimeAnimatorController = animatorOverrideController;
            animatorOverrideController["Trick_0"] = this._tricksAnimationClips[this._currentTrickID+1];

            shopPrefab.transform.DOMoveX(2.5f, this._changeTime).SetEase(Ease.InOutCubic);
        }
    }

    private void OnSwipeRightTrick() {
        // Mirror of OnSwipeLeftTrick: index 0 has no previous trick.
        if(this._currentTrickID == 0) return;
        if(this._swipeTween != null && this._swipeTween.IsPlaying()) return;

        this._currentTrickID--;
        this._audioSource.PlayOneShot(this._clips[1]);
        this.CheckButtonTricks();

        //Tweening next and last tricks
        if(this._tricksTransform.Find("ShopTrick " + (this._currentTrickID+2))) {
            GameObject trickToDestroy = this._tricksTransform.Find("ShopTrick " + (this._currentTrickID+2)).gameObject;
            this._tricksTransform.Find("ShopTrick " + (this._currentTrickID+2)).transform.DOMoveX(5f, this._changeTime).SetEase(Ease.InOutCubic);
            this._swipeTween = this._tricksTransform.Find("ShopTrick " + this._currentTrickID).transform.DOMoveX(0f, this._changeTime).SetEase(Ease.InOutCubic).OnComplete(()=>DestroyShopTrick(trickToDestroy));
        }else {
            this._swipeTween = this._tricksTransform.Find("ShopTrick " + this._currentTrickID).transform.DOMoveX(0f, this._changeTime).SetEase(Ease.InOutCubic);
        }

        this._tricksTransform.Find("ShopTrick " + (this._currentTrickID+1)).transform.DOMoveX(2.5f, this._changeTime).SetEase(Ease.InOutCubic);

        // Spawns the new left neighbour at x = -5 with the clip of the trick at ID - 1.
        if(this._currentTrickID != 0) {
            //Load prefab
            GameObject shopPrefab = Instantiate(this._shopTricksPrefab, this._tricksTransform);
            shopPrefab.name = "ShopTrick " + (this._currentTrickID-1);
            shopPrefab.transform.position = new Vector3(-5f, 2.25f, 0);

            // Set animation
            Animator anim = shopPrefab.GetComponent<Animator>();
            AnimatorOverrideController animatorOverrideController = new AnimatorOverrideController(anim.runtimeAnimatorController);
            anim.runtimeAnimatorController = animatorOverrideController;
            animatorOverrideController["Trick_0"] = this._tricksAnimationClips[this._currentTrickID-1];

            shopPrefab.transform.DOMoveX(-2.5f, this._changeTime).SetEase(Ease.InOutCubic);
        }
    }

    /// <summary>
    /// Uses the same single-listener rebuild as CheckButtonCharacters, but ownership is read from
    /// "Trick N" and an owned trick can be chosen in either mode.
    /// </summary>
    private void CheckButtonTricks() {
        this._canvasTransform.Find("BuyButton/btn").GetComponent<Button>().onClick.RemoveAllListeners();
        //Check if it's opened
        if(PlayerPrefs.GetInt("Trick " + this._currentTrickID) == 1) {
            this._canvasTransform.Find("BuyButton/StoreButton").gameObject.SetActive(false);
            this._canvasTransform.Find("BuyButton/btn/Text").GetComponent<Text>().color = Color.white;

            // "ChoosenTrick" reads 0 when never saved, so trick 0 shows as selected if it is
            // owned.
            if(PlayerPrefs.GetInt("ChoosenTrick") == this._currentTrickID) {
                this._canvasTransform.Find("BuyButton/btn/Text").GetComponent<Text>().text = LocalizationManager.instance.GetLocalizedValue("selected");
                this._canvasTransform.Find("BuyButton/btn").GetComponent<Button>().interactable = false;
            }else {
                this._canvasTransform.Find("BuyButton/btn/Text").GetComponent<Text>().text = LocalizationManager.instance.GetLocalizedValue("choose");
                this._canvasTransform.Find("BuyButton/btn").GetComponent<Button>().interactable = true;
                // Choosing an owned trick goes through BuyItem, which sees the trick as bought and
                // only updates the selection without charging.
                this._canvasTransform.Find("BuyButton/btn").GetComponent<Button>().onClick.AddListener(delegate { this.BuyItem(false, this._currentTrickID); });
            }
        //Or if it's not avaible yet
        }else {
            // Not enough coins: the store shortcut shows and the price turns red, but the click
            // still reaches BuyItem, which refuses it.
            this._canvasTransform.Find("BuyButton/StoreButton").gameObject.SetActive(PlayerPrefs.GetInt("CoinsCount") - _tricksPrice[this._currentTrickID] < 0 ? true : false);
            this._canvasTransform.Find("BuyButton/btn/Text").GetComponent<Text>().color     = PlayerPrefs.GetInt("CoinsCount") - _tricksPrice[this._currentTrickID] < 0 ? Color.red : Color.white;
            this._canvasTransform.Find("BuyButton/btn/Text").GetComponent<Text>().text      = this._tricksPrice[this._currentTrickID].ToString();
            this._canvasTransform.Find("BuyButton/btn").GetComponent<Button>().interactable = true;
            this._canvasTransform.Find("BuyButton/btn").GetComponent<Button>().onClick.AddListener(delegate { this.BuyItem(false, this._currentTrickID); });
        }
    }

    /// <summary>
    /// Called from a trick slide's OnComplete callback to remove the trick that left the row.
    /// </summary>
    public void DestroyShopTrick(GameObject trickToDestroy) {
        Destroy(trickToDestroy);
    }
    //==============================================================================================================

    //Change shop to tricks or characters
    public void ChangeShop() {
        // Ignores clicks during the one-second switch, so the two rows cannot be sent off in
        // opposite directions at once.
        if(this._changeTween != null && this._changeTween.IsPlaying()) return;
        if(this._isCharacterSection) {
            this._canvasTransform.Find("ChangeShopButton/btn/Text").GetComponent<Text>().text = LocalizationManager.instance.GetLocalizedValue("characters");
            // The active row recedes to z = 8. The other row is reset to (7.5, 0, 0), which also
            // brings its z back to 0 if it had receded earlier, and then slides to x = 0.
            this._changeTween = this._charactersTransform.DOMoveZ(8f, 1f).SetEase(Ease.InOutCubic);
            this._tricksTransform.position = new Vector3(7.5f, 0, 0);
            this._tricksTransform.DOMoveX(0f, 1f).SetEase(Ease.InOutCubic);
            // The flag flips at once, so swipes go to the new row even while it is still sliding
            // in.
            this._isCharacterSection = false;
            // Rebuilds the buy button for the item currently shown in the newly active row.
            this.CheckButtonTricks();
        }else {
            this._canvasTransform.Find("ChangeShopButton/btn/Text").GetComponent<Text>().text = LocalizationManager.instance.GetLocalizedValue("tricks");
            this._changeTween = this._tricksTransform.DOMoveZ(8f, 1f).SetEase(Ease.InOutCubic);
            this._charactersTransform.position = new Vector3(7.5f, 0, 0);
            this._charactersTransform.DOMoveX(0f, 1f).SetEase(Ease.InOutCubic);
            this._isCharacterSection = true;
            this.CheckButtonCharacters();
        }
    }

    //Buy or choose item
    public void BuyItem(bool isCharacter, int itemID) {
        // itemID indexes the price array of whichever row isCharacter selects.
        int price = isCharacter ? this._charactersPrice[itemID] : this._tricksPrice[itemID];
        bool isBought = PlayerPrefs.GetInt((isCharacter ? "Character " : "Trick ") + itemID) == 1;
        //If it's not enough coins
        if(!isBought && PlayerPrefs.GetInt("CoinsCount") - price < 0) {
            this._audioSource.PlayOneShot(this._clips[3]);
            return;
        }

        if(isCharacter) {
            // Writing 1 again for an owned character changes nothing; coins are taken only past
            // the isBought check below.
            PlayerPrefs.SetInt("Character " + itemID, 1);

            if(_isToGame) {
                this._canvasTransform.Find("BuyButton/btn/Text").GetComponent<Text>().text = LocalizationManager.instance.GetLocalizedValue("choose");
                // In game mode the handler is switched to PrepareToGame, so the next click starts
                // the game instead of buying again.
                this._canvasTransform.Find("BuyButton/btn").GetComponent<Button>().onClick.RemoveAllListeners();
                this._canvasTransform.Find("BuyButton/btn").GetComponent<Button>().onClick.AddListener(delegate {
                    this.PrepareToGame();
                });
            }else {
                this._canvasTransform.Find("BuyButton/btn/Text").GetComponent<Text>().text = LocalizationManager.instance.GetLocalizedValue("purchased");
                this._canvasTransform.Find("BuyButton/btn").GetComponent<Button>().interactable = false;
            }
        //Tricks prefs
        }else {
            // Buying a trick also makes it the chosen one; its button shows "selected" and is
            // disabled until another trick is shown.
            PlayerPrefs.SetInt("Trick " + itemID, 1);
            PlayerPrefs.SetInt("ChoosenTrick", itemID);
            this._canvasTransform.Find("BuyButton/btn/Text").GetComponent<Text>().text          = LocalizationManager.instance.GetLocalizedValue("selected");
            this._canvasTransform.Find("BuyButton/btn").GetComponent<Button>().interactable     = false;
            this._audioSource.PlayOneShot(this._clips[3]);
        }

        //If it's chosen not second time
        if(isBought) return;
        
        // Example: 120 coins and a price of 50 leaves 70 saved in CoinsCount. The green flash
        // loops twice, to green and back.
        PlayerPrefs.SetInt("CoinsCount", PlayerPrefs.GetInt("CoinsCount") - price);
        this._audioSource.PlayOneShot(this._clips[2]);
        this._canvasTransform.Find("Coins/Insert/amount").GetComponent<Text>().DOColor(Color.green, 0.5f).SetLoops(2, LoopType.Yoyo);
        this._canvasTransform.Find("Coins/Insert/amount").GetComponent<Text>().text = PlayerPrefs.GetInt("CoinsCount").ToString();
    }

    //Scene transition
    //==============================================================================================================
    public void PrepareToStore() {
        // The "LoadToStore" panel slides to local x = 0 over one second while the music fades; the
        // scene loads only when the slide completes.
        GameObject.Find("LoadToStore").GetComponent<RectTransform>().DOLocalMoveX(0f, 1f).SetEase(Ease.OutCubic).OnComplete(ToStore);
        GameObject.Find("MusicBG").GetComponent<AudioSource>().DOFade(0, 1f);
    }

    public void ToStore() {
        // Sets a static flag on StoreManager before loading, so the value is still there when the
        // "StoreMenu" scene starts.
        StoreManager._isToShop = true;
        SceneManager.LoadScene("StoreMenu");
    }

    public void PrepareToMenu() {
        // Same cover-and-fade pattern as PrepareToStore, using the "LoadToMenu" panel, then loads
        // "MainMenu".
        GameObject.Find("LoadToMenu").GetComponent<RectTransform>().DOLocalMoveX(0f, 1f).SetEase(Ease.OutCubic).OnComplete(ToMenu);
        GameObject.Find("MusicBG").GetComponent<AudioSource>().DOFade(0, 1f);
    }

    public void ToMenu() {
        SceneManager.LoadScene("MainMenu");
    }

    public void PrepareToGame() {
        // Reads the mesh and material from the displayed object's "CharacterMesh" child rather
        // than from the arrays. "ShopCharacter N" for the current ID must therefore exist, which
        // the row logic keeps true.
        GameManager._characterMesh      = this._charactersTransform.Find("ShopCharacter " + this._currentCharacterID + "/CharacterMesh").GetComponent<SkinnedMeshRenderer>().sharedMesh;
        GameManager._characterMaterial  = this._charactersTransform.Find("ShopCharacter " + this._currentCharacterID + "/CharacterMesh").GetComponent<SkinnedMeshRenderer>().sharedMaterial;
        // Takes the clip of the saved chosen trick, not the one on screen; with no saved choice
        // this is clip 0.
        GameManager._trickAnim          = this._tricksAnimationClips[PlayerPrefs.GetInt("ChoosenTrick")];

        // Reuses the "LoadToMenu" panel as the cover, but completes with ToGame.
        GameObject.Find("LoadToMenu").GetComponent<RectTransform>().DOLocalMoveX(0f, 1f).SetEase(Ease.OutCubic).OnComplete(ToGame);
        GameObject.Find("MusicBG").GetComponent<AudioSource>().DOFade(0, 1f);
    }

    public void ToGame() {
        // Loads whichever scene name is stored in the static _sceneName when the transition
        // finishes.
        SceneManager.LoadScene(_sceneName);
    }
    //==============================================================================================================
}
