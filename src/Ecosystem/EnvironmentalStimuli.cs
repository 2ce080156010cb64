/*
 * Holds the moving features of the world and answers per-position queries about them. Update
 * drifts the eddies and thermal pockets with wall bounces and steers each hazard along its
 * waypoint loop. GetCurrentAt adds a global tidal current to every eddy's local swirl,
 * GetThermalMultiplierAt returns the burn factor of the first pocket covering a point, and
 * ApplyHazardInteractions damages and pushes creatures near each hazard. All features are created
 * from the world size in the constructor, and their positions change only through Update.
 */
using System;
using System.Collections.Generic;
using Evolution.Config;
using Evolution.Organism;
using Evolution.Physics2D;

namespace Evolution.Ecosystem
{
    public sealed class OceanEddy
    {
        public Vector2D Center;
        public double Radius;
        public double AngularVelocity; // positive = counter-clockwise, negative = clockwise
        public Vector2D DriftVelocity;
        public double MaxSpeed; // Configurable maximum orbital speed

        public OceanEddy(Vector2D center, double radius, double angularVelocity, Vector2D drift, double maxSpeed = 25.0)
        {
            Center = center;
            Radius = radius;
            AngularVelocity = angularVelocity;
            DriftVelocity = drift;
            MaxSpeed = maxSpeed;
        }

        public void Update(double dt, double worldWidth, double worldHeight)
        {
            Center += DriftVelocity * dt;

            // Boundary bounce
            if (Center.X < Radius * 0.5) DriftVelocity = new Vector2D(Math.Abs(DriftVelocity.X), DriftVelocity.Y);
            else if (Center.X > worldWidth - Radius * 0.5) DriftVelocity = new Vector2D(-Math.Abs(DriftVelocity.X), DriftVelocity.Y);

            if (Center.Y < Radius * 0.5) DriftVelocity = new Vector2D(DriftVelocity.X, Math.Abs(DriftVelocity.Y));
            else if (Center.Y > worldHeight - Radius * 0.5) DriftVelocity = new Vector2D(DriftVelocity.X, -Math.Abs(DriftVelocity.Y));
        }

        /// <summary>
        /// Computes linear velocity for a specific world position inside the vortex.
        /// </summary>
        public Vector2D GetVelocityAt(Vector2D pos)
        {
            Vector2D r = pos - Center;
            double distSq = r.LengthSquared;
            // Points outside the radius get no flow. So do points within 0.01 of the centre, where
            // the tangent below would divide by a near-zero distance.
            if (distSq >= Radius * Radius || distSq < 1e-4) return Vector2D.Zero;

            double dist = Math.Sqrt(distSq);
            double strengthFactor = dist / Radius; // 0 at center, 1 at radius edge

            // Parabolic strength profile: rises from center, peaks at 50% radius, falls to 0 at radius
            // Formula: 4 * s * (1 - s) ensures zero at boundaries (continuous flow)
            double parabolic = 4.0 * strengthFactor * (1.0 - strengthFactor);
            // Angular velocity times distance is shaped by the parabola and then clamped. With
            // radius 540, angular velocity 0.45 and a point at 270, the profile is 1, so the raw
            // speed of 121.5 is cut to the default MaxSpeed of 25. A negative angular velocity
            // gives a negative speed, which reverses the tangent.
            double speed = Math.Clamp(AngularVelocity * dist * parabolic, -MaxSpeed, MaxSpeed);

            // Tangential vector (counter-clockwise: perpendicular to radial displacement)
            Vector2D tangential = new Vector2D(-r.Y / dist, r.X / dist);
            return tangential * speed;
        }
    }

    public sealed class ThermalPocket
    {
        public Vector2D Center;
        public double Radius;
        public double MetabolicBurnMultiplier;
        public Vector2D DriftVelocity;

