namespace DigitalRune.Geometry.Meshes
{
    /// <summary>
    /// A mesh made of triangles.
    /// </summary>
    public interface ITriangleMesh
    {
    }
}
