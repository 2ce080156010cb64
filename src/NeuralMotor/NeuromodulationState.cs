using System;
using System.Runtime.CompilerServices;

namespace Evolution.NeuralMotor;

/// <summary>
/// Emergent neuromodulation and emotional state tracker inspired by affective robotics and
/// affective homeostasis.
/// Computes smooth, bounded scalar variables: Hunger, Fear, Boredom, Dopamine, Contentment, and Aggression.
/// 
/// Modulates sensory gain and motor decoding parameters dynamically:
/// - High Hunger multiplies food sensor gains.
/// - High Fear multiplies obstacle/threat sensor gains.
/// - High Boredom increases plasticity gain.
/// - Contentment damps motor noise.
/// - Dopamine traces track thrust-directed velocity and resource capture for RL credit assignment.
/// </summary>
public struct NeuromodulationState
{
    public double Hunger;
    public double Fear;
    public double Boredom;
    public double Dopamine;
    public double DopamineTrace;
    public double Contentment;
    public double Aggression;
    public double Familiarity;
    public double SocialCohesion;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void Reset()
    {
        Hunger = 0.0;
        Fear = 0.0;
        Boredom = 0.0;
        Dopamine = 0.0;
        DopamineTrace = 0.0;
        Contentment = 0.0;
        Aggression = 0.0;
        Familiarity = 0.0;
        SocialCohesion = 0.0;
    }

