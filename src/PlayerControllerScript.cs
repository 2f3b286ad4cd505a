/*
 * Drives a ragdoll jumper through a chain of numbered jump places under "Level/JumpPlaces". While
 * standing, a mouse drag aims the throw and fills the aiming sprites; releasing it launches the
 * hips and switches to the flying state. While flying, holding the mouse spins the body, an
 * optional helper steers the spin when released, and rotations past 90 degrees are reported as
 * tricks. A ground ray that finds the next place while the hips are upright either bounces off a
 * JumpForce pad or starts the landing blend. Landing advances _currentJumpPlace and re-arms the
 * next place, and Death rewinds the places to the last spawn point.
 */
using UnityEngine;
using DG.Tweening;
using RootMotion.Dynamics;
using System.Collections;

public class PlayerControllerScript : MonoBehaviour
{
    Animator _animator;
    AudioSource _audioSource;
    Rigidbody _rigidbody;
    Transform _jumpPlaces;
    CameraControllerScript _cameraController;

    /// <summary>
    /// Indexed by role: 0 jump/bounce, 1 landing, 2 trick, 3 to 6 random hits, 7 fall.
    /// </summary>
    public AudioClip[] _clips;

    public Rigidbody _hips;
    public LayerMask _whatIsPlayer;
    public LayerMask _whatIsGround;
    public Transform _throwingPointsTransform;
    public SpriteRenderer[] _pointsSprite;
    public PuppetMaster _puppetMaster;
    public ParticleSystem _jumpFX;
    public ParticleSystem _landingFX;
    /// <summary>
    /// Drag distance in screen pixels that gives full throw force and fills every aiming sprite.
    /// </summary>
    public float _swipeLength;
    public float _rotationSmoothnes;
    public float _maxThrowingForce;
    public float _torqueForce;
    public bool _isHelperActive;

    [HideInInspector]
    public bool _isUnderControl = true;
    /// <summary>
    /// Index of the jump place the player is on; starts at -1 so the first Landing call makes it 0.
    /// </summary>
    [HideInInspector]
    public int _currentJumpPlace = -1;
    [HideInInspector]
    public bool _isFlying;
    [HideInInspector]
    public bool _isDead;

    Vector2 _firstPressPos;
    Vector2 _secondPressPos;
    float _currentSwipeX;
    float _touchesDistance;
    float _touchesAngle;
    [HideInInspector]
    public bool _isTouched;
    /// <summary>
    /// Hips z angle from the previous flying frame, compared with the current angle to detect a
    /// rotation crossing and to drive the helper.
    /// </summary>
    float _currentAngle;

    /// <summary>
    /// Coin total saved at the last normal landing, passed to ReduceCoints when Death rewinds a
    /// place without a JumpForce pad.
    /// </summary>
    int _earnedCoinsStock;
    bool _isWrithed;
    bool _isFlipped;

    public bool _isOnSpawningPoint = true;

    /// <summary>
    /// Handle of the running WaitForLanding blend, so a new throw can stop it before launching.
    /// </summary>
    Coroutine _waitForLanding;

    Transform _currentSpawnPoint;

    void Start()
    {
        GetComponent<CapsuleCollider>().radius = 0.3f;
        _animator = GetComponent<Animator>();
        _audioSource = GetComponent<AudioSource>();
        _rigidbody = GetComponent<Rigidbody>();
        // Unparenting the effects keeps them at their play position instead of following the
        // character.
        _jumpFX.transform.parent = null;
        _landingFX.transform.parent = null;
        // Uses the torque force as the angular velocity cap for the hips.
        _hips.maxAngularVelocity = _torqueForce;
        _currentAngle = _hips.transform.localEulerAngles.z;
        _jumpPlaces = GameObject.Find("Level/JumpPlaces").transform;
        _cameraController = Camera.main.gameObject.GetComponent<CameraControllerScript>();
        // The helper is on only when the saved JumpHelper value is exactly 1.
        _isHelperActive = (PlayerPrefs.GetInt("JumpHelper") == 1) ? true : false;
    }

    void Update()
    {
        // A dead character or one taken out of control ignores all input.
        if (_isDead || !_isUnderControl)
        {
            return;
        }
        if (!_isFlying)
        {
            StayingController();
        }
        else
        {
            FlyingController();
        }
    }

