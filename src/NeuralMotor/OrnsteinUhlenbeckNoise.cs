using System;

namespace Evolution.NeuralMotor
{
    /// <summary>
    /// Temporally correlated exploration noise (Ornstein-Uhlenbeck process).
    /// 
    /// State decays toward mean with rate theta, driven by Gaussian noise with sigma,
    /// and is clamped to [-1, 1].
    /// </summary>
    public sealed class OrnsteinUhlenbeckNoise
    {
        private readonly double _theta;   // Mean-reversion rate (1/s)
        private readonly double _sigma;   // Noise scale
        private readonly double _mean;
        private double _state;

        public OrnsteinUhlenbeckNoise(double theta = 0.85, double sigma = 0.40, double mean = 0.0)
        {
            _theta = theta;
            _sigma = sigma;
            _mean = mean;
            _state = 0.0;
        }

        public double Update(double dt, Random rng)
        {
            // Box-Muller gaussian
            double u1 = Math.Max(1e-9, rng.NextDouble());
            double u2 = rng.NextDouble();
            double z = Math.Sqrt(-2.0 * Math.Log(u1)) * Math.Sin(2.0 * Math.PI * u2);
            // Euler-Maruyama step: noise scales with the square root of dt, so the spread does not
            // depend on the step size.
            double dState = (_theta * (_mean - _state) * dt) + (_sigma * z * Math.Sqrt(dt));
            _state += dState;
            // The clamp bounds the output to [-1, 1] even with a large sigma or dt.
            _state = Math.Clamp(_state, -1.0, 1.0);
            return _state;
        }

        public void Reset()
        {
            _state = 0.0;
        }
    }
}
