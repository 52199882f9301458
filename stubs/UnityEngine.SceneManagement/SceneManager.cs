// Stand-in for Unity's UnityEngine.SceneManagement.SceneManager: there is one scene, the one the host builds, so
// loading a scene by name only logs it and its operation is done at once.
namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            Debug.Log($"[SceneManager] LoadSceneAsync({sceneName})");
            var operation = new SceneLoadOperation();
            operation.Finish();
            return operation;
        }

        private sealed class SceneLoadOperation : AsyncOperation
        {
            internal void Finish()
            {
                progress = 1f;
                Complete();
            }
        }
    }
}
