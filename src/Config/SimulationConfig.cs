using System;
using System.Collections.Generic;
using Evolution.Localization;

namespace Evolution.Config;

/// <summary>
/// Centraliza todos os hiperparâmetros da simulação evolutiva submersa.
/// </summary>
public sealed class SimulationConfig
{
    // =========================================================
    // POPULACIONAL E PRESERVAÇÃO DE ESPÉCIES NATIVAS
    // =========================================================

    /// <summary>
    /// Número total de indivíduos da facção do jogador (Deweyans solicitados) ao iniciar um novo aquário.
    /// </summary>
    public int PlayerCreaturesToSpawn { get; set; } = 30;

    /// <summary>
    /// Número total de criaturas de espécies nativas para poblar o biota do mapa.
    /// </summary>
    public int NativeCreaturesToSpawn { get; set; } = 50;

    /// <summary>
    /// Soma das criaturas do jogador e das nativas geradas ao iniciar.
    /// </summary>
    public int TotalTargetPopulation => PlayerCreaturesToSpawn + NativeCreaturesToSpawn;

    /// <summary>
    /// Número máximo de classes de espécies nativas contidas simultaneamente na biota.
    /// </summary>
    public int MaxNativeSpeciesCount { get; set; } = 8;

    /// <summary>
    /// Proporções desejadas das espécies nativas (ex: PPO: 0.4, PPAlt: 0.3).
    /// Espécies ausentes na configuração utilizam uma proporção mínima residual.
    /// </summary>
    public Dictionary<string, double> NativeSpeciesProportions { get; set; } = new();

    /// <summary>
    /// Número máximo global de indivíduos coexistindo simultaneamente no ecossistema (evita colapso de memória por overpopulation).
    /// </summary>
    public int MaxPopulation { get; set; } = 500;

    /// <summary>
    /// Limite inferior de população que disputa seleção evolutiva.
    /// </summary>
    public int MinPopulation { get; set; } = 25;

    // =========================================================
    // O MUNDO 2D (DIMENSÕES ESPACIAIS DO AGUARIO VIRTUAL)
    // =========================================================

    /// <summary>
    /// Tamanho do aquário predefinido ativo.
    /// </summary>
    public WorldSizePreset WorldSize { get; set; } = WorldSizePreset.Small;

    /// <summary>
    /// Largura do mundo no eixo X (em unidades de distância virtual / Unreal units).
    /// </summary>
    public double WorldWidth { get; set; } = 4000.0;

    /// <summary>
    /// Altura do mundo no eixo Y.
    /// </summary>
    public double WorldHeight { get; set; } = 2400.0;

    /// <summary>
    /// Any preset other than Small gets the large values. World size, border margin, food cap and
    /// food spawn rate all scale together by 3 (4000 becomes 12000 and 800 becomes 2400), so a
    /// preset change must update all five.
    /// </summary>
    public void ApplyWorldSizePreset(WorldSizePreset preset)
    {
        WorldSize = preset;
        if (preset == WorldSizePreset.Small)
        {
            WorldWidth = 4000.0;
            WorldHeight = 2400.0;
            BoundaryDampingMargin = 200.0;
            MaxFoodCount = 800;
            FoodSpawnPerTick = 8;
        }
        else
        {
            WorldWidth = 12000.0;
            WorldHeight = 7200.0;
            BoundaryDampingMargin = 600.0;
            MaxFoodCount = 2400;
            FoodSpawnPerTick = 24;
        }
    }

    /// <summary>
    /// Tamanho da aresta do hash espacial para varredura multithread (células de 120 unidades).
    /// </summary>
    public double SpatialGridCellSize { get; set; } = 120.0;

    /// <summary>
    /// Margem de amortecimento de fronteira (Poiseuille bulk-flow damping) 
    /// para impedir que criaturas colidam bruscamente e morram por impacto nos limites globais.
    /// </summary>
    public double BoundaryDampingMargin { get; set; } = 200.0;

    /// <summary>
    /// Velocidade máxima de expulsão ao tocar as margens de contorno.
    /// </summary>
    public double BoundaryDampingMaxSpeed { get; set; } = 30.0;

    // =========================================================
    // DISTRIBUIÇÃO ESPACIAL E QUOTAS DINÂMICAS POR ESPÉCIE DE comida
    // =========================================================

    /// <summary>
    /// Raio mínimo de exclusão da amostragem Poisson Disk (distância entre beads adjacentes).
    /// </summary>
    public double PoissonDiskMinDistance { get; set; } = 160.0;

    /// <summary>
    /// Fator de decaimento exponencial por quota excedente (soquete de 0.95^k).
    /// </summary>
    public double PoissonDecayFactor { get; set; } = 0.95;