        public ThermalPocket(Vector2D center, double radius, double burnMultiplier, Vector2D drift)
        {
            Center = center;
            Radius = radius;
            MetabolicBurnMultiplier = burnMultiplier;
            DriftVelocity = drift;
        }

        public void Update(double dt, double worldWidth, double worldHeight)
        {
            Center += DriftVelocity * dt;

            // Boundary bounce
            if (Center.X < 150) DriftVelocity = new Vector2D(Math.Abs(DriftVelocity.X), DriftVelocity.Y);
            else if (Center.X > worldWidth - 150) DriftVelocity = new Vector2D(-Math.Abs(DriftVelocity.X), DriftVelocity.Y);

            if (Center.Y < 150) DriftVelocity = new Vector2D(DriftVelocity.X, Math.Abs(DriftVelocity.Y));
            else if (Center.Y > worldHeight - 150) DriftVelocity = new Vector2D(DriftVelocity.X, -Math.Abs(DriftVelocity.Y));
        }

        /// <summary>
        /// The edge counts as inside. Comparing squared distances avoids a square root.
        /// </summary>
        public bool Contains(Vector2D pos) => Vector2D.DistanceSquared(Center, pos) <= Radius * Radius;
    }

    public sealed class RovingHazard
    {
        public Vector2D Position;
        public Vector2D Velocity;
        public double Radius;
        public double DamageRate; // damage per second on contact
        /// <summary>
        /// Waypoints are visited in insertion order and looped. With none, the hazard never moves.
        /// </summary>
        public readonly List<Vector2D> PatrolWaypoints = new List<Vector2D>();
        private int _currentWaypoint = 0;
        private readonly double _patrolSpeed;

        public RovingHazard(Vector2D startPos, double radius = 55.0, double damageRate = 22.0, double speed = 45.0)
        {
            Position = startPos;
            Radius = radius;
            DamageRate = damageRate;
            _patrolSpeed = speed;
            // The initial velocity points along +X at patrol speed, so the first ticks bend from
            // that heading toward the first waypoint.
            Velocity = new Vector2D(speed, 0.0);
        }

        public void AddWaypoint(Vector2D waypoint) => PatrolWaypoints.Add(waypoint);

        public void Update(double dt)
        {
            if (PatrolWaypoints.Count == 0) return;

            Vector2D target = PatrolWaypoints[_currentWaypoint];
            Vector2D diff = target - Position;
            // Coming within 30 units advances the index cyclically. This tick still steers with
            // diff toward the waypoint just reached, and the next one is targeted from the
            // following call.
            if (diff.Length < 30.0)
            {
                _currentWaypoint = (_currentWaypoint + 1) % PatrolWaypoints.Count;
            }

            Vector2D dir = diff.Normalized;
            Vector2D targetVel = dir * _patrolSpeed;
            // Velocity blends toward the target by dt * 3, capped at 1. With dt 0.016, about 4.8%
            // of the gap closes each tick, so turns at corners are gradual.
            Velocity = Vector2D.Lerp(Velocity, targetVel, Math.Min(1.0, dt * 3.0)); // smooth acceleration
            Position += Velocity * dt;
        }

        public void CheckInteraction(CreatureAgent agent, double dt)
        {
            if (!agent.IsAlive) return;

            Vector2D toAgent = agent.GetCentroid() - Position;
            double distSq = toAgent.LengthSquared;
            // Contact is tested from the agent's centroid against the hazard radius padded by 15.
            double collisionRadius = Radius + 15.0;
            
            if (distSq < collisionRadius * collisionRadius)
            {
                // Contact damage
                double damage = DamageRate * dt;
                // Damage scales with dt so the rate stays per second at any tick length. It
                // repeats every tick the agent stays in range.
                agent.TakeDamage(damage);

                // Repulsion force direction (away from hazard center)
                double dist = Math.Max(1.0, Math.Sqrt(distSq));
                // The same push of magnitude 350, away from the hazard centre, is added to every
                // joint. Agents with more joints therefore receive more total force.
                Vector2D repulsion = (toAgent / dist) * 350.0;
                foreach (var joint in agent.Joints)
                {
                    joint.AddForce(repulsion);
                }
            }
        }
    }

