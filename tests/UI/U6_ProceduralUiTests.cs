/*
 * Builds procedural UI graphics and a radial layout under a bare canvas, steps the engine, then
 * checks the resulting canvas meshes point by point. Ui makes each child with a sized
 * RectTransform, and MeshOf reads what its CanvasRenderer holds. The first test covers tapered
 * rectangles (filled, outlined, gradient, state colours), a polygon fill, a skewed image and a
 * triangle under canvas scaling. The second covers radial placement and a child that opts out of
 * layout.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests.UI
{
    public class U6_Tests : EngineTest
    {
        /// <summary>
        /// The GameObject gets its RectTransform at creation, so the size is set before T is added.
        /// SetParent with false keeps the local values rather than the world ones.
        /// </summary>
        static T Ui<T>(Transform parent, float w = 200, float h = 100) where T : Component
        {
            var go = new GameObject(typeof(T).Name, typeof(RectTransform));
            var rt = (RectTransform)go.transform;
            rt.SetParent(parent, false);
            rt.sizeDelta = new Vector2(w, h);
            return go.AddComponent<T>();
        }

        static Mesh MeshOf(Graphic g) => g.GetComponent<CanvasRenderer>().mesh;

        [Fact]
        public void U6_ProceduralShapesBuildTheirMeshes()
        {
            var canvas = new GameObject("Canvas", typeof(RectTransform)).AddComponent<Canvas>();
            var filled = Ui<TaperedRectangle>(canvas.transform);
            filled.fill = true;
            filled.top = new TaperedRectangle.Side { distance = 10, pivot = 0.25f };
            var outline = Ui<TaperedRectangle>(canvas.transform);
            outline.borderThickness = 25;
            var poly = Ui<PolygonGraphicFill>(canvas.transform, 100, 100);
            poly.polygon = poly.gameObject.AddComponent<Polygon>();
            poly.polygon.sides = 6;
            poly.isOn = true;
            var text = Ui<TaperedRectangle>(canvas.transform);
            text.fill = true;
            text.color = Color.white;
            var grad = text.gameObject.AddComponent<UITextGradient>();
            grad.m_color1 = Color.red;
            grad.m_color2 = Color.blue;
            var skew = Ui<SkewedImage>(canvas.transform); // a parallelogram: the left edge leans by 10
            skew.UpdateSkewValues(new Vector4(10, 0, 0, 0));
            EngineHost.Step(2);

            var fm = MeshOf(filled);
            Assert.Equal(9, fm.vertexCount); // 8 outline points and the centre fan
            Assert.Equal(24, fm.triangles.Length);
            // The top edge at y 50, pushed out by distance 10, gives y 60.
            Assert.Contains(new Vector3(50, 60, 0), fm.vertices); // top point: pivot 0.25, pushed out 10
            var om = MeshOf(outline);
            Assert.Equal(16, om.vertexCount); // outer ring and inner ring at 0.75
            // The inner ring scales the outer corner (-100, 50) by 0.75 to give (-75, 37.5). Eight
            // segments with two triangles each make 16 triangles, which is 48 indices.
            Assert.Contains(new Vector3(-75, 37.5f, 0), om.vertices);
            Assert.Equal(48, om.triangles.Length);
            var pm = MeshOf(poly);
            Assert.Equal(6 * 3, pm.triangles.Length); // six pie slices around the centre
            Assert.Contains(Vector3.zero, pm.vertices);
            // A 100 wide polygon has radius 50, and the 0.01 slack allows for float rounding.
            Assert.All(pm.vertices, v => Assert.True(v.magnitude <= 50.01f));
            // The left edge's bottom moves to -100 - 10 and its top to -100 + 10. The right edge
            // keeps x 100.
            Assert.Equal(new[] { new Vector3(-110, -50), new Vector3(-90, 50), new Vector3(100, 50), new Vector3(100, -50) }, MeshOf(skew).vertices);
            var colors = MeshOf(text).colors;
            Assert.Contains(colors, c => c.r > 0.9f && c.b < 0.1f);
            Assert.Contains(colors, c => c.b > 0.9f && c.r < 0.1f);
            // Pointing down puts the apex at the bottom centre (0, -50) and the base on the top
            // edge.
            canvas.scaleFactor = 2; var tri = Ui<ResizeableTriangleGraphic>(canvas.transform); tri.direction = ResizeableTriangleGraphic.Direction.down; EngineHost.Step(2);
            var tm = MeshOf(tri);   // fills its 200 x 100 rect whatever the canvas scale
            Assert.Equal(new[] { new Vector3(-100, 50), new Vector3(0, -50), new Vector3(100, 50) }, System.Array.ConvertAll(tm.triangles, i => tm.vertices[i]));

            // state colours wrap: past the end to the first, below zero to the last
            Set(filled, "stateColors", new[] { Color.green, Color.yellow });
            filled.SetColorFromState(-1);
            Assert.Equal(Color.yellow, filled.color);
            filled.SetColorFromState(2);
            Assert.Equal(Color.green, filled.color);
        }

        [Fact]
        public void U6_RadialLayoutPlacesChildrenClockwiseFromTop()
        {
            var canvas = new GameObject("Canvas", typeof(RectTransform)).AddComponent<Canvas>();
            var group = Ui<RadialLayoutGroup>(canvas.transform, 200, 200);
            group.inFill = 50;
            var items = new RectTransform[4];
            for (int i = 0; i < 4; i++) items[i] = (RectTransform)Ui<LayoutElement>(group.transform, 20, 20).transform;
            var hidden = Ui<LayoutElement>(group.transform, 20, 20);
            hidden.ignoreLayout = true;
            hidden.transform.localPosition = new Vector3(5, 5, 0);
            group.CalculateRadial();
            // radius = 200 * 0.375 = 75 (inFill 50, margin 0)
            Assert.Equal(75f, items[0].localPosition.y, 3);
            // Clockwise from the top, the second child lands on the right, the third at the bottom
            // and the fourth on the left.
            Assert.Equal(75f, items[1].localPosition.x, 3);
            Assert.Equal(-75f, items[2].localPosition.y, 3);
            Assert.Equal(-75f, items[3].localPosition.x, 3);
            // The child with ignoreLayout keeps its hand-set position.
            Assert.Equal(new Vector3(5, 5, 0), hidden.transform.localPosition);
        }
    }
}
