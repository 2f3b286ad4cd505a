using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.SceneManagement;
using EasyMobile;

/// <summary>
/// Drives the main menu scene. Many steps find objects by fixed hierarchy paths or names, so
/// renaming an object in the scene breaks the matching lookup.
/// </summary>
public class MenuManager : MonoBehaviour {
    /// <summary>
    /// These are static, so the values outlive scene loads while this component is rebuilt in each
    /// scene.
    /// </summary>
    private static float _bgMusicVolume = 0.5f;     // Сохранение музыки и звуков между сценами
    private static float _soundsVolume = 1f;
    private int _languageID;        // ID языка, 0 - английский, 1 - русский
    private Transform _canvasTransform;     // Родительский объект всех элементов
    private GameObject _raycastBlocker;     // Пустая картинка, блокирующая любые клики в меню
    private Vector3 _inputPosition;         // Позиция нажати мыши на экран
    private AudioSource _audioSource;       // Аудиомикшер обычных звуков
    private AudioSource _bgMusic;           // Аудиомикшер фоновой музыки    
    private AudioSource[] _allSounds;       // Массив всех звуков (кроме музыки)
    public AudioClip[] _clips;              // Массив аудио клипов:
                                            // 0 - обычная кнопка
                                            // 1 - открытие меню
                                            // 2 - переход к карте
                                            // 3 - нельзя
    [Header("Levels Settings")]         // Настройка карты уровней
    public GameObject _levelButtonPrefab;   // Префаб кнопки выбора уровня 
    public GameObject _pagePoint;           // Префаб кнопки выбора страницы с уровнями (элемент RadioGroup)
    public GameObject[] _themesPrefabs;     // Массив префабов тем уровней
    public AudioClip[] _themeClips;         // Массив аудиоклипов тем уровней
    public string[] _themeNamesArray;       // Массив имен тем
    public int[] _levelsCount;              // Массив количеств уровней в каждой теме
    public int[] _starsRequired;            // Массив количеств звезд, необходимых для отрытия каждой темы
    public int[] _coinsRequired;            // Массив количеств монет, необходимых для медленного отрытия каждой темы
    public int[] _levelsUnderDevelop;       // Массив количеств уровней, устанавливающихся дополнением
    private int _currentThemeID;        // ID текущей выбранной темы
    private int _currentLevelsPage;     // ID текущей страницы с уровнями


    // Загрузка настроек, и начало создания уровней
    void Start() {
        // Инициализация EasyMobile
        if (!RuntimeManager.IsInitialized())
            RuntimeManager.Init();

        _canvasTransform = GameObject.Find("Canvas").transform;                                     // Получение основного объекта интерфейса
        _audioSource = GetComponent<AudioSource>();                                                 // Получение звукового микшера
        _raycastBlocker = _canvasTransform.Find("RaycastBlocker").gameObject;                       // Получение объекта пустой картинки, блокирующей любые клики в меню
        _bgMusic = GameObject.Find("MusicBG").GetComponent<AudioSource>();                          // Получение аудио микшера фоновой музыки
        _allSounds = FindObjectsOfType<AudioSource>();                                              // Получение массива аудиомиксеров всех звуков (кроме музыки)
        SetSavedSettings();                                                                         // Установка настроек настроек, сохраненных с прошлого запуска
        LoadLocalizedText();                                                                        // Загрузка языка
        RemoveLoadBG();                                                                             // Закрытие LoadBG
        // This must stay ahead of SetTheme, which reads the star total back from this label with
        // int.Parse.
        UpdateResourcesValues();                                                                    // Обновление количества монет и звезд        
        // PlayerPrefs returns 0 for a missing key, so a first run opens the first theme.
        SetTheme(PlayerPrefs.GetInt("ThemeID"));                                                    // Установка сохраненной темы уровней
        UpdateThemesArrows();                                                                       // Обновление отображения стрелочек выбора темы уровней
        GenerateLevels(0);                                                                          // Генерация уровней с первой страницы
        // This runs after SetSavedSettings, so on a first run the counter goes from 5 to 4. The
        // rating prompt appears on the fifth menu start and then every fifth start after that.
        PlayerPrefs.SetInt("CountToRequest", PlayerPrefs.GetInt("CountToRequest") - 1);
        if (!StoreReview.IsRatingRequestDisabled() && PlayerPrefs.GetInt("CountToRequest") <= 0) {
            RatingDialogContent content = new RatingDialogContent(LocalizationManager.instance.GetLocalizedValue("rateTitle") + "$PRODUCT_NAME",
                                                                  LocalizationManager.instance.GetLocalizedValue("rateMessage") + "$PRODUCT_NAME?",
                                                                  LocalizationManager.instance.GetLocalizedValue("lowRate"),
                                                                  LocalizationManager.instance.GetLocalizedValue("highRate"),
                                                                  LocalizationManager.instance.GetLocalizedValue("postpone"),
                                                                  LocalizationManager.instance.GetLocalizedValue("refuse"),
                                                                  LocalizationManager.instance.GetLocalizedValue("rate"),
                                                                  LocalizationManager.instance.GetLocalizedValue("cancel"),
                                                                  LocalizationManager.instance.GetLocalizedValue("feedback"));
            StoreReview.RequestRating(content);
            // This resets the countdown only when the prompt was actually shown. Otherwise the
            // counter keeps going below zero.
            PlayerPrefs.SetInt("CountToRequest", 5);
        }
    }

