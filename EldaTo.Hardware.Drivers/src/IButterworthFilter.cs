/*
 * Contract for a filter that turns each input sample into a filtered output value.
 */
namespace EldaTo.Hardware.Drivers;

public interface IButterworthFilter
{
    double Filtered(double value);
}
