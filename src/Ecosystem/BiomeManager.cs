using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Evolution.Config;
using Evolution.Physics2D;


namespace Evolution.Ecosystem
{
    /// <summary>
    /// Gerencia a alocação espacial e propriedades ambientais dos biomas.
    /// </summary>
    public static class BiomeManager
    {
        public static BiomeType GetBiomeAt(Vector2D pos, SimulationConfig config)
        {

            // Bands are fractions of WorldWidth/WorldHeight, so the layout scales with any world
            // size.
            double width = config.WorldWidth;
            double height = config.WorldHeight;

            // 1. Abyssal Trench: Zona profunda horizontal inferior (Y > 68% da altura)
            if (pos.Y >= height * 0.68)
            {
                return BiomeType.AbyssalTrench;
            }

            // 2. Coral Reef: Zona direita superior/intermediária (X >= 58% da largura, Y < 68% da altura)
            if (pos.X >= width * 0.58 && pos.Y < height * 0.68)
            {
                return BiomeType.CoralReef;
            }

            // 3. Kelp Forest: Zona esquerda mesopelágica (X < 50% da largura, Y entre 40% e 68% da altura)
            if (pos.X < width * 0.50 && pos.Y >= height * 0.40 && pos.Y < height * 0.68)
            {
                return BiomeType.KelpForest;
            }

            // 4. Pelagic Open Water: Fundo de todo o resto (epipelágico e mesopelágico direito)
            return BiomeType.PelagicOpenWater;
        }

        public static string GetBiomeName(BiomeType type)
        {

            // The fallback label is used for any enum value not listed.
            return type switch
            {
                BiomeType.PelagicOpenWater => "Águas Pelágicas",
                BiomeType.CoralReef => "Recife de Corais",
                BiomeType.AbyssalTrench => "Fossa Abissal",
                BiomeType.KelpForest => "Floresta de Kelp",
                _ => "Oceano Aberto"
            };
        }

        /// <summary>
        /// Retorna a viscosidade linear (atrito aerodinámico/líquido) multiplicador do bioma.
        /// </summary>
        public static double GetLinearDampingMultiplier(BiomeType type)
        {

            // Values above 1 increase drag. Any biome not listed, including open water, gets 1.0.
            return type switch
            {
                // Kelp Forest é extremamente denso/denso por conta dos ramos e detritos filtrados pelo kelp (+40% de viscosidade)
                BiomeType.KelpForest => 1.40,
                // Recife de Corais é ligeiramente denso por formações (+10%)
                BiomeType.CoralReef => 1.10,
                // Fossa Abissal é fluido porém levemente pesado (+5%)
                BiomeType.AbyssalTrench => 1.05,
                // Águas Pelágicas (Normal)
                _ => 1.0
            };
        }

        /// <summary>
        /// Retorna o escalar de termogênese/metabolismo do bioma.
        /// </summary>
        public static double GetThermalMetabolicMultiplier(BiomeType type)
        {

            // Kelp is not listed and gets the base 1.0 here, even though it has the highest drag.
            return type switch
            {
                BiomeType.AbyssalTrench => 1.25, // Mais energia gasta devido à pressão extrema/visibilidade baixa reativa
                // Águas quentes tropicais nutritivas no recife de corais
                BiomeType.CoralReef => 0.95,     // Eficiência energética levemente melhorada
                // Águas de regime normal
                _ => 1.0                         // Escala base
            };
        }

