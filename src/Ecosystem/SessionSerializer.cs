/*
 * Converts a running ecosystem to and from a JSON save file. SaveSession copies living creatures,
 * food pellets, generation history, phylogeny records, hall-of-fame entries and quality-diversity
 * grid cells into save objects, then writes them in one pass through a source-generated JSON
 * context. LoadSession reads the same shape back and overwrites each part of the ecosystem in
 * turn, clearing every collection before refilling it, and rebuilds the spatial grids last.
 * Genomes travel through the ExportGenomeDTO/ImportGenomeDTO pair in both directions. Both entry
 * points catch any exception, log its message to standard error and return false; a load that
 * throws partway keeps whatever it had already restored.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Text.Json;
using Evolution.Config;
using Evolution.NeuralMotor;
using Evolution.Organism;
using Evolution.Physics2D;
using Evolution.Rendering;
using Evolution.Template;

namespace Evolution.Ecosystem
{
    /// <summary>
    /// High-Fidelity Session Persistence & Serializer Engine.
    /// Allows the full world state, creatures, and generation phase records to be swapped
    /// high-fidelity to/from user JSON save files.
    /// </summary>
    public static class SessionSerializer
    {
        private static readonly JsonSerializerOptions JsonOpts = new()
        {
            WriteIndented = true,
            DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull
        };

        /// <summary>
        /// Returns true only after the file has been written. A missing parent folder is created
        /// first; a bare file name such as "save.json" has an empty directory part, so no folder is
        /// created and the file lands in the current working directory.
        /// </summary>
        public static bool SaveSession(EcosystemManager ecosystem, string filePath)
        {
            try
            {
                var directory = Path.GetDirectoryName(filePath);
                if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                // SavedAt uses the round-trip "o" format in UTC, and the world size preset is
                // stored as its enum name so LoadSession can parse it back by name.
                var dto = new SessionSaveDTO
                {
                    Version = 2,
                    SavedAt = DateTime.UtcNow.ToString("o"),
                    TickCount = ecosystem.TickCount,
                    SimulationTime = ecosystem.SimulationTime,
                    CurrentGeneration = ecosystem.PhaseManager.CurrentGeneration,
                    EpochTimer = ecosystem.PhaseManager.EpochTimer,
                    EpochDurationSeconds = ecosystem.PhaseManager.EpochDurationSeconds,
                    TotalEpochsCompleted = ecosystem.PhaseManager.TotalEpochsCompleted,
                    TotalBirths = ecosystem.TotalBirths,
                    TotalDeaths = ecosystem.TotalDeaths,
                    TotalPredationEvents = ecosystem.TotalPredationEvents,
                    WorldWidth = ecosystem.Config.WorldWidth,
                    WorldHeight = ecosystem.Config.WorldHeight,
                    WorldSizePreset = ecosystem.Config.WorldSize.ToString(),
                    ActiveTemplate = CreatureDataDTO.FromTemplate(ecosystem.ActiveTemplate)
                };

                // 1. Export Creatures
                foreach (var c in ecosystem.Creatures)
                {
                    // Dead creatures are not saved, so the saved creature count can be lower than
                    // the live collection's count.
                    if (!c.IsAlive) continue;

                    // Only the body's centroid is kept; on load the creature is rebuilt from its
                    // template at that point, so individual node positions are not stored.
                    var centroid = c.GetCentroid();
                    var cDto = new CreatureAgentSaveDTO
                    {
                        Id = c.Id,
                        SpeciesId = c.SpeciesId,
                        LineageName = c.LineageName,
                        TemplateName = c.AnatomyTemplate.Name,
                        CustomTemplate = CreatureDataDTO.FromTemplate(c.AnatomyTemplate),
                        PosX = centroid.X,
                        PosY = centroid.Y,
                        Energy = c.Metabolism.Energy,
                        Age = c.Metabolism.Age,
                        BiomassGained = c.Metabolism.TotalBiomassGained,
                        Genome = ExportGenomeDTO(c.Genome)
                    };
                    dto.Creatures.Add(cDto);
                }

                // 2. Export Pellets
                foreach (var p in ecosystem.Spawner.Pellets)
                {
                    // Consumed pellets are saved too, with their flag, and the food type is stored
                    // as its integer value.
                    dto.FoodPellets.Add(new FoodPelletSaveDTO
                    {
                        X = p.Position.X,
                        Y = p.Position.Y,
                        Energy = p.Energy,
                        IsConsumed = p.IsConsumed,
                        Type = (int)p.Type
                    });
                }

                // 3. Export History
                foreach (var h in ecosystem.PhaseManager.History)
                {
                    dto.History.Add(new GenerationRecordSaveDTO
                    {
                        Generation = h.Generation,
                        BestFitness = h.BestFitness,
                        MeanFitness = h.MeanFitness,
                        SurvivorsCount = h.SurvivorsCount,
                        TotalSpecies = h.TotalSpecies,
                        MeanGeneticDistance = h.MeanGeneticDistance,
                        IsDisruptionActive = h.IsDisruptionActive,
                        DisruptionEvent = h.DisruptionEvent,
                        EpochDuration = h.EpochDuration,
                        TimeStamp = h.TimeStamp
                    });
                }

                // 4. Export Phylogeny & Hall of Fame
                foreach (var p in ecosystem.Phylogeny.Records)
                {
                    dto.PhylogenyRecords.Add(new PhylogenyRecordSaveDTO
                    {
                        CreatureId = p.CreatureId,
                        ParentAId = p.ParentAId,
                        ParentBId = p.ParentBId,
                        LineageId = p.LineageId,
                        Generation = p.Generation,
                        Fitness = p.Fitness,
                        BodyPlanBucket = p.BodyPlanBucket,
                        TimeStamp = p.TimeStamp
                    });
                }

                // The dictionary key is not written; the bucket comes from the entry itself, and
                // LoadSession uses that bucket as the key again.
                foreach (var kvp in ecosystem.Phylogeny.HallOfFame)
                {
                    var h = kvp.Value;
                    dto.HallOfFame.Add(new HallOfFameSaveDTO
                    {
                        Bucket = h.BodyPlanBucket,
                        CreatureId = h.CreatureId,
                        LineageId = h.LineageId,
                        Generation = h.Generation,
                        Fitness = h.Fitness,
                        AchievedTimeStamp = h.AchievedTimeStamp,
                        Template = CreatureDataDTO.FromTemplate(h.Template),
                        Genome = ExportGenomeDTO(h.Genome)
                    });
                }

                // 5. Export Novelty Search Archive (Quality-Diversity Grid)
                foreach (var kvp in ecosystem.NoveltyEngine.QDGrid.Cells)
                {
                    // The cell's DiscoveredTimestamp is written into the field named
                    // AchievedTimeStamp, and LoadSession maps it back the same way.
                    var qd = kvp.Value;
                    dto.QDNiches.Add(new QDNicheCellSaveDTO
                    {
                        CellKey = qd.CellKey,
                        Bucket = qd.BodyPlanBucket,
                        KuramotoBand = qd.KuramotoBand,
                        VelocityBand = qd.VelocityBand,
                        CreatureId = qd.CreatureId,
                        LineageId = qd.LineageId,
                        Generation = qd.Generation,
                        DenseReward = qd.DenseReward,
                        Fitness = qd.Fitness,
                        AchievedTimeStamp = qd.DiscoveredTimestamp,
                        Template = CreatureDataDTO.FromTemplate(qd.Template),
                        Genome = ExportGenomeDTO(qd.Genome)
                    });
                }

                // Serialization goes through the generated EvolutionJsonContext metadata, and
                // WriteAllText replaces any existing file at the path.
                string jsonOutput = JsonSerializer.Serialize(dto, EvolutionJsonContext.Default.SessionSaveDTO);
                File.WriteAllText(filePath, jsonOutput);
                return true;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine($"[SESSION SAVE ERROR] {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// World dimensions and the size preset are written into the passed config, while counters,
        /// history, phylogeny, archive, creatures and pellets go into the ecosystem.
        /// </summary>
        public static bool LoadSession(EcosystemManager ecosystem, string filePath, SimulationConfig config)
        {
            try
            {
                // A missing file returns false before anything in the ecosystem is changed.
                if (!File.Exists(filePath)) return false;

                string jsonContent = File.ReadAllText(filePath);
                var dto = JsonSerializer.Deserialize(jsonContent, EvolutionJsonContext.Default.SessionSaveDTO);
                // A file holding the JSON literal null deserializes to null and also returns false
                // with nothing changed.
                if (dto == null) return false;

                // Restore ActiveTemplate
                if (dto.ActiveTemplate != null)
                {
                    // The active template is restored and relaxed before creatures, because a
                    // creature with neither a saved copy nor a repository match falls back to it.
                    ecosystem.ActiveTemplate = dto.ActiveTemplate.ToTemplate();
                    SoftBodySanitizer.ValidateAndRelaxPreSpawnMesh(ecosystem.ActiveTemplate);
                }

                // Restore basic stats
                ecosystem.TickCount = dto.TickCount;
                ecosystem.SimulationTime = dto.SimulationTime;
                ecosystem.TotalBirths = dto.TotalBirths;
                ecosystem.TotalDeaths = dto.TotalDeaths;
                ecosystem.TotalPredationEvents = dto.TotalPredationEvents;

                // World size is applied only when both saved dimensions are positive; otherwise
                // the config keeps its current size and margin.
                if (dto.WorldWidth > 0 && dto.WorldHeight > 0)
                {
                    config.WorldWidth = dto.WorldWidth;
                    config.WorldHeight = dto.WorldHeight;
                    // The 5000 bound is inclusive: a saved width of 5000 gets a 200 margin, and
                    // 5001 gets 600.
                    config.BoundaryDampingMargin = (dto.WorldWidth <= 5000) ? 200.0 : 600.0;
                    if (Enum.TryParse<SimulationConfig.WorldSizePreset>(dto.WorldSizePreset, out var preset))
                    {
                        config.WorldSize = preset;
                    }
                    else
                    {
                        // An unknown or empty preset name is inferred from width with the same
                        // 5000 threshold as the margin, so only Small or Large can result here.
                        config.WorldSize = dto.WorldWidth <= 5000
                            ? SimulationConfig.WorldSizePreset.Small
                            : SimulationConfig.WorldSizePreset.Large;
                    }
                }

                // Restore PhaseManager State
                var restoredHistory = dto.History.Select(h => new GenerationRecord
                {
                    Generation = h.Generation,
                    BestFitness = h.BestFitness,
                    MeanFitness = h.MeanFitness,
                    SurvivorsCount = h.SurvivorsCount,
                    TotalSpecies = h.TotalSpecies,
                    MeanGeneticDistance = h.MeanGeneticDistance,
                    IsDisruptionActive = h.IsDisruptionActive,
                    DisruptionEvent = h.DisruptionEvent,
                    EpochDuration = h.EpochDuration,
                    TimeStamp = h.TimeStamp
                }).ToList();
                // The rebuilt history list is passed whole, together with the generation and epoch
                // timing values, so the phase manager resumes from the saved epoch.
                ecosystem.PhaseManager.RestoreState(
                    dto.CurrentGeneration,
                    dto.EpochTimer,
                    dto.EpochDurationSeconds,
                    dto.TotalEpochsCompleted,
                    restoredHistory
                );

                // Restore Phylogeny
                ecosystem.Phylogeny.Records.Clear();
                // Records are appended in saved order after the clear, so the restored list
                // mirrors the saved one.
                foreach (var pRec in dto.PhylogenyRecords)
                {
                    ecosystem.Phylogeny.Records.Add(new PhylogenyRecord
                    {
                        CreatureId = pRec.CreatureId,
                        ParentAId = pRec.ParentAId,
                        ParentBId = pRec.ParentBId,
                        LineageId = pRec.LineageId,
                        Generation = pRec.Generation,
                        Fitness = pRec.Fitness,
                        BodyPlanBucket = pRec.BodyPlanBucket,
                        TimeStamp = pRec.TimeStamp
                    });
                }

                // Restore Hall of Fame
                ecosystem.Phylogeny.HallOfFame.Clear();
                // Entries lacking a template or genome are skipped. If two entries share a bucket,
                // the indexer assignment keeps the later one.
                foreach (var hDto in dto.HallOfFame)
                {
                    if (hDto.Template == null || hDto.Genome == null) continue;
                    var template = hDto.Template.ToTemplate();
                    var genome = ImportGenomeDTO(hDto.Genome);
                    // The genome is reconciled against the muscle count of the template it was
                    // saved with, before the pair is stored together.
                    NeatGenome.ReconcileGenomeSensors(genome, template.Muscles.Count);
                    ecosystem.Phylogeny.HallOfFame[hDto.Bucket] = new HallOfFameEntry
                    {
                        BodyPlanBucket = hDto.Bucket,
                        CreatureId = hDto.CreatureId,
                        LineageId = hDto.LineageId,
                        Generation = hDto.Generation,
                        Fitness = hDto.Fitness,
                        AchievedTimeStamp = hDto.AchievedTimeStamp,
                        Template = template,
                        Genome = genome
                    };
                }

                // Restore Quality-Diversity Grid (Novelty Archive)
                ecosystem.NoveltyEngine.QDGrid.Clear();
                // A save with no niche list leaves the grid empty, since it has already been
                // cleared.
                if (dto.QDNiches != null)
                {
                    var list = new List<QDNicheCell>();
                    foreach (var qdDto in dto.QDNiches)
                    {
                        if (qdDto.Template == null || qdDto.Genome == null) continue;
                        var template = qdDto.Template.ToTemplate();
                        var genome = ImportGenomeDTO(qdDto.Genome);
                        NeatGenome.ReconcileGenomeSensors(genome, template.Muscles.Count);

                        list.Add(new QDNicheCell
                        {
                            CellKey = qdDto.CellKey,
                            BodyPlanBucket = qdDto.Bucket,
                            KuramotoBand = qdDto.KuramotoBand,
                            VelocityBand = qdDto.VelocityBand,
                            CreatureId = qdDto.CreatureId,
                            LineageId = qdDto.LineageId,
                            Generation = qdDto.Generation,
                            DenseReward = qdDto.DenseReward,
                            Fitness = qdDto.Fitness,
                            DiscoveredTimestamp = qdDto.AchievedTimeStamp,
                            Template = template,
                            Genome = genome
                        });
                    }
                    // The grid receives all restored cells in one call, after the skipped entries
                    // have been filtered out.
                    ecosystem.NoveltyEngine.QDGrid.LoadDirect(list);
                }

                // Restore Creatures
                ecosystem.Creatures.Clear();
                foreach (var cDto in dto.Creatures)
                {
                    // Template choice runs: saved copy first, then a repository lookup by name,
                    // then the active template.
                    var template = cDto.CustomTemplate != null
                        ? cDto.CustomTemplate.ToTemplate()
                        : ecosystem.Repository.GetByName(cDto.TemplateName) ?? ecosystem.ActiveTemplate;

                    // Each creature with a saved copy gets its own template object, and every
                    // chosen template is relaxed before spawning.
                    SoftBodySanitizer.ValidateAndRelaxPreSpawnMesh(template);

                    // A creature entry without a genome throws inside ImportGenomeDTO, which ends
                    // the whole load through the catch below with false.
                    var genome = ImportGenomeDTO(cDto.Genome);
                    var pos = new Vector2D(cDto.PosX, cDto.PosY);

                    // The saved id and energy go into construction; age and biomass are set
                    // afterwards on the metabolism.
                    var agent = CreatureAgent.FromTemplate(cDto.Id, template, genome, pos, cDto.Energy, config);
                    agent.SpeciesId = cDto.SpeciesId;
                    agent.LineageName = cDto.LineageName;
                    agent.Metabolism.Age = cDto.Age;
                    agent.Metabolism.TotalBiomassGained = cDto.BiomassGained;

                    ecosystem.Creatures.Add(agent);
                }

                // Restore Food Pellets
                ecosystem.Spawner.Pellets.Clear();
                // Pellets are rebuilt in saved order, and consumed pellets keep their consumed
                // flag.
                foreach (var pDto in dto.FoodPellets)
                {
                    // Decay time and source species are not saved; every restored pellet gets a
                    // 40 s maximum decay and no source species (-1, the default).
                    var pellet = new FoodPellet(new Vector2D(pDto.X, pDto.Y), pDto.Energy, (FoodType)pDto.Type, 40.0)
                    {
                        IsConsumed = pDto.IsConsumed
                    };
                    ecosystem.Spawner.Pellets.Add(pellet);
                }

                // Runs after creatures and pellets have been replaced, so the grids index the
                // restored positions rather than the old ones.
                ecosystem.RebuildSpatialGrids();
                return true;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine($"[SESSION LOAD ERROR] {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Copies fitness, parent and lineage ids, then nodes and connections in list order, with
        /// node type and activation stored as numbers. The CPG section is written only when the
        /// genome has one, and ImportGenomeDTO reverses each step.
        /// </summary>
        private static NeatGenomeSaveDTO ExportGenomeDTO(NeatGenome genome)
        {
            var dto = new NeatGenomeSaveDTO
            {
                Fitness = genome.Fitness,
                AdjustedFitness = genome.AdjustedFitness,
                ParentAId = genome.ParentAId,
                ParentBId = genome.ParentBId,
                LineageId = genome.LineageId
            };

            foreach (var n in genome.Nodes)
            {
                dto.Nodes.Add(new NeatNodeGeneSaveDTO
                {
                    Id = n.Id,
                    Type = (int)n.Type,
                    Layer = n.Layer,
                    Activation = (byte)n.Activation,
                    MemoryDecay = n.MemoryDecay
                });
            }

            foreach (var c in genome.Connections)
            {
                dto.Connections.Add(new NeatConnectionGeneSaveDTO
                {
                    InnovationNumber = c.InnovationNumber,
                    InNodeId = c.InNodeId,
                    OutNodeId = c.OutNodeId,
                    Weight = c.Weight,
                    Enabled = c.Enabled
                });
            }

            if (genome.CPG != null)
            {
                var cpgDto = new CPGGenomeSaveDTO
                {
                    MuscleCount = genome.CPG.MuscleCount
                };
                for (int i = 0; i < genome.CPG.Genes.Length; i++)
                {
                    ref var g = ref genome.CPG.Genes[i];
                    cpgDto.Genes.Add(new CPGGeneSaveDTO
                    {
                        Frequency = g.Frequency,
                        PhaseOffset = g.PhaseOffset,
                        Amplitude = g.Amplitude,
                        CouplingWeight = g.CouplingWeight,
                        CouplingPhaseLag = g.CouplingPhaseLag
                    });
                }
                dto.CPG = cpgDto;
            }

            return dto;
        }

        /// <summary>
        /// Rebuilds a genome from its saved form, with the CPG created first because it is passed
        /// to the NeatGenome constructor. Missing node or connection lists leave those collections
        /// as the constructor made them.
        /// </summary>
        private static NeatGenome ImportGenomeDTO(NeatGenomeSaveDTO gDto)
        {
            CPGGenome? cpg = null;
            if (gDto.CPG != null)
            {
                cpg = new CPGGenome(gDto.CPG.MuscleCount);
                // Copies min(saved gene count, cpg.Genes.Length) genes: extra saved genes are
                // dropped, and slots beyond the saved count keep the constructor's values.
                for (int i = 0; i < gDto.CPG.Genes.Count && i < cpg.Genes.Length; i++)
                {
                    var gDt = gDto.CPG.Genes[i];
                    cpg.Genes[i] = new CPGMuscleGene(
                        gDt.Frequency, gDt.PhaseOffset, gDt.Amplitude, gDt.CouplingWeight, gDt.CouplingPhaseLag);
                }
            }

            var genome = new NeatGenome(cpg)
            {
                Fitness = gDto.Fitness,
                AdjustedFitness = gDto.AdjustedFitness,
                ParentAId = gDto.ParentAId,
                ParentBId = gDto.ParentBId,
                LineageId = gDto.LineageId
            };

            if (gDto.Nodes != null)
            {
                foreach (var n in gDto.Nodes)
                {
                    // Numeric type and activation values are cast back without a range check, so
                    // an unknown number becomes an undefined enum value rather than an error.
                    genome.Nodes.Add(new NeatNodeGene(n.Id, (NodeType)n.Type, n.Layer, (ActivationType)n.Activation, n.MemoryDecay));
                }
            }

            if (gDto.Connections != null)
            {
                foreach (var c in gDto.Connections)
                {
                    genome.Connections.Add(new NeatConnectionGene(
                        c.InnovationNumber, c.InNodeId, c.OutNodeId, c.Weight, c.Enabled));
                }
            }

            return genome;
        }
    }
}
