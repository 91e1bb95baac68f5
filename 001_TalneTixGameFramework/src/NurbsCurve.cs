using Microsoft.Xna.Framework;
using System.Collections.Generic;

namespace TalneTix.GameFramework
{
    /// <summary>
    /// A rational B-spline. Each control point's W is its weight, and XYZ is its position. The knot
    /// count must equal Order + ControlPoints.Count, so the knots must be rebuilt after control
    /// points are added.
    /// </summary>
    public class NurbsCurve
    {
        public List<Vector4> ControlPoints;
        public List<float> Knots;
        public int Order;

        public NurbsCurve()
        {
            ControlPoints = new List<Vector4>();
            Knots = new List<float>();
            Order = 3;
        }

        public NurbsCurve(int order)
            : this()
        {
            Order = order;
        }

        /// <summary>
        /// Creates knots evenly distributed between the start and end control points (i.e: most NURBS uses).
        /// </summary>
        public void CreateEndpointUniformKnots()
        {
            Knots.Clear();

            // Example: Order 3 with 5 control points gives 8 knots [0,0,0,1,2,3,3,3]. The first
            // and last Order values repeat, which clamps the curve to its end control points.
            var numKnots = Order + ControlPoints.Count;

            var incValue = 0;
            for (var i = 0; i < numKnots; ++i)
            {
                if (i > Order - 1 && i < numKnots - Order + 1)
                {
                    incValue++;
                }
                Knots.Add(incValue);
            }
        }

        /// <summary>
        /// Creates a set of uniformly spaced knot values from 0 up to the number of knots minus one.
        /// </summary>
        public void CreateUniformKnots()
        {
            Knots.Clear();
            // Example: Order 3 with 4 points gives [0..6]. The curve does not pass through its end
            // points.
            var numKnots = Order + ControlPoints.Count;

            for (var i = 0; i < numKnots; ++i)
            {
                Knots.Add(i);
            }
        }

        /// <summary>
        /// Returns the appropriate t value to end at when evaluating the spline.
        /// </summary>
        public float GetEndT()
        {
            // With endpoint knots this is the final knot value, for example 3 in
            // [0,0,0,1,2,3,3,3].
            return Knots[Knots.Count - Order];
        }

        /// <summary>
        /// Returns the appropriate t value to start at when evaluating the spline.
        /// </summary>
        public float GetStartT()
        {
            // Example: Order 3 starts at Knots[2], which is 0 for endpoint knots and 2 for uniform
            // knots.
            return Knots[Order - 1];
        }

        /// <summary>
        /// The basis function. Supports the primary basis function by defining the default order to be the order of the spline.
        /// </summary>
        public float N(int i, float t)
        {
            return N(i, Order, t);
        }

        /// <summary>
        /// The basis function. N[i, p](t)
        /// </summary>
        public float N(int i, int order, float t)
        {
            // Order 1 basis function for typical B-splines
            if (order == 1)
            {
                // The second clause makes a zero-width span count as 1 when t sits exactly on a
                // repeated knot; the third makes the last non-empty span count at the final knot.
                if (t >= Knots[i] && t < Knots[i + 1] ||
                    (t == Knots[i] && t == Knots[i + 1]) ||
                    (Knots[i] < t && t == Knots[i + 1] && t == Knots[Knots.Count - 1]))
                {
                    return 1;
                }
                return 0;
            }

            // Denominator is zero, so term is zero.
            var denominator = Knots[i + order - 1] - Knots[i];
            float rightTerm;
            // The recursion depth equals order, and each level calls itself twice, so the cost
            // grows as 2^order per evaluation.
            if (denominator == 0)
            {
                rightTerm = 0;
            }
            else
            {
                rightTerm = (t - Knots[i]) / denominator * N(i, order - 1, t);
            }

            denominator = Knots[i + order] - Knots[i + 1];
            float leftTerm;
            if (denominator == 0)
            {
                leftTerm = 0;
            }
            else
            {
                leftTerm = (Knots[i + order] - t) / denominator * N(i + 1, order - 1, t);
            }

            return rightTerm + leftTerm;
        }

        public void Plot(GameObject parent, Vector4 color, float stepSize)
        {
            var startT = GetStartT();
            var endT = GetEndT();

            var curvePoint = Sample(startT);
            // Float accumulation of t can step past endT, so the final point may be skipped. A
            // smaller stepSize reduces that gap.
            for (var t = startT + stepSize; t <= endT; t += stepSize)
            {
                var nextPoint = Sample(t);
                // A new LineSegment is created under parent on every call, so replotting adds
                // duplicate segments.
                var curveSegment = new LineSegment(parent);
                curveSegment.Color = color;

                curveSegment.PointA = curvePoint;
                curveSegment.PointB = nextPoint;

                curvePoint = nextPoint;
            }
        }

        public void PlotAllBasis(GameObject parent, Vector4 color, float stepSize)
        {
            for (var i = 0; i < ControlPoints.Count; ++i)
            {
                PlotBasis(i, parent, color, stepSize);
            }
        }

        public void PlotBasis(int i, GameObject parent, Vector4 color, float stepSize)
        {
            // This spans the whole knot vector rather than the start and end T values, so the
            // basis is drawn over its full support. X is advanced by stepSize, so the graph starts
            // at x = 0.
            var startT = Knots[0];
            var endT = Knots[Knots.Count - 1];

            var beginPoint = Vector3.Zero;
            beginPoint.Y = R(i, startT);
            for (var t = startT + stepSize; t <= endT; t += stepSize)
            {
                var nextPoint = Vector3.Zero;
                nextPoint.X = beginPoint.X + stepSize;
                nextPoint.Y = R(i, t);

                var curveSegment = new LineSegment(parent);
                curveSegment.Color = color;

                curveSegment.PointA = beginPoint;
                curveSegment.PointB = nextPoint;

                beginPoint = nextPoint;
            }
        }

        /// <summary>
        /// Rational basis function: R_i = w_i * N_i / sum_j(w_j * N_j).
        /// </summary>
        public float R(int i, float t)
        {
            // Summation over all basis functions.
            float n = 0;
            float numerator = 0;
            for (var j = 0; j < ControlPoints.Count; j++)
            {
                var leftTerm = N(j, Order, t);
                if (j == i)
                {
                    numerator = leftTerm;
                }

                n = n + ControlPoints[j].W * leftTerm;
            }

            // Scale this Basis function.
            var scalar = ControlPoints[i].W / n;
            // When every basis term is zero at t, the sum is zero and 1 is returned in place of
            // the division result.
            if (float.IsInfinity(scalar) || float.IsNaN(scalar))
            {
                return 1;
            }

            return scalar * numerator;
        }

        /// <summary>
        /// The points are weighted by R, so W acts only as a weight and is never added into the
        /// position.
        /// </summary>
        public Vector3 Sample(float t)
        {
            var pointSample = Vector3.Zero;

            for (var i = 0; i < ControlPoints.Count; ++i)
            {
                var term = R(i, t);
                var controlPoint = ControlPoints[i];

                pointSample.X += controlPoint.X * term;
                pointSample.Y += controlPoint.Y * term;
                pointSample.Z += controlPoint.Z * term;
            }

            return pointSample;
        }
    }
}