    // Установка видимости и доступности кнопок выбора тем
    void UpdateThemesArrows() {
        // The left arrow shows only when a lower theme index exists. The right arrow shows only
        // when a higher one exists in _themeNamesArray.
        if (_currentThemeID > 0)
            _canvasTransform.Find("ChangeEnvironment_Left").gameObject.SetActive(true);
        else
            _canvasTransform.Find("ChangeEnvironment_Left").gameObject.SetActive(false);

        if (_currentThemeID < _themeNamesArray.Length - 1)
            _canvasTransform.Find("ChangeEnvironment_Right").gameObject.SetActive(true);
        else
            _canvasTransform.Find("ChangeEnvironment_Right").gameObject.SetActive(false);
    }

    // Установка настроек настроек, сохраненных с прошлого запуска
    void SetSavedSettings() {
        // Установка первоначальных настроек при первом запуске
        if (PlayerPrefs.GetInt("IsFirstTime") == 0) {
            PlayerPrefs.SetFloat("Sound Volume", 0.8f);
            PlayerPrefs.SetFloat("Music Volume", 0.8f);
            PlayerPrefs.SetInt("QualityID", 1);

            // Marks the first character and the first trick as owned on a new install. The keys
            // are shared with the shop scenes.
            PlayerPrefs.SetInt("Character 0", 1);
            PlayerPrefs.SetInt("Trick 0", 1);
            PlayerPrefs.SetInt("CountToRequest", 5);

            PlayerPrefs.SetInt("IsFirstTime", 1);
        }

        // Загрузка звукового слайдера
        _canvasTransform.Find("Settings/Settings Container/Sound Slider/Slider").GetComponent<Slider>().value = PlayerPrefs.GetFloat("Sound Volume");
        _canvasTransform.Find("Settings/Settings Container/Music Slider/Slider").GetComponent<Slider>().value = PlayerPrefs.GetFloat("Music Volume");
        // Exactly one quality toggle is switched on to match the stored ID. An ID outside 0..2
        // leaves the toggles untouched but is still passed to QualitySettings.
        switch (PlayerPrefs.GetInt("QualityID")) {
            case 0:
                _canvasTransform.Find("Settings/Settings Container/Quality Toggles/Quality/Low").GetComponent<Toggle>().isOn = true;
                _canvasTransform.Find("Settings/Settings Container/Quality Toggles/Quality/Medium").GetComponent<Toggle>().isOn = false;
                _canvasTransform.Find("Settings/Settings Container/Quality Toggles/Quality/Max").GetComponent<Toggle>().isOn = false;
                break;
            case 1:
                _canvasTransform.Find("Settings/Settings Container/Quality Toggles/Quality/Low").GetComponent<Toggle>().isOn = false;
                _canvasTransform.Find("Settings/Settings Container/Quality Toggles/Quality/Medium").GetComponent<Toggle>().isOn = true;
                _canvasTransform.Find("Settings/Settings Container/Quality Toggles/Quality/Max").GetComponent<Toggle>().isOn = false;
                break;
            case 2:
                _canvasTransform.Find("Settings/Settings Container/Quality Toggles/Quality/Low").GetComponent<Toggle>().isOn = false;
                _canvasTransform.Find("Settings/Settings Container/Quality Toggles/Quality/Medium").GetComponent<Toggle>().isOn = false;
                _canvasTransform.Find("Settings/Settings Container/Quality Toggles/Quality/Max").GetComponent<Toggle>().isOn = true;
                break;
        }
        QualitySettings.SetQualityLevel(PlayerPrefs.GetInt("QualityID"));
        _canvasTransform.Find("Settings/Settings Container/JumpHelper/checkbox").GetComponent<Toggle>().isOn = PlayerPrefs.GetInt("JumpHelper") == 1 ? true : false;

        // Загрузка языка
        if (Application.systemLanguage == SystemLanguage.Russian)      // Установка русского языка, если на устройстве установлен русский
            _languageID = 1;
        else                                                    // В остальных языках сделан английский
            _languageID = 0;     
        switch (_languageID) {
            case 0: LocalizationManager.instance.fileName = "EN_LocalizationFile.json"; break;
            case 1: LocalizationManager.instance.fileName = "RU_LocalizationFile.json"; break;
        }
        LoadLocalizedText();
    }