    /// <summary>
    /// Updates emotional states based on current metabolic energy, locomotion velocity,
    /// biomass consumption, kinetic damage, stall ratio, predictive error, diet,
    /// and conspecific pheromone signals.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void Update(
        double currentEnergy,
        double maxEnergy,
        double forwardThrustSpeed,
        double biomassGained,
        double damageTaken,
        double stallRatio,
        double dt,
        double predictionError = 0.0,
        bool isCarnivore = false,
        double conspecificSignal = 0.0)
    {
        // Numerical stability guards
        if (double.IsNaN(currentEnergy) || double.IsInfinity(currentEnergy)) currentEnergy = 0.0;
        if (double.IsNaN(damageTaken) || double.IsInfinity(damageTaken)) damageTaken = 0.0;
        if (double.IsNaN(forwardThrustSpeed) || double.IsInfinity(forwardThrustSpeed)) forwardThrustSpeed = 0.0;
        if (double.IsNaN(biomassGained) || double.IsInfinity(biomassGained)) biomassGained = 0.0;
        if (double.IsNaN(stallRatio) || double.IsInfinity(stallRatio)) stallRatio = 0.0;
        if (double.IsNaN(predictionError) || double.IsInfinity(predictionError)) predictionError = 0.0;
        if (double.IsNaN(conspecificSignal) || double.IsInfinity(conspecificSignal)) conspecificSignal = 0.0;

        // maxEnergy is floored at 1, so a zero or negative maximum cannot divide by zero.
        double energyRatio = Math.Clamp(currentEnergy / Math.Max(1.0, maxEnergy), 0.0, 1.0);

        // 1. Hunger (Rises nonlinearly as energy deficit grows)
        double hungerTarget = Math.Pow(1.0 - energyRatio, 1.35);
        // First-order approach toward the target at rate 1.5 per second; dt above about 0.67 would
        // overshoot before the clamp.
        Hunger = Math.Clamp(Hunger + (hungerTarget - Hunger) * (dt * 1.5), 0.0, 1.0);

        // 2. Fear (Excited by kinetic damage, decays rapidly, modulated by social cohesion)
        double damageSpike = Math.Clamp(damageTaken * 2.5, 0.0, 1.0);
        // Cohesion can cut a damage spike by at most 35%; the 0.5 floor is never reached because
        // cohesion stays within 0..1.
        double fearDampingByCohesion = Math.Clamp(1.0 - SocialCohesion * 0.35, 0.5, 1.0);
        Fear = Math.Clamp(Fear * Math.Exp(-dt * 1.8) + damageSpike * fearDampingByCohesion, 0.0, 1.0);

        // 3. Contentment (Builds when energy is high, drains on kinetic damage)
        double positiveEnergy = (energyRatio > 0.45) ? Math.Pow((energyRatio - 0.45) / 0.55, 1.25) : 0.0;
        double contentmentDelta = (positiveEnergy - Contentment) * (dt * 0.8);
        // Feeding adds a one-off boost of up to 0.4 per update, independent of dt.
        contentmentDelta += (biomassGained > 0) ? Math.Clamp(biomassGained * 0.15, 0.0, 0.4) : 0.0;
        Contentment = Math.Clamp(Contentment + contentmentDelta - (damageTaken * 0.5 * dt), 0.0, 1.0);

        // 4. Enhanced Boredom (accumulates when stalling or when the world is highly predictable)
        double predictiveStability = Math.Clamp(1.0 - predictionError * 2.5, 0.0, 1.0);
        if (stallRatio > 0.6 || predictiveStability > 0.75)
        {
            double boredomBuildup = (stallRatio * 0.75 + predictiveStability * 0.4) * Math.Max(0.2, 1.0 - Contentment * 0.6);
            Boredom = Math.Clamp(Boredom + boredomBuildup * dt, 0.0, 1.0);
        }
        else
        {
            // Boredom decays faster when predictions fail, so surprise clears it.
            double boredomDecayMultiplier = 0.9 + predictionError * 1.5;
            Boredom = Math.Clamp(Boredom * Math.Exp(-dt * boredomDecayMultiplier), 0.0, 1.0);
        }

        // 5. Aggression (excited by carnivorous feeding and fast pursuit)
        double agressSpike = isCarnivore 
            ? Math.Clamp(biomassGained * 0.45, 0.0, 0.6) + (forwardThrustSpeed > 6.0 ? 0.12 : 0.0)
            : (biomassGained > 0 ? 0.05 : 0.0);
        // The damage term is not scaled by dt, so any hit reduces aggression at once.
        Aggression = Math.Clamp(Aggression * Math.Exp(-dt * 0.6) + agressSpike * (dt * 2.0) - (damageTaken * 0.35), 0.0, 1.0);

        // 6. Familiarity (slowly builds in stable, non-threatening environments)
        double stabilityCredit = Math.Clamp(1.0 - (predictionError * 2.8 + damageTaken * 2.0), 0.0, 1.0);
        Familiarity = Math.Clamp(Familiarity + (stabilityCredit - Familiarity) * (dt * 0.7), 0.0, 1.0);

        // 7. Social Cohesion (builds when near conspecifics)
        double boundConspecific = Math.Clamp(conspecificSignal, 0.0, 1.0);
        SocialCohesion = Math.Clamp(SocialCohesion * Math.Exp(-dt * 0.5) + boundConspecific * (dt * 1.5), 0.0, 1.0);

        // 8. Dopamine Reward Prediction Error (RPE)
        // Reward = 2.2 * thrustReward + 3.0 * gainReward + predictiveReward - damagePenalty
        double thrustReward = forwardThrustSpeed > 4.0 ? Math.Clamp((forwardThrustSpeed - 4.0) / 30.0, 0.0, 1.0) : -0.1;
        double gainReward = Math.Clamp(biomassGained * 0.35, 0.0, 2.5);
        double predictiveReward = Math.Clamp(predictionError * 0.4, 0.0, 0.8);
        double damagePenalty = Math.Clamp(damageTaken * 0.35, 0.0, 1.0);

        // Reward is clamped to -1..1 afterwards, so any feeding of about 1 biomass or more
        // saturates dopamine regardless of the other terms.
        double rawReward = thrustReward * 2.2 + gainReward * 3.0 + predictiveReward - damagePenalty;
        Dopamine = Math.Clamp(rawReward, -1.0, 1.0);

        // Low-pass eligibility trace integration
        DopamineTrace = DopamineTrace * Math.Exp(-dt * 2.5) + Dopamine * (dt * 2.5);
        DopamineTrace = Math.Clamp(DopamineTrace, -1.0, 1.0);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly double GetFoodSensoryGain()
    {
        // High hunger boosts ray and chemotaxis sensitivities up to 6.6x
        return 1.0 + (Hunger * 5.6d);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly double GetThreatSensoryGain()
    {
        // High fear boosts danger and wall avoidance intensities up to 8x
        return 1.0 + (Fear * 7.0d);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly double GetContentmentDamping()
    {
        // High contentment damps muscular neural noise
        return Math.Clamp(1.0 - Contentment * 0.5, 0.4, 1.0);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly double GetAggressionGain()
    {
        // High aggression boosts limb motor signals during active capture/thrust
        return 1.0 + Aggression * 0.5;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public readonly double GetPlasticityGain(double minGain = 0.1, double maxGain = 9.0)
    {
        // Boredom raises the plasticity gain (up to 5x), fear lowers it
        // Familiarity damps plasticity in stable, predictable environments
        double familiarityDamping = Math.Clamp(1.0 - Familiarity * 0.35, 0.6, 1.0);
        // With Boredom 1, Fear 0 and Familiarity 0 this gives 5; full fear with no boredom gives
        // 0.4; full familiarity scales by 0.65.
        return Math.Clamp((1.0 + Boredom * 1.5 - Fear * 0.8) * 2.0 * familiarityDamping, minGain, maxGain);
    }
}
