/*
 * A Graphic that draws nothing and ignores dirty calls, always producing an empty mesh.
 */
using UnityEngine;
using UnityEngine.UI;

public class NonDrawingGraphic : Graphic
{

    public override void SetMaterialDirty() { }

    public override void SetVerticesDirty() { }

    protected override void OnPopulateMesh( VertexHelper vh )
    {
        vh.Clear();
    }
}
