/*
 * Asset that lists scene names together with the name of a load window.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "LevelData", menuName = "LevelLoader/LevelData")]
public class ScriptableObjLevelLoader : ScriptableObject
{
    [Space]
    public string loadWindowName;
    public List<string> sceneNames = new List<string>();
}
