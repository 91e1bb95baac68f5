/*
 * Builds a view matrix from the origin looking along the negated light direction, with world up.
 */
using Microsoft.Xna.Framework;

namespace TalneTix.GameFramework
{
    public class ShadowUtilities
    {
        public static Matrix GetUniformView(CameraComponent camera, Vector3 lightDirection)
        {
            return Matrix.CreateLookAt(Vector3.Zero, -lightDirection, Vector3.Up);
        }
    }
}
