// Stand-in for Unity's UnityEngine.SceneManagement (engine not available here): scenes are built by
// builders the host registers with Engine.RegisterScene; loading happens at the end of the frame.
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        public static void LoadScene(string sceneName) => Engine.LoadScene(sceneName);
        public static Scene GetActiveScene() => new Scene { name = Engine.sceneName };
    }
}
