using System;

namespace Evolution.NeuralMotor
{
    /// <summary>
    /// Per-timestep adaptive Central Pattern Generator (CPG) Oscillator implementing 
    /// a two-neuron half-center oscillator with saturating mutual inhibition (Matsuoka model).
    /// Spinal tonic drive bias (DC) and asymmetry (Phasic) are continuously injected from
    /// the hierarchical LayeredDrivesBrain (Hypothalamus layer).
    /// </summary>
    public sealed class CPGOscillator
    {
        private double _x1;
        private double _x2;
        private const double OutputSigma = 2.5;

        // Evolvable/static oscillator baseline parameters
        public readonly double InhibWeight;
        public readonly double TimeConstant;
        public readonly double PhaseOffset;

        // Live dynamic modulation from the LayeredDrivesBrain / Hypothalamus
        public double TonicDrive;
        public double Asymmetry;
        public double AmplitudeGain;

        /// <summary>
        /// Construct a new CPG oscillator with given baseline parameters.
        /// </summary>
        public CPGOscillator(
            double tonicDrive = 1.0,
            double inhibWeight = -2.5,
            double timeConstant = 0.12,
            double phaseOffset = 0.0)
        {
            TonicDrive = tonicDrive;
            InhibWeight = inhibWeight;
            TimeConstant = timeConstant;
            PhaseOffset = phaseOffset;
            AmplitudeGain = 1.0;
            Asymmetry = 0.0;
            
            // Initialize with slight asymmetric phase kick
            _x1 = 0.1 + phaseOffset * 0.05;
            // Opposite-signed starting states break the symmetry between the two neurons; with
            // equal states and equal inputs they would stay equal and the output would stay 0.
            _x2 = -0.1 - phaseOffset * 0.05;
        }

        /// <summary>
        /// Advance the CPG by dt using Euler integration steps.
        /// </summary>
        public double Update(double dt)
        {
            // A non-positive time constant disables the oscillator rather than dividing by zero or
            // flipping the dynamics.
            if (TimeConstant <= 0.0) return 0.0;
            
            double invTau = 1.0 / TimeConstant;
            // Asymmetry and phase offset add to one neuron's input and subtract from the other's,
            // giving a constant bias between them.
            double i1 = TonicDrive + Asymmetry * 0.5 + PhaseOffset * 0.1;
            double i2 = TonicDrive - Asymmetry * 0.5 - PhaseOffset * 0.1;

            // dx2 reads the old _x1 because both derivatives are computed before either state
            // changes.
            double dx1 = (-_x1 + Math.Tanh(i1 + InhibWeight * _x2)) * invTau * dt;
            double dx2 = (-_x2 + Math.Tanh(i2 + InhibWeight * _x1)) * invTau * dt;

            _x1 += dx1;
            _x2 += dx2;

            // Bounds each state so a large dt over tau cannot push Euler integration to unbounded
            // values.
            _x1 = Math.Clamp(_x1, -5.0, 5.0);
            _x2 = Math.Clamp(_x2, -5.0, 5.0);

            // AmplitudeGain is clamped to [0.1, 2.0], so the product can exceed 1 and the final
            // clamp then flattens the peaks.
            double output = Math.Tanh(OutputSigma * (_x1 - _x2)) * Math.Clamp(AmplitudeGain, 0.1, 2.0);
            return Math.Clamp(output, -1.0, 1.0);
        }

        /// <summary>
        /// Reset oscillator dynamic states to baseline stable offsets.
        /// </summary>
        public void Reset()
        {
            _x1 = 0.1 + PhaseOffset * 0.05;
            _x2 = -0.1 - PhaseOffset * 0.05;
            // Reset also discards any live drive modulation, returning drive, asymmetry and gain
            // to 1, 0 and 1.
            TonicDrive = 1.0;
            Asymmetry = 0.0;
            AmplitudeGain = 1.0;
        }

        /// <summary>
        /// Get the current oscillator phase angle in radians.
        /// </summary>
        public double GetPhase()
        {
            // The angle comes from the difference of the two states against their sum, not from a
            // tracked cycle time.
            return Math.Atan2(_x1 - _x2, _x1 + _x2);
        }
    }
}
