using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Evolution.Physics2D
{
    /// <summary>
    /// Coordena o passo de tempo físico discreto de 60 Hz independente da taxa de quadros de renderização.
    /// Implementa acumulador temporal com limite de passos por quadro (catch-up bounded) e
    /// aceleração por sub-passos múltiplos limitada por orçamento de tempo.
    /// </summary>
    public sealed class PhysicsTimeStepManager
    {
        /// <summary>
        /// Delta de tempo físico absoluto e imutável: 60 Hz = 1/60 = 0.01666667 s = 16.67 ms.
        /// Todas as integrações Verlet, colisões, forças elásticas e equações de pressão interna
        /// avançam identicamente sob este quantum discreto.
        /// </summary>
        public const double FixedDeltaTime = 1.0 / 60.0;

        /// <summary>
        /// Quantidade máxima de passos discretos de 60Hz executados em cada frame de tela.
        /// </summary>
        public const int MaxSubStepsPerFrame = 20;

        private double _accumulator;
        /// <summary>
        /// This is a ring buffer of the last 30 frames' completed step counts, used for
        /// ActualMeanSubSteps.
        /// </summary>
        private readonly double[] _recentSubStepsHistory = new double[30];
        private int _historyIndex;
        private int _historyCount;

        /// <summary>
        /// Multiplicador de velocidade solicitado (sub-passos desejados por frame).
        /// </summary>
        public int RequestedSpeedMultiplier { get; private set; } = 1;

        /// <summary>
        /// Média móvel de sub-passos efetivamente executados por frame.
        /// </summary>
        public double ActualMeanSubSteps { get; private set; } = 1.0;

        /// <summary>
        /// Duração média, em milissegundos, de cada sub-passo discreto de 60 Hz executado no frame atual.
        /// </summary>
        public double MeanSubStepDurationMs { get; private set; }

        /// <summary>
        /// Indica se o loop secundário abortou precocemente por atingir o limite de CPU.
        /// </summary>
        public bool IsThrottled { get; private set; }

        /// <summary>
        /// Retorna o acumulador temporal corrente (para depuração ou logs).
        /// </summary>
        public double CurrentAccumulator => _accumulator;

        /// <summary>
        /// Zera o estado do acumulador e métricas de passos, limpando o histórico circular
        /// e restaurando os padrões para ensaio limpo (run-isolation).
        /// </summary>
        public void Reset()
        {
            _accumulator = 0.0;
            RequestedSpeedMultiplier = 1;
            ActualMeanSubSteps = 1.0;
            MeanSubStepDurationMs = 0.0;
            IsThrottled = false;
            _historyIndex = 0;
            // The history array is not cleared. Since the count restarts at 0, stale entries are
            // overwritten before they are averaged again.
            _historyCount = 0;
        }

        /// <summary>
        /// Executa os sub-passos dinâmicos de 60 Hz, impondo restrições rígidas de throttling rolante.
        /// Sob speedMultiplier=1, o laço curto-circuita e executa um único passo de integração.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveOptimization)]
        public int ExecuteSubSteps(Action<double> physicsTickAction, int speedMultiplier = 1, Func<bool>? breakEarlyCondition = null)
        {
            if (physicsTickAction == null) return 0;

            // The multiplier is clamped to [1, 20]. Zero or negative values still run one step.
            RequestedSpeedMultiplier = Math.Clamp(speedMultiplier, 1, MaxSubStepsPerFrame);

            // Curto-circuito: 1 passo de 60 Hz Fixo Zero-Alloc
            if (RequestedSpeedMultiplier == 1)
            {
                // The multiplier-1 path bypasses the budget check and breakEarlyCondition. It runs
                // exactly one step.
                long startTicks1 = Stopwatch.GetTimestamp();
                physicsTickAction(FixedDeltaTime);
                long elapsedTicks1 = Stopwatch.GetTimestamp() - startTicks1;
                double msStep1 = ((double)elapsedTicks1 / Stopwatch.Frequency) * 1000.0;
                UpdateTelemetry(1, msStep1, false);
                return 1;
            }

            int targetSubSteps = RequestedSpeedMultiplier;
            double maxBudgetMs = Evolution.Config.Platform.PlatformProfile.Current.MaxSubStepsBudgetMs;

            long startTicks = Stopwatch.GetTimestamp();
            long budgetTicks = (long)(maxBudgetMs * (Stopwatch.Frequency / 1000.0));

            int completedSteps = 0;
            bool throttled = false;

            for (int step = 0; step < targetSubSteps; step++)
            {
                physicsTickAction(FixedDeltaTime);
                completedSteps++;

                if (breakEarlyCondition != null && breakEarlyCondition())
                {
                    break;
                }

                // Verificação rolante de orçamento
                if (step < targetSubSteps - 1 && (Stopwatch.GetTimestamp() - startTicks) > budgetTicks)
                {
                    throttled = true;
                    break;
                }
            }

            // The mean per-step time includes the overhead of breakEarlyCondition and the
            // timestamp calls.
            double totalMsAll = ((double)(Stopwatch.GetTimestamp() - startTicks) / Stopwatch.Frequency) * 1000.0;
            double meanStepMs = completedSteps > 0 ? totalMsAll / completedSteps : 0.0;

            UpdateTelemetry(completedSteps, meanStepMs, throttled);
            return completedSteps;
        }

        private void UpdateTelemetry(int completedSteps, double meanStepMs, bool isThrottled)
        {
            IsThrottled = isThrottled;
            MeanSubStepDurationMs = meanStepMs;

            // The array fills from index 0 until it is full, so the first _historyCount slots are
            // exactly the valid samples.
            _recentSubStepsHistory[_historyIndex] = completedSteps;
            _historyIndex = (_historyIndex + 1) % _recentSubStepsHistory.Length;
            if (_historyCount < _recentSubStepsHistory.Length) _historyCount++;

            double sum = 0.0;
            for (int i = 0; i < _historyCount; i++) sum += _recentSubStepsHistory[i];
            ActualMeanSubSteps = _historyCount > 0 ? sum / _historyCount : completedSteps;
        }

        /// <summary>
        /// Executa os passos de integração discreta (60 Hz) para um quadro de tela decorrido,
        /// limitando a frequência de atualização máxima com o limite de quadros por frame de tela
        /// para evitar Spiral of Death sob frames muito lentos.
        /// </summary>
        /// <param name="physicsTickAction">Ação de tick físico (ex: this.PhysicsTick).</param>
        /// <param name="frameDeltaTime">Delta de tempo desde o frame anterior (em segundos).</param>
        /// <param name="timeScale">Fator de escala temporal global.</param>
        /// <returns>Número de passos de integração físicos.</returns>
        [MethodImpl(MethodImplOptions.AggressiveOptimization)]
        public int AccumulateAndStep(Action<double> physicsTickAction, double frameDeltaTime, double timeScale = 1.0)
        {
            if (physicsTickAction == null) return 0;

            // Limita o delta do frame para 0.2s (200ms)
            double clampedDt = Math.Clamp(frameDeltaTime, 0.0, 0.2);
            // timeScale is not clamped. A negative value lowers the accumulator, and no steps run
            // until it recovers.
            _accumulator += clampedDt * timeScale;

            int stepsRun = 0;
            // At most 20 steps, or 1/3 s, run per call.
            while (_accumulator >= FixedDeltaTime && stepsRun < MaxSubStepsPerFrame)
            {
                physicsTickAction(FixedDeltaTime);
                _accumulator -= FixedDeltaTime;
                stepsRun++;
            }

            // Se ainda houver mais de dois passos de tempo acumulados,
            // zera o acumulador para prevenir o efeito de "Spiral of Death" sob frames com travadas grandes.
            if (_accumulator > 2.0 * FixedDeltaTime)
            {
                _accumulator = 0.0;
            }

            return stepsRun;
        }
    }
}