    // Загрузка названий текстовых элементов на нужно выбранном языке
    private void LoadLocalizedText() {
        LocalizationManager.instance.LoadLocalizedText();

        // Загрузка главного меню
        _canvasTransform.transform.Find("Play Button/Text").GetComponent<Text>().text = LocalizationManager.instance.GetLocalizedValue("play");
        _canvasTransform.transform.Find("Options Button/Text").GetComponent<Text>().text = LocalizationManager.instance.GetLocalizedValue("settings");
        _canvasTransform.transform.Find("Shop Button/Text").GetComponent<Text>().text = LocalizationManager.instance.GetLocalizedValue("shop");

        // Загрузка менюшки уровней
        _canvasTransform.transform.Find("Level Select/Header/Text").GetComponent<Text>().text = LocalizationManager.instance.GetLocalizedValue("selectLevel");

        // Загрузка менюшки настроек
        _canvasTransform.transform.Find("Settings/Header/Text").GetComponent<Text>().text = LocalizationManager.instance.GetLocalizedValue("settings");
        _canvasTransform.Find("Settings/Settings Container/Sound Slider/Title").GetComponent<Text>().text = LocalizationManager.instance.GetLocalizedValue("sound");
        _canvasTransform.Find("Settings/Settings Container/Music Slider/Title").GetComponent<Text>().text = LocalizationManager.instance.GetLocalizedValue("music");
        _canvasTransform.Find("Settings/Settings Container/Quality Toggles/Title").GetComponent<Text>().text = LocalizationManager.instance.GetLocalizedValue("quality");        
        _canvasTransform.Find("Settings/Settings Container/JumpHelper/Title").GetComponent<Text>().text = LocalizationManager.instance.GetLocalizedValue("jumpHelper");

        // Загрузка всплывающего окна об ограничении открытия темы
        _canvasTransform.Find("ThemeRestriction/Title").GetComponent<Text>().text = LocalizationManager.instance.GetLocalizedValue("themeRestriction");
        _canvasTransform.Find("ThemeRestriction/OrText").GetComponent<Text>().text = LocalizationManager.instance.GetLocalizedValue("or");
    }
    
    // Генерация плиток уровней и сохраннение звезд
    private void GenerateLevels(int levelsPage) {
        _currentLevelsPage = levelsPage;        // Запоминание отображаемой страницы
        Transform levelSelect = _canvasTransform.Find("Level Select");

        // Очищение предыдущих объектов страниц 
        for (int i = 0; i < levelSelect.Find("RadioGroup").childCount; i++)
            Destroy(levelSelect.Find("RadioGroup").GetChild(i).gameObject);

        // Создание страниц
        for (int i = 0; i < Mathf.CeilToInt(_levelsCount[_currentThemeID] / (float)8); i++) {
            GameObject pageBut = Instantiate(_pagePoint, levelSelect.Find("RadioGroup"));
            if (levelsPage == i)
                pageBut.transform.Find("Checkmark").gameObject.SetActive(true);
            else
                pageBut.transform.Find("Checkmark").gameObject.SetActive(false);
        }

        // Очищение предыдущих кнопок уровней 
        for (int i = 0; i < levelSelect.Find("Grid").childCount; i++)
            Destroy(levelSelect.Find("Grid").GetChild(i).gameObject);

        // Создание кнопок уровней: 8 обычных и заполнение последних кнопок замочками
        for (int i = (8 * levelsPage); i < (_levelsCount[_currentThemeID] > (8 * (levelsPage + 1)) ? (8 * (levelsPage + 1)) : _levelsCount[_currentThemeID]); i++) {
            // A local copy is used so each listener captures its own index instead of the shared
            // loop variable.
            int levelNum = i;       // Для передачи в функцию                               
            GameObject levelButton = Instantiate(_levelButtonPrefab, levelSelect.Find("Grid"));     // Создание кнопки уровня
            levelButton.transform.Find("LevelNum").GetComponent<Text>().text = (levelNum + 1).ToString();   // Установка названия кнопки уровня

            // Установка доступности кнопки
            if (levelNum == 0 || PlayerPrefs.GetInt(_themeNamesArray[_currentThemeID] + "_Level_" + (levelNum - 1).ToString() + "_Stars") != 0) {  // Доступна
                // The last _levelsUnderDevelop levels of a theme show the "Work" badge and only
                // play the denied sound. For example, 20 levels with 4 in development mark indices
                // 16 through 19.
                if (_levelsCount[_currentThemeID] - _levelsUnderDevelop[_currentThemeID] <= i) {    // Уровни выполняются
                    levelButton.transform.Find("Lock").gameObject.SetActive(false);
                    levelButton.transform.Find("Work").gameObject.SetActive(true);

                    // Добавление действия к кнопке
                    levelButton.GetComponent<Button>().onClick.AddListener(delegate { _audioSource.PlayOneShot(_clips[3]); });
                }
                else {  // Настоящие уровни
                    levelButton.transform.Find("Lock").gameObject.SetActive(false);
                    for (int k = 0; k < 3; k++)     // Добавление кол-ва серых звезд
                        levelButton.transform.Find("star " + (k + 1).ToString()).gameObject.SetActive(true);
                    // Saved stars are expected in the range 0..3, one gold star for each earned
                    // point. The key form is "<theme>_Level_<index>_Stars".
                    for (int k = 0; k < PlayerPrefs.GetInt(_themeNamesArray[_currentThemeID] + "_Level_" + levelNum + "_Stars"); k++)  // Добавление количествазолотых звезд
                        levelButton.transform.Find("star " + (k + 1).ToString() + "/StarFilled").gameObject.SetActive(true);

                    // Добавление действия к кнопке
                    levelButton.GetComponent<Button>().onClick.AddListener(delegate { PrepareLoadLevel(_themeNamesArray[_currentThemeID] + "_" + levelNum); });
                }
            }
            else {      // Недоступна
                // Добавление действия к кнопке
                levelButton.GetComponent<Button>().onClick.AddListener(delegate { _audioSource.PlayOneShot(_clips[3]); });

                // Locked levels keep the lock icon unless they fall in the development range,
                // where the work badge replaces it.
                if (_levelsCount[_currentThemeID] - _levelsUnderDevelop[_currentThemeID] <= i) {      // Уровни выполняются
                    levelButton.transform.Find("Lock").gameObject.SetActive(false);
                    levelButton.transform.Find("Work").gameObject.SetActive(true);
                }
            }
        }

        _canvasTransform.Find("Level Select/ArrowLeft").gameObject.SetActive(_currentLevelsPage == 0 ? false : true);
        // The right arrow hides on the last page. With 3 pages it is hidden on page 2.
        _canvasTransform.Find("Level Select/ArrowRight").gameObject.SetActive(_currentLevelsPage >= Mathf.CeilToInt(_levelsCount[_currentThemeID] / (float)8) - 1 ? false : true);
    }

