/*
 * Computes a float screen value from a scale factor and a value.
 */
namespace LandeRel.Common.Services
{
    public interface IScreenService
    {
        float GetScaledValue(double scale, double value);
    }
}
