// Stand-in for Unity's UnityEngine.SceneManagement (engine not available here): scenes are built by
// builders the host registers with Engine.RegisterScene; loading happens at the end of the frame.
namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static void LoadScene(string sceneName) => Engine.LoadScene(sceneName);
    }
}
