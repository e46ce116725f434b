/*
 * Toggles pause on Escape and stretches the thrust meter to Player.Thrust. Pausing sets timeScale
 * to 0, which Player and Weapon check to skip input. Awake calls Resume, so play starts unpaused
 * with the main window shown.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIManager : MonoBehaviour
{
    #region Data

    [Header("Main Window")]
    [SerializeField]
    private Image mainWindow;

    [SerializeField]
    private Image thrustMeterBackground;

    [SerializeField]
    private Image thrustMeterFill;

    [Header("Pause Window")]
    [SerializeField]
    private Image pauseWindow;

    private Player player;

    #endregion
    #region Properties

    public bool IsPaused { get; private set; }

    #endregion

    #region Methods

    private void Awake()
    {
        player = GetComponentInParent<Player>();
        Resume();
    }
    private void Update()
    {
        // With no Player above this object, neither Escape nor the meter does anything.
        if (player == null)
            return;

        // Update still runs when timeScale is 0, so Escape can unpause.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (IsPaused)
                Resume();
            else
                Pause();
        }

        RectTransform rt = thrustMeterFill.rectTransform;

        // Fill width is the background width times thrust: 400 px at 0.5 thrust gives 200 px.
        rt.sizeDelta = new Vector2(thrustMeterBackground.rectTransform.rect.width * player.Thrust, rt.sizeDelta.y);
    }
    private void Pause()
    {
        IsPaused = true;
        Time.timeScale = 0;
        mainWindow.gameObject.SetActive(false);
        pauseWindow.gameObject.SetActive(true);
    }
    private void Resume()
    {
        IsPaused = false;
        Time.timeScale = 1;
        mainWindow.gameObject.SetActive(true);
        pauseWindow.gameObject.SetActive(false);
    }

    #endregion
}