    void StayingController()
    {
        // The grandparent is the platform set by Landing. A tilt of more than 40 degrees either
        // way kills the player. For example, 30 or 350 passes, but 45 or 300 triggers ALWAYS
        // DEATH.
        if (transform.parent.parent != null)
        {
            if ((transform.parent.parent.eulerAngles.z > 40f && transform.parent.parent.eulerAngles.z < 180f) || (transform.parent.parent.eulerAngles.z < 320f && transform.parent.parent.eulerAngles.z > 180f))
            {
                transform.parent.parent = null;
                _puppetMaster.transform.Find("Hips").GetComponent<PlayMakerFSM>().SendEvent("ALWAYS DEATH");
                return;
            }
        }
        if (Input.GetMouseButtonDown(0))
        {
            _isTouched = true;
            _firstPressPos = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
        }
        // _isTouched makes sure the press began in this state, so a hold carried over from flight
        // does not aim.
        if (Input.GetMouseButton(0) & _isTouched)
        {
            _animator.SetBool("ready", true);
            _secondPressPos = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
            _touchesDistance = Vector2.Distance(_firstPressPos, _secondPressPos);
            _currentSwipeX = _secondPressPos.x - _firstPressPos.x;
            // Each sprite covers an equal slice of _swipeLength. For example, with a length of 300
            // and 3 sprites, a 150-pixel drag gives sprite 0 alpha 1 and sprite 1 alpha
            // (150-100)/100 = 0.5. Sprite 2 gets (150-200)/100 = -0.5.
            for (int i = 0; i < _pointsSprite.Length; i++)
            {
                if (_touchesDistance < (_swipeLength / _pointsSprite.Length * (i + 1)))
                {
                    _pointsSprite[i].color = new Color(_pointsSprite[i].color.r, _pointsSprite[i].color.g, _pointsSprite[i].color.b, (_touchesDistance - _swipeLength / _pointsSprite.Length * i) / (_swipeLength / _pointsSprite.Length));
                }
                else
                {
                    _pointsSprite[i].color = new Color(_pointsSprite[i].color.r, _pointsSprite[i].color.g, _pointsSprite[i].color.b, 1);
                }
            }
            _throwingPointsTransform.LookAt((_secondPressPos - _firstPressPos).normalized * -_rotationSmoothnes);
        }
        if (Input.GetMouseButtonUp(0))
        {
            // A release with no matching press in the standing state does nothing.
            if (!_isTouched)
            {
                return;
            }
            if (_waitForLanding != null)
            {
                StopCoroutine(_waitForLanding);
            }

            GameManager.instance.StopTricksCoroutine();
            // Detaches from the platform so the flight is not carried along by it.
            transform.parent.parent = null;
            _audioSource.PlayOneShot(_clips[0]);
            _rigidbody.isKinematic = true;
            _isTouched = false;
            // Pin weight 0 and mapping weight 1 let physics move the ragdoll while flying.
            // WaitForLanding blends these back after touchdown.
            _puppetMaster.pinWeight = 0;
            _puppetMaster.mappingWeight = 1;
            _jumpFX.transform.position = transform.position;
            _jumpFX.Play();
            // The throw goes from the hips toward the last aiming sprite, scaled by the clamped
            // drag ratio. For example, with a max force of 20, a length of 300 and a 150-pixel
            // drag, it is a 10 unit velocity change.
            _hips.AddForce((_pointsSprite[_pointsSprite.Length - 1].transform.position - _hips.transform.position).normalized * (_maxThrowingForce * (Mathf.Clamp(_touchesDistance, 0, _swipeLength) / _swipeLength)), ForceMode.VelocityChange);
            for (int i = 0; i < _pointsSprite.Length; i++)
            {
                _pointsSprite[i].color = new Color(_pointsSprite[i].color.r, _pointsSprite[i].color.g, _pointsSprite[i].color.b, 0);
            }
            // Resetting the drag state keeps the next aim from starting with this throw's values.
            _firstPressPos = Vector3.zero;
            _secondPressPos = Vector3.zero;
            _touchesDistance = 0;
            _currentSwipeX = 0;
            _animator.SetTrigger("writhe");
            _animator.SetBool("ready", false);
            _isFlying = true;
            GameManager.instance.StartRecord();
            GameManager.instance.HideGifButton();
        }
    }

