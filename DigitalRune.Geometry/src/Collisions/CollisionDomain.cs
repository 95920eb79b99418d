/*
 * Defines a collision domain type that holds only one read-only flag.
 */
using Microsoft.Xna.Framework;

namespace DigitalRune.Geometry.Collisions
{
    public class CollisionDomain
    {
        private readonly bool Execute;
    }
}