    /// <summary>
    /// Tamanho da amostra aleatória de candidatos triados em cada iteração Poisson Disk.
    /// </summary>
    public int PoissonCandidateAttempts { get; set; } = 12;

    // =========================================================
    // INTEGRADOR FÍSICO NUMÉRICO VERLET / TIE-FIGHTER
    // =========================================================

    /// <summary>
    /// Incremento de tempo fixo por subpasso de física (60 Hz).
    /// </summary>
    public double DeltaTime { get; set; } = 1.0 / 60.0;

    /// <summary>
    /// Densidade virtual do fluido submerso (rho).
    /// </summary>
    public double FluidDensity { get; set; } = 1.0;

    /// <summary>
    /// Coeficiente de arrasto axial linear (Cd_parallel). 
    /// </summary>
    public double CdParallel { get; set; } = 0.03;

    /// <summary>
    /// Coeficiente de arrasto lateral/normal plano (Cd_perpendicular). 
    /// </summary>
    public double CdPerpendicular { get; set; } = 1.6;

    /// <summary>
    /// Coeficiente de amortecimento viscoso linear de velocidade para atrito aerodinâmico.
    /// </summary>
    public double LinearDamping { get; set; } = 0.012;

    /// <summary>
    /// Limite de segurança absoluto da velocidade de deslocamento (unidades / segundo).
    /// </summary>
    public double MaxVelocity { get; set; } = 70.0;

    /// <summary>
    /// Múltiplo do torque de reflexo (Momentum boost). Um multiplicador de 5.0 cria direção direcional reta.
    /// </summary>
    public double ReflexArcTorqueMultiplier { get; set; } = 5.0;

    /// <summary>
    /// Limite de distância de impacto na margem do destroço para ativar o Reflexo.
    /// </summary>
    public double ReflexArcTriggerDistance { get; set; } = 80.0;

    /// <summary>
    /// Força máxima muscular (Newtons virtuais) nos músculos axiais.
    /// </summary>
    public double MaxMuscleForce { get; set; } = 3500.0;

    /// <summary>
    /// Número de iterações do solver de restrições de distância (Gauss-Seidel relaxado).
    /// </summary>
    public int ConstraintIterations { get; set; } = 4;

    /// <summary>
    /// Massa projetada de cada bead da criatura.
    /// </summary>
    public double JointMass { get; set; } = 1.0;

    /// <summary>
    /// Espessura pressuposta da articulação para restituição geométrica.
    /// </summary>
    public double BoneWidth { get; set; } = 0.3;

    /// <summary>
    /// Limiar mínimo de torque articular para tracionar assimetricamente os membros (escadas).
    /// </summary>
    public double MinAngularThrustThreshold { get; set; } = 0.2618;

    /// <summary>
    /// Limiar de saturação de torque articular para forcar as escadas simetricamente.
    /// </summary>
    public double IdealAngularThrustThreshold { get; set; } = 0.8726;

    /// <summary>
    /// Rigidez viscoelástica de junção de Voigt.
    /// </summary>
    public double SpringStiffness { get; set; } = 550.0;

    /// <summary>
    /// Amortecimento de junção Voigt.
    /// </summary>
    public double DampingCoefficient { get; set; } = 8.0;

    /// <summary>
    /// Múltiplo multiplicador de amplitude cinética da fonte geradora de forças CPG.
    /// </summary>
    public double ContractionAmplitude { get; set; } = 0.5;

    // =========================================================
    // OSCILADOR CPG E MODULADOR HORMONAL
    // =========================================================

    public double CPG_BaseFrequency => 1.0 / Math.Max(0.01, CPG_TimeConstant * Math.PI * 2.0);

    /// <summary>
    /// Drive tônico central do neurônio espinhal hiperpolarizante de Matsuoka.
    /// </summary>
    public double CPG_TonicDrive { get; set; } = 2.0;

    /// <summary>
    /// Ganho da auto-inibição cruzada entre neurônios do par lateral (Matsuoka).
    /// </summary>
    public double CPG_InhibitionWeight { get; set; } = -2.5;

    /// <summary>
    /// Constante de relaxação lenta do integrador de estado interno do Matsuoka.
    /// </summary>
    public double CPG_TimeConstant { get; set; } = 0.12;

    /// <summary>
    /// Gradiente de fase angular espinhal ao longo da espinha dorsal (em radiano, 54 graus de sub-atraso por segmento).
    /// </summary>
    public double CPG_PhaseGradient { get; set; } = 0.942;

    /// <summary>
    /// Fator escalar de ganho das saídas de velocidade muscular do CPG.
    /// </summary>
    public double CPG_OutputGain { get; set; } = 5.0;

