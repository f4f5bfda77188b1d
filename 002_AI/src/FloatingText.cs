/*
 * Shows pooled world-space text that drifts upward with a sideways sine wobble and returns to a
 * static pool when its lifespan ends. Create takes an instance from the pool or instantiates the
 * prefab. Populate then sets the text, color, start point, facing and a random phase. Each Update
 * moves the text from its start point by elapsed time and ages it.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using u;

public class FloatingText : MonoBehaviour
{
    [SerializeField] private float speed = 4.3f;
    [SerializeField] private float oscilationPeriod = 0.1215f;
    [SerializeField] private float oscilationSpeed = 3.243f;

    private static List<GameObject> _pool = new List<GameObject>();

    private Vector3 _startPosition;
    private float _speedScale;
    private float _oscillationPhase;
    private float _lifespan;
    private float _lifeSpanProgress;

    void Update()
    {
        UpdateFloatingPosition();
        UpdateLifecycle();
    }

    public static FloatingText Create(int points, Vector3 target, int playerId, float speedScale = 1.0f, float localScale = 1.0f, float lifeSpan = 3f)
    {
        // The score is awarded before the showFloatingText check, so points count even when no
        // text is shown. A playerId of -2 selects the local player.
        if (playerId != PlayerOrAi.playerIdInvalid)
        {
            PlayerOrAi player = playerId == -2 ? PlayerCharacter.localInstance : PlayerOrAi.GetFromPlayerId(playerId);
            if (player)
                player.AddScore(points);
        }

        if (!RecordingTools.showFloatingText)
            return null;

        // For example, 100 points reads "+100K" in yellow.
        string pointsText = "+" + points + "K";
        Color pointsColor = GetPointsColor(points);

        return Create(pointsText, pointsColor, target, speedScale, localScale, lifeSpan);
    }

    public static FloatingText Create(string text, Color color, Vector3 position, float speedScale = 1.0f, float localScale = 1.0f, float lifeSpan = 3f)
    {
        if (!RecordingTools.showFloatingText)
            return null;

        GameObject instance;

        var poolCount = _pool.Count;
        if (poolCount > 0)
        {
            // The pool works as a stack and hands out the most recently returned instance.
            instance = _pool[poolCount - 1];
            _pool.RemoveAt(poolCount - 1);
            instance.SetActive(true);
        }
        else
        {
            instance = Object.Instantiate(SingleMonoBehaviour<GameStateManager>.instance.floatingTextPrefab);
            // Instances survive scene loads, so the static pool stays valid across them.
            Object.DontDestroyOnLoad(instance);
        }

        instance.transform.localScale = localScale._xxx();
        FloatingText floatingText = instance.GetComponent<FloatingText>();
        floatingText._speedScale = speedScale;

        floatingText.Populate(position, text, color, lifeSpan);

        return floatingText;
    }

    void Populate(Vector3 worldPosition, string text, Color color, float lifespan)
    {
        TextMeshPro textMesh = GetComponent<TextMeshPro>();
        textMesh.text = text;
        textMesh.color = color;

        _startPosition = worldPosition;
        transform.position = worldPosition;
        transform.rotation = Geometry.FaceCameraYUp();
        transform.position = worldPosition;

        _oscillationPhase = Random.value * Mathf.PI * 2f;

        _lifespan = lifespan;
        _lifeSpanProgress = 0.0f;
    }

    void UpdateFloatingPosition()
    {
        // Offsets are applied in the rotation set by Populate. The sideways term swings by up to
        // oscilationSpeed * speedScale with a period of oscilationPeriod seconds. The rise is
        // speed * t * speedScale, so 4.3 units after one second at scale 1.
        var x = oscilationSpeed * Mathf.Sin(_lifeSpanProgress * 2.0f * Mathf.PI / oscilationPeriod + _oscillationPhase) * _speedScale;
        var y = speed * _lifeSpanProgress * _speedScale;

        transform.position = _startPosition + transform.rotation * new Vector3(x, y, 0f);
    }

    void UpdateLifecycle()
    {
        _lifeSpanProgress += Time.deltaTime;
        // Deactivating stops Update, so each instance joins the pool once per use. A lifespan of 0
        // retires it on its first Update.
        if (_lifeSpanProgress >= _lifespan)
        {
            gameObject.SetActive(false);
            _pool.Add(gameObject);
        }
    }

    private static Color GetPointsColor(int points)
    {
        // Thresholds are checked in order: 14 gives cyan, 15 green, 130 orange and 500 or more
        // red.
        if (points < 15) return Color.cyan;
        if (points < 60) return Color.green;
        if (points < 130) return Color.yellow;
        if (points < 500) return new Color(1f, 0.5f, 0f);
        return Color.red;
    }
}
