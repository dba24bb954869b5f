// Stand-in for the Unity engine's scene loading (UnityEngine.SceneManagement.SceneManager). Plain:
// the scenes are the builders registered in Engine.scenes by build index.
namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>Replaces the scene at the end of the frame.</summary>
        public static void LoadScene(int sceneBuildIndex) => Engine.sceneToLoad = sceneBuildIndex;
    }
}