    void FlyingController()
    {
        // Keeps the animated target root 0.5 units under the first muscle and facing a fixed
        // direction while the ragdoll flies.
        _puppetMaster.targetRoot.position = _puppetMaster.muscles[0].rigidbody.position + new Vector3(0, -0.5f, 0);
        _puppetMaster.targetRoot.rotation = Quaternion.Euler(0, 90, 0);
        _hips.velocity = Vector3.ClampMagnitude(_hips.velocity, _maxThrowingForce);
        RaycastHit hit;
        // Only ground within 1 unit below the hips is checked, and only a hips z angle between 240
        // and 300 counts as a landing pose.
        if (Physics.Raycast(_hips.transform.position, Vector3.down, out hit, 1, _whatIsGround))
        {
            if (_hips.transform.localEulerAngles.z > 240f && _hips.transform.localEulerAngles.z < 300f)
            {
                // A hit on any place except the next index returns, and skips the spin and trick
                // handling for this frame.
                if (hit.collider.transform.parent.name != (_currentJumpPlace + 1).ToString())
                {
                    return;
                }
                _landingFX.transform.position = transform.position;
                _landingFX.Play();
                // A JumpForce child makes the place a bounce pad. Every ragdoll body loses its
                // vertical speed, and the hips get an upward speed parsed from the name of the
                // pad's first child.
                if (_jumpPlaces.Find((_currentJumpPlace + 1) + "/JumpForce") != null)
                {
                    for (int a = 0; a < _puppetMaster.transform.GetComponentsInChildren<Rigidbody>().Length; a++)
                    {
                        _puppetMaster.transform.GetComponentsInChildren<Rigidbody>()[a].velocity = new Vector3(_puppetMaster.transform.GetComponentsInChildren<Rigidbody>()[a].velocity.x, 0, _puppetMaster.transform.GetComponentsInChildren<Rigidbody>()[a].velocity.z);
                    }
                    _audioSource.PlayOneShot(_clips[0]);
                    _hips.velocity = new Vector3(_hips.velocity.x, float.Parse(_jumpPlaces.Find((_currentJumpPlace + 1) + "/JumpForce").GetChild(0).name), _hips.velocity.z);
                    Landing(hit.collider);
                    return;
                }
                else
                {
                    // A normal landing stores the coin total for a later rewind, makes the body
                    // non-kinematic, and starts the blend back to the animated pose.
                    _earnedCoinsStock = GameManager.instance._earnedCoins;
                    GameManager.instance.ShowTrickStates();
                    _audioSource.PlayOneShot(_clips[1]);
                    _rigidbody.isKinematic = false;
                    _isFlying = false;
                    _animator.SetTrigger("landing");
                    _waitForLanding = StartCoroutine(WaitForLanding());
                }
            }
        }
        if (Input.GetMouseButton(0))
        {
            if (!_isFlipped)
            {
                _animator.SetTrigger("flip");
                _isFlipped = true;
            }
            // Touching the right half of the screen spins one way and the left half the other,
            // each at the full torque force.
            if (Input.mousePosition.x > Screen.width / 2)
            {
                _hips.AddTorque(new Vector3(0, 0, -_torqueForce));
            }
            else
            {
                _hips.AddTorque(new Vector3(0, 0, _torqueForce));
            }
        }
        else
        {
            // With the helper on and no touch, torque of opposite sign is applied on either side
            // of the 230–320 degree band, which contains the 240–300 landing window. Inside the
            // band the body only writhes.
            if (_isHelperActive)
            {
                if (_currentAngle > 320f)
                {
                    if (!_isFlipped)
                    {
                        _animator.SetTrigger("flip");
                        _isFlipped = true;
                    }
                    _isWrithed = false;
                    _hips.AddTorque(new Vector3(0, 0, -_torqueForce));
                }
                else
                {
                    if (_currentAngle < 230f)
                    {
                        if (!_isFlipped)
                        {
                            _animator.SetTrigger("flip");
                            _isFlipped = true;
                        }
                        _isWrithed = false;
                        _animator.SetTrigger("flip");
                        _hips.AddTorque(new Vector3(0, 0, _torqueForce));
                    }
                    else
                    {
                        if (!_isWrithed)
                        {
                            _animator.SetTrigger("writhe");
                            _isWrithed = true;
                            _isFlipped = false;
                        }
                    }
                }
            }
            else
            {
                // Without the helper, releasing the touch just returns to the writhe animation.
                if (Input.GetMouseButtonUp(0))
                {
                    _animator.SetTrigger("writhe");
                    _isFlipped = false;
                }
            }
        }
        // A trick counts when the angle crosses 90 degrees between frames. Going from 30–90 to
        // above 90 reports trick 1, and going from 90–110 to below 90 reports trick 0.
        if ((_currentAngle < 90f && _currentAngle > 30f) && _hips.transform.localEulerAngles.z > 90f)
        {
            GameManager.instance.AddTrick(1);
            _audioSource.PlayOneShot(_clips[2]);
        }
        else
        {
            if ((_currentAngle > 90f && _currentAngle < 110f) && _hips.transform.localEulerAngles.z < 90f)
            {
                GameManager.instance.AddTrick(0);
                _audioSource.PlayOneShot(_clips[2]);
            }
        }
        // Must run last, so the next frame's checks compare against this frame's angle.
        _currentAngle = _hips.transform.localEulerAngles.z;
    }