    /// <summary>
    /// Chance probabilística de herdar discrepâncias orgânicas localizadas nas membranas celulares do CPG da mãe.
    /// </summary>
    public double CPG_MutationRate { get; set; } = 0.35;

    /// <summary>
    /// Potência de sorteio para flutuações de frequência do CPG.
    /// </summary>
    public double CPG_FreqPerturbPower { get; set; } = 0.30;

    /// <summary>
    /// Potência de sorteio para defasamentos de fase do CPG.
    /// </summary>
    public double CPG_PhasePerturbPower { get; set; } = 0.50;

    /// <summary>
    /// Potência de sorteio para flutuações de amplitude excitatória.
    /// </summary>
    public double CPG_AmpPerturbPower { get; set; } = 0.25;

    /// <summary>
    /// Potência de sorteio para perturbações do acoplamento de saturação entre neurônios extensores/flexores.
    /// </summary>
    public double CPG_CouplingPerturbPower { get; set; } = 0.35;

    /// <summary>
    /// Número de subgrupos axiais de simetria bilateral para atuação de torque hidraulico axial (mínimo obrigatorio = 4).
    /// </summary>
    public int AxialLimbSubgroups { get; set; } = 4;

    // =========================================================
    // DECISÃO MOTORA ESTOCÁSTICA D1/D2 E PLASTICIDADE INTRA-VIDA
    // =========================================================

    /// <summary>
    /// Amplitude do ruído estocástico sináptico nos músculos e direcionais de torque e accionamento.
    /// </summary>
    public double MotorNoiseIntensity { get; set; } = 0.28;

    /// <summary>
    /// Taxa de interpolação dos filtros passa-baixa de controle síncrono do Torque.
    /// </summary>
    public double CPG_InterpolationRate { get; set; } = 0.75;

    /// <summary>
    /// Taxa de aprendizado Hebbiano do cérebro proteômico.
    /// </summary>
    public double HebbianLearningRate { get; set; } = 0.18;

    /// <summary>
    /// Taxa de esquecimento do traço sináptico de recompensa.
    /// </summary>
    public double DopamineTraceDecayTau { get; set; } = 0.85;

    /// <summary>
    /// Limite de saturação para a plasticidade sináptica virtual.
    /// </summary>
    public double MaxSynapticWeight { get; set; } = 5.0;

    // =========================================================
    // PESOS DE FITNESS MULTIOBJETIVO NSLC E ADEQUAÇÃO HERDÁVEL
    // =========================================================

    /// <summary>
    /// Peso de reserva comportamental de divergência KNN ao final de uma Era.
    /// </summary>
    public double FitnessW_Novelty { get; set; } = 70.0;

    /// <summary>
    /// Herança epigenética fracionária de desempenho da mãe recém-falecida.
    /// </summary>
    public double EpigeneticInheritanceRate { get; set; } = 0.60;

    /// <summary>
    /// Coeficiente de premiação para deslocamento paralelo ao principal axis.
    /// </summary>
    public double DenseW_ForwardVelocity { get; set; } = 4.0;

    /// <summary>
    /// Punição contra desgastes parasíticos por oscilações laterais excessivas.
    /// </summary>
    public double DenseW_LateralPenalty { get; set; } = 0.30;

    /// <summary>
    /// Penalidade de gasto metabólico permanente por muscle firing cost.
    /// </summary>
    public double DenseW_EnergyCost { get; set; } = 0.05;

    /// <summary>
    /// Penalidade de sobressalto dinâmico ou "pulsos" por jerk muscular de movimentos drásticos da espinha.
    /// </summary>
    public double DenseW_JerkPenalty { get; set; } = 0.10;

    /// <summary>
    /// Bônus de coordenação para sincronismo de passadas simétricas.
    /// </summary>
    public double DenseW_GaitSymmetryBonus { get; set; } = 0.6;

    /// <summary>
    /// Prêmio adaptativo de dopamina para capturas precisas de alimentos.
    /// </summary>
    public double DenseW_ForagingReward { get; set; } = 3.0;

    /// <summary>
    /// Bônus de sofisticação exploratória de cobertura de sensores e mapas.
    /// </summary>
    public double DenseW_ExplorationRadiusBonus { get; set; } = 2.0;

    /// <summary>
    /// Constante de tempo para suavizar o rumo em bússola e travel_direction.
    /// </summary>
    public double TravelDirectionSmoothingTau { get; set; } = 1.5;

    /// <summary>
    /// Número de vizinhos mais próximos (kNN) para cálculo da densidade de comportamento em BC.
    /// </summary>
    public int NoveltyKNN { get; set; } = 15;

    /// <summary>
    /// Tamanho máximo dos arquivos de cultura e novidade para cálculo do kNN.
    /// </summary>
    public int NoveltyArchiveMaxSize { get; set; } = 400;

