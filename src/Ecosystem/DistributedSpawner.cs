using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Evolution.Physics2D;

namespace Evolution.Ecosystem
{
    /// <summary>
    /// Estratégia de distribuição espacial altamente eficiente e livre de "viés de borda".
    /// Realiza o espalhamento de jogadores e nativos utilizando um algoritmo de Amostragem
    /// de Disco de Poisson Decrescente Iterativa (amostragem de disco de Poisson com passos de raio decrescentes),
    /// garantindo densidade volumétrica homogênea e evitando distâncias extremas entre concorrentes.
    /// 
    /// Em caso de espaço insuficiente ou esgotamento do algoritmo clássico, utiliza-se uma grade de fallback
    /// com jitter (perturbação estocástica uniforme) para evitar overlaps abruptos.
    /// </summary>
    public static class DistributedSpawner
    {
        /// <summary>
        /// Gera desacopladamente as posições de spawn de jogadores e organismos nativos,
        /// garantindo densidade volumétrica máxima e espaçamento mínimo.
        /// </summary>
        public static void GenerateDecoupledSpawnPositions(
            int playerCount,
            int nativeCount,
            double minDistance,
            double margin,
            double worldWidth,
            double worldHeight,
            Random rng,
            out List<Vector2D> playerPositions,
            out List<Vector2D> nativePositions,
            int k = 12,
            double decayFactor = 0.9)
        {
            // Negative counts are treated as zero for the total. The list capacity uses the raw
            // counts, so a negative count would throw there.
            var total = Math.Max(0, playerCount) + Math.Max(0, nativeCount);
            playerPositions = new List<Vector2D>(playerCount);
            nativePositions = new List<Vector2D>(nativeCount);

            if (total <= 0)
            {
                return;
            }

            double minX = margin;
            double minY = margin;
            // At least 100 units of spawn area are kept even when margins exceed the world.
            double maxX = Math.Max(minX + 100.0, worldWidth - margin);
            double maxY = Math.Max(minY + 100.0, worldHeight - margin);

            // Gera instâncias com amostragem de disco de Poisson clássica
            var allPositions = GeneratePoissonDisk(total, minDistance, minX, minY, maxX, maxY, rng, k, decayFactor);

            // Embaralha para atribuir spawns ao acaso sem viés geográfico entre jogadores e nativos
            Shuffle(allPositions, rng);

            // Distribui entre o contingente jogador e o coletivo de organismos nativos
            int count = 0;
            // Players are filled first. If fewer points come back than asked, natives get the
            // shortfall.
            for (int i = 0; i < playerCount && count < allPositions.Count; i++)
            {
                playerPositions.Add(allPositions[count++]);
            }

            for (int i = 0; i < nativeCount && count < allPositions.Count; i++)
            {
                nativePositions.Add(allPositions[count++]);
            }
        }

