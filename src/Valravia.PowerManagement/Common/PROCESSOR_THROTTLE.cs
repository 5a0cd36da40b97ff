namespace Valravia.PowerManagement.Common
{
    /// <summary>
    /// Processor throttle policy, numbered as Windows numbers its policies (none, constant,
    /// degrade, adaptive).
    /// </summary>
    public enum PROCESSOR_THROTTLE : byte
    {
        PROCESSOR_THROTTLE_NONE = 0,
        PROCESSOR_THROTTLE_MAXIMUM = 1,
        PROCESSOR_THROTTLE_MINIMUM = 2,
        PROCESSOR_THROTTLE_ADAPTIVE = 3,
    }
}