    /// <summary>
    /// Ponderador de mistura inicial entre recompensa de exploração e fitness base.
    /// </summary>
    public double NoveltyInitialLambda { get; set; } = 0.5;

    /// <summary>
    /// Ponderador final ao término do período de recozimento de novidade.
    /// </summary>
    public double NoveltyFinalLambda { get; set; } = 1.0;

    /// <summary>
    /// Geração limite em que o ponderador Novelty satura no valor final.
    /// </summary>
    public int NoveltyAnnealingGenerations { get; set; } = 15;

    /// <summary>
    /// Habilita a política de pressão seletiva NSLC.
    /// </summary>
    public bool UseNSLC { get; set; } = true;

    /// <summary>
    /// Taxa de injeção de indivíduos de elite do arquivo de batedores de QD.
    /// </summary>
    public double EliteInjectionRate { get; set; } = 0.08;

    /// <summary>
    /// Divisões discretas do eixo Kuramoto na grade QD (MAP-Elites).
    /// </summary>
    public int QDGridKuramotoBins { get; set; } = 3;

    /// <summary>
    /// Divisões discretas do eixo velocidade term na grade QD (MAP-Elites).
    /// </summary>
    public int QDGridVelocityBins { get; set; } = 3;

    /// <summary>
    /// Número mínimo de gerações para a fase de aprendizado ganhar distância do berço.
    /// </summary>
    public int CurriculumStageA_Generations { get; set; } = 3;

    /// <summary>
    /// Limite de melhoria de fitness para fechar a fase intermediária exploratória.
    /// </summary>
    public double CurriculumStageB_PlateauThreshold { get; set; } = 0.12;

    /// <summary>
    /// Variância limite da distribuição de batimento CPG para autorizar pressão paramétrica completa.
    /// </summary>
    public double CurriculumStageC_VarianceThreshold { get; set; } = 0.08;

    // =========================================================
    // DISTÂNCIA GENÔMICA CLÁSSICA (HyperNEAT)
    // =========================================================

    /// <summary>
    /// Coeficiente de penalização do número de genes excedentes.
    /// </summary>
    public double C1_Excess { get; set; } = 1.0;

    /// <summary>
    /// Coeficiente de penalização do número de genes desalinhados.
    /// </summary>
    public double C2_Disjoint { get; set; } = 1.0;

    /// <summary>
    /// Coeficiente de divergência plástica média de peso herdado.
    /// </summary>
    public double C3_Weight { get; set; } = 0.4;

    /// <summary>
    /// Penalidade acoplada à diferença das frequências do CPG mediano maior.
    /// </summary>
    public double C4_CPG { get; set; } = 0.5;

    /// <summary>
    /// Limiar basal G(N1, N2) para delimitar o isolamento reprodutivo na população.
    /// </summary>
    public double CompatibilityThreshold { get; set; } = 2.0;

    /// <summary>
    /// Modificador barométrico de adaptação de limiar reprodutivo para manter densidades null de espécies.
    /// </summary>
    public double CompatibilityModifier { get; set; } = 0.2;

    /// <summary>
    /// Meta de espécimes de subcategorias ativas mantidas na ecologia.
    /// </summary>
    public int TargetSpeciesCount { get; set; } = 12;

    // =========================================================
    // MUTAÇÕES COM PLASTICIDADE INTRA-VIDA (HyperNEAT)
    // =========================================================

    /// <summary>
    /// Taxa de mutação geral dos pesos plásticos da rede W(x,y).
    /// </summary>
    public double WeightMutationRate { get; set; } = 0.85;

    /// <summary>
    /// Probabilidade percentual de perturbar o valor real do peso da ponta sináptica.
    /// </summary>
    public double WeightPerturbRate { get; set; } = 0.90;

    /// <summary>
    /// Desvio padrão / escala máxima de perturbação individual do peso.
    /// </summary>
    public double WeightPerturbPower { get; set; } = 0.85;

    /// <summary>
    /// Amplitude limitadora de saturação w ∈ [-4.5, 4.5].
    /// </summary>
    public double WeightRange { get; set; } = 4.5;

    /// <summary>
    /// Probabilidade absoluta por espécimen de receber novos elos entre nós.
    /// </summary>
    public double AddConnectionRate { get; set; } = 0.28;

    /// <summary>
    /// Probabilidade absoluta por espécimen de fragmentar uma ponte e injetar neurônio ponte.
    /// </summary>
    public double AddNodeRate { get; set; } = 0.14;

    /// <summary>
    /// Probabilidade de promover nó de memória recorrente altamente instável.
    /// </summary>
    public double MemoryNodeMutationChance { get; set; } = 0.22;

    /// <summary>
    /// Ligeiro desvio mutacional das curvas de ativação da rede homeostática.
    /// </summary>
    public double ActivationMutationChance { get; set; } = 0.04;

