using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Gizmo save celebration: every block of the level flies in from above, one after another, to
/// its place; onComplete fires when the last one lands. Pause/Unpause hold it, Skip snaps all home.
/// </summary>
public class AssemblePartsEffect : MonoBehaviour
{
    [SerializeField] private float flightTime = 0.35f;
    [SerializeField] private float stagger = 0.05f;
    [SerializeField] private float dropHeight = 6f;

    public event Action onComplete;

    private readonly List<(Transform part, Vector3 home)> parts = new List<(Transform, Vector3)>();
    private float elapsed;
    private bool playing, paused;

    public void Play()
    {
        parts.Clear();
        foreach (var vd in GetComponentsInChildren<VoxelData>())
            parts.Add((vd.transform, vd.transform.localPosition));
        elapsed = 0f;
        playing = true;
        paused = false;
        Apply();
    }

    public void Pause() => paused = true;
    public void Unpause() => paused = false;

    public void Skip()
    {
        if (!playing) return;
        elapsed = float.MaxValue;
        Apply();
        Finish();
    }

    private void Update()
    {
        if (!playing || paused) return;
        elapsed += Time.deltaTime;
        Apply();
        if (elapsed >= parts.Count * stagger + flightTime) Finish();
    }

    private void Apply()
    {
        for (int i = 0; i < parts.Count; i++)
        {
            var (part, home) = parts[i];
            if (part == null) continue;
            float t = Mathf.Clamp01((elapsed - i * stagger) / flightTime);
            part.localPosition = home + Vector3.up * dropHeight * (1f - t) * (1f - t);
        }
    }

    private void Finish()
    {
        playing = false;
        onComplete?.Invoke();
    }
}