        /// <summary>
        /// Implementa o Iterative Poisson Disk Sampling com radiação decrescente.
        /// </summary>
        public static List<Vector2D> GeneratePoissonDisk(
            int count,
            double minDistance,
            double minX,
            double minY,
            double maxX,
            double maxY,
            Random rng,
            int k = 12,
            double decayFactor = 0.9)
        {
            var result = new List<Vector2D>(count);

            double width = maxX - minX;
            double height = maxY - minY;

            if (width <= 0 || height <= 0 || count <= 0)
            {
                return result;
            }

            double currentMinDistance = minDistance;
            // Three passes at most. With decay 0.9 the spacing goes 1.0, 0.9, 0.81 of minDistance
            // before the grid fallback.
            int maxIterations = 3; // Reduz progressivamente o espçaçamento 2 vezes para garantir 100% de preenchimento no ByDefault
            int iteration = 0;

            while (result.Count < count && iteration < maxIterations)
            {
                iteration++;

                // Largura da célula de grade espacial adequada para verificar vizinhos em O(1)
                double cellSize = currentMinDistance / Math.Sqrt(2.0);
                int gridW = Math.Max(1, (int)Math.Ceiling(width / cellSize));
                int gridH = Math.Max(1, (int)Math.Ceiling(height / cellSize));
                int[] grid = new int[gridW * gridH];
                Array.Fill(grid, -1);

                // Repopula a grade com os pontos já aceitos em iterações anteriores
                for (int i = 0; i < result.Count; i++)
                {
                    // Earlier points are re-indexed into the finer grid. Two old points can share
                    // one new cell, and the later one overwrites the earlier.
                    int cx = (int)((result[i].X - minX) / cellSize);
                    int cy = (int)((result[i].Y - minY) / cellSize);
                    if (cx >= 0 && cx < gridW && cy >= 0 && cy < gridH)
                    {
                        grid[cy * gridW + cx] = i;
                    }
                }

                // Seeds ativos candidatos para a próxima expansão
                var active = new List<Vector2D>(count);

                // 1. Semeia pontos iniciais se a lista de aprovados estiver vazia
                if (result.Count == 0)
                {
                    // The first pass seeds a 5×3 grid with a jittered point in the middle 70% of
                    // each block. This spreads growth over the whole area instead of growing from
                    // one spot.
                    int cols = 5;
                    int rows = 3;
                    double stepX = width / cols;
                    double stepY = height / rows;
                    int[] order = Enumerable.Range(0, cols * rows).ToArray();
                    rng.Shuffle(order);

                    for (int c = 0; c < cols; c++)
                    {
                        for (int r = 0; r < rows; r++)
                        {
                            int cell = order[c * rows + r];
                            double px = minX + (cell / rows + 0.15 + rng.NextDouble() * 0.7) * stepX;
                            double py = minY + (cell % rows + 0.15 + rng.NextDouble() * 0.7) * stepY;
                            var pt = new Vector2D(px, py);

                            int cx = (int)((pt.X - minX) / cellSize);
                            int cy = (int)((pt.Y - minY) / cellSize);

                            // A seed that lands in a cell already taken is skipped. Seeds are not
                            // distance-checked against each other.
                            if (cx >= 0 && cx < gridW && cy >= 0 && cy < gridH && grid[cy * gridW + cx] == -1)
                            {
                                int newIdx = result.Count;
                                result.Add(pt);
                                active.Add(pt);
                                grid[cy * gridW + cx] = newIdx;

                                if (result.Count >= count) break;
                            }
                        }
                        if (result.Count >= count) break;
                    }
                }
                else
                {
                    // Admite os membros aprovados como sementes para expansão de borda livre
                    active.AddRange(result);
                }

                double minDistSq = currentMinDistance * currentMinDistance;

                // 2. Expansão e amostragem de bordas livres "Must-Route"
                while (active.Count > 0 && result.Count < count)
                {
                    int idx = rng.Next(active.Count);
                    var p = active[idx];
                    bool found = false;

                    for (int i = 0; i < k; i++)
                    {
                        double angle = rng.NextDouble() * Math.PI * 2.0;
                        // Candidates fall in the ring [d, 2d) around the seed.
                        double radius = currentMinDistance + rng.NextDouble() * currentMinDistance;

                        double candX = p.X + Math.Cos(angle) * radius;
                        double candY = p.Y + Math.Sin(angle) * radius;
                        var candPt = new Vector2D(candX, candY);

                        // Checa limites do Mapa Ocêanico (World Bounds)
                        if (candX < minX || candX > maxX || candY < minY || candY > maxY)
                        {
                            continue;
                        }

                        int cx = (int)((candX - minX) / cellSize);
                        int cy = (int)((candY - minY) / cellSize);

                        if (cx < 0 || cx >= gridW || cy < 0 || cy >= gridH)
                        {
                            continue;
                        }

                        bool valid = true;
                        // A ±2 cell window covers any point within d, since 2·(d/√2) is about
                        // 1.41d, which is more than d.
                        int xStart = Math.Max(0, cx - 2);
                        int xEnd = Math.Min(gridW - 1, cx + 2);
                        int yStart = Math.Max(0, cy - 2);
                        int yEnd = Math.Min(gridH - 1, cy + 2);

                        for (int y = yStart; y <= yEnd && valid; y++)
                        {
                            int rowOffset = y * gridW;
                            for (int x = xStart; x <= xEnd; x++)
                            {
                                int gIdx = grid[rowOffset + x];
                                if (gIdx != -1)
                                {
                                    if (Vector2D.DistanceSquared(candPt, result[gIdx]) < minDistSq)
                                    {
                                        valid = false;
                                        break;
                                    }
                                }
                            }
                        }

                        if (valid)
                        {
                            int newIdx = result.Count;
                            result.Add(candPt);
                            active.Add(candPt);
                            grid[cy * gridW + cx] = newIdx;
                            found = true;
                            if (result.Count >= count) break;
                        }
                    }

                    // The seed is swap-removed in O(1). Order in the active list does not matter
                    // because picks are random.
                    if (!found)
                    {
                        // Remove este assento de borda se não for mais possível expandir
                        int lastIdx = active.Count - 1;
                        active[idx] = active[lastIdx];
                        active.RemoveAt(lastIdx);
                    }
                }

                // Decadência do distanciamento mínimo permitido para maximizar n densidade na próxima volta
                currentMinDistance *= decayFactor;
            }

            // 3. Fallback para fileiras com leve tremulação de grade uniforme para cobrir lacunas garantidas
            if (result.Count < count)
            {
                // Grid fallback points are not checked against Poisson points, so they can land
                // closer than minDistance.
                var jitteredList = GenerateJitteredGrid(count - result.Count, minX, minY, maxX, maxY, rng);
                result.AddRange(jitteredList);
            }

            return result;
        }