    public sealed class EnvironmentalStimuli
    {
        public readonly List<OceanEddy> Eddies = new();
        public readonly List<ThermalPocket> ThermalPockets = new();
        public readonly List<RovingHazard> Hazards = new();
        
        private readonly Random _rng;
        private double _simulationTime;

        public EnvironmentalStimuli(Random rng, SimulationConfig config)
        {
            _rng = rng;
            Initialize(config);
        }

        private void Initialize(SimulationConfig config)
        {
            Eddies.Clear();
            ThermalPockets.Clear();
            Hazards.Clear();

            // 5 Independent Ocean Eddies (scaled to world size)
            double scale = Math.Clamp(config.WorldWidth / 12000.0, 0.333, 1.5);
            // Eddy centres are fixed fractions of the world size, and the sign of angular velocity
            // alternates between counter-clockwise and clockwise down the list.
            Eddies.Add(new OceanEddy(new Vector2D(config.WorldWidth * 0.35, config.WorldHeight * 0.35), 540.0 * scale, 0.45, new Vector2D(2.5, 1.2), config.EddyMaxSpeed));
            Eddies.Add(new OceanEddy(new Vector2D(config.WorldWidth * 0.70, config.WorldHeight * 0.65), 630.0 * scale, -0.40, new Vector2D(-2.0, -1.5), config.EddyMaxSpeed));
            Eddies.Add(new OceanEddy(new Vector2D(config.WorldWidth * 0.50, config.WorldHeight * 0.85), 480.0 * scale, 0.50, new Vector2D(1.8, -2.2), config.EddyMaxSpeed));
            Eddies.Add(new OceanEddy(new Vector2D(config.WorldWidth * 0.20, config.WorldHeight * 0.20), 510.0 * scale, -0.35, new Vector2D(-1.5, 1.8), config.EddyMaxSpeed));
            Eddies.Add(new OceanEddy(new Vector2D(config.WorldWidth * 0.85, config.WorldHeight * 0.40), 570.0 * scale, 0.40, new Vector2D(1.2, -1.5), config.EddyMaxSpeed));

            // 3 Thermal Zones (metabolic burn pockets, scaled to world size)
            ThermalPockets.Add(new ThermalPocket(new Vector2D(config.WorldWidth * 0.2, config.WorldHeight * 0.75), 570.0 * scale, config.ThermalZoneMetabolicBurnMultiplier, new Vector2D(1.0, -0.8)));
            ThermalPockets.Add(new ThermalPocket(new Vector2D(config.WorldWidth * 0.8, config.WorldHeight * 0.25), 510.0 * scale, config.ThermalZoneMetabolicBurnMultiplier, new Vector2D(-1.2, 0.9)));
            ThermalPockets.Add(new ThermalPocket(new Vector2D(config.WorldWidth * 0.5, config.WorldHeight * 0.50), 540.0 * scale, config.ThermalZoneMetabolicBurnMultiplier, new Vector2D(0.8, -0.5)));

            // 3 Roving Toxic Predators (each patrols a different quadrant, scaled to world size)
            var h1 = new RovingHazard(new Vector2D(config.WorldWidth * 0.1, config.WorldHeight * 0.15), 165.0 * scale, config.HazardContactDamage, 45.0);
            // h1's first waypoint equals its start, so it is within 30 units on the first Update
            // and the index advances at once toward the next corner of its rectangle.
            h1.AddWaypoint(new Vector2D(config.WorldWidth * 0.1, config.WorldHeight * 0.15)); h1.AddWaypoint(new Vector2D(config.WorldWidth * 0.45, config.WorldHeight * 0.15)); h1.AddWaypoint(new Vector2D(config.WorldWidth * 0.45, config.WorldHeight * 0.50)); h1.AddWaypoint(new Vector2D(config.WorldWidth * 0.1, config.WorldHeight * 0.50));
            Hazards.Add(h1);

            // h2 starts at the world centre rather than on a waypoint and loops a diamond around
            // it. Its contact damage is 1.2 times the configured value.
            var h2 = new RovingHazard(new Vector2D(config.WorldWidth * 0.5, config.WorldHeight * 0.50), 195.0 * scale, config.HazardContactDamage * 1.2, 40.0);
            h2.AddWaypoint(new Vector2D(config.WorldWidth * 0.5, config.WorldHeight * 0.2)); h2.AddWaypoint(new Vector2D(config.WorldWidth * 0.75, config.WorldHeight * 0.5)); h2.AddWaypoint(new Vector2D(config.WorldWidth * 0.5, config.WorldHeight * 0.8)); h2.AddWaypoint(new Vector2D(config.WorldWidth * 0.25, config.WorldHeight * 0.5));
            Hazards.Add(h2);

            var h3 = new RovingHazard(new Vector2D(config.WorldWidth * 0.6, config.WorldHeight * 0.25), 180.0 * scale, config.HazardContactDamage, 42.0);
            // Like h1, h3 starts on its first waypoint, and it loops a rectangle in the right part
            // of the world.
            h3.AddWaypoint(new Vector2D(config.WorldWidth * 0.6, config.WorldHeight * 0.25)); h3.AddWaypoint(new Vector2D(config.WorldWidth * 0.9, config.WorldHeight * 0.25)); h3.AddWaypoint(new Vector2D(config.WorldWidth * 0.9, config.WorldHeight * 0.75)); h3.AddWaypoint(new Vector2D(config.WorldWidth * 0.6, config.WorldHeight * 0.75));
            Hazards.Add(h3);
        }