    // Скрытие картинки загрузки
    void RemoveLoadBG() {
        // Everything starts after a 0.5 s delay and runs for 0.7 s. The panel is switched off only
        // when the rotation finishes, so it blocks input for about 1.2 s.
        _canvasTransform.Find("LoadBG").GetComponent<Image>().DOFade(0, 0.7f).SetDelay(0.5f);
        // Scale is reset first so the shrink always starts from full size.
        _canvasTransform.Find("LoadBG/GameLogo").localScale = new Vector3(1, 1, 1);
        _canvasTransform.Find("LoadBG/GameLogo").GetComponent<Image>().DOFade(0, 0.7f).SetDelay(0.5f);
        _canvasTransform.Find("LoadBG/GameLogo").DOScale(new Vector3(0, 0, 0), .7f).SetEase(Ease.InElastic, 1.5f, 0.4f).SetDelay(0.5f);       // Сжатие объекта с эффектом отскока
        _canvasTransform.Find("LoadBG/GameLogo").DORotate(new Vector3(0, 0, -360f), .7f, RotateMode.LocalAxisAdd).OnComplete(DeactivateLoadBG).SetDelay(0.5f); // Поворот объекта         
    }    

    // Деактивация картинки загрузки
    void DeactivateLoadBG() {
        _canvasTransform.Find("LoadBG").gameObject.SetActive(false);
    }

    // Обновление количества монет и звезд 
    public void UpdateResourcesValues() {
        // The total is summed again from every theme and level on each call and then written to
        // "StarsCount". Unlock checks read it back from the label text rather than from
        // PlayerPrefs.
        int starsCount = 0;
        for (int i = 0; i < _themeNamesArray.Length; i++)
            for (int j = 0; j < _levelsCount[i]; j++)
                starsCount += PlayerPrefs.GetInt(_themeNamesArray[i] + "_Level_" + j.ToString() + "_Stars");
        PlayerPrefs.SetInt("StarsCount", starsCount);
        _canvasTransform.Find("Stars/Insert/amount").GetComponent<Text>().text = PlayerPrefs.GetInt("StarsCount").ToString();
        _canvasTransform.Find("Coins/Insert/amount").GetComponent<Text>().text = PlayerPrefs.GetInt("CoinsCount").ToString();
    }

    // Установка громкости всех звуков
    void SetVolumeSettings() {
        _bgMusic.volume = _bgMusicVolume;
        for (int i = 0; i < _allSounds.Length; i++)
            if (_allSounds[i].gameObject.name != "MusicBG")
                _allSounds[i].volume = _soundsVolume;
    }




    //              КНОПКИ МЕНЮ


    // Действия кнопок переключения страниц выбора уровня        
    public void ChangeLevelSelectorPage(bool isRightButton) {
        _audioSource.PlayOneShot(_clips[0]);

        // There is no clamping here. The arrows are hidden at the ends, and that visibility is the
        // only thing that keeps the page in range.
        _currentLevelsPage += (isRightButton) ? 1 : -1;
        GenerateLevels(_currentLevelsPage);
    }

    // Действия кнопки изменения громкости звуков
    public void ChangeSoundVolume(Slider sliderObject) {
        // The static field is updated as well as PlayerPrefs so the value carries into later
        // scenes.
        _soundsVolume = sliderObject.value;
        PlayerPrefs.SetFloat("Sound Volume", _soundsVolume);
        for (int i = 0; i < _allSounds.Length; i++)
            if (_allSounds[i].gameObject.name != "MusicBG")
                _allSounds[i].volume = sliderObject.value;
    }

