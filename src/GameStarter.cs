/*
 * Starts the countdown when the scene begins, subscribing first. When it completes, it hides the
 * panel and calls StartNewBomb on the WrongKey reference.
 */
using UnityEngine;

public class GameStarter : MonoBehaviour
{
    [SerializeField] private CountdownText countdown;
    [SerializeField] private Transform _panel;
    [SerializeField] private WrongKey _wrongKey;

    void Start()
    {
        countdown.OnCountdownComplete += StartGame;
        countdown.Play();
    }

    private void StartGame()
    {
        Debug.Log("Игра началась!");
        _panel.gameObject.SetActive(false);
        _wrongKey.StartNewBomb();
    }
}
