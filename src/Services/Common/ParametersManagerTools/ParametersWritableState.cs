/*
 * Three named states, Steady, Running and ForcedLocal, with default values 0 to 2.
 */
namespace ATV71Dtm.Services.Common.ParametersManagerTools
{
    public enum ParametersWritableState
    {
        Steady,
        Running,
        ForcedLocal
    }
}