    // Действия кнопки изменения громкости фоновой музыки
    public void ChangeMusicBGVolume(Slider sliderObject) {
        _bgMusicVolume = sliderObject.value;
        _bgMusic.volume = sliderObject.value;
        PlayerPrefs.SetFloat("Music Volume", _bgMusicVolume);
    }

    // Действия кнопки изменения качества графики
    public void ChangeQualityLevel(int qualityID) {
        _audioSource.PlayOneShot(_clips[0]);

        QualitySettings.SetQualityLevel(qualityID);
        PlayerPrefs.SetInt("QualityID", qualityID);
    }

    // Действия кнопки изменения языка
    public void ChangeLanguage(int ID) {
        _audioSource.PlayOneShot(_clips[0]);

        // This re-runs the full settings load, which picks the language from the device and
        // reloads all text.
        SetSavedSettings();
    }

    // Действия кнопки включения или выключения подсказки перед прыжком
    public void SetJumpHelper(bool isCheck) {
        _audioSource.PlayOneShot(_clips[0]);

        PlayerPrefs.SetInt("JumpHelper", isCheck ? 1 : 0);
    }

    // Действия кнопки открытия menuName меню
    public void OpenMenu(string menuName) {                          
        _audioSource.PlayOneShot(_clips[0]);
        _audioSource.PlayOneShot(_clips[1]);

        Transform menu = _canvasTransform.Find(menuName);

        
        // The blocker is a full-screen image that stops clicks reaching the menu behind the popup.
        // It fades in to 50% black.
        _raycastBlocker.SetActive(true);                                // Активация блокировщика кликов
        _raycastBlocker.GetComponent<Image>().color = new Color(0, 0, 0, 0);    // Установка невидимости картинке блокировщика
        _raycastBlocker.GetComponent<Image>().DOFade(0.5f, 0.4f);       // Появление блокировщика кликов
        menu.gameObject.SetActive(true);                            // Активация меню
        menu.localScale = new Vector3(0.1f, 0.1f, 0.1f);            // Установка начального размера
        // The click point is stored so CloseMenu can shrink the popup back to the same spot.
        _inputPosition = Input.mousePosition;                       // Запоминание позиции клика
        menu.position = _inputPosition;                             // Установка позиции меню в позицию клика
        // The popup grows from 0.1 scale at the click point while sliding to anchor (0,0), so it
        // appears to fly out of the button.
        menu.DOScale(new Vector3(1, 1, 1), 0.4f).SetEase(Ease.OutElastic, 1.5f, 0.4f);     // Возвращение общего размера объекта
        menu.GetComponent<RectTransform>().DOAnchorPos(new Vector2(0, 0), 0.4f);     // Перемещение объекта в начальную позицию

        // Установка полной прозрачности и возвращение на место всем картинкам
        foreach (Image i in menu.GetComponentsInChildren<Image>())
            i.color = new Color(i.color.r, i.color.g, i.color.b, 0);
        foreach (Image i in menu.GetComponentsInChildren<Image>())
            i.DOFade(1, 0.4f);

        // Установка полной прозрачности и возвращение на место всем надписям
        foreach (Text t in menu.GetComponentsInChildren<Text>())
            t.color = new Color(t.color.r, t.color.g, t.color.b, 0);
        foreach (Text t in menu.GetComponentsInChildren<Text>())
            t.DOFade(1, 0.4f);
    }

    // Действия кнопки закрытия menuName меню
    public void CloseMenu(string menuName) {                          
        _audioSource.PlayOneShot(_clips[0]);
        _audioSource.PlayOneShot(_clips[1]);

        Transform menu = _canvasTransform.transform.Find(menuName);
        _raycastBlocker.GetComponent<Image>().color = new Color(0, 0, 0, 0.5f);     // Установка полупрозрачности картинке блокировщика
        // The menu and the blocker are deactivated only after the 0.4 s fade, so the close
        // animation stays visible and clicks stay blocked until it ends.
        _raycastBlocker.GetComponent<Image>().DOFade(0f, 0.4f).OnComplete(delegate { DeactivateLevelSelectObjects(menuName); });       // Исчезновение блокировщика кликов и деактивация прочих объектов

        // Установка полной непрозрачности и уменьшения на всем картинкам
        foreach (Image i in menu.GetComponentsInChildren<Image>())
            i.color = new Color(i.color.r, i.color.g, i.color.b, 1f);
        foreach (Image i in menu.GetComponentsInChildren<Image>())
            i.DOFade(0, 0.4f);

        // Установка полной непрозрачности и уменьшения на всем надписям
        foreach (Text t in menu.GetComponentsInChildren<Text>())
            t.color = new Color(t.color.r, t.color.g, t.color.b, 1f);
        foreach (Text t in menu.GetComponentsInChildren<Text>())
            t.DOFade(0, 0.4f);

        // Уменьшение и перемещение объекта в предыдущую позицию
        menu.localScale = new Vector3(1, 1, 1);
        menu.DOScale(new Vector3(.1f, .1f, .1f), 0.2f).SetEase(Ease.InElastic, 1.5f, 0.3f);     // Сжатие объекта
        menu.DOMove(_inputPosition, 0.4f);   // Перемещение объекта в позицию начала открытия
    }

