/*
 * In play mode, Awake links this component to the scene at scenePath and keeps that scene in
 * mScene. It first reuses a static scene already loaded through Bootstrap, then a scene already
 * open at that path. Failing both, it asks Bootstrap to load the scene additively while a
 * sceneLoaded handler waits for one with a matching path. In edit mode, or with an empty
 * scenePath, Awake does nothing.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.SceneManagement;
using System.Linq;

/// <summary>Pseudo scene loader.</summary>
/// <remarks>
/// Automatically loads and shows the scene once.
/// 
/// Scenes are loaded additively.
/// </remarks>
[ExecuteInEditMode]
public class SceneLoader : MonoBehaviour
{
    [HideInInspector]
    [SerializeField]
    public string scenePath;

    [SerializeField]
    public bool loadInEditor = true;

    [FormerlySerializedAs("trackRootObjects")]
    public bool disableRootObjects;

    public bool isStaticScene;

    private Scene mScene;

    private Bootstrap.StaticScene mStaticScene;

    /// <summary>Gets the name of the scene to load.</summary>
    /// <value>The name of the scene to load.</value>
    public string sceneName
    {
        // Takes the last path segment and removes ".unity", so "Assets/Scenes/Level.unity" gives
        // "Level".
        get { return System.Linq.Enumerable.Last<string>(scenePath.Split('/')).Replace(".unity", string.Empty); }
    }

    /// <summary>Accesses the loaded scene.</summary>
    /// <value>The loaded scene.</value>
    public Scene loadedScene { get { return mScene; } }

    public Bootstrap.StaticScene staticScene { get { return mStaticScene; } }

    void Awake()
    {
        if (!Application.isPlaying)
        {
            return;
        }

        if (string.IsNullOrEmpty(scenePath))
        {
            return;
        }
        
        if (isStaticScene)
        {
            Debug.Log("Adding static scene");
            mStaticScene = Bootstrap.Instance.AddStaticScene(sceneName);
            if (mStaticScene != null && mStaticScene.loaded)
            {
                Debug.Log ("Scene already loaded");
                HandleSceneLoaded(mStaticScene.scene);
                return;
            }
        }

        var scene = SceneManager.GetSceneByPath (scenePath);
        if (scene.IsValid ()) {
            HandleSceneLoaded(scene);
            return;
        }

        // The handler is subscribed before the load request, so a matching sceneLoaded event
        // raised by it is not missed. HandleSceneLoaded only stores the scene, so if both this
        // handler and the direct result below fire, the second call just overwrites mScene.
        SceneManager.sceneLoaded += SceneManager_SceneLoaded;

        var staticScene = Bootstrap.Instance.LoadScene (sceneName, LoadSceneMode.Additive, isStaticScene);
        if (staticScene != null && staticScene.scene.IsValid()) {
            HandleSceneLoaded (staticScene.scene);
        }  
    }
    
    void OnDestroy()
    {
        // Removing a handler that was never added has no effect, so this also runs without error
        // when Awake returned before subscribing.
        SceneManager.sceneLoaded -= SceneManager_SceneLoaded;
    }

    void SceneManager_SceneLoaded (Scene scene, LoadSceneMode loadSceneMode)
    {
        if (scene.path == scenePath) {
            HandleSceneLoaded (scene);
        }
        
    }

    void Start()
    {

    }
    
    void HandleSceneLoaded(Scene scene)
    {
        mScene = scene;
    }
}