    /// <summary>
    /// Limite topológico de expansão vertical do grafo cerebral CPPN hiddens.
    /// </summary>
    public int MaxHiddenNodes { get; set; } = 72;

    /// <summary>
    /// Limite topológico de expansão horizontal do grafo cerebral CPPN connections.
    /// </summary>
    public int MaxConnections { get; set; } = 288;

    /// <summary>
    /// Habilita ativação formal do córtex de homeostase para coordenação fina de frequências em baixa variância.
    /// </summary>
    public bool EnableCorticalSeed { get; set; } = true;

    /// <summary>
    /// Número de injetores ativos da semente corticossubcortical homeostática L2 (deve ser igual a 3: amplitude, phase_bias, base_frequency).
    /// </summary>
    public int CorticalSeedNodeCount { get; set; } = 3;

    /// <summary>
    /// Limite mínimo/máximo para ganhos plásticos.
    /// </summary>
    public double PlasticityGainMin { get; set; } = 0.1;
    /// <summary>
    /// PlasticityGainMin and PlasticityGainMax are meant as one range, with the minimum below the
    /// maximum; nothing here enforces that.
    /// </summary>
    public double PlasticityGainMax { get; set; } = 9.0;

    // =========================================================
    // GEOGRAFIA E CRUZAMENTO HyperNEAT
    // =========================================================

    /// <summary>
    /// Probabilidade de recombinar linhagens via cruzamento genético sexual.
    /// </summary>
    public double CrossoverRate { get; set; } = 0.80;

    /// <summary>
    /// Índice de hibridização transpecífica assexuada.
    /// </summary>
    public double InterspeciesMatingRate { get; set; } = 0.002;

    /// <summary>
    /// Fração direta de herança de pesos da linhagem superior.
    /// </summary>
    public double DisabledGeneInheritRate { get; set; } = 0.75;

    /// <summary>
    /// Percentagem de participação estatística por confraria de sobrevivência.
    /// </summary>
    public double SurvivalThreshold { get; set; } = 0.30;

    /// <summary>
    /// Limite de estagnação geracional antes do isolamento parcial de espécies senescentes.
    /// </summary>
    public int StagnationLimit { get; set; } = 15;

    // =========================================================
    // BIOENERGÉTICA SUBMERSA
    // =========================================================

    /// <summary>
    /// Inclinação steepness do barômetro logístico clássico da sigmoide hidrodinâmica.
    /// </summary>
    public double ActivationSteepness { get; set; } = 4.9;

    /// <summary>
    /// Energia virtual inicial fornecida na incubação do novo ovo.
    /// </summary>
    public double InitialEnergy { get; set; } = 280.0;

    /// <summary>
    /// Teto fisiológico máximo de reservas metabólicas.
    /// </summary>
    public double MaxEnergy { get; set; } = 600.0;

    /// <summary>
    /// Metabolismo BMR intrínseco da sopa proteômica e sistema neural virtual (gasto mínimo constante de sobrevivência/repouso).
    /// </summary>
    public double BasalMetabolicRate { get; set; } = 0.1;

    /// <summary>
    /// Custo de disparo de ativação de cada fase do músculo hidraulico axial.
    /// </summary>
    public double MuscleEnergyCost { get; set; } = 0.08;

    /// <summary>
    /// Escalar de penalidade de complexidade epímera: energia basal = base * (1 + ComplexityEnergyScaleFactor * (✗ muscles / ReferenceMuscleCount)).
    /// </summary>
    public double ComplexityEnergyScaleFactor { get; set; } = 0.5;

    /// <summary>
    /// Valor de geraçào base ReferenceMuscleCount para normalização da complexidade muscular.
    /// </summary>
    public int ReferenceMuscleCount { get; set; } = 6;

    /// <summary>
    /// Período protetor em segundos em que o proteus animalis recém-choca goza de metabolismo reduzido e imune a senescência.
    /// </summary>
    public double JuvenileGracePeriodSeconds { get; set; } = 4.0;

    /// <summary>
    /// Multiplicador protetor do gasto basal juvenil metabólico (eg. 0.5 reduz o gasto por metade no juvenil).
    /// </summary>
    public double JuvenileGraceBasalMultiplier { get; set; } = 0.5;

    /// <summary>
    /// Lifespan em segundos que, ao ser atingido, força a entrada para a morte natural por senescência ao invés da estagnação.
    /// </summary>
    public double MaxLifespanSeconds { get; set; } = 60.0;

    /// <summary>
    /// Energia necessária para reprodução.
    /// </summary>
    public double ReproductionThreshold { get; set; } = 150.0;

