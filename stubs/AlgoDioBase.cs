// Stand-in for the programmer host's driver base library: the base driver class, its settings
// and the operations a driver hands the host in its queues.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using AlgoApi;
using AlgoDioBase.StdOperations;
using AlgoFoundation;
using DataIO.Viper.DriverInterface;
using DataIO.Viper.DriverInterface.Driver;

namespace AlgoDioBase
{
    public enum JobOperation
    {
        Write,
        Read,
        Erase
    }

    public enum ConfigurationAccess
    {
        ReadOnly
    }

    public class MemoryRegionAttribute : Attribute
    {
        public MemoryRegionAttribute(string name)
        {
        }
    }

    public class ConfigurableAttribute : Attribute
    {
        public ConfigurableAttribute(ConfigurationAccess access)
        {
        }
    }

    public class Logger
    {
        public void Info(string message)
        {
            Console.WriteLine(message);
        }
    }

    public class SQspiCommandParameters
    {
        public SQspiCommandParameters(string name, params int[] values)
        {
        }
    }

    public class AlgorithmSettings
    {
        public int DutId { get; set; }
        public int PageSize { get; set; }
        public long NumUserPages { get; set; }
        public ClockFrequency ClockSpeed { get; set; }
        public int DataWidth { get; set; }
        public int DataMode { get; set; }
        public VoltageLevel IoVoltage { get; set; }
        public int InitTimeoutMs { get; set; }
        public int BusyTimeoutMs { get; set; }
        public int EraseTimeoutMs { get; set; }
        public byte[] ChipId { get; set; }
        public byte BlankState { get; set; }
        public byte StatusRegisterMask { get; set; }
        public JobOperation JobOperation { get; set; }
    }

    public class AlgoOperation : IRun
    {
        public AlgoOperation(AlgoFpgaApiv04 fpgaApi, AlgorithmSettings parameters)
        {
            FpgaApi = fpgaApi;
            Parameters = parameters;
        }

        public AlgoFpgaApiv04 FpgaApi { get; }
        public AlgorithmSettings Parameters { get; }
        public bool Enabled { get; set; }
    }

    public class MemoryRegionOperation : AlgoOperation
    {
        public MemoryRegionOperation(string name, long numPages, IDictionary<string, string> options, AlgoFpgaApiv04 fpgaApi, AlgorithmSettings parameters)
            : base(fpgaApi, parameters)
        {
            Name = name;
            NumPages = numPages;
        }

        public string Name { get; }
        public long NumPages { get; }
    }

    public class FlashOperationCrc32 : MemoryRegionOperation
    {
        public FlashOperationCrc32(string name, long numPages, IDictionary<string, string> options, AlgoFpgaApiv04 fpgaApi, AlgorithmSettings parameters,
            SQspiCommandParameters readCommand, SQspiCommandParameters progVerifyCommand, SQspiCommandParameters pageProgramCommand)
            : base(name, numPages, options, fpgaApi, parameters)
        {
        }
    }

    public abstract class BaseAlgo
    {
        public static Logger Logger { get; } = new Logger();

        public string Name { get; set; }
        public string DriverFeature { get; set; }
        public string Keywords { get; set; }
        public int AlgoTypeVersion { get; set; }
        public int Version { get; set; }
        public int AlgoFlavor { get; set; }
        public ManufacturerList Manufacturer { get; set; }
        public int DeviceId { get; set; }
        public string MemorySize { get; set; }
        public string DeviceMenuName { get; set; }
        public string PartNamesString { get; set; }
        public string DevicePackage { get; set; }
        public string AdapterListString { get; set; }
        public long NumUserPages { get; set; }
        public byte StatusRegisterMask { get; set; }
        public VoltageLevel IoVoltage { get; set; }
        public byte[] ChipId { get; set; }
        public long DriverId { get; set; }
        public int InitTimeoutMs { get; set; }
        public int BusyTimeoutMs { get; set; }
        public int EraseTimeoutMs { get; set; }
        public ClockFrequency ClockSpeed { get; set; }
        public string FootNotes { get; set; }
        public string[] PinResourceFilter { get; set; }
        public AlgoVersioning AlgoVersioning { get; set; }
        public List<int> AdapterIds { get; set; }
        public List<string> PartNames { get; set; }
        public int DutId { get; set; }
        public int PageSize { get; set; }
        public int DataWidth { get; set; }
        public int DataMode { get; set; }
        public byte BlankState { get; set; }