    public void PlayLandingSound()
    {
        _audioSource.PlayOneShot(_clips[1]);
    }

    IEnumerator WaitForLanding()
    {
        // Raises the pin weight and lowers the mapping weight by 3 per second, so going from 0 to
        // 1 takes about a third of a second. Death during the blend ends it.
        while (_puppetMaster.pinWeight < 1)
        {
            if (_isDead)
            {
                yield break;
            }
            _puppetMaster.mappingWeight -= Time.deltaTime * 3;
            _puppetMaster.pinWeight += Time.deltaTime * 3;
            yield return null;
        }
        if (!_isDead)
        {
            _puppetMaster.mappingWeight = 0;
            // If no ground is within 1 unit along the hips' right axis and the place has a spawn
            // point, the player slides at most 0.3 units toward it over 0.3 seconds. For example,
            // x = 4.5 with the spawn at 5 moves to 4.8.
            if (!Physics.Raycast(_hips.transform.position, _hips.transform.right, 1, _whatIsGround) && _jumpPlaces.Find(_currentJumpPlace + "/SpawnPoint") != null)
            {
                transform.DOMoveX(transform.position.x + Mathf.Clamp(_jumpPlaces.Find(_currentJumpPlace + "/SpawnPoint").transform.position.x - transform.position.x, -0.3f, 0.3f), 0.3f, false);
            }
        }
        else
        {
            _puppetMaster.mappingWeight = 1;
            _puppetMaster.pinWeight = 0;
        }
    }

    public void ClearPointsSprites()
    {
        for (int a = 0; a < _pointsSprite.Length; a++)
        {
            _pointsSprite[a].color = new Color(_pointsSprite[a].color.r, _pointsSprite[a].color.g, _pointsSprite[a].color.b, 0);
        }
    }

    public void PlayHitSound(bool isFall = false)
    {
        // A hit sound is skipped while any sound plays. A fall uses clip 7, and other hits pick
        // clip 3 to 6.
        if (!_audioSource.isPlaying)
        {
            _audioSource.PlayOneShot(_clips[isFall ? 7 : Random.Range(3, 7)]);
        }
    }

    public void Death()
    {
        GameManager.instance.ClearTricksList();
        gameObject.SetActive(false);
        _pointsSprite[0].transform.parent.gameObject.SetActive(true);
        _puppetMaster.gameObject.SetActive(false);
        _puppetMaster.mode = PuppetMaster.Mode.Disabled;
        _puppetMaster.state = PuppetMaster.State.Alive;
        // Rewinds one place per step back to the spawn point's place. Each step re-arms the
        // current place's zone and layer 11, and disarms the next place with layer 9 and a
        // DeathCollider tag, unless that place is tagged LevelEnd. A place without JumpForce also
        // takes back the stored coins. For example, with the current place at 5 and the spawn
        // point under "3", two steps run.
        if (_currentSpawnPoint.parent.name != _currentJumpPlace.ToString())
        {
            int a = _currentJumpPlace;
            for (int i = 0; i < a - int.Parse(_currentSpawnPoint.parent.name); i++)
            {
                _jumpPlaces.Find(_currentJumpPlace + "/Zone").GetComponent<ParticleSystem>().Play();
                _jumpPlaces.Find(_currentJumpPlace + "/Landing").gameObject.layer = 11;
                _jumpPlaces.Find((_currentJumpPlace + 1) + "/Zone").GetComponent<ParticleSystem>().Stop();
                _jumpPlaces.Find((_currentJumpPlace + 1) + "/Landing").gameObject.layer = 9;
                if (_jumpPlaces.Find((_currentJumpPlace + 1) + "/Landing").gameObject.tag != "LevelEnd")
                {
                    _jumpPlaces.Find((_currentJumpPlace + 1) + "/Landing").gameObject.tag = "DeathCollider";
                }
                if (_jumpPlaces.Find(_currentJumpPlace + "/JumpForce") == null)
                {
                    GameManager.instance.ReduceCoints(_earnedCoinsStock);
                }
                _currentJumpPlace--;
            }
        }
        transform.parent.eulerAngles = new Vector3(0, 90, 0);
        transform.eulerAngles = new Vector3(0, 90, 0);
        // Respawn keeps the current z and takes x and y from the spawn point. The camera's second
        // argument is parsed from the name of the CameraPos's first child.
        transform.position = new Vector3(_currentSpawnPoint.position.x, _currentSpawnPoint.position.y, transform.position.z);
        _cameraController.MoveCamera(_jumpPlaces.Find(_currentSpawnPoint.parent.name + "/CameraPos"), float.Parse(_jumpPlaces.Find(_currentSpawnPoint.parent.name + "/CameraPos").GetChild(0).name));
        _puppetMaster.mode = PuppetMaster.Mode.Active;
        _rigidbody.isKinematic = false;
        _isDead = false;
        _isFlying = false;
        _isFlipped = false;
        // Restores the standing pose fully pinned to the animation, the reverse of the throw
        // settings.
        _puppetMaster.mappingWeight = 0;
        _puppetMaster.pinWeight = 1;
        _hips.maxAngularVelocity = _torqueForce;
        _animator.SetTrigger("reset");
        gameObject.SetActive(true);
        _puppetMaster.gameObject.SetActive(true);
        GameManager.instance.StopRecord();
    }

