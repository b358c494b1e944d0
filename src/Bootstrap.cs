/*
 * Persistent scene bootstrapper. On a normal start it loads PlayerVault and keeps the bootstrap
 * scene's root objects. It waits for RuntimeGlobals delayLaunch to clear, additively loads the
 * scene at loadSceneIndex and makes it active a frame later. Root objects of registered static
 * scenes and of the manager scene are marked DontDestroyOnLoad one frame after loading, and their
 * StaticScene records receive the scene and its roots.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using P31.analytics;
using System.Collections.Generic;

public class Bootstrap : MonoBehaviour {

    private static Bootstrap msInstance;
    private static bool msCreatedOnDemand;

    public int bootstrapSceneIndex = 0;

    public int loadSceneIndex = 1;
    public string managerSceneName = "ManagerScene";

    private Dictionary<string, StaticScene> mStaticScenes = new Dictionary<string, StaticScene>();

    /// <summary>
    /// Creates a Bootstrap on demand when none exists; such an instance skips the scene loading in
    /// Awake.
    /// </summary>
    public static Bootstrap Instance {
        get {
            if (msInstance == null) {
                msCreatedOnDemand = true;
                GameObject bootstrapObj = new GameObject("Bootstrap");
                bootstrapObj.AddComponent<Bootstrap>();
            }
            return msInstance;
        }
    }

    void Awake() {
        PlayerVault.Load();
        DontDestroyOnLoad(this);
        msInstance = this;

        SceneManager.sceneLoaded += SceneManager_SceneLoaded;

        if (!msCreatedOnDemand) {
            // GetSceneAt indexes the currently loaded scenes; build indexes are then compared to
            // test whether that scene is the active one.
            var scene = SceneManager.GetSceneAt(bootstrapSceneIndex);
            if (scene.IsValid()) {
                // check if bootstrap scene is the active scene:
                if (SceneManager.GetActiveScene().buildIndex == scene.buildIndex) {
                    StartCoroutine(WaitAndKeepObjects(scene));
                }
            }
            StartCoroutine(LoadNextScene());
        }
    }

    /// <summary>
    /// Polls once per frame until the launch delay clears.
    /// </summary>
    private IEnumerator LoadNextScene() {
        while (RuntimeGlobals.Instance.delayLaunch) {
            yield return null;
        }
        SceneManager.LoadScene(loadSceneIndex, LoadSceneMode.Additive);
    }

    void OnDestroy() {
        SceneManager.sceneLoaded -= SceneManager_SceneLoaded;
        if (msInstance == this) {
            msInstance = null;
        }
    }

    private void SceneManager_SceneLoaded(Scene scene, LoadSceneMode mode) {
        if (scene.buildIndex == loadSceneIndex) {
            StartCoroutine(WaitAndActivateScene(scene));
        }

        StaticScene staticScene = null;
        // The loaded flag of a StaticScene is set only here.
        if (mStaticScenes.ContainsKey(scene.name)) {
            staticScene = mStaticScenes[scene.name];
            staticScene.scene = scene;
            staticScene.loaded = true;
        }

        if (staticScene != null || (!string.IsNullOrEmpty(managerSceneName) && scene.name == managerSceneName)) {
            // a little hack - Unity calls Awake, OnEnable, Start for DontDestroyOnLoad objects again
            // with a few functions missing sometimes. So we wait for a frame until then and call
            // DontDestroyOnLoad again at this time so that all functions are called :-)
            StartCoroutine(WaitAndKeepObjects(scene));
        }
    }

    private IEnumerator WaitAndActivateScene(Scene scene) {
        yield return null;
        SceneManager.SetActiveScene(scene);
    }

    /// <summary>
    /// Runs one frame after loading; root objects are recorded only for registered static scenes.
    /// </summary>
    private IEnumerator WaitAndKeepObjects(Scene scene) {
        yield return null;
        var rootObjects = scene.GetRootGameObjects();
        foreach (var obj in rootObjects) {
            DontDestroyOnLoad(obj);
        }
        if (mStaticScenes.ContainsKey(scene.name)) {
            mStaticScenes[scene.name].rootObjects = rootObjects;
        }
    }

    /// <summary>
    /// A name already registered returns its existing record. If the scene is already loaded, its
    /// roots are kept immediately rather than waiting for the sceneLoaded handler.
    /// </summary>
    public StaticScene AddStaticScene(string sceneName) {
        if (mStaticScenes.ContainsKey(sceneName)) {
            return mStaticScenes[sceneName];
        }
        var staticScene = new StaticScene(sceneName);
        mStaticScenes[sceneName] = staticScene;
        var scene = SceneManager.GetSceneByName(sceneName);
        if (scene.IsValid()) {
            staticScene.scene = scene;
            if (scene.isLoaded) {
                staticScene.rootObjects = scene.GetRootGameObjects();
                foreach (var obj in staticScene.rootObjects) {
                    DontDestroyOnLoad(obj);
                }
            }
        }
        return staticScene;
    }

    /// <summary>
    /// Registers the static record before loading so the sceneLoaded handler finds it; returns null
    /// for non-static loads.
    /// </summary>
    public StaticScene LoadScene(string sceneName, LoadSceneMode mode, bool isStatic) {
        StaticScene staticScene = null;
        if (isStatic) {
            staticScene = AddStaticScene(sceneName);
        }
        SceneManager.LoadScene(sceneName, mode);
        return staticScene;
    }

    public class StaticScene {
        public StaticScene(string name) {
            this.name = name;
        }
        public string name;
        public GameObject[] rootObjects;
        public Scene scene;
        public bool loaded;
    }
}