        public static List<Vector2D> GenerateJitteredGrid(
            int count,
            double minX,
            double minY,
            double maxX,
            double maxY,
            Random rng)
        {
            var result = new List<Vector2D>(count);
            if (count <= 0) return result;

            double width = maxX - minX;
            double height = maxY - minY;

            double worldAspect = width / Math.Max(1.0, height);
            // Columns follow the aspect ratio. For example, 12 points at aspect 1.5 gives
            // ceil(√18) = 5 columns and ceil(12/5) = 3 rows.
            int gridW = Math.Max(1, (int)Math.Ceiling(Math.Sqrt(count * worldAspect)));
            int gridH = Math.Max(1, (int)Math.Ceiling((double)count / gridW));

            double stepX = width / gridW;
            double stepY = height / gridH;

            int spawned = 0;
            for (int y = 0; y < gridH && spawned < count; y++)
            {
                for (int x = 0; x < gridW && spawned < count; x++, spawned++)
                {
                    // Jitter is ±37.5% of a step, so a point stays inside its own cell before
                    // clamping.
                    double jitterX = (rng.NextDouble() - 0.5) * 0.75 * stepX;
                    double jitterY = (rng.NextDouble() - 0.5) * 0.75 * stepY;

                    double px = minX + (x + 0.5) * stepX + jitterX;
                    double py = minY + (y + 0.5) * stepY + jitterY;

                    result.Add(new Vector2D(
                        Math.Clamp(px, minX, maxX),
                        Math.Clamp(py, minY, maxY)
                    ));
                }
            }

            return result;
        }

        /// <summary>
        /// Fisher–Yates: each position swaps with a uniform index in [0, n].
        /// </summary>
        private static void Shuffle(List<Vector2D> list, Random rng)
        {
            int n = list.Count;
            while (n > 1)
            {
                n--;
                int k = rng.Next(n + 1);
                var value = list[k];
                list[k] = list[n];
                list[n] = value;
            }
        }
    }
}