        /// <summary>
        /// Gera e insere obstáculos estáticos interativos (Recifes, Rochas, Respiradouros Térmicos) por procedural generation em um dado Entorno.
        /// </summary>
        public static void GenerateProceduralObstacles(Random rng, SimulationConfig config, List<OceanObstacle> obstacles)
        {
            // The list is cleared first, so each call replaces the whole layout instead of adding
            // to it.
            obstacles.Clear();

            // ByDefault layout size scale of the map is 12,000 x 8,000
            double scale = Math.Clamp(config.WorldWidth / 12000.0, 0.333, 1.5);

            // 1. Clusters de Nichos de Recife de Coral Ramificados (Função Must-Route)
            double coralZoneStart = config.WorldWidth * 0.60;
            double coralZoneEnd = config.WorldWidth * 0.95;
            double reefZoneYMin = 300.0 * scale;
            double reefZoneYMax = config.WorldHeight * 0.60;

            // At least 3 clusters. At scale 1 there are 8, and at 0.5 there are 4 (Round(4.0)).
            int clusterCount = (int)Math.Max(3.0, Math.Round(8.0 * scale));
            for (int c = 0; c < clusterCount; c++)
            {
                double clusterX = coralZoneStart + (rng.NextDouble() * (coralZoneEnd - coralZoneStart));
                double clusterY = reefZoneYMin + (rng.NextDouble() * (reefZoneYMax - reefZoneYMin));
                // Next's upper bound is exclusive, so each cluster gets 4 to 6 branches.
                int branchCount = rng.Next(4, 7);

                for (int i = 0; i < branchCount; i++)
                {
                    // Branch centres spread ±420·scale by ±360·scale around the cluster and are
                    // not clamped, so they can sit partly outside the world.
                    double offX = (rng.NextDouble() * 2.0 - 1.0) * (420.0 * scale);
                    double offY = (rng.NextDouble() * 2.0 - 1.0) * (360.0 * scale);
                    // Radius runs from 135 to 330 at scale 1.
                    double radius = (135.0 + rng.NextDouble() * 195.0) * scale;
                    obstacles.Add(new OceanObstacle(
                        new Vector2D(clusterX + offX, clusterY + offY),
                        radius,
                        ObstacleType.CoralReef,
                        0.0
                    ));
                }
            }

            // 2. Formações Rígidas de Rocha Isoladas (Pétreas alongadas em regiões abertas para proteção/obstrução)
            obstacles.Add(new OceanObstacle(new Vector2D(config.WorldWidth * 0.22, config.WorldHeight * 0.52), 285.0 * scale, ObstacleType.RockCircle));
            // Rock positions are fixed fractions. Only their radius scales, and the rocks use no
            // rng.
            obstacles.Add(new OceanObstacle(new Vector2D(config.WorldWidth * 0.38, config.WorldHeight * 0.48), 255.0 * scale, ObstacleType.RockCircle));
            obstacles.Add(new OceanObstacle(new Vector2D(config.WorldWidth * 0.30, config.WorldHeight * 0.25), 270.0 * scale, ObstacleType.RockCircle));
            obstacles.Add(new OceanObstacle(new Vector2D(config.WorldWidth * 0.50, config.WorldHeight * 0.30), 240.0 * scale, ObstacleType.RockCircle));
            obstacles.Add(new OceanObstacle(new Vector2D(config.WorldWidth * 0.15, config.WorldHeight * 0.35), 260.0 * scale, ObstacleType.RockCircle));
            obstacles.Add(new OceanObstacle(new Vector2D(config.WorldWidth * 0.45, config.WorldHeight * 0.65), 250.0 * scale, ObstacleType.RockCircle));

            // 3. Chaminés Termais Hidrotermais Profundas na Fissura Abissal (Geradores de vórtices + Repulsão)
            double abyssalYMax = config.WorldHeight * 0.88;
            // The fourth argument is passed only for vents and is scaled with the world. Vents are
            // placed at the 88% line with small vertical offsets.
            obstacles.Add(new OceanObstacle(new Vector2D(config.WorldWidth * 0.25, abyssalYMax), 195.0 * scale, ObstacleType.DeepVent, 1650.0 * scale));
            obstacles.Add(new OceanObstacle(new Vector2D(config.WorldWidth * 0.50, abyssalYMax + (120.0 * scale)), 210.0 * scale, ObstacleType.DeepVent, 1800.0 * scale));
            obstacles.Add(new OceanObstacle(new Vector2D(config.WorldWidth * 0.78, abyssalYMax - (60.0 * scale)), 195.0 * scale, ObstacleType.DeepVent, 1650.0 * scale));
        }
    }
}
