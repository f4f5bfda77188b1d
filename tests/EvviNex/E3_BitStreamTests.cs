/*
 * Writes one bit stream of mixed values, then reads them back in the same order and checks each
 * value. It then checks that UList keeps order through sort and remove, and that Pool hands freed
 * objects back last-in first-out.
 */
using System;
using System.Collections.Generic;
using System.Text;
using u;
using UnityEngine;
using Xunit;

namespace Tests.EvviNexLib
{
    public class E3_Tests : EngineTest
    {
        [Fact]
        public void E3_BitStreamsRoundTripAndPoolsReuse()
        {
            var w = new BitStreamWriter();
            w.WriteInt(-5, 8); w.WritePackedInt(300); w.WritePackedInt(0); w.WriteBool(true);
            w.WriteFraction(-2.25f, 4, 4); w.WriteNormalized(0.5f, 9); w.WriteUNormalized(0.25f, 8);
            w.WritePosition(new Vector3(1.5f, -100.25f, 600f)); // z beyond +-512 is clamped
            var q = Quaternion.Euler(10, 50, 0);
            w.WriteRotation(new Quaternion(-q.x, -q.y, -q.z, -q.w)); // same rotation, w < 0
            w.WriteEulerAngle(-90f);
            // A one-bit bool followed by packed 300 measures 20 bits, so the packed form of 300
            // takes 19 bits.
            Assert.Equal(1 + 19, new Func<int>(() => { var p = new BitStreamWriter(); p.WriteBool(false); p.WritePackedInt(300); return p.GetBitLength(); })());

            // Reads follow the writes in the same order and with the same bit widths.
            var r = new BitStreamReader(w.GetBuffer());
            Assert.Equal(-5, r.ReadInt(8));
            Assert.Equal(300, r.ReadPackedInt());
            Assert.Equal(0, r.ReadPackedInt());
            Assert.True(r.ReadBool());
            Assert.Equal(-2.25f, r.ReadFraction(4, 4));
            Assert.Equal(0.5f, r.ReadNormalized(9), 2);
            Assert.Equal(0.25f, r.ReadUNormalized(8), 2);
            var p3 = r.ReadPosition();
            Assert.Equal(1.5f, p3.x); Assert.Equal(-100.25f, p3.y); Assert.True(p3.z > 511f && p3.z < 512f);
            var rq = r.ReadRotation();
            Assert.True(Quaternion.Angle(q, rq) < 1f);
            Assert.Equal(Mathf.PI / 2, Quaternion.Euler(0, 90, 0).GetPureTurn(), 3); // a quarter turn about Y, in radians
            // The -90 degrees written earlier reads back as 270, so the angle comes back in the 0
            // to 360 range.
            Assert.Equal(270f, r.ReadEulerAngle(), 0);
            // Every written bit has been consumed, so the reader counts as used up.
            r.AssertUsedUp();
            Assert.True(r.isUsedUp);
            // One byte holds only 8 bits, so a 9-bit read runs past the end.
            Assert.Throws<InvalidOperationException>(() => { var e = new BitStreamReader(new byte[1]); e.ReadUInt(9); });

            // UList grows from the array pool and keeps order
            var ul = new UList<int>(new[] { 3, 1, 2 });
            ul.Add(5); ul.Sort(); ul.Remove(1);
            Assert.Equal(new[] { 2, 3, 5 }, ul.ToArray());
            Assert.Equal(1, ul.IndexOf(3));
            ul.Dispose();
            Assert.Equal(0, ul.Count);

            // Pool hands freed objects back last-in first-out; Free clears them
            var a = new List<string> { "x" }; var b = new List<string> { "y" };
            // a is freed first and b second, so b sits on top of the pool.
            a.Free(); b.Free();
            Assert.Same(b, Pool<List<string>>.Alloc());
            Assert.Same(a, Pool<List<string>>.Alloc());
            Assert.Empty(a);
            Assert.NotSame(a, Pool<List<string>>.Alloc()); // empty pool makes a new one
            var sb = new StringBuilder("abc"); sb.Free();
            Assert.Equal(0, Pool<StringBuilder>.Alloc().Length);
        }
    }
}
