/*
 * Declares obstacle kinds and locomotor module kinds, the latter defaulting to Unclassified.
 */
namespace Evolution.Physics2D;

public enum ObstacleType { RockCircle, CoralReef, DeepVent, Kelp }
public enum LocomotorModuleType { Unclassified, UndulatoryChain, OscillatoryWing }