    // Действия перед переходом к магазину
    public void PrepareToShop() {
        // The scene loads from OnComplete, so the 1 s slide and the music fade finish before the
        // switch.
        GameObject.Find("LoadToShop").GetComponent<RectTransform>().DOLocalMoveX(0, 1f).SetEase(Ease.OutCubic).OnComplete(ToShop);     // Сдвиг белой картинки перехода к магазину
        GameObject.Find("MusicBG").GetComponent<AudioSource>().DOFade(0, 1);       // Затухание фоновой музыки
    }

    // Переход к сцене магазина
    public void ToShop() {
        // This flag tells the shop scene it was opened from the menu and not on the way into a
        // level.
        ShopManager._isToGame = false;
        SceneManager.LoadScene("ShopMenu");
    }

    // Действия перед переходом к магазину
    public void PrepareToStore() {
        GameObject.Find("LoadToStore").GetComponent<RectTransform>().DOLocalMoveX(0, 1f).SetEase(Ease.OutCubic).OnComplete(ToStore);     // Сдвиг белой картинки перехода к магазину
        GameObject.Find("MusicBG").GetComponent<AudioSource>().DOFade(0, 1);       // Затухание фоновой музыки
    }

    // Переход к сцене магазина
    public void ToStore() {
        // This flag tells the store scene it was not opened from the shop.
        StoreManager._isToShop = false;
        SceneManager.LoadScene("StoreMenu");
    }

    // Действия кнопки изменения темы уровней. Если isRightButton == true, то кнопка стрелки вправо, иначе - влево
    public void ChangeTheme(bool isRightButtonPressed) {
        _audioSource.PlayOneShot(_clips[0]);
        
        _bgMusic.DOFade(0f, 1f);        // Исчезновение фоновой музыки
        // The old index is captured because _currentThemeID changes below, before the move-out
        // callback runs.
        int curNum = _currentThemeID;       // Запоминание номера темы перед сменой

        // Деактивация обоих кнопочек перехода к другой темее и запрет клика по кнопке открытия любого меню        
        _canvasTransform.Find("ChangeEnvironment_Left").gameObject.SetActive(false);
        _canvasTransform.Find("ChangeEnvironment_Right").gameObject.SetActive(false);
        _canvasTransform.transform.Find("Play Button").GetComponent<Button>().interactable = false;
        _canvasTransform.transform.Find("Options Button").GetComponent<Button>().interactable = false;
        _canvasTransform.transform.Find("Shop Button").GetComponent<Button>().interactable = false;

        // В зависимости от кнопки, изменение ID темы. ID использоватся при создании новой темы в массиве
        if (isRightButtonPressed) {
            // The old theme slides to Z=130 while the new one comes in from Z=-130, and the left
            // arrow mirrors this. Both are found by the name "<theme>Level", so only one instance
            // per theme may exist.
            GameObject.Find(_themeNamesArray[_currentThemeID] + "Level").transform.DOMoveZ(130, 1f).SetEase(Ease.InOutCubic).OnComplete(delegate { DestroyAndUpdateLastTheme(curNum); });   // Уход в сторону текущей темы уровней
            // There is no bounds check here. Only the arrow visibility keeps the index inside the
            // prefab and name arrays.
            _currentThemeID++;
            GameObject newTheme = Instantiate(_themesPrefabs[_currentThemeID], new Vector3(0, 0, -130), Quaternion.identity);     // Создание новой темы уровней
            newTheme.name = _themeNamesArray[_currentThemeID] + "Level";     // Установка имени новой темы
            newTheme.transform.DOMoveZ(0, 1f).SetEase(Ease.InOutCubic);   // Перемещение новой темы в центр
        }
        else {
            GameObject.Find(_themeNamesArray[_currentThemeID] + "Level").transform.DOMoveZ(-130, 1f).SetEase(Ease.InOutCubic).OnComplete(delegate { DestroyAndUpdateLastTheme(curNum); });  // Уход в сторону текущей темы уровней
            _currentThemeID--;
            GameObject newTheme = Instantiate(_themesPrefabs[_currentThemeID], new Vector3(0, 0, 130), Quaternion.identity);      // Создание новой темы уровней
            newTheme.name = _themeNamesArray[_currentThemeID] + "Level";   // Установка имени новой темы
            newTheme.transform.DOMoveZ(0, 1f).SetEase(Ease.InOutCubic);      // Перемещение новой темы в центр
        }

        // Блокировщик клика на выбранной не открытой теме
        if (int.Parse(_canvasTransform.Find("Stars/Insert/amount").GetComponent<Text>().text) < _starsRequired[_currentThemeID] && PlayerPrefs.GetInt("Theme_" + _currentThemeID + "_Opened") == 0) {
            _canvasTransform.Find("RaycastBlockerTheme").gameObject.SetActive(true);    // Активация пустого блока на экран
            _canvasTransform.Find("RaycastBlockerTheme").GetComponent<Image>().DOFade(0.4f, 1f);

            _canvasTransform.Find("ThemeRestriction").gameObject.SetActive(true);   // Активация окна подтверждения покупки

            _canvasTransform.Find("ThemeRestriction/StarsRequired").GetComponent<Text>().text = _starsRequired[_currentThemeID].ToString();     // Установка нужного количества звезд
            _canvasTransform.Find("ThemeRestriction/BuyButton/btn/Text").GetComponent<Text>().text = _coinsRequired[_currentThemeID].ToString();                          // Установка нужного количества монет
            if (PlayerPrefs.GetInt("CoinsCount") < _coinsRequired[_currentThemeID]) {       // Установка красного цвета если недостаточно монет
                _canvasTransform.Find("ThemeRestriction/BuyButton/btn/Text").GetComponent<Text>().color = Color.red;
                _canvasTransform.Find("ThemeRestriction/BuyButton/btn").GetComponent<Button>().interactable = false;
            }
            else {      // Установка обычного цвета
                _canvasTransform.Find("ThemeRestriction/BuyButton/btn/Text").GetComponent<Text>().color = Color.white;
                _canvasTransform.Find("ThemeRestriction/BuyButton/btn").GetComponent<Button>().interactable = true;
            }

        }
        else if (_canvasTransform.Find("RaycastBlockerTheme").gameObject.activeInHierarchy) {     // Если тема уже открыта, то закрывает raycastBlocker
            _canvasTransform.Find("RaycastBlockerTheme").GetComponent<Image>().DOFade(0f, 0.4f);
            _canvasTransform.Find("ThemeRestriction").gameObject.SetActive(false);
        }

        // The new index is saved immediately, so the next start restores it even if the swap
        // animation never finishes.
        PlayerPrefs.SetInt("ThemeID", _currentThemeID);       // Сохранение текущей темы уровня 
    }    

