using UnityEngine;
using UnityEngine.UI;


[ExecuteInEditMode]
public abstract class PolygonGraphicElement : UIProceduralGraphic, ICanvasRaycastFilter
{
    public Polygon polygon;
    public bool isOn;

    // raycasting related: make sure you share Polygon gameobject with the GraphicRaycast filtering
    public Polygon Polygon
    {
        get
        {
            if ( polygon == null )
            {
                polygon = GetComponent<Polygon>();
            }
            return polygon;
        }
    }


    // Mesh related: calculating the radius and outer/inner edge, devide between generics used in fill and border graphics

    // Common

    private Rect rect { get { return rectTransform.rect; } }

    public float diameter
    {
        get { return rect.width > rect.height ? rect.width : rect.height; }
    }

    public float radius
    {
        get { return diameter / 2; }
    }


    // Specific

    public float segmentHeight // height of each quad
    {
        // This reads the polygon field directly, as does innerEdge, so the field must be assigned
        // or filled by an earlier Polygon access.
        get { return polygon.radiusPercent / 100 * radius; }
    }

    public float outerEdge // base radius
    {
        // Negative for a centred pivot: pivot.x 0.5 on a 200 by 100 rect gives -100.
        get { return -rectTransform.pivot.x * diameter; }
    }

    public float innerEdge // tip radius for segment, inner for ring
    {
        // solid
        get 
        { 
            // With radiusPercent 50 this is -100 + 50 = -50, so the ring runs from 50 to 100 units
            // from the centre; solid shapes meet at the centre.
            return polygon.isRing ? -rectTransform.pivot.x * diameter + segmentHeight : 0;
        }
    }

    public float annularRadius // height of the annular plane (outerEdge - innerEdge)
    {
        get 
        { 
            return polygon.isRing ? outerEdge - innerEdge : 0; 
        }
    }
}