    /// <summary>
    /// Idade mínima para participar de pareamento equilibrado (Magic trick: 2.5s).
    /// </summary>
    public double MatingMinAge { get; set; } = 2.5;

    /// <summary>
    /// Idade na qual o hormônio protetivo ovariano é totalmente desengatado (Magic trick: 4.5s).
    /// </summary>
    public double MatingFullAge { get; set; } = 4.5;

    /// <summary>
    /// Bônus multiplicador dos arousal signals em exibições ou danças de acasalamento.
    /// </summary>
    public double CourtshipPriorityBonus { get; set; } = 1.8;

    /// <summary>
    /// Raio de atração para o pareamento cooperativo.
    /// </summary>
    public double MatingBondRadius { get; set; } = 55.0;

    /// <summary>
    /// Segundos de contato contínuo para materializar o vínculo.
    /// </summary>
    public double MatingSustainedDurationSeconds { get; set; } = 0.8;

    /// <summary>
    /// Período de inelegibilidade reprodutiva após pareamento bem-sucedido.
    /// </summary>
    public double MatingBondCooldownSeconds { get; set; } = 8.0;

    /// <summary>
    /// Bônus de energia junto ao ovo para pareamentos sustentados completos.
    /// </summary>
    public double MatingBondRewardBonus { get; set; } = 40.0;

    /// <summary>
    /// Fração do espólio parental por filho clintônico substituinte.
    /// </summary>
    public double OffspringEnergyRatio { get; set; } = 0.30;

    /// <summary>
    /// Suplemento de nutrientes absorvidos de comida sólida.
    /// </summary>
    public double FoodEnergy { get; set; } = 200.0;
    /// <summary>
    /// These two defaults match the Small preset; ApplyWorldSizePreset overwrites both.
    /// </summary>
    public int MaxFoodCount { get; set; } = 800;
    public int FoodSpawnPerTick { get; set; } = 8;

    public double FeedRadius { get; set; } = 26.0;
    public double BiteDamage { get; set; } = 12.0;
    public double SiphonRate { get; set; } = 0.9;
    public double IdlePenaltyRate { get; set; } = 0.002;
    public double IdleSpeedThreshold { get; set; } = 0.8;

    /// <summary>
    /// Tempo de cortesia subsistencial em ocioso antes que a fome comece a mastigar metabolismo inativo.
    /// </summary>
    public double IdleGracePeriod { get; set; } = 6.0;

    /// <summary>
    /// Linhagens padrão geradas ao restabelecer um ecossistema após extinção.
    /// </summary>
    public int ExtinctionRecoveryCount { get; set; } = 15;

    /// <summary>
    /// Número de cepas herdadas e arquivadas no arquivo de elite ou banco de sementes pós-morte.
    /// </summary>
    public int EliteArchiveSize { get; set; } = 8;

    /// <summary>
    /// Probabilidade de gastar ciclo de brotamento (Budding) por segundo caso energia alta.
    /// </summary>
    public double BuddingChancePerSecond { get; set; } = 0.006;

    /// <summary>
    /// Custo ativo de energia de brotação (Budding).
    /// </summary>
    public double BuddingEnergyCostRatio { get; set; } = 0.35;

    /// <summary>
    /// Relação multiplicadora de exigência de nutrição prévia para brotar.
    /// </summary>
    public double BuddingEnergyThresholdRatio { get; set; } = 1.25;

    /// <summary>
    /// Probabilidade ínfima de autofragmentação por regeneração assexuada (Fission).
    /// </summary>
    public double FissionChancePerSecond { get; set; } = 0.002;

    /// <summary>
    /// Reserva relativa mínima necessária de energia calórica para cindir uma unidade.
    /// </summary>
    public double FissionEnergyThresholdRatio { get; set; } = 1.7;

    /// <summary>
    /// Custo calculado da mitose fracionária jogado nas unidades resultantes ramificadas (Fission).
    /// </summary>
    public double FissionDivisionCostRatio { get; set; } = 0.12;

    /// <summary>
    /// Intensidade local interna mitótica de repassar o sinal electroquímico genômico aos subcomponentes por mecanismos pseudo-quotidianos de santuários locais (Gene Persistence).
    /// </summary>
    public double GenePersistenceDiffusionStrength { get; set; } = 0.2;

    /// <summary>
    /// Taxa constante metabólica de vazamento gradual do memory traces hereditários de sub-componentes.
    /// </summary>
    public double GenePersistenceDecayRate { get; set; } = 0.7;

    /// <summary>
    /// Percentil superfaciz que demarca quais subcomponentes divisíveis recolhem as partículas de comida próximas retransmitindo catálojos de gene heritáveis.
    /// </summary>
    public double GenePersistenceTopPercentile { get; set; } = 0.15;

