/*
 * Escape toggles pause. Pausing shows the panel, sets timeScale to 0 and pauses ticking, and
 * resuming reverses each step. Both play a key-press sound.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class PauseMenu : MonoBehaviour
{
    [SerializeField] private Transform _pausePanel;

    private bool _isPaused = false;

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (_isPaused) Resume();
            else Pause();
        }
    }

    public void Pause()
    {
        _pausePanel.gameObject.SetActive(true);
        Time.timeScale = 0f;
        _isPaused = true;
        SoundManager.Instance.PauseTicking();
        SoundManager.Instance.PlayKeyPress();
    }
    public void Resume()
    {
        _pausePanel.gameObject.SetActive(false);
        Time.timeScale = 1f;
        _isPaused = false;
        SoundManager.Instance.ResumeTicking();
        SoundManager.Instance.PlayKeyPress();
    }
    public void MainMenu()
    {
        // timeScale is global, so it is reset before loading; otherwise scene 0 would open frozen.
        Time.timeScale = 1f;
        SceneManager.LoadScene(0);
    }
}