    // Установка ранее выбранной темы уровней
    public void SetTheme(int themeID) {                 
        _currentThemeID = themeID;
        _bgMusic.clip = _themeClips[_currentThemeID];   // Установка фоновой музыки темы уровня       
        _bgMusic.Play();                                // Проигрывание фоновой музыки
        GameObject currentTheme = Instantiate(_themesPrefabs[themeID], new Vector3(0, 0, 0), Quaternion.identity);  // Создание темы уровня
        // The name must match "<theme>Level" because ChangeTheme and DestroyAndUpdateLastTheme
        // look the theme up by that name.
        currentTheme.name = _themeNamesArray[themeID] + "Level";       // Установка имени на тему для дальнейшего поиска

        // Блокировщик клика на выбранной не открытой теме
        if (int.Parse(_canvasTransform.Find("Stars/Insert/amount").GetComponent<Text>().text) < _starsRequired[_currentThemeID] && PlayerPrefs.GetInt("Theme_" + _currentThemeID + "_Opened") == 0) {
            _canvasTransform.Find("RaycastBlockerTheme").gameObject.SetActive(true);    // Активация пустого блока на экран
            _canvasTransform.Find("RaycastBlockerTheme").GetComponent<Image>().DOFade(0.4f, 1f);

            _canvasTransform.Find("ThemeRestriction").gameObject.SetActive(true);   // Активация окна подтверждения покупки

            _canvasTransform.Find("ThemeRestriction/StarsRequired").GetComponent<Text>().text = _starsRequired[_currentThemeID].ToString();     // Установка нужного количества звезд
            _canvasTransform.Find("ThemeRestriction/BuyButton/btn/Text").GetComponent<Text>().text = _coinsRequired[_currentThemeID].ToString();                          // Установка нужного количества монет
            if (PlayerPrefs.GetInt("CoinsCount") < _coinsRequired[_currentThemeID]) {       // Установка красного цвета если недостаточно монет
                _canvasTransform.Find("ThemeRestriction/BuyButton/btn/Text").GetComponent<Text>().color = Color.red;
                _canvasTransform.Find("ThemeRestriction/BuyButton/btn").GetComponent<Button>().interactable = false;
            }
            else {      // Установка обычного цвета
                _canvasTransform.Find("ThemeRestriction/BuyButton/btn/Text").GetComponent<Text>().color = Color.white;
                _canvasTransform.Find("ThemeRestriction/BuyButton/btn").GetComponent<Button>().interactable = true;
            }

        }
        else if (_canvasTransform.Find("RaycastBlockerTheme").gameObject.activeInHierarchy) {     // Если тема уже открыта, то закрывает raycastBlocker
            _canvasTransform.Find("RaycastBlockerTheme").GetComponent<Image>().DOFade(0f, 0.4f);
            _canvasTransform.Find("ThemeRestriction").gameObject.SetActive(false);
        }
    }