    // =========================================================
    // GERAÇÕES GEOMÉTRICAS DISCRETAS E SELEÇÃO BIO-LÓGICA
    // =========================================================

    public double EpochDurationSeconds { get; set; } = 60.0;
    /// <summary>
    /// The defaults below are plain values with no checks here. For example, an ElitismRatio of
    /// 0.15 with a population of 500 keeps about 75 elites.
    /// </summary>
    public bool InitialGenerationalMode { get; set; } = true;

    public double ElitismRatio { get; set; } = 0.15;
    public int TournamentSize { get; set; } = 4;
    public int EpochStagnationLimit { get; set; } = 5;
    public double DiversityInjectionRatio { get; set; } = 0.2;

    // =========================================================
    // FITNESS PONDERADO MULTIOBJETIVO
    // =========================================================

    public double FitnessW_Displacement { get; set; } = 4.0;
    public double FitnessW_Biomass { get; set; } = 5.0;
    public double FitnessW_Efficiency { get; set; } = 4.0;

    /// <summary>
    /// Multiplicador penal fixo de trauma de morte de membros ou danos físicos registrados ao epoch.
    /// </summary>
    public double FitnessW_Damage { get; set; } = 0.8;

    /// <summary>
    /// Ganho fixo multiplicador direto da média absoluta de inércia das massas físicas alcançadas.
    /// </summary>
    public double FitnessW_Inertia { get; set; } = 1.6;

    /// <summary>
    /// The five pillar weights sum to 5.2 with the defaults; they are not normalized here.
    /// </summary>
    public double PillarW_Hydrodynamics { get; set; } = 1.2;
    public double PillarW_Displacement { get; set; } = 1.2;
    public double PillarW_Bioenergetics { get; set; } = 1.0;
    public double PillarW_Coordination { get; set; } = 1.0;
    public double PillarW_Novelty { get; set; } = 0.8;

    /// <summary>
    /// Porcentagem de chance de receber busca rigorosa Lexicase no torneio.
    /// </summary>
    public double LexicaseTournamentRate { get; set; } = 0.4;

    // =========================================================
    // CONFIGURAÇÃO DE REDEMOINHOS EM CAMPO FÍSICO
    // =========================================================

    public int EddyCount { get; set; } = 5;
    public double EddyMaxRadius { get; set; } = 840.0;
    public double EddyMaxSpeed { get; set; } = 28.0;

    /// <summary>
    /// Amplitude angular da maré principal sistêmica de corrente de massa (varredura flow senoidal cíclica).
    /// </summary>
    public double TidalCurrentAmplitude { get; set; } = 7.0;

    /// <summary>
    /// Período em segundos da maré de sobrecarga equatorial.
    /// </summary>
    public double TidalPeriodSeconds { get; set; } = 24.0;
    public int RovingHazardCount { get; set; } = 3;
    public double HazardContactDamage { get; set; } = 18.0;

    // =========================================================
    // AMBIENTES EXTREMO TÉRMICO E SAZONAIS
    // =========================================================

    public double ThermalZoneMetabolicBurnMultiplier { get; set; } = 2.0;
    /// <summary>
    /// Both light bounds are kept as a range, and MinAmbientLight is expected to be no greater than
    /// MaxAmbientLight.
    /// </summary>
    public double DayNightPeriodSeconds { get; set; } = 60.0;
    public double SeasonalPeriodSeconds { get; set; } = 240.0;

    public double MinAmbientLight { get; set; } = 0.20;
    public double MaxAmbientLight { get; set; } = 1.00;

    public double WinterMetabolicMultiplier { get; set; } = 1.35;
    public double SummerMetabolicMultiplier { get; set; } = 0.90;

    // =========================================================
    // CPG DE CORPO AXIAL (HyperNEAT / PHENOTYPIC GRID SCALING)
    // =========================================================

    public int BodyJointCount { get; set; } = 5;
    public double BodyBoneLength { get; set; } = 25.0;
    public double BiologicalClockFrequency { get; set; } = 1.2;

    // =========================================================
    // ESCALAS CEREBRAIS E QUOTAS DE SENSORES DE ENTRADA (HyperNEAT L1 GRID)
    // =========================================================

    public int InputSensorCount { get; set; } = 28;
    public double CreatureScale { get; set; } = 0.65;

    // =========================================================
    // SENSORES FILO OCULAR E TÁTIL (PLASTICIDADE ORGÂNICA POSICIONAL HyperNEAT)
    // =========================================================

    public double EyeDefaultFOV { get; set; } = 90.0;
    public double EyeDefaultRange { get; set; } = 180.0;
    public int AntennaDefaultLength { get; set; } = 3;
    public double AntennaSpringStiffness { get; set; } = 140.0;

