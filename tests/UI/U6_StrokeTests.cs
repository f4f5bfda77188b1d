/*
 * Checks that a rect stroke with a bottom-left pivot stays inside its 100 x 40 rect, spanning (0,
 * 0) to (100, 40), and that its inner corners sit one thickness inside.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests.UI
{
    public class U6_StrokeTests : EngineTest
    {
        [Fact]
        public void U6_StrokeOutlinesItsRectFromACornerPivot()
        {
            var canvas = new GameObject("Canvas", typeof(RectTransform)).AddComponent<Canvas>();
            var rt = (RectTransform)new GameObject("frame", typeof(RectTransform)).transform;
            rt.SetParent(canvas.transform, false);
            // A zero pivot puts the local origin at the bottom-left corner, so every vertex
            // coordinate is non-negative.
            rt.sizeDelta = new Vector2(100, 40); rt.pivot = Vector2.zero;
            var stroke = rt.gameObject.AddComponent<RectGraphicStroke>();
            stroke.thickness = 2;
            EngineHost.Step(2);

            var v = rt.GetComponent<CanvasRenderer>().mesh.vertices;
            Assert.Equal((0f, 100f, 0f, 40f), (v.Min(p => p.x), v.Max(p => p.x), v.Min(p => p.y), v.Max(p => p.y)));
            Assert.Contains(new Vector3(2, 38), v); // the left edge's inner top corner, one thickness in
        }
    }
}