        public void Update(double dt, SimulationConfig config)
        {
            _simulationTime += dt;
            // Eddies and pockets receive the current world size each tick for their wall bounces.
            // Hazards only follow waypoints and never bounce.
            foreach (var eddy in Eddies) eddy.Update(dt, config.WorldWidth, config.WorldHeight);
            foreach (var pocket in ThermalPockets) pocket.Update(dt, config.WorldWidth, config.WorldHeight);
            foreach (var hazard in Hazards) hazard.Update(dt);
        }

        public Vector2D GetCurrentAt(Vector2D pos, double time, SimulationConfig config)
        {
            // Chaotic tidal global current
            double omega = (Math.PI * 2.0) / Math.Max(1.0, config.TidalPeriodSeconds);
            double vx = Math.Sin(omega * time) * config.TidalCurrentAmplitude;
            double vy = Math.Cos(omega * time * 0.5) * (config.TidalCurrentAmplitude * 0.6);
            Vector2D totalCurrent = new Vector2D(vx, vy);

            // Superposition with active vortices
            for (int i = 0; i < Eddies.Count; i++)
            {
                totalCurrent += Eddies[i].GetVelocityAt(pos);
            }

            return totalCurrent;
        }

        public double GetThermalMultiplierAt(Vector2D pos)
        {
            for (int i = 0; i < ThermalPockets.Count; i++)
            {
                // The first pocket in list order that contains the point decides, so overlapping
                // pockets do not stack. Outside all pockets the factor is a neutral 1.0.
                if (ThermalPockets[i].Contains(pos))
                    return ThermalPockets[i].MetabolicBurnMultiplier;
            }
            return 1.0;
        }

        public void ApplyHazardInteractions(List<CreatureAgent> creatures, double dt)
        {
            for (int h = 0; h < Hazards.Count; h++)
            {
                var hazard = Hazards[h];
                // Every hazard is tested against every creature, so a creature inside two hazards
                // takes damage and push from both in the same tick.
                for (int c = 0; c < creatures.Count; c++)
                {
                    hazard.CheckInteraction(creatures[c], dt);
                }
            }
        }
    }
}
