// Stand-in for UnityEngine.SceneManagement: the active scene and loading scenes through the builders registered with Engine.
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public class Scene
    {
        internal Scene(string name) => this.name = name;
        public string name { get; }
        public string path => $"Assets/Scenes/{name}.unity";
        public GameObject[] GetRootGameObjects() => Engine.all.Where(g => g.sc == this && g.transform.p is null).ToArray();
    }

    public static class SceneManager
    {
        internal static Scene active = new("");
        public static Scene GetActiveScene() => active;
        public static void LoadScene(string sceneName) => Engine.Load(sceneName);
    }
}
