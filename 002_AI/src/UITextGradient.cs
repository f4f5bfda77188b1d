/*
 * Tints every vertex of a graphic's mesh with a two-colour gradient at an angle. Each vertex's
 * position is taken from a fixed four-corner table indexed by i % 4, so the gradient spans each
 * quad, such as each text glyph, rather than the whole rect. Multiplying keeps the vertex's own
 * colour underneath.
 */
using UnityEngine;
using UnityEngine.UI;


[AddComponentMenu("UI/Effects/Text Gradient")]
public class UITextGradient : BaseMeshEffect
{
    public Color m_color1 = Color.white;
    public Color m_color2 = Color.white;
    [Range(-180, 180)]
    public float m_angle = 0;

    public override void ModifyMesh(VertexHelper vh)
    {
        if (!enabled)
        { return; }
        var rectTransform = graphic.rectTransform;
        Rect rect = rectTransform.rect;

        Vector2 dir = UIGradientUtils.RotationDir(m_angle);

        var localMatrix = UIGradientUtils.LocalPositionMatrix(new Rect(0, 0, 1, 1), dir);

        UIVertex vertex = new UIVertex();
        for (int i = 0; i < vh.currentVertCount; i++)
        {
            vh.PopulateUIVertex(ref vertex, i);
            Vector2 localPos = UIGradientUtils.VerticePositions[i % 4];

            Vector2 posMatrix = localMatrix * localPos;

            // A posMatrix.y of 0 gives m_color2 and 1 gives m_color1, with values in between
            // blended.
            vertex.color *= Color.Lerp(m_color2, m_color1, posMatrix.y);

            vh.SetUIVertex(vertex, i);
        }
    }
}
