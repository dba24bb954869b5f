/*
 * Button handlers that show or hide a given object, quit the application, or load a scene by build
 * index.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class Menu : MonoBehaviour
{
    public void Play(Transform objectT)
    {
        objectT.gameObject.SetActive(true);
    }
    public void Exit()
    {
        //выход из игры
        Application.Quit();
    }
    public void Quit(Transform objectToQuit)
    {
        objectToQuit.gameObject.SetActive(false);
    }
    public void OpenLevel(int level)
    {
        SceneManager.LoadScene(level);
    }
}
