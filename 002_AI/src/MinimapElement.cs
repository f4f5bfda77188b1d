/*
 * Places one pooled minimap icon for a tracked world Transform. Configure selects and tints the
 * child subelement matching the MapSymbol. UpdatePosition maps the target's world x/z into map
 * space and, for moving symbol types, pulls the icon back to the circular or hexagonal edge when
 * it lies outside. Every placement also counter-rotates the icon against the map's rotation.
 */
using Newtonsoft.Json;
using u;
using UnityEngine;
using UnityEngine.UI;

public class MinimapElement : MonoBehaviour
{
    /// <summary>
    /// Indexed by the MapSymbol value, so the array order must follow the enum.
    /// </summary>
    [SerializeField] private MinimapSubelement[] mapSymbols;

    /// <summary>
    /// Read once in Awake; later level-size changes do not reach existing elements.
    /// </summary>
    private Vector2 levelScale = Vector2.zero;

    private Transform symbolTrans;
    private bool isClamped;
    
    private RectTransform rectTrans => transform as RectTransform;

    private MinimapSubelement activeMapSymbol;

    internal Transform MapableTransform => symbolTrans;

    /// <summary>
    /// Does not hide a previously active variant; the pool's HideActiveElement must run before
    /// reuse, or two variants show.
    /// </summary>
    public void Configure(Transform trans, MapSymbol symbol, Color color)
    {
        symbolTrans = trans;
        activeMapSymbol = mapSymbols[(int)symbol];
        activeMapSymbol.SetVisibility(true);
        activeMapSymbol.SetColor(color);

        // Moving markers are clamped to the edge; spawns, flag spawns and goals keep their true
        // positions even off the map.
        isClamped = symbol == MapSymbol.FlagMarker ||
                    symbol == MapSymbol.SportsballMarker ||
                    symbol == MapSymbol.KeepAwayBallMarker ||
                    symbol == MapSymbol.TagMarker ||
                    symbol == MapSymbol.BaddieElement ||
                    symbol == MapSymbol.PlayerElement;
    }

    public void HideActiveElement()
    {
        activeMapSymbol.SetVisibility(false);
    }

    public void HideAllElements()
    {
        for (int i = 0; i < mapSymbols.Length; i++)
        {
            mapSymbols[i].SetVisibility(false);
        }
    }

    public void UpdatePosition(Vector2 center, float r, Vector3 rot)
    {
        // A destroyed target makes the controller rebuild its moving icons on the next LateUpdate.
        if (symbolTrans == null)
        {
            SingleMonoBehaviourAuto<MinimapController>.instance?.UpdateSymbols();
            return;
        }

        if(MinimapController.isHex)
        {
            HexSnap(center, r, rot);
        }
        else
        {
            CircleSnap(center, r, rot);
        }

    }

    private void CircleSnap(Vector2 center, float r, Vector3 rot)
    {
        Vector2 position = new Vector2(symbolTrans.position.x * levelScale.x, symbolTrans.position.z * levelScale.y);

        if (isClamped)
        {
            // Calculate the direction from the center to the symbol
            Vector2 dir = position - center;

            // If the symbol is too far away, bring it back within the map bounds
            if (dir.sqrMagnitude > r * r)
            {
                // With centre (0, 0), r = 300 and a position of (400, 300), the distance is 500,
                // so the icon moves to (240, 180).
                position = center + dir.normalized * r;
            }
        }

        rectTrans.anchoredPosition = position;
        rectTrans.localEulerAngles = new Vector3(0, 0, -rot.z);
    }

    private void HexSnap(Vector2 center, float r, Vector3 rot)
    {
        var points = SingleMonoBehaviourAuto<MinimapController>.instance.HexPoints;
        var originPoint = SingleMonoBehaviourAuto<MinimapController>.instance.HexStart;
        
        Vector2 position = new Vector2(symbolTrans.position.x * levelScale.x, symbolTrans.position.z * levelScale.y);

        if (isClamped)
        {
            // The offset is rotated by the map's rotation so it can be compared with the unrotated
            // hex corners.
            var pos = (position - center).Rotate(rot.z);
            float angle = Vector2.SignedAngle(pos.normalized, originPoint.normalized);
            if (angle < 0) angle += 360;
            // The angle is truncated to whole degrees before taking the fraction within the
            // 60-degree sector. At 359.7 degrees the weight is 59/60, idx is 5, and the next
            // corner wraps to 0.
            float weight = (int)angle % 60 / 60f;
            int idx = (int)(angle / 60f);
            int nextIdx = idx == 5 ? 0 : idx + 1;

            Vector2 nearer = points[idx];
            Vector2 higher = points[nextIdx];

            // Linear interpolation along the hex edge. At 90 degrees, idx is 1 and the weight is
            // 0.5, giving the edge midpoint at about 0.866 times the radius (259.8 for radius
            // 300).
            var hA = nearer + (higher - nearer) * weight;
            var hB = center + hA.Rotate(-rot.z);

            // Only offsets beyond that edge point are replaced by it, rotated back into map space.
            if (pos.magnitude > hA.magnitude) position = hB;
        }

        rectTrans.anchoredPosition = position;
        // Counter-rotating keeps the icon upright while rotParent turns.
        rectTrans.localEulerAngles = new Vector3(0, 0, -rot.z);
    }

    public void UpdateRotation(Vector3 rot)
    {
        rectTrans.localEulerAngles = new Vector3(0, 0, -rot.z);
    }

    private void Awake()
    {
        // MinimapController's instance must already exist when an element is instantiated.
        levelScale = SingleMonoBehaviourAuto<MinimapController>.instance.GetLevelScale;
    }
}
