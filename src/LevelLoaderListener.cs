/*
 * Turns a list of objects on or off when the shared LevelLoader announces that this object's own
 * scene was switched on or off. Subscriptions are added in Awake and removed in OnDestroy.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

public class LevelLoaderListener : MonoBehaviour
{
    [SerializeField] private List<GameObject> _activateObject = new List<GameObject>();
    private string _sceneName;
    
    void Awake()
    {
        _sceneName = gameObject.scene.name;

        // If no loader exists at Awake, this listener never subscribes and its objects keep their
        // placed state.
        if (LevelLoader.Instance == null)
            return;
        LevelLoader.Instance.SceneIsOn += OnSceneIsOn;
        LevelLoader.Instance.SceneIsOff += OnSceneIsOff;
    }

    private void OnDestroy()
    {
        if (LevelLoader.Instance == null)
            return;

        LevelLoader.Instance.SceneIsOn -= OnSceneIsOn;
        LevelLoader.Instance.SceneIsOff -= OnSceneIsOff;
    }

    void OnSceneIsOff(string sceneName)
    {
        // Events for other scenes are ignored by comparing against the name stored in Awake.
        if(!sceneName.Equals(_sceneName))
            return;
        foreach (var obj in _activateObject)
        {
            obj.SetActive(false);
        }
    }
    void OnSceneIsOn(string sceneName)
    {
        Debug.Log(sceneName);
        if (!sceneName.Equals(_sceneName))
            return;
        foreach (var obj in _activateObject)
        {
            obj.SetActive(true);
        }
    }
}
