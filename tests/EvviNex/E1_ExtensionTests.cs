/*
 * Exercises the EvviNex extension library in a single pass: number and time formatting, hex
 * colors, list index wrapping, range mapping, parsing with defaults, subscribing to an event once,
 * JSON and byte-array round trips, and GameObject, Transform and RectTransform helpers. Each
 * assertion pins an exact output, so its inputs document the rounding and edge behavior the game
 * relies on.
 */
using System;
using System.Collections.Generic;
using EvviNex;
using UnityEngine;
using Xunit;

namespace Tests.EvviNexLib
{
    public class E1_Tests : EngineTest
    {
        [Serializable] public class Item { public int id; public string name; }

        [Fact]
        public void E1_ExtensionLibraryServesTheGame()
        {
            // ConvertEx: short numbers, ordinals, clock strings
            Assert.Equal("15.3K", 15250.TruncateNumberToString());
            // 15250 becomes 15.25 thousand and rounds to 15.3K; 1,600,000 becomes 1.6M.
            Assert.Equal("1.6M", 1600000L.TruncateNumberToString());
            // Values below ten thousand are printed in full.
            Assert.Equal("9999", 9999.TruncateNumberToString());
            Assert.Equal("Negative", (-3).TruncateNumberToString());
            // 11 takes "th" despite ending in 1, while 112 and 23 follow their last digits.
            Assert.Equal(new[] { "1st", "2nd", "3rd", "11th", "112th", "23rd" }, Array.ConvertAll(new[] { 1, 2, 3, 11, 112, 23 }, i => i.Ordinal()));
            Assert.Equal("01:02:03", new TimeSpan(1, 2, 3).TimeSpanToString(2, 2, 2));
            // ColorEx: hex both ways, and blend
            var c = "#FF8000".HexToColor();
            // A six-digit input gains full alpha, printed as the trailing FF.
            Assert.Equal("FF8000FF", ColorEx.ColorToHex(c));
            Assert.Equal(Color.black, "12".HexToColor()); // too short: logged, black
            // Blend factor 0 gives mid-gray, compared with IsColorEqual rather than exact
            // equality.
            Assert.True(ColorEx.BlendColors(0f, Color.white, Color.black).IsColorEqual(new Color(0.5f, 0.5f, 0.5f, 1f)));
            // CollectionEx / MathEx / ValueEx
            var list = new List<int> { 4, 5, 6 };
            // Wrapping is modular in both directions: -1 maps to the last index, 2, of a
            // three-item list, and 3 maps back to 0.
            Assert.Equal(2, (-1).WrapIndex(list));
            Assert.Equal(0, 3.WrapIndex(list));
            // 5 is halfway through 0–10, so it maps to 50 in 0–100.
            Assert.Equal(50, MathEx.ConvertRange(0, 10, 0, 100, 5));
            Assert.Equal(7, "x7".TryParse(7));
            Assert.Equal(42, "42".TryParse(0));
            // EventEx.AddOnce subscribes a handler once
            int calls = 0; Action a = null; Action h = () => calls++;
            // The handler is added twice, but a single invoke counts one call.
            EventEx.AddOnce(ref a, h); EventEx.AddOnce(ref a, h); a();
            Assert.Equal(1, calls);
            // JsonHelper round trip of an array
            var json = JsonHelper.ToJson(new[] { new Item { id = 1, name = "a" }, new Item { id = 2, name = "b" } });
            var back = JsonHelper.FromJson<Item>(json);
            Assert.Equal(new[] { 1, 2 }, Array.ConvertAll(back, i => i.id));
            Assert.Equal("b", JsonEx.FromJson<Item>(JsonEx.ToJson(back[1], false), false).name);
            // The non-ASCII character has to survive the trip through bytes.
            Assert.Equal("Zoë", new[] { new Item { name = "Zoë" } }.SerializeToByteArray().DeserializeArrayFromByteArray<Item>()[0].name);
            // Unity-object extensions
            var root = new GameObject("root");
            var kid = new GameObject("kid"); kid.transform.SetParent(root.transform);
            new GameObject("kid2").transform.SetParent(root.transform);
            // Only direct children are counted, so the result is 2.
            Assert.Equal(2, root.GetAllDirectChildren().Length);
            root.SetLayer(5);
            // Setting the root's layer also reaches its child.
            Assert.Equal(5, kid.layer);
            var b = root.AddComponentIfNoneExists<BoxCollider>();
            // A second call returns the existing collider instead of adding another.
            Assert.Same(b, root.AddComponentIfNoneExists<BoxCollider>());
            kid.transform.SetXPosition(3f);
            Assert.Equal(3f, kid.transform.position.x);
            var rt = RectTransformEx.CreateNewRectTransformGameObject("rt", root.transform);
            rt.anchoredPosition = new Vector2(10, 20);
            // The snapshot is taken at (10, 20) and restores that position after it is zeroed.
            var saved = new RectTransformData(rt);
            rt.anchoredPosition = Vector2.zero;
            saved.SetRectTransfomWithData(rt);
            Assert.Equal(new Vector2(10, 20), rt.anchoredPosition);
            rt.sizeDelta = new Vector2(100, 100); var box = RectTransformEx.CreateNewRectTransformGameObject("box", rt);
            box.anchorMin = box.anchorMax = new Vector2(0, 1); box.anchoredPosition = new Vector2(10, -20); // top-left anchored
            box.SetPosX(5); // the anchored Y stays
            Assert.Equal(new Vector2(5, -20), box.anchoredPosition);
        }
    }
}
