using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Loads scenes asynchronously and reports the scene going off and the one coming on. The first
/// instance lives across scene loads; later copies destroy themselves.
/// </summary>
public class LevelLoader : MonoBehaviour
{
    public static LevelLoader Instance { get; private set; }

    public bool IsLoading { get; private set; }

    public event Action<string> SceneIsOn;
    public event Action<string> SceneIsOff;

    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        DontDestroyOnLoad(gameObject);
    }

    private void OnDestroy()
    {
        if (Instance == this)
            Instance = null;
    }

    /// <summary>
    /// Ignored while another load runs, so repeated clicks start only one load.
    /// </summary>
    public void StartLoadScene(string sceneName, LoadSceneMode mode)
    {
        if (IsLoading)
            return;

        StartCoroutine(LoadScene(sceneName, mode));
    }

    private IEnumerator LoadScene(string sceneName, LoadSceneMode mode)
    {
        IsLoading = true;
        var previous = SceneManager.GetActiveScene();
        SceneIsOff?.Invoke(previous.name);

        yield return SceneManager.LoadSceneAsync(sceneName, mode);
        var loaded = SceneManager.GetSceneByName(sceneName);
        SceneManager.SetActiveScene(loaded);

        // An additive load would leave the old scene (the menu) running under the new one.
        if (mode == LoadSceneMode.Additive)
            yield return SceneManager.UnloadSceneAsync(previous);

        SceneIsOn?.Invoke(loaded.name);
        IsLoading = false;
    }
}