    public void SetParentToNull()
    {
        transform.parent.parent = null;
    }

    void OnCollisionEnter(Collision collision)
    {
        // Layer 11 marks the next place's landing collider, which Landing sets up.
        if (collision.collider.gameObject.layer == 11)
        {
            Landing(collision.collider);
        }
    }

    /// <summary>
    /// Advances to the next place, sets its collider to layer 9 so it does not trigger again, and
    /// parents the character's grandparent to that collider so the player rides the platform.
    /// </summary>
    public void Landing(Collider collider)
    {
        _currentJumpPlace++;
        collider.gameObject.layer = 9;
        transform.parent.parent = collider.transform;
        if (_currentJumpPlace > 0)
        {
            _jumpPlaces.Find(_currentJumpPlace + "/Zone").GetComponent<ParticleSystem>().Stop();
        }
        // A place with a SpawnPoint becomes the respawn target, and its zone effect is destroyed
        // after 2 seconds.
        if (_jumpPlaces.Find(_currentJumpPlace + "/SpawnPoint") != null)
        {
            _isOnSpawningPoint = true;
            if (_currentJumpPlace > 0)
            {
                Destroy(_jumpPlaces.Find(_currentJumpPlace + "/Zone").gameObject, 2);
            }
            _currentSpawnPoint = _jumpPlaces.Find(_currentJumpPlace + "/SpawnPoint");
        }
        else
        {
            _isOnSpawningPoint = false;
        }
        // If a following place exists, its zone effect starts and its Landing becomes layer 11. It
        // is also tagged Finish unless it is tagged LevelEnd.
        if (_jumpPlaces.Find((_currentJumpPlace + 1).ToString()) != null)
        {
            _jumpPlaces.Find((_currentJumpPlace + 1) + "/Zone").GetComponent<ParticleSystem>().Play();
            _jumpPlaces.Find((_currentJumpPlace + 1) + "/Landing").gameObject.layer = 11;
            if (_jumpPlaces.Find((_currentJumpPlace + 1) + "/Landing").gameObject.tag != "LevelEnd")
            {
                _jumpPlaces.Find((_currentJumpPlace + 1) + "/Landing").gameObject.tag = "Finish";
            }
        }
        // Reaching a LevelEnd place turns on root motion, plays the run animation unless it has a
        // Stop child, and completes the level.
        if (_jumpPlaces.Find(_currentJumpPlace + "/LevelEnd") != null)
        {
            if (_jumpPlaces.Find(_currentJumpPlace + "/LevelEnd/Stop") == null)
            {
                _animator.SetTrigger("run");
            }
            _animator.applyRootMotion = true;
            GameManager.instance.CompleteLevel();
        }
        _cameraController.MoveCamera(_jumpPlaces.Find(_currentJumpPlace + "/CameraPos"), float.Parse(_jumpPlaces.Find(_currentJumpPlace + "/CameraPos").GetChild(0).name));
        GameManager.instance.StopRecord();
        _isFlipped = false;
    }
}
