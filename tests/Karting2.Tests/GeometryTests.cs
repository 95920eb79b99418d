/*
 * Builds a collision domain and a triangle mesh from the geometry library and checks that the mesh
 * also serves as its triangle-mesh interface.
 */
using DigitalRune.Geometry.Collisions;
using DigitalRune.Geometry.Meshes;
using Xunit;

namespace Karting2.Tests
{
    public class GeometryTests
    {
        [Fact]
        public void ReadmeExampleCreatesTheGeometryClasses()
        {
            var domain = new CollisionDomain();
            var mesh = new TriangleMesh();
            ITriangleMesh asInterface = mesh;
            Assert.NotNull(domain);
            Assert.Same(mesh, asInterface);
        }
    }
}
