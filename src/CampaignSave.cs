/*
 * Persists the campaign to a single JSON slot under the persistent data path. CampaignSave holds
 * two CampaignDay states, current and morning. Read rejects files with an out-of-range version or
 * a missing day, and Write goes through a temporary file. CampaignDay records a day's progress,
 * jobs and physics snapshots, and Copy clones it by a JSON round trip. BodySnapshot captures a
 * Rigidbody's pose and velocities and can apply them again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

[Serializable]
internal sealed class CampaignSave
{
    const int CurrentVersion = 2;
    public int version = CurrentVersion;
    public CampaignDay current, morning;

    static string PathToSlot => Path.Combine(
        Application.persistentDataPath,
        "campaign.json");

    public static bool Exists => File.Exists(PathToSlot);

    public static CampaignSave Read()
    {
        // File.ReadAllText throws if the slot is missing; Exists can be checked first.
        var save = JsonUtility.FromJson<CampaignSave>(File.ReadAllText(PathToSlot));
        // Only versions 1 through CurrentVersion are accepted, and a missing day object throws
        // instead of returning a partial save.
        if (save == null || save.version < 1 || save.version > CurrentVersion ||
            save.current == null || save.morning == null)
            throw new InvalidDataException("Invalid campaign save.");
        return save;
    }

    public void Write()
    {
        string path = PathToSlot;
        Directory.CreateDirectory(Application.persistentDataPath);
        string temp = path + ".tmp";
        // Writing the whole file to a temporary path first means a failed write leaves the
        // existing slot untouched; Replace swaps it in when a slot exists, and Move is used
        // otherwise.
        File.WriteAllText(temp, JsonUtility.ToJson(this));
        if (File.Exists(path))
            File.Replace(temp, path, null);
        else
            File.Move(temp, path);
    }
}

[Serializable]
internal sealed class CampaignDay
{
    public int day, quota, balance;
    public string activeId, radio;
    public bool spawned, departed, returningHome;
    public float elapsed;
    public List<CampaignJob> jobs = new List<CampaignJob>();
    public List<string> successfulStory = new List<string>();
    public List<BodySnapshot> cargo = new List<BodySnapshot>();
    public BodySnapshot rover;
    public float oxygen, suffocationElapsed;
    /// <summary>
    /// Serializing and parsing back gives an independent copy whose lists are not shared with the
    /// original.
    /// </summary>
    public CampaignDay Copy() => JsonUtility.FromJson<CampaignDay>(JsonUtility.ToJson(this));
}

[Serializable]
internal sealed class CampaignJob
{
    public string id;
    public JobResult result;
}

[Serializable]
internal struct BodySnapshot
{
    public Vector3 position, velocity, angularVelocity;
    public Quaternion rotation;

    public BodySnapshot(Rigidbody body)
    {
        position = body.position;
        rotation = body.rotation;
        velocity = body.linearVelocity;
        angularVelocity = body.angularVelocity;
    }

    public void Restore(Rigidbody body)
    {
        // Both the transform and the body are set so the object is in place at once, not only
        // after physics syncs.
        body.transform.SetPositionAndRotation(position, rotation);
        body.position = position;
        body.rotation = rotation;
        body.linearVelocity = velocity;
        body.angularVelocity = angularVelocity;
    }
}
