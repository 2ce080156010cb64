/*
 * Unit tests for the 2D soft-body physics: Verlet steps of joints, bone constraints and damage,
 * spatial hash radius queries, the creature sanitizer, cavity area, muscle damping, kinematic
 * reset and archetype detection. Each test builds its own joints, bones or creature, so no state
 * is shared between tests and their order does not matter. The creature tests build a fish from
 * its template with a default config.
 */
using Evolution.Organism;
using Evolution.Physics2D;
using Xunit;

namespace Evolution.Tests;

public class PhysicsTests
{
    [Fact]
    public void JointUnderConstantForceTakesTheVerletStepAndRespectsTheSpeedCap()
    {
        var joint = new VerletJoint(0, Vector2D.Zero, 2.0, 0.0);
        joint.AddForce(new Vector2D(4.0, 0.0));
        // The third argument acts as the speed cap, as the second call shows; 100 is far above the
        // speed reached here.
        joint.IntegrateVerlet(0.1, 0.0, 100.0);
        // a = F/m = 2, so the first step from rest moves a·dt² = 0.02.
        Assert.Equal(0.02, joint.Position.X, 9);
        // Velocity matches both the displacement over the step, 0.02 / 0.1, and a·dt, 2 · 0.1.
        Assert.Equal(0.2, joint.Velocity.X, 9);

        // Clearing first leaves the huge force as the only one acting, so only the cap can decide
        // the resulting speed.
        joint.ClearForces();
        joint.AddForce(new Vector2D(1e6, 0.0));
        joint.IntegrateVerlet(0.1, 0.0, 5.0);
        // Asserting exactly 5 rather than at most 5 shows the velocity is scaled down onto the
        // cap, not merely kept under it.
        Assert.Equal(5.0, joint.Velocity.Length, 9);
    }

    [Fact]
    public void StretchedBoneReturnsTowardsRestLengthMovingTheHeavierJointLess()
    {
        var light = new VerletJoint(0, new Vector2D(0, 0), 1.0, 0.0);
        var heavy = new VerletJoint(1, new Vector2D(10, 0), 3.0, 0.0);
        var bone = new VerletBone(0, light, heavy, 0.35, 28.0);
        // Moving the heavy joint after the bone is built stretches the span to 12, against the 10
        // that the assertion below treats as the rest length.
        heavy.Position = new Vector2D(12, 0);

        bone.EnforceConstraint();

        double length = Vector2D.Distance(light.Position, heavy.Position);
        // The range allows a partial correction in one call instead of requiring the full return
        // to 10.
        Assert.True(length < 12.0 && length >= 10.0);
        // Masses 1 and 3: the light joint takes three quarters of the correction.
        Assert.Equal(3 * (12.0 - heavy.Position.X), light.Position.X, 9);
    }

    [Fact]
    public void DamagePastTheHealthBreaksTheBone()
    {
        var bone = new VerletBone(0, new VerletJoint(0, Vector2D.Zero, 1, 0), new VerletJoint(1, new Vector2D(10, 0), 1, 0), 0.35, 28.0);
        Assert.False(bone.ApplyStructuralDamage(bone.MaxHP * 0.5));
        // Damage adds up: 0.5 + 0.6 of MaxHP passes the health, so only this second hit reports a
        // break.
        Assert.True(bone.ApplyStructuralDamage(bone.MaxHP * 0.6));
        // The ratio reads 0 rather than going negative after the overshoot.
        Assert.Equal(0.0, bone.HealthRatio);
    }

    [Fact]
    public void SpatialQueryReturnsExactlyThePointsInsideTheRadius()
    {
        var grid = new SpatialHashGrid(1000, 1000, 50, 16);
        grid.Insert(0, new Vector2D(100, 100));
        // At distance 49 this point is inside the radius.
        grid.Insert(1, new Vector2D(149, 100));
        // At distance 51 this point must be rejected, so a match on grid cell alone is not enough.
        grid.Insert(2, new Vector2D(151, 100));
        grid.Insert(3, new Vector2D(100, 60));
        grid.Insert(4, new Vector2D(900, 900));

        Span<int> found = stackalloc int[8];
        int count = grid.QueryRadius(new Vector2D(100, 100), 50, found);

        // Results come back in no fixed order, so they are sorted before the comparison.
        Assert.Equal(new[] { 0, 1, 3 }, found[..count].ToArray().OrderBy(i => i));
    }

