/*
 * Models a muscle as a spring between two joints whose target length follows NeuralSignal.
 * ApplyForce adds equal and opposite forces along the joint line. These combine an active pull
 * toward the target, a steep passive term beyond an overstretch limit, and damping on the rate of
 * length change, with the total clamped. The class also reports a contraction ratio and an
 * activation cost. ApplyForce records PreviousNeuralSignal, so the cost measures the change in
 * signal since the last force application.
 */
using System;

namespace Evolution.Physics2D;

public sealed class ContractileMuscle
{
    public readonly int Id;
    public readonly VerletJoint JointA;
    public readonly VerletJoint JointB;
    public readonly double RestLength;

    public double SpringStiffness;
    public double DampingCoefficient;
    public double ContractionAmplitude;
    public double NeuralSignal;
    public double PreviousNeuralSignal;
    public bool IsActive = true;

    public ContractileMuscle(int id, VerletJoint a, VerletJoint b, double stiffness = 600.0, double damping = 8.0, double amplitude = 0.5)
    {
        Id = id;
        JointA = a;
        JointB = b;
        SpringStiffness = stiffness;
        DampingCoefficient = damping;
        ContractionAmplitude = amplitude;
        // The rest length is the joints' distance at construction, with a floor of 0.1.
        RestLength = System.Math.Max(0.1, Vector2D.Distance(a.Position, b.Position));
        NeuralSignal = 0.0;
        PreviousNeuralSignal = 0.0;
        IsActive = true;
    }

    public ContractileMuscle(VerletJoint a, VerletJoint b, double stiffness = 600.0, double damping = 8.0, double amplitude = 0.5)
        : this(0, a, b, stiffness, damping, amplitude)
    {
    }

    public void ApplyForce(double maxForce)
    {
        if (!IsActive || JointA.IsIsolated || JointB.IsIsolated)
        {
            return;
        }

        double targetLength = DistanceConstraint.ClampMuscleTargetLength(RestLength, ContractionAmplitude, NeuralSignal);

        Vector2D diff = JointB.Position - JointA.Position;
        Vector2D direction = VerletSolver.SafeNormalize(diff, out double currentLength, Id);
        double relativeVelocity = Vector2D.Dot(JointB.Velocity - JointA.Velocity, direction);

        double activeTetanicTension = SpringStiffness * 3.5;
        // When the muscle is longer than its target this value is positive, and JointA then
        // receives a force along the direction toward JointB, so the joints are pulled together.
        double activeMuscleForce = activeTetanicTension * (currentLength - targetLength);

        // The passive term starts beyond the larger of 1.6 × RestLength and the target. For
        // example, rest 10, target 9 and length 18 give a limit of 16, an overstretch of 2 and a
        // ratio of 0.2, so the passive force is tension × 2.5 × 2 × 1.5.
        double hardLimit = System.Math.Max(RestLength * 1.6, targetLength);
        double passiveConnectiveTissue = 0.0;
        if (currentLength > hardLimit)
        {
            double overStretch = currentLength - hardLimit;
            double overStretchRatio = overStretch / System.Math.Max(0.1, RestLength);
            passiveConnectiveTissue = activeTetanicTension * 2.5 * overStretch * (1.0 + (overStretchRatio * 2.5));
        }

        double viscousDamping = DampingCoefficient * 2.0 * relativeVelocity;

        // The clamp is never below 35000, even when maxForce is small.
        double safeMaxForce = System.Math.Max(maxForce * 5.0, 35000.0);
        Vector2D jointForce = System.Math.Clamp(activeMuscleForce + passiveConnectiveTissue + viscousDamping, -safeMaxForce, safeMaxForce) * direction;

        JointA.AddForce(jointForce);
        JointB.AddForce(-jointForce);

        PreviousNeuralSignal = NeuralSignal;
    }

    public double GetCurrentLength()
    {
        return Vector2D.Distance(JointA.Position, JointB.Position);
    }

    public double GetContractionRatio()
    {
        if (!IsActive || ContractionAmplitude == 0.0 || RestLength == 0.0)
        {
            return 0.0;
        }

        // The result is clamped to [-1, 1]. For example, rest 10, amplitude 0.5 and length 8 give
        // -0.4.
        return System.Math.Clamp((GetCurrentLength() - RestLength) / (ContractionAmplitude * RestLength), -1.0, 1.0);
    }

    public double GetActivationCost()
    {
        if (!IsActive)
        {
            return 0.0;
        }

        // Linear activation cost plus a penalty on abrupt signal changes
        double velocityPenalty = System.Math.Pow(NeuralSignal - PreviousNeuralSignal, 2.0) * 0.05;
        return (System.Math.Abs(NeuralSignal) * SpringStiffness * 0.001) + velocityPenalty;
    }
}
