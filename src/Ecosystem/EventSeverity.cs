/*
 * Five event severity levels numbered zero to four, with Info as the default.
 */
namespace Evolution.Ecosystem;

public enum EventSeverity
{
    Info,
    Success,
    Warning,
    Danger,
    Disruption
}