    /// <summary>
    /// Sensibilidade olfativa e táctil de corrente de curiosidade (phototaxis).
    /// </summary>
    public double FlowCiliaSensitivity { get; set; } = 2.0;
    public double CiliaWaveFrequency { get; set; } = 3.5;
    public double CiliaStrokeAmplitude { get; set; } = 0.55;

    // =========================================================
    // TELA E CONTROLES DE LOOP REAL-TIME E LOGGING
    // =========================================================

    public int ScreenWidth { get; set; } = 1280;
    public int ScreenHeight { get; set; } = 720;

    /// <summary>
    /// True under the Android platform profile (chosen at start on Android and set by MainActivity),
    /// so the menus take the touch layout.
    /// </summary>
    public static bool IsAndroidRuntime => Platform.PlatformProfile.Current.IsMobile;

    /// <summary>
    /// Taxa de processamento dos frames Raylib (FPS).
    /// </summary>
    public int TargetFPS { get; set; } = 60;

    /// <summary>
    /// Quantidade de passos Verlet calculados em cada frame para velocidade dinâmica.
    /// </summary>
    public int SimulationStepsPerFrame { get; set; } = 1;

    /// <summary>
    /// Número de ticks entre checkpoints e logs de telemetria injetados em console e arquivo.
    /// </summary>
    public int LogIntervalTicks { get; set; } = 300;

    /// <summary>
    /// Diretório de exportação CSV da coleta telemética e métricas longitudinais.
    /// </summary>
    public string CsvExportDirectory { get; set; } = "Telemetry";

    /// <summary>
    /// These are separate properties from DayNightPeriodSeconds and SeasonalPeriodSeconds. The
    /// seasonal defaults differ (300 versus 240), so changing one pair does not change the other.
    /// </summary>
    public double DayNightCyclePeriodSeconds { get; set; } = 60.0;
    public double SeasonalCyclePeriodSeconds { get; set; } = 300.0;

    /// <summary>
    /// Acréscimo multiplicador energético no ovo para exibições de acasalamento.
    /// </summary>
    public double CourtshipDisplayEnergyCostMultiplier { get; set; } = 1.25;

    /// <summary>
    /// Capacidade máxima do arquivo global de registros genéticos de parentesco.
    /// </summary>
    public int MaxPhylogenyArchiveSize { get; set; } = 5000;

    /// <summary>
    /// Fator kb de perda direta de condição física absoluta de consanguinidade parenteral.
    /// </summary>
    public double InbreedingEnergyPenalty { get; set; } = 0.20;

    /// <summary>
    /// Antecessores máximos verticais rastreados na malha familiar genética.
    /// </summary>
    public int InbreedingGenWindow { get; set; } = 2;

    /// <summary>
    /// Amostragem estocástica para aferição do índice de parentesco biológico e cálculo do índice de Shannon.
    /// </summary>
    public int DiversitySamplePairs { get; set; } = 30;
    public int DiversitySampleIntervalTicks { get; set; } = 500;

    /// <summary>
    /// Média estocástica do disruption clock intervals.
    /// </summary>
    public int DisruptionMeanIntervalTicks { get; set; } = 12000;

    /// <summary>
    /// Limite ínfimo do disparo de sorteio de catástrofe.
    /// </summary>
    public int DisruptionMinIntervalTicks { get; set; } = 6000;

    /// <summary>
    /// Limite máximo de cálculo do disparo de catástrofe espontânea.
    /// </summary>
    public int DisruptionMaxIntervalTicks { get; set; } = 20000;

    /// <summary>
    /// Duração em ticks de uma catástrofe regional térmica extrema radiativa.
    /// </summary>
    public int DisruptionDurationTicks { get; set; } = 600;

    /// <summary>
    /// Ganho de burn metabólico catastrófico direto.
    /// </summary>
    public double DisruptionMetabolicBurnMultiplier { get; set; } = 1.8;
    public double DisruptionThermalMultiplier { get; set; } = 2.2;

    /// <summary>
    /// Habilitador predial do subsistema multimídia de sonificação holográfica de eras evolutivas.
    /// </summary>
    public bool EnableAudio { get; set; } = true;

    /// <summary>
    /// Intensidade geral máxima de saída digital acústica do sinal de ventistas.
    /// </summary>
    public double MasterVolume { get; set; } = 0.8;
    public double MusicVolume { get; set; } = 0.75;
    public double SfxVolume { get; set; } = 0.8;

    /// <summary>
    /// This is not stored on the config; reading and writing go straight to the global
    /// Loc.CurrentLanguage, so every instance shares one value.
    /// </summary>
    public AppLanguage Language
    {
        get => Loc.CurrentLanguage;
        set => Loc.CurrentLanguage = value;
    }

    public enum WorldSizePreset
    {
        Large,
        Small
    }
}
