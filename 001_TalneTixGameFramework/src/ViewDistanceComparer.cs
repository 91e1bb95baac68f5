/*
 * Orders instance parameters nearest first by the squared distance from ViewPosition to each
 * transform's translation; squaring skips the square root without changing the order.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace TalneTix.GameFramework
{
    public class ViewDistanceComparer : IComparer<InstanceParameters>
    {
        public ViewDistanceComparer()
        {
            ViewPosition = Vector3.Zero;
        }

        public int Compare(InstanceParameters x, InstanceParameters y)
        {
            // Identical transforms compare equal without any distance being computed.
            if (x.Transform == y.Transform)
                return 0;

            var xDist = (x.Transform.Translation - this.ViewPosition).LengthSquared();
            var yDist = (y.Transform.Translation - this.ViewPosition).LengthSquared();

            if (xDist < yDist)
                return -1;
            else if (xDist > yDist)
                return 1;
            else
                return 0;
        }

        public Vector3 ViewPosition;
    }
}
