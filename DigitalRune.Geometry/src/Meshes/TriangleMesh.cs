/*
 * Declares a serializable, sealed triangle mesh implementing ITriangleMesh, holding one static
 * shape.
 */
using System;
using DigitalRune.Geometry.Shapes;

namespace DigitalRune.Geometry.Meshes
{
    [Serializable]
    public sealed class TriangleMesh : ITriangleMesh
    {
        /// <summary>
        /// Static, so every mesh shares one value, and serialization does not store it.
        /// </summary>
        private static Shape _shape;
    }
}
