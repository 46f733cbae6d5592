/*
 * Converts a BoostDuration value into its length in whole seconds.
 */
namespace SoldaZa.Presentation;

public static class BoostDurationExtensions
{
    public static uint ToSeconds(this BoostDuration duration)
    {
        // Any value not matched below yields 3600.
        return duration switch
        {
            BoostDuration.OneMinute => 60,
            BoostDuration.FiveMinutes => 300,
            BoostDuration.FifteenMinutes => 900,
            _ => 3600,
        };
    }
}
