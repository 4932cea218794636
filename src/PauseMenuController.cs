/*
 * Shows and hides a pause panel in response to the input reader's pause event, freezes game time
 * while the panel is open, and mirrors the audio manager's five volume channels onto sliders.
 * Awake claims the static Instance, hides both panels and attaches the button and slider
 * listeners. The PausePressed subscription is retried from OnEnable, Start and every Update until
 * an input reader exists. Opening saves the cursor state, frees the cursor and sets timeScale to
 * 0; closing sets timeScale back to 1 and restores the saved cursor over the next two frames. A
 * flag stops slider writes made while loading volumes from being sent back to the audio manager.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class PauseMenuController : MonoBehaviour
{
    [Header("Root Panels")]
    [SerializeField] private GameObject pauseMenuRoot;
    [SerializeField] private GameObject exitConfirmRoot;

    [Header("Buttons")]
    [SerializeField] private Button continueButton;
    [SerializeField] private Button exitButton;
    [SerializeField] private Button exitYesButton;
    [SerializeField] private Button exitNoButton;

    [Header("Sliders")]
    [SerializeField] private Slider masterSlider;
    [SerializeField] private Slider musicSlider;
    [SerializeField] private Slider sfxSlider;
    [SerializeField] private Slider uiSlider;
    [SerializeField] private Slider ambientSlider;

    [Header("Optional Value Labels")]
    [SerializeField] private TMP_Text masterValueText;
    [SerializeField] private TMP_Text musicValueText;
    [SerializeField] private TMP_Text sfxValueText;
    [SerializeField] private TMP_Text uiValueText;
    [SerializeField] private TMP_Text ambientValueText;

    [Header("Optional UI Sounds")]
    [SerializeField] private SoundCue openMenuCue;
    [SerializeField] private SoundCue closeMenuCue;
    [SerializeField] private SoundCue buttonClickCue;

    [Header("Cursor")]
    [SerializeField] private bool lockCursorWhenClosed = true;

    /// <summary>
    /// Cursor lock mode and visibility captured when the menu opens, written back by the restore
    /// coroutine after it closes.
    /// </summary>
    private CursorLockMode _savedCursorLockMode;
    private bool _savedCursorVisible;
    /// <summary>
    /// Handle of the pending cursor-restore coroutine, so a later close can stop it first; the
    /// routine sets it to null when it finishes.
    /// </summary>
    private Coroutine _restoreCursorRoutine;

    /// <summary>
    /// True while RefreshSlidersFromAudio assigns slider values. Every slider callback returns
    /// early while it is set, so volumes loaded from the audio manager are never written back to
    /// it.
    /// </summary>
    private bool _ignoreSliderCallbacks;
    /// <summary>
    /// Records whether TogglePause is attached to PausePressed, so attaching and detaching each
    /// happen at most once per attach.
    /// </summary>
    private bool _subscribedToPauseInput;

    /// <summary>
    /// The one live controller. Awake destroys the GameObject of any later duplicate, and OnDestroy
    /// clears this only if it still points here.
    /// </summary>
    public static PauseMenuController Instance { get; private set; }
    public bool IsOpen { get; private set; }

    private void OnEnable()
    {
        // The input reader may not exist yet at this point; Start and Update retry.
        TrySubscribeToPauseInput();
    }

    private void Start()
    {
        RefreshSlidersFromAudio();
        ApplyClosedCursorState();
        TrySubscribeToPauseInput();
    }

    private void Update()
    {
        // Retried every frame until PlayerInputReader.Instance exists, so a reader created after
        // this component still gets the pause binding.
        if (!_subscribedToPauseInput)
        {
            TrySubscribeToPauseInput();
        }
    }

    private void OnDisable()
    {
        UnsubscribeFromPauseInput();
    }

    private void OnDestroy()
    {
        UnsubscribeFromPauseInput();

        if (Instance == this)
        {
            Instance = null;
        }
    }

    /// <summary>
    /// Attaches TogglePause to PausePressed. It does nothing if already attached or if no reader
    /// exists yet.
    /// </summary>
    private void TrySubscribeToPauseInput()
    {
        if (_subscribedToPauseInput)
        {
            return;
        }

        if (PlayerInputReader.Instance == null)
        {
            return;
        }

        PlayerInputReader.Instance.PausePressed += TogglePause;
        _subscribedToPauseInput = true;

        Debug.Log("[PauseMenuController] Subscribed to PausePressed");
    }

    private void UnsubscribeFromPauseInput()
    {
        if (!_subscribedToPauseInput)
        {
            return;
        }

        // If the reader is already gone there is nothing to detach, but the flag is still cleared
        // so a new reader can be subscribed later.
        if (PlayerInputReader.Instance != null)
        {
            PlayerInputReader.Instance.PausePressed -= TogglePause;
        }

        _subscribedToPauseInput = false;
    }

    private void Awake()
    {
        // Duplicates destroy themselves before touching any panel or binding any listener.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;

        // Both panels start hidden, whatever their state in the scene.
        if (pauseMenuRoot != null)
        {
            pauseMenuRoot.SetActive(false);
        }

        if (exitConfirmRoot != null)
        {
            exitConfirmRoot.SetActive(false);
        }

        BindButtons();
        BindSliders();
    }

    private void BindButtons()
    {
        if (continueButton != null)
        {
            continueButton.onClick.AddListener(OnContinueClicked);
        }

        if (exitButton != null)
        {
            exitButton.onClick.AddListener(OnExitClicked);
        }

        if (exitYesButton != null)
        {
            exitYesButton.onClick.AddListener(OnExitConfirmed);
        }

        if (exitNoButton != null)
        {
            exitNoButton.onClick.AddListener(OnExitCanceled);
        }
    }

    private void BindSliders()
    {
        if (masterSlider != null)
        {
            masterSlider.onValueChanged.AddListener(OnMasterSliderChanged);
        }

        if (musicSlider != null)
        {
            musicSlider.onValueChanged.AddListener(OnMusicSliderChanged);
        }

        if (sfxSlider != null)
        {
            sfxSlider.onValueChanged.AddListener(OnSfxSliderChanged);
        }

        if (uiSlider != null)
        {
            uiSlider.onValueChanged.AddListener(OnUiSliderChanged);
        }

        if (ambientSlider != null)
        {
            ambientSlider.onValueChanged.AddListener(OnAmbientSliderChanged);
        }
    }

    public void TogglePause()
    {
        if (IsOpen)
        {
            ClosePauseMenu();
            return;
        }

        OpenPauseMenu();
    }

    public void OpenPauseMenu()
    {
        IsOpen = true;

        // The cursor state is saved before it is changed, so closing can return to whatever lock
        // and visibility the game had.
        _savedCursorLockMode = Cursor.lockState;
        _savedCursorVisible = Cursor.visible;

        if (pauseMenuRoot != null)
        {
            pauseMenuRoot.SetActive(true);
        }

        if (exitConfirmRoot != null)
        {
            exitConfirmRoot.SetActive(false);
        }

        // Sliders are reloaded on every open, so volume changes made elsewhere are shown.
        RefreshSlidersFromAudio();

        // With timeScale at 0, Time.deltaTime reads zero, so frame-scaled movement and timers stop
        // until the menu closes.
        Time.timeScale = 0f;

        Cursor.visible = true;
        Cursor.lockState = CursorLockMode.None;

        if (AudioManager.Instance != null)
        {
            AudioManager.Instance.PlayUiCue(openMenuCue);
        }
    }

    public void ClosePauseMenu()
    {
        IsOpen = false;

        if (pauseMenuRoot != null)
        {
            pauseMenuRoot.SetActive(false);
        }

        if (exitConfirmRoot != null)
        {
            exitConfirmRoot.SetActive(false);
        }

        Time.timeScale = 1f;

        // A close issued while an earlier restore is still pending stops that restore, so only one
        // routine writes the cursor.
        if (_restoreCursorRoutine != null)
        {
            StopCoroutine(_restoreCursorRoutine);
        }

        // Cursor restore is deferred rather than done here. The saved state is applied on the next
        // frame and applied again on the frame after that.
        _restoreCursorRoutine = StartCoroutine(RestoreCursorNextFrameRoutine());

        if (AudioManager.Instance != null)
        {
            AudioManager.Instance.PlayUiCue(closeMenuCue);
        }
    }

    /// <summary>
    /// Waits a frame, applies the saved cursor state, waits another frame and applies it again,
    /// then clears the handle so ClosePauseMenu sees nothing pending.
    /// </summary>
    private System.Collections.IEnumerator RestoreCursorNextFrameRoutine()
    {
        yield return null;

        Cursor.lockState = _savedCursorLockMode;
        Cursor.visible = _savedCursorVisible;

        yield return null;

        Cursor.lockState = _savedCursorLockMode;
        Cursor.visible = _savedCursorVisible;

        _restoreCursorRoutine = null;
    }

    /// <summary>
    /// Locks and hides the cursor only when lockCursorWhenClosed is set; otherwise the cursor is
    /// left as it is. Only Start calls this.
    /// </summary>
    private void ApplyClosedCursorState()
    {
        if (!lockCursorWhenClosed)
            return;

        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
    }

    private void RefreshSlidersFromAudio()
    {
        // With no audio manager, both the sliders and their labels are left untouched.
        if (AudioManager.Instance == null)
        {
            return;
        }

        // Setting Slider.value raises onValueChanged when the value differs, so the flag must be
        // on before any assignment and off only after the last one.
        _ignoreSliderCallbacks = true;

        if (masterSlider != null)
        {
            masterSlider.value = AudioManager.Instance.GetCurrentMasterVolume();
        }

        if (musicSlider != null)
        {
            musicSlider.value = AudioManager.Instance.GetCurrentMusicVolume();
        }

        if (sfxSlider != null)
        {
            sfxSlider.value = AudioManager.Instance.GetCurrentSfxVolume();
        }

        if (uiSlider != null)
        {
            uiSlider.value = AudioManager.Instance.GetCurrentUiVolume();
        }

        if (ambientSlider != null)
        {
            ambientSlider.value = AudioManager.Instance.GetCurrentAmbientVolume();
        }

        _ignoreSliderCallbacks = false;

        // Labels are refreshed once here, because the callbacks that would refresh them returned
        // early.
        RefreshValueTexts();
    }

    private void RefreshValueTexts()
    {
        SetValueLabel(masterValueText, masterSlider);
        SetValueLabel(musicValueText, musicSlider);
        SetValueLabel(sfxValueText, sfxSlider);
        SetValueLabel(uiValueText, uiSlider);
        SetValueLabel(ambientValueText, ambientSlider);
    }

    /// <summary>
    /// Shows a slider's value as a whole percentage, e.g. 0.756 → 75.6 → "76". The factor of 100
    /// yields 0–100 only for a slider ranged 0–1.
    /// </summary>
    private void SetValueLabel(TMP_Text label, Slider slider)
    {
        // Unassigned label or slider pairs are skipped.
        if (label == null || slider == null)
        {
            return;
        }

        int percent = Mathf.RoundToInt(slider.value * 100f);
        label.text = percent.ToString();
    }

    private void OnContinueClicked()
    {
        PlayButtonSound();
        ClosePauseMenu();
    }

    /// <summary>
    /// Only reveals the confirmation panel; nothing quits until the Yes button is pressed.
    /// </summary>
    private void OnExitClicked()
    {
        PlayButtonSound();

        if (exitConfirmRoot != null)
        {
            exitConfirmRoot.SetActive(true);
        }
    }

    private void OnExitConfirmed()
    {
        PlayButtonSound();

        // timeScale is reset before quitting. Application.Quit is ignored when running in the
        // editor.
        Time.timeScale = 1f;
        Application.Quit();
    }

    /// <summary>
    /// Hides only the confirmation panel; the pause menu stays open and time stays frozen.
    /// </summary>
    private void OnExitCanceled()
    {
        PlayButtonSound();

        if (exitConfirmRoot != null)
        {
            exitConfirmRoot.SetActive(false);
        }
    }

    /// <summary>
    /// Sends the new value to the audio manager and refreshes all five labels. Skipped while
    /// sliders are being loaded or when there is no audio manager.
    /// </summary>
    private void OnMasterSliderChanged(float value)
    {
        if (_ignoreSliderCallbacks || AudioManager.Instance == null)
        {
            return;
        }

        AudioManager.Instance.SetMasterVolume(value);
        RefreshValueTexts();
    }

    /// <summary>
    /// Same pattern as the master slider, for the music channel.
    /// </summary>
    private void OnMusicSliderChanged(float value)
    {
        if (_ignoreSliderCallbacks || AudioManager.Instance == null)
        {
            return;
        }

        AudioManager.Instance.SetMusicVolume(value);
        RefreshValueTexts();
    }

    /// <summary>
    /// Same pattern, for the sound-effects channel.
    /// </summary>
    private void OnSfxSliderChanged(float value)
    {
        if (_ignoreSliderCallbacks || AudioManager.Instance == null)
        {
            return;
        }

        AudioManager.Instance.SetSfxVolume(value);
        RefreshValueTexts();
    }

    /// <summary>
    /// Same pattern, for the UI channel.
    /// </summary>
    private void OnUiSliderChanged(float value)
    {
        if (_ignoreSliderCallbacks || AudioManager.Instance == null)
        {
            return;
        }

        AudioManager.Instance.SetUiVolume(value);
        RefreshValueTexts();
    }

    /// <summary>
    /// Same pattern, for the ambient channel.
    /// </summary>
    private void OnAmbientSliderChanged(float value)
    {
        if (_ignoreSliderCallbacks || AudioManager.Instance == null)
        {
            return;
        }

        AudioManager.Instance.SetAmbientVolume(value);
        RefreshValueTexts();
    }

    /// <summary>
    /// Click cue shared by every button handler, played before the handler's own action.
    /// </summary>
    private void PlayButtonSound()
    {
        if (AudioManager.Instance != null)
        {
            AudioManager.Instance.PlayUiCue(buttonClickCue);
        }
    }
}