    [Fact]
    public void SanitizerBringsANonFiniteJointBackToItsLastValidPosition()
    {
        var config = new Evolution.Config.SimulationConfig();
        var creature = CreatureAgent.FromTemplate(1, Evolution.Template.CreatureTemplate.CreateFish(), null, new Vector2D(500, 500), 100.0, config);
        // A first pass on a healthy creature gives the second pass a valid position to fall back
        // to.
        SoftBodySanitizer.SanitizeCreature(creature);
        var valid = creature.Joints[2].Position;

        creature.Joints[2].Position = new Vector2D(double.NaN, 3.0);
        SoftBodySanitizer.SanitizeCreature(creature);

        Assert.Equal(valid, creature.Joints[2].Position);
        Assert.Equal(Vector2D.Zero, creature.Joints[2].Velocity);
    }

    [Fact]
    public void CavityAreaOfASquareWhateverTheJointOrder()
    {
        var joints = new[]
        {
            new VerletJoint(0, new Vector2D(0, 0), 1, 0),
            new VerletJoint(1, new Vector2D(10, 10), 1, 0),
            new VerletJoint(2, new Vector2D(10, 0), 1, 0),
            new VerletJoint(3, new Vector2D(0, 10), 1, 0),
        };
        // Taken in the given order, these points trace a self-crossing outline; a result of 100
        // shows the area does not depend on that order.
        Assert.Equal(100.0, AdvancedHydrodynamicsEngine.ComputeEnclosedCavityArea(joints), 9);
    }

    [Fact]
    public void MuscleDampingPullsSeparatingJointsTogether()
    {
        var a = new VerletJoint(0, new Vector2D(0, 0), 1.0, 0.0);
        var b = new VerletJoint(1, new Vector2D(10, 0), 1.0, 0.0);
        var muscle = new ContractileMuscle(a, b);
        // At its rest length with no signal, only the damping acts.
        b.Velocity = new Vector2D(5, 0);

        muscle.ApplyForce(1000.0);

        // Joint B moving away at 5 should draw a force toward +X on A and toward −X on B.
        Assert.True(a.Force.X > 0 && b.Force.X < 0, $"force on A {a.Force.X}, on B {b.Force.X}");
    }

    [Fact]
    public void ResetBodyKeepsEveryBoneAtItsRestLength()
    {
        var config = new Evolution.Config.SimulationConfig();
        var template = Evolution.Template.CreatureTemplate.CreateFish();
        var creature = CreatureAgent.FromTemplate(1, template, null, new Vector2D(500, 500), 100.0, config);

        creature.ResetKinematics(new Vector2D(900, 700), 100.0, template, config);

        foreach (var bone in creature.Bones)
            Assert.Equal(bone.RestLength, Vector2D.Distance(bone.JointA.Position, bone.JointB.Position), 6);
    }

    [Fact]
    public void DenseRoundBodyWithoutANameKeywordIsAmoeboid()
    {
        var template = Evolution.Ecosystem.StressTestBenchmark.CreateSyntheticHubSpokeTemplate(34);
        // Close the rim and add spokes, so it has as many bones as joints.
        template.Bones.Add(new Evolution.Template.TemplateBone(34, 1, 0.35));
        template.Bones.Add(new Evolution.Template.TemplateBone(0, 1, 0.35));
        template.Bones.Add(new Evolution.Template.TemplateBone(0, 18, 0.35));

        // The classifier must reach its answer from the body's shape alone.
        Assert.Equal(LocomotionArchetype.AmoeboidPeristalticWave, ArchetypeClassifier.DetectArchetype(template));
    }
}