        public AlgoFpgaApi FpgaApi { get; set; }
        public AlgoFpgaApiv04 FpgaApiV04 { get; set; }
        public AlgorithmSettings Parameters { get; set; }
        public PowerUpOperation PowerUp { get; set; }
        public PowerDownOperation PowerDown { get; set; }
        public IRun EraseOperation { get; set; }

        public List<MemoryRegionOperation> MemoryRegions { get; } = new List<MemoryRegionOperation>();
        public List<IRun> PreRegionOperations { get; } = new List<IRun>();
        public List<IRun> PreRegionOperationsSet2 { get; } = new List<IRun>();
        public List<IRun> PostRegionOperations { get; } = new List<IRun>();
        public List<IRun> PostRegionOperationsSet2 { get; } = new List<IRun>();

        public object JobProcessEnum { get; set; }
        public object JobBceProcessEnum { get; set; }
        public Collection<MemoryRange> MemoryRanges { get; set; } = new Collection<MemoryRange>();
        public byte OtpDataFlags { get; set; }

        public abstract void Init();
        public abstract bool DoContinuityTest();
        public abstract bool DoEmptySocketTest();
        public abstract string CollectDeviceInfo();
        public abstract Queue<DriverOperation> ConstructOperationQueue(ExecutionFlowType type, int[] enabledRegions);
        public abstract bool Validate(ref Collection<DriverValidationError> errors);

        public static long CalculateDriverId(int deviceId, int version, int algoTypeVersion, int algoFlavor)
        {
            return ((long)deviceId << 24) | ((long)(version & 0xFF) << 16) | ((long)(algoTypeVersion & 0xFF) << 8) | (algoFlavor & 0xFF);
        }

        public static List<int> CreateAdapterListFromAdapterString(string adapters)
        {
            return adapters.Split(',').Select(a => int.Parse(a.Trim())).ToList();
        }

        public static List<string> CreatePartNamesListFromPartNamesString(string partNames)
        {
            return partNames.Split(',').Select(p => p.Trim()).ToList();
        }

        // A register value may set only the bits of its mask, the bits a user may set.
        public bool ValidateOperations(ref Collection<DriverValidationError> errors, params List<IRun>[] sets)
        {
            foreach (StatusRegister register in sets.SelectMany(s => s).OfType<StatusRegister>())
            {
                if ((register.Value & ~register.Mask) != 0)
                {
                    errors.Add(new DriverValidationError($"{register.GetType().Name}: value 0x{register.Value:X2} sets bits outside mask 0x{register.Mask:X2}"));
                }
            }
            return errors.Count == 0;
        }
    }
}

namespace AlgoDioBase.StdOperations
{
    public class PowerUpOperation : AlgoOperation
    {
        public PowerUpOperation(AlgoFpgaApiv04 fpgaApi, AlgorithmSettings parameters) : base(fpgaApi, parameters)
        {
        }

        public void Run()
        {
            FpgaApi.PowerUp(Parameters.IoVoltage);
        }
    }

    public class PowerDownOperation : AlgoOperation
    {
        public PowerDownOperation(AlgoFpgaApiv04 fpgaApi, AlgorithmSettings parameters) : base(fpgaApi, parameters)
        {
        }

        public void Run()
        {
            FpgaApi.PowerDown();
        }
    }

    public class IdCheckOperation : AlgoOperation
    {
        public IdCheckOperation(AlgoFpgaApiv04 fpgaApi, AlgorithmSettings parameters) : base(fpgaApi, parameters)
        {
        }
    }

    public class StatusRegister : AlgoOperation
    {
        public StatusRegister(AlgoFpgaApiv04 fpgaApi, AlgorithmSettings parameters) : base(fpgaApi, parameters)
        {
        }

        public byte Value { get; set; }
        public virtual byte Mask => Parameters.StatusRegisterMask;
    }

    public class ClearStatusRegister : StatusRegister
    {
        public ClearStatusRegister(AlgoFpgaApiv04 fpgaApi, AlgorithmSettings parameters, byte value) : base(fpgaApi, parameters)
        {
            Value = value;
        }
    }
}
