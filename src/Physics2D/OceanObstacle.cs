using System;
using System.Runtime.CompilerServices;

namespace Evolution.Physics2D
{
    /// <summary>
    /// Obstáculo estático do ambiente marinho (recifes, formações rochosas, fendas de ventilação).
    /// Trata colisões físicas de junções (VerletJoint) e correntes verticais por fendas.
    /// </summary>
    public sealed class OceanObstacle
    {
        public Vector2D Position;
        public double Radius;
        public ObstacleType Type;
        public double CurrentStrength;

        public OceanObstacle(Vector2D position, double radius, ObstacleType type = ObstacleType.RockCircle, double currentStrength = 0.0)
        {
            Position = position;
            Radius = radius;
            Type = type;
            CurrentStrength = currentStrength;
        }

        /// <summary>
        /// Resolve colisão mecânica com a junção elástica da criatura e fendas hidrotermais.
        /// </summary>
        public void ResolveCollision(VerletJoint joint)
        {
            Vector2D diff = joint.Position - Position;
            double dist2 = diff.LengthSquared;
            double minDist = Radius + joint.Radius;

            // The 1e-6 lower bound skips a joint sitting exactly at the centre, where the push
            // direction is undefined. That joint stays embedded.
            if (dist2 < minDist * minDist && dist2 > 1e-6)
            {
                double dist = Math.Sqrt(dist2);
                Vector2D normal = diff / dist;
                double overlap = minDist - dist;

                // Correção de posição imediata
                joint.Position += normal * overlap;

                // Resposta de impacto com absorção (0.75) e quique mecânico residual
                Vector2D vel = joint.Velocity;
                double vn = Vector2D.Dot(vel, normal);
                // Only inbound velocity is reflected. Example: inbound speed 10 leaves at 2
                // outward, with 75% of the tangential speed kept.
                if (vn < 0.0)
                {
                    Vector2D vTangent = vel - normal * vn;
                    joint.Velocity = vTangent * 0.75 + normal * (-vn * 0.20);
                }
            }

            // Propulsão hidrotermal por chaminés de ventilação profunda
            if (Type == ObstacleType.DeepVent && dist2 < (Radius * 2.5) * (Radius * 2.5))
            {
                // Aplica força vertical direta de convecção
                joint.AddForce(new Vector2D(0.0, -CurrentStrength));
            }
        }
    }
}