    // Действия кнопки покупки темы уровня
    public void BuyTheme() {
        _audioSource.PlayOneShot(_clips[4]);

        // The open flag is saved before coins are deducted. The price is subtracted from the
        // stored coin count.
        PlayerPrefs.SetInt("Theme_" + _currentThemeID + "_Opened", 1);      // Установка открытости темы
        PlayerPrefs.SetInt("CoinsCount", PlayerPrefs.GetInt("CoinsCount") - _coinsRequired[_currentThemeID]);  // Вычисление остатка монет
        _canvasTransform.Find("RaycastBlockerTheme").gameObject.SetActive(false);       // Деактивация блокировщика
        // A zero-length fade resets the blocker alpha, so the next lock fades in from transparent.
        _canvasTransform.Find("RaycastBlockerTheme").GetComponent<Image>().DOFade(0f, 0f);
        _canvasTransform.Find("ThemeRestriction").gameObject.SetActive(false);          //  Деактивация окна подтверждения покупки
        _canvasTransform.Find("Coins/Insert/amount").GetComponent<Text>().text = PlayerPrefs.GetInt("CoinsCount").ToString();      // Перезапись количества монет
        _canvasTransform.Find("Coins/Insert/amount").GetComponent<Text>().DOColor(Color.red, .3f).SetLoops(2, LoopType.Yoyo);      // Покраснение монет на экране
        _canvasTransform.Find("Coins/Insert/amount").DOScale(new Vector3(1.3f, 1.3f, 1.3f), 0.3f);                                          //   Увеличение монет

        // This restores the menu buttons that ChangeTheme disabled while the locked theme was
        // shown.
        _canvasTransform.transform.Find("Play Button").GetComponent<Button>().interactable = true;      // Подключение взаимодействия с меню
        _canvasTransform.transform.Find("Options Button").GetComponent<Button>().interactable = true;
        _canvasTransform.transform.Find("Shop Button").GetComponent<Button>().interactable = true;
    }

    // Уничтожение старого уровня темы и обновление выбранного
    public void DestroyAndUpdateLastTheme(int themeID) {
        // themeID is the index from before the swap, so this finds the outgoing theme and not the
        // new one.
        DestroyObject(GameObject.Find(_themeNamesArray[themeID] + "Level"));        // Уничтожение старого уровня темы

        UpdateThemesArrows();                       // Обновление отображения стрелочек выбора темы уровней
        GenerateLevels(0);                          // Обновление карты уровней текущей темы

        _bgMusic.clip = _themeClips[_currentThemeID];   // Установка фоновой музыки темы уровня
        _bgMusic.Play();                            // Запуск фоновой музыки темы цправнвя        
        _bgMusic.DOFade(PlayerPrefs.GetFloat("Music Volume"), 1f);      // Появление фоновой музыки

        _canvasTransform.transform.Find("Play Button").GetComponent<Button>().interactable = true;      // Подключение взаимодействия с меню
        _canvasTransform.transform.Find("Options Button").GetComponent<Button>().interactable = true;
        _canvasTransform.transform.Find("Shop Button").GetComponent<Button>().interactable = true;
        // This hides the lock blocker when the star total meets the requirement or the theme was
        // opened with coins.
        if (_starsRequired[_currentThemeID] <= int.Parse(_canvasTransform.Find("Stars/Insert/amount").GetComponent<Text>().text) || PlayerPrefs.GetInt("Theme_" + _currentThemeID + "_Opened") == 1)     // Деактивация блокировщика кликов, если достигнут количество звезд этой темы или тема открыта
            _canvasTransform.Find("RaycastBlockerTheme").gameObject.SetActive(false);
    }

    // Деактивация прочих объектов после исчезновения картинки затемнения
    private void DeactivateLevelSelectObjects(string menuName) {
        _raycastBlocker.SetActive(false);
        _canvasTransform.transform.Find(menuName).gameObject.SetActive(false);
    }

    // Действия перед загрузкой уровня
    private void PrepareLoadLevel(string levelName) {
        _audioSource.PlayOneShot(_clips[2]);

        // The "LoadToShop" slide panel is reused for entering a level, because the path to a level
        // goes through the shop scene.
        GameObject.Find("LoadToShop").GetComponent<RectTransform>().DOLocalMoveX(0, 1f).SetEase(Ease.OutCubic).OnComplete(delegate { LoadLevel(levelName); });     // Сдвиг белой картинки перехода к магазину        
        GameObject.Find("MusicBG").GetComponent<AudioSource>().DOFade(0, 1);       // Затухание фоновой музыки
    }

    // Загрузка уровня
    private void LoadLevel(string levelName) {
        // These static fields carry the theme and target scene across the load. The shop scene is
        // loaded first, and _isToGame tells it to continue into the level.
        GameManager._themeName = _themeNamesArray[_currentThemeID];     // Сохранение темы для GameManager
        ShopManager._isToGame = true;       // Разрешение перехода к игре из ShopManager
        ShopManager._sceneName = levelName;     // Запоминание сцены загрузки перед сценай магазина
        SceneManager.LoadScene("ShopMenu");     // Переход к сцене магазина
    }
}
