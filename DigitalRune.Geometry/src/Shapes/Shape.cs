namespace DigitalRune.Geometry.Shapes
{
    /// <summary>
    /// Base class of the geometric shapes.
    /// </summary>
    public abstract class Shape
    {
    }
}
