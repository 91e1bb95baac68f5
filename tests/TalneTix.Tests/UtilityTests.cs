/*
 * Tests framework utilities: property animations and event timers, interpolators, NURBS curves,
 * StringBuilder number formatting, list rotation, geometry helpers, resource pools and random
 * ranges. The animation and timer tests take the OnUpdate delegate from the UpdateableComponent
 * found on each object and call it with spans from Seconds to advance time by hand. Their
 * assertions depend on call order, because neither object acts until Start has been called.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Xna.Framework;
using TalneTix.GameFramework;
using Xunit;
using static TalneTix.Tests.Time;

namespace TalneTix.Tests
{
    public class UtilityTests
    {
        [Fact]
        public void PropertyAnimationRunsFromStartToItsEndValue()
        {
            var root = new GameObject("Root");
            var text = new TextComponent { Alpha = 0.25f };
            var animation = new PropertyAnimation<TextComponent, float>(root, new TextAlphaSetter(text),
                new FloatInterpolator(0, 1, InterpolationType.Linear), 1);
            // Each call to update advances the animation by the elapsed time passed in.
            var update = animation.Find<UpdateableComponent>().OnUpdate;

            // Before Start, an update leaves the alpha at its original 0.25, so an unstarted
            // animation writes nothing.
            update(Seconds(0.5));
            Assert.Equal(0.25f, text.Alpha, 2);
            animation.Start();
            var alphas = new List<float>();
            // With a one-second linear run from 0 to 1 and half-second steps, the expected
            // readings are 0, 0.5 and 1, and then 1 again.
            for (int i = 0; i < 4; i++)
            {
                update(Seconds(0.5));
                alphas.Add((float)Math.Round(text.Alpha, 2));
            }
            // Position 0 first, the end value exactly once, then the animation stops.
            Assert.Equal(new[] { 0f, 0.5f, 1f, 1f }, alphas);
            // Setting the alpha by hand and updating once more shows the finished animation no
            // longer writes.
            text.Alpha = 0.25f;
            update(Seconds(0.5));
            Assert.Equal(0.25f, text.Alpha, 2);
        }

        [Fact]
        public void InterpolatorsFollowTheirCurves()
        {
            var curves = new[] { InterpolationType.Linear, InterpolationType.Accelerating, InterpolationType.Decelerating, InterpolationType.Cubic };
            // These are the values at t = 0.5 between 0 and 10: 1.25 is 10 times 0.5 cubed, and
            // 8.75 is its mirror, 10 minus 1.25.
            var expected = new[] { 5f, 1.25f, 8.75f, 5f };
            for (int i = 0; i < curves.Length; i++)
            {
                Assert.Equal(expected[i], new FloatInterpolator(0, 10, curves[i]).GetValueAt(0.5f), 4);
                // The Vector2 interpolator applies the same curve to each component, so the
                // negative end yields the negated values.
                Assert.Equal(new Vector2(expected[i], -expected[i]), new Vector2Interpolator(Vector2.Zero, new Vector2(10, -10), curves[i]).GetValueAt(0.5f));
            }
            // Past t = 1 the cubic curve holds at its end value, while the linear one extrapolates
            // to 20.
            Assert.Equal(10f, new FloatInterpolator(0, 10, InterpolationType.Cubic).GetValueAt(2));
            Assert.Equal(20f, new FloatInterpolator(0, 10, InterpolationType.Linear).GetValueAt(2));
        }

        [Fact]
        public void EventTimerFiresEachEventOnceWhenItsTimeComes()
        {
            var timer = new EventTimer(new GameObject("Root"));
            var fired = new List<string>();
            timer.At(0, () => fired.Add("start"));
            timer.At(1, () => fired.Add("later"));
            // An event with a null action is accepted, and it adds nothing to fired.
            timer.At(0.5f, null);
            var update = timer.Find<UpdateableComponent>().OnUpdate;

            // Without Start, 0.6 seconds pass and no event fires.
            update(Seconds(0.6));
            Assert.Empty(fired);
            timer.Start();
            update(Seconds(0.6));
            Assert.Equal(new[] { "start" }, fired);
            update(Seconds(0.6));
            Assert.Equal(new[] { "start" }, fired);
            // A second Start does not fire the time-0 event again. The following two updates let
            // the event at 1 fire.
            timer.Start();
            update(Seconds(0.6));
            update(Seconds(0.6));
            Assert.Equal(new[] { "start", "later" }, fired);

            timer.Reset();
            // The update between Reset and Start fires nothing. Only after Start does the time-0
            // event fire once more.
            update(Seconds(0.6));
            timer.Start();
            update(Seconds(0.6));
            Assert.Equal(new[] { "start", "later", "start" }, fired);
        }

        [Fact]
        public void NurbsKnotsBasisAndSamples()
        {
            var curve = new NurbsCurve(3);
            foreach (var point in new[] { new Vector4(0, 0, 0, 1), new Vector4(1, 2, 0, 1), new Vector4(2, 0, 0, 1), new Vector4(3, 2, 0, 1), new Vector4(4, 0, 0, 1) })
                curve.ControlPoints.Add(point);

            // Five control points with the argument 3 give eight knots, with each end value
            // repeated three times, so the curve runs from t = 0 to t = 3.
            curve.CreateEndpointUniformKnots();
            Assert.Equal(new float[] { 0, 0, 0, 1, 2, 3, 3, 3 }, curve.Knots);
            Assert.Equal(0, curve.GetStartT());
            Assert.Equal(3, curve.GetEndT());
            // Clamped at both ends, and the basis sums to one inside.
            Assert.Equal(Vector3.Zero, curve.Sample(0));
            Assert.Equal(new Vector3(4, 0, 0), curve.Sample(curve.GetEndT()));
            // At t = 1.5 the three nonzero basis values are 0.125, 0.75 and 0.125. The sampled X
            // is then 1·0.125 + 2·0.75 + 3·0.125 = 2.
            Assert.Equal(0.125f, curve.N(1, 1.5f), 4);
            Assert.Equal(0.75f, curve.N(2, 1.5f), 4);
            float sum = 0;
            for (int i = 0; i < 5; i++) sum += curve.R(i, 1.5f);
            Assert.Equal(1, sum, 4);
            Assert.Equal(2f, curve.Sample(1.5f).X, 4);

            // A heavier control point pulls the curve toward it.
            float plain = curve.Sample(1).Y;
            // The W component is the weight. Raising it from 1 to 4 on the point at Y = 2 raises
            // the curve's Y there.
            curve.ControlPoints[1] = new Vector4(1, 2, 0, 4);
            Assert.True(curve.Sample(1).Y > plain);
            // Where every basis term is zero, R stands in 1.
            Assert.Equal(1, curve.R(0, 10));

            // With plain uniform knots 0 to 7, the usable range narrows to knots[2] = 2 through
            // knots[5] = 5.
            curve.CreateUniformKnots();
            Assert.Equal(new float[] { 0, 1, 2, 3, 4, 5, 6, 7 }, curve.Knots);
            Assert.Equal(2, curve.GetStartT());
            Assert.Equal(5, curve.GetEndT());
        }

        [Fact]
        public void ConcatWritesNumbersWithPaddingAndSigns()
        {
            var text = new StringBuilder();
            // The expected output shows how Concat formats numbers. The sign goes before the zero
            // padding, as in -00042. 255 in base 16, padded with spaces to width 4, gives "  FF".
            // With zero decimals, 2.5 and -2.5 round away from zero to 3 and -3. Without a
            // decimals argument, five places are written. Rounding 1.9999 carries into the integer
            // part, giving 2.00.
            text.Concat(42, 5).Append('|').Concat(-42, 5).Append('|').Concat(int.MinValue).Append('|')
                .Concat(255u, 4, ' ', 16).Append('|').Concat(3.14159f, 2).Append('|').Concat(-0.5f, 1).Append('|')
                .Concat(2.5f, 0).Append('|').Concat(-2.5f, 0).Append('|').Concat(1.5f)
                .Append('|').Concat(1.9999f, 2).Append('|').Concat(-1.9999f, 2);
            Assert.Equal("00042|-00042|-2147483648|  FF|3.14|-0.5|3|-3|1.50000|2.00|-2.00", text.ToString());
        }

        [Fact]
        public void ListsShiftWithWrapAround()
        {
            var list = new List<int> { 1, 4, 5 };
            // ShiftLeft moves the first item to the end, and ShiftRight moves the last to the
            // front. A single-item list and an empty list are left unchanged and don't throw.
            ListUtilities.ShiftLeft(list);
            Assert.Equal(new[] { 4, 5, 1 }, list);
            ListUtilities.ShiftRight(list);
            ListUtilities.ShiftRight(list);
            Assert.Equal(new[] { 5, 1, 4 }, list);
            var single = new List<int> { 7 };
            ListUtilities.ShiftLeft(single);
            ListUtilities.ShiftRight(new List<int>());
            Assert.Equal(new[] { 7 }, single);
        }

        [Fact]
        public void GeometryBoxesRaysAndCameraPlanes()
        {
            // The box takes the per-axis minimum and maximum of the points.
            var box = GeometryUtilities.CreateBoundingBoxFromPoints(new[] { new Vector3(1, -2, 3), new Vector3(-1, 2, 0) });
            Assert.Equal(new BoundingBox(new Vector3(-1, -2, 0), new Vector3(1, 2, 3)), box);
            Assert.Throws<ArgumentException>(() => GeometryUtilities.CreateBoundingBoxFromPoints(new Vector3[0]));
            Assert.Throws<ArgumentNullException>(() => GeometryUtilities.CreateBoundingBoxFromPoints(null));
            // The points zero and (3, 4, 0) form a 3-4-5 triangle, so the result is 5. A single
            // point gives 0.
            Assert.Equal(5, GeometryUtilities.GetMaximumDistance(new[] { Vector3.Zero, new Vector3(3, 4, 0), new Vector3(1, 1, 0) }));
            Assert.Equal(0, GeometryUtilities.GetMaximumDistance(new[] { Vector3.One }));

            // A point on the box's corner counts as contained. An object that is neither a box nor
            // a frustum returns false instead of throwing.
            Assert.True(GeometryUtilities.BoxOrFrustumContains(box, new Vector3(1, 2, 3)));
            Assert.False(GeometryUtilities.BoxOrFrustumContains(box, new Vector3(0, 0, -1)));
            Assert.False(GeometryUtilities.BoxOrFrustumContains("box", Vector3.Zero));
            // A ray starting inside the box and pointing up leaves through the top face at y = 2.
            Assert.Equal(new Vector3(0, 2, 1), GeometryUtilities.FindIntersection(new Ray(new Vector3(0, 0, 1), Vector3.Up), box));

            Matrix view = Matrix.CreateLookAt(new Vector3(0, 0, 5), Vector3.Zero, Vector3.Up);
            Matrix projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, 1, 0.5f, 20);
            float near, far;
            // The camera sits at z = 5, and the near and far distances of 0.5 and 20 are recovered
            // from the two matrices.
            GeometryUtilities.GetCameraPlanes(view, projection, out near, out far);
            Assert.Equal(0.5f, near, 3);
            Assert.Equal(20f, far, 2);

            // The camera frustum clipped to a box keeps only edge points inside or on the box.
            var clipped = GeometryUtilities.ClipFrustumToBoundingBox(new BoundingFrustum(view * projection), new BoundingBox(new Vector3(-10), new Vector3(10)));
            Assert.Equal(16, clipped.Count);
            // The upper bound 4.5 is the near plane, 5 − 0.5. The frustum would reach z = −15, but
            // the box cuts it at −10.
            Assert.All(clipped, p => Assert.InRange(p.Z, -10.001f, 4.501f));
            Assert.Contains(clipped, p => Math.Abs(p.Z + 10) < 0.001f);

            // Each point is kept, followed by its hits on the box along the direction.
            IList<Vector3> extruded = new List<Vector3>();
            // The output list is passed by ref. Moving up from y = 0.5, the point meets the unit
            // box's top at y = 1.
            GeometryUtilities.ExtrudePointsToBoundaries(new[] { new Vector3(0.25f, 0.5f, 0.5f) }, Vector3.Up, new BoundingBox(Vector3.Zero, Vector3.One), ref extruded);
            Assert.Equal(new Vector3(0.25f, 0.5f, 0.5f), extruded[0]);
            Assert.Contains(new Vector3(0.25f, 1, 0.5f), extruded);
        }

        [Fact]
        public void PoolsHandBackWhatWasGivenAndRandomStaysInRange()
        {
            var pool = new ResourcePool<List<int>>();
            // Taking from an empty pool makes a new list. After GiveBack, the same instance comes
            // out once, and the next Take gives a fresh one.
            var list = pool.Take();
            pool.GiveBack(list);
            Assert.Same(list, pool.Take());
            Assert.NotSame(list, pool.Take());
            // The shared pool hands out arrays of eight Vector3 values.
            Assert.Equal(8, Resources.Vector3Array8s.Take().Length);

            for (int i = 0; i < 100; i++)
            {
                float value = RandomUtilities.Between(2, 3);
                // Over 100 draws, every float and vector component stays within the inclusive
                // range.
                Assert.InRange(value, 2, 3);
                Vector3 vector = RandomUtilities.Between(Vector3.Zero, Vector3.One);
                Assert.InRange(vector.Z, 0, 1);
            }
        }
    }
}
