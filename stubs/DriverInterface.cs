// Stand-in for the programmer host's driver interface: flows, validation errors, memory ranges
// and the queue entries that the host reads and runs.
namespace DataIO.Viper.DriverInterface
{
    public enum ExecutionFlowType
    {
        Primary,
        Secondary
    }

    public class DriverValidationError
    {
        public DriverValidationError(string message)
        {
            Message = message;
        }

        public string Message { get; }
    }

    public class MemoryRange
    {
        public int MemoryRegionIndex { get; set; }
    }
}

namespace DataIO.Viper.DriverInterface.Driver
{
    public interface IRun
    {
        bool Enabled { get; set; }
    }

    public enum DriverOperationType
    {
        SerialPreOperation,
        SerialEraseOperation,
        OperateSequential,
        StartApiOperationControl,
        ParallelROandRegionVerify,
        ParallelROandRegionProgAndVerify,
        ParallelROandEraseVerify
    }

    public class DriverOperation
    {
        public DriverOperation(DriverOperationType type, IRun operation, int[] regions)
        {
            Type = type;
            Operation = operation;
            Regions = regions;
        }

        public DriverOperationType Type { get; }
        public IRun Operation { get; }
        public int[] Regions { get; }
    }
}
