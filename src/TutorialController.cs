using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class TutorialController : MonoBehaviour 
{
    //VARIABLES/////////////////////////////////////////////////////////////////////////////////////////////////////////
    public Transform _finger;
    public Transform _points;
    public Transform _playerHips;
    public Transform _tapLeft;
    public Transform _tapRight;
    public Text _tutorialText;
    public PlayerControllerScript _playerController;
    
    //PRIVATE PARAMETERS//////////////////////////////////////////////////////////////////////////////////////////////// 
    private Coroutine _firstTutorial;
    private bool _isFirstTime = true;
    private int _deathCount;
    private bool _isJumpHelperShowing;
    private Coroutine _playerAttempts;

    //BUILT IN METHODS////////////////////////////////////////////////////////////////////////////////////////////////// 
    private void Start()
    {
        StartTutorial(); //Start tutorial
        _playerController._isUnderControl = false; //Disable controls
        //Apply localized texts
        Transform helperWindow = GameObject.Find("Canvas").transform.Find("HelperWindow"); //Get helper window
        // Needs an object named Canvas with a HelperWindow child, or these lookups throw.
        helperWindow.Find("Title").GetComponent<Text>().text = LocalizationManager.instance.GetLocalizedValue("jumpHelperTitle"); //Set title
        helperWindow.Find("Frame/Text").GetComponent<Text>().text = LocalizationManager.instance.GetLocalizedValue("jumpHelperDescription"); //Set description text
        helperWindow.Find("NoButton/Text").GetComponent<Text>().text = LocalizationManager.instance.GetLocalizedValue("no"); //Set no button text
        helperWindow.Find("YesButton/Text").GetComponent<Text>().text = LocalizationManager.instance.GetLocalizedValue("yes"); //Set yes button text
    }
    //COROUTINES//////////////////////////////////////////////////////////////////////////////////////////////////////// 
    public void StartTutorial()
    {
        StartCoroutine(TutorialPlaying());
        _playerAttempts = StartCoroutine(WaitForPlayerAttempts()); //Wait for player attempts
    }

    private IEnumerator TutorialPlaying()
    {
        while (_playerController._isDead) //Wait for player to be ready
        {
            yield return null;
        }
        // Stopping the previous run keeps two hint sequences from writing to the same text and
        // sprites.
        if (_firstTutorial != null) //If tutorial coroutine is still running
        {
            StopCoroutine(_firstTutorial); //Stop tutorial
        }
        _firstTutorial = StartCoroutine(FirstTutorial()); //Start tutorial
        //Controls tutorial
        while (!_playerController._isTouched) //Wait for player to begin flight
        {
            yield return null;
        }
        // Leaving the hints early skips the control re-enable at their end; controls stay off
        // until the slow-motion prompt.
        StopCoroutine(_firstTutorial); //Stop first tutorial
        // Passing true completes running tweens before killing them, so the new fades start from
        // finished values.
        DOTween.KillAll(true); //Stop all animations
        //Hide all tutorial visuals
        _finger.GetComponent<SpriteRenderer>().DOFade(0, 0.2f); //Hide finger
        for (int i = 0; i < _points.childCount; i++)
        {
            _points.GetChild(i).GetComponent<SpriteRenderer>().DOFade(0, 0.2f); //Hide arrows
        }
        _tutorialText.DOFade(0, 0.2f); //Hide tutorial text
        _tutorialText.transform.parent.GetComponent<Image>().DOFade(0, 0.2f); //Hide tutorial text background
        while (!_playerController._isFlying) //Wait for player to fly
        {
            yield return null;
        }
        _playerController._isUnderControl = false; //Disable player controls
        yield return new WaitForSeconds(0.2f);
        while(Time.timeScale > 0.1f) //Slow down time
        {
            // deltaTime is scaled, so each step gets smaller as time slows: about 0.083 per frame
            // at full speed and 60 fps, less near 0.1.
            Time.timeScale -= Time.deltaTime * 5f;
            // Physics steps shrink with time so the slowed motion stays smooth, e.g. timeScale 0.5
            // gives a 0.01 s step.
            Time.fixedDeltaTime = 0.02f * Time.timeScale;
            yield return null;
        }
        // Time is frozen from here on, so every cue tween below needs SetUpdate(true) to run on
        // unscaled time, or it would never advance.
        Time.timeScale = 0f; //Stop time
        //Control helpers
        _tapLeft.GetComponent<Image>().DOFade(1, 1).SetLoops(-1, LoopType.Yoyo).SetUpdate(true); //Show left control
        _tapLeft.Find("Finger").GetComponent<Image>().DOFade(1, 1).SetLoops(-1, LoopType.Yoyo).SetUpdate(true); //Show finger
        // The 0.5 s delay makes the right cue pulse out of step with the left.
        _tapRight.GetComponent<Image>().DOFade(1, 1).SetLoops(-1, LoopType.Yoyo).SetUpdate(true).SetDelay(0.5f); //Show right control
        _tapRight.Find("Finger").GetComponent<Image>().DOFade(1, 1).SetLoops(-1, LoopType.Yoyo).SetUpdate(true).SetDelay(0.5f); //Show finger
        //Display tutorial text
        _tutorialText.text = LocalizationManager.instance.GetLocalizedValue("tutorial_4"); //Set text
        _tutorialText.DOFade(1, 0.5f).SetUpdate(true); //Show text
        _tutorialText.transform.parent.GetComponent<Image>().DOFade(0.5f, 0.5f).SetUpdate(true); //Show text background
        _playerController._isUnderControl = true; //Enable player controls
        // Input is still polled while time is stopped, so this first tap ends the pause.
        while (!Input.GetMouseButtonDown(0))
        {
            yield return null;
        }
        //Disable control hints
        Time.timeScale = 0.1f;
        Time.fixedDeltaTime = 0.02f * Time.timeScale;
        DOTween.KillAll(true); //Stop all animations
        _tutorialText.DOFade(0, 0.5f).SetUpdate(true); //Hide tutorial text
        _tutorialText.transform.parent.GetComponent<Image>().DOFade(0, 0.5f).SetUpdate(true); //Hide tutorial text background
        _tapLeft.GetComponent<Image>().DOFade(0, 1).SetUpdate(true); //Hide left control
        _tapLeft.Find("Finger").GetComponent<Image>().DOFade(0, 1).SetUpdate(true); //Hide finger
        _tapRight.GetComponent<Image>().DOFade(0, 1).SetUpdate(true); //Hide right control
        _tapRight.Find("Finger").GetComponent<Image>().DOFade(0, 1).SetUpdate(true); //Hide finger
        while(Time.timeScale < 1)
        {
            Time.timeScale += Time.deltaTime * 5f;
            Time.fixedDeltaTime = 0.02f * Time.timeScale;
            yield return null;
        }
        //End
        Time.timeScale = 1f; 
        Time.fixedDeltaTime = 0.02f * Time.timeScale;
    }

    private IEnumerator WaitForPlayerAttempts()
    {
        // PlayerPrefs returns 0 for a missing key, so the offer is only skipped once 1 has been
        // saved.
        if (PlayerPrefs.GetInt("JumpHelper") == 1) //If jump helper is enabled
        {
            yield break; //Stop inspecting
        }
        yield return new WaitForSeconds(0.5f);
        while (_playerController._currentJumpPlace == 0) //Wait until player makes first jump
        {
            if (_playerController._isDead) //If player is dead
            {
                _deathCount++; //Count death
                // The offer appears on the fourth counted death before any jump is made.
                if (_deathCount == 4) //If player died 4 times
                {
                    //Show helper
                    GameObject.Find("Canvas").transform.Find("HelperWindow").gameObject.SetActive(true);
                    GameObject.Find("Canvas").transform.Find("HelperRaycastBlocker").gameObject.SetActive(true);
                    _playerController._isUnderControl = false; //Disable controls
                    // Stopping this coroutine from inside takes effect at its next yield, so the
                    // wait below never finishes.
                    StopCoroutine(_playerAttempts); //Stop waiting
                }
                // The 2 s pause keeps one death, while _isDead stays set, from being counted on
                // every frame.
                yield return new WaitForSeconds(2f);
            }
            yield return null;
        }
        //Show helper
        GameObject.Find("Canvas").transform.Find("HelperWindow").gameObject.SetActive(true);
        GameObject.Find("Canvas").transform.Find("HelperRaycastBlocker").gameObject.SetActive(true);
        _playerController._isUnderControl = false; //Disable controls
        StopCoroutine(_playerAttempts); //Stop waiting
    }

    private IEnumerator FirstTutorial()
    {
        // Controls are only taken away the first time the hints play.
        if (_isFirstTime)
        {
            _playerController._isUnderControl = false; //Disable controls
            _isFirstTime = false; //First time showing tutorial is over
        }
        //Start tutorial
        _tutorialText.text = LocalizationManager.instance.GetLocalizedValue("tutorial_5"); //Set text
        _tutorialText.DOFade(1, 0.5f); //Show text
        _tutorialText.transform.parent.GetComponent<Image>().DOFade(0.5f, 0.5f); //Show text background
        float waitTime = 6; //Wait 6 seconds
        // A tap ends each hint wait early; the countdown uses scaled time.
        while (waitTime > 0)
        {
            waitTime -= Time.deltaTime;
            if (Input.GetMouseButtonDown(0))
            {
                waitTime = 0;
            }
            yield return null;
        }
        //Controls hints
        _finger.position = new Vector3(-14.5f, 2.3f, -2f); //Set position
        _finger.GetComponent<SpriteRenderer>().DOFade(1, 0.5f);
        _tutorialText.text = LocalizationManager.instance.GetLocalizedValue("tutorial_0"); //Set text
        waitTime = 2; //Wait 2 seconds
        while (waitTime > 0)
        {
            waitTime -= Time.deltaTime;
            if (Input.GetMouseButtonDown(0))
            {
                waitTime = 0;
            }
            yield return null;
        }
        //Finger animation
        _finger.DOMoveX(_finger.position.x - 1, 1f); //Move finger
        _points.localEulerAngles = new Vector3(0, 90, 0); //Set points rotation
        for (int i = 0; i < _points.childCount; i++)
        {
            _points.GetChild(i).GetComponent<SpriteRenderer>().DOFade(1, 1); //Show arrows
        }
        _tutorialText.text = LocalizationManager.instance.GetLocalizedValue("tutorial_1"); //Set text
        waitTime = 2; //Wait 2 seconds
        while (waitTime > 0)
        {
            waitTime -= Time.deltaTime;
            if (Input.GetMouseButtonDown(0))
            {
                waitTime = 0;
            }
            yield return null;
        }
        //Finger animation 2
        _finger.DOMoveY(_finger.position.y - 0.7f, 1f); //Move finger
        _points.DOLocalRotate(new Vector3(-40, 90, 0), 1f); //Animate points rotation
        _tutorialText.text = LocalizationManager.instance.GetLocalizedValue("tutorial_2"); //Set text
        waitTime = 2; //Wait 2 seconds
        while (waitTime > 0)
        {
            waitTime -= Time.deltaTime;
            if (Input.GetMouseButtonDown(0))
            {
                waitTime = 0;
            }
            yield return null;
        }
        //Disable visuals
        _finger.GetComponent<SpriteRenderer>().DOFade(0, 0.5f); //Hide finger
        for (int i = 0; i < _points.childCount; i++)
        {
            _points.GetChild(i).GetComponent<SpriteRenderer>().DOFade(0, 0.5f); //Hide arrows
        }
        _tutorialText.text = LocalizationManager.instance.GetLocalizedValue("tutorial_3"); //Set text
        waitTime = 3; //Wait 3 seconds
        while (waitTime > 0)
        {
            waitTime -= Time.deltaTime;
            if (Input.GetMouseButtonDown(0))
            {
                waitTime = 0;
            }
            yield return null;
        }
        _playerController._isUnderControl = true; //Enable controls
    }

    public void SetJumpHelper(int isTurnOn)
    {
        //Hide helper
        GameObject.Find("Canvas").transform.Find("HelperWindow").gameObject.SetActive(false);
        GameObject.Find("Canvas").transform.Find("HelperRaycastBlocker").gameObject.SetActive(false);
        // Only 1 turns the helper on and stops the offer on later runs; any other value leaves it
        // off.
        PlayerPrefs.SetInt("JumpHelper", isTurnOn); //Save help
        _playerController._isUnderControl = true; //Enable controls
        _playerController._isHelperActive = isTurnOn == 1 ? true : false; //Enable or disable helper
    }
}
