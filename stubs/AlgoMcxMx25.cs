// Stand-in for the MX25 family driver that this driver extends: its base class, settings and
// the family's OTP, erase and security register operations.
using System.Collections.Generic;
using AlgoApi;
using AlgoDioBase;
using AlgoDioBase.StdOperations;

namespace AlgoMcxMx25
{
    public abstract class AlgoMx25 : BaseAlgo
    {
        public FlashOperationCrc32 FlashCrc32 { get; set; }
    }

    public class AlgoMx25AlgorithmSettings : AlgorithmSettings
    {
        public AlgoMx25AlgorithmSettings(AlgoMx25 algo)
        {
        }

        public int OtpPageSize { get; set; }
        public byte SecurityRegisterMask { get; set; }
    }

    public class AlgoMx25Otp : MemoryRegionOperation
    {
        public AlgoMx25Otp(string name, long numPages, IDictionary<string, string> options, AlgoFpgaApiv04 fpgaApi, AlgorithmSettings parameters,
            SQspiCommandParameters readCommand, SQspiCommandParameters pageProgramCommand)
            : base(name, numPages, options, fpgaApi, parameters)
        {
        }
    }

    public class AlgoMx25CheckOtpProtection : AlgoOperation
    {
        public AlgoMx25CheckOtpProtection(AlgoFpgaApiv04 fpgaApi, AlgorithmSettings parameters) : base(fpgaApi, parameters)
        {
        }
    }

    public class AlgoMx25Erase : AlgoOperation
    {
        public AlgoMx25Erase(AlgoFpgaApiv04 fpgaApi, AlgorithmSettings parameters) : base(fpgaApi, parameters)
        {
        }
    }

    public class AlgoMx25SecurityRegister : StatusRegister
    {
        public AlgoMx25SecurityRegister(AlgoFpgaApiv04 fpgaApi, AlgorithmSettings parameters) : base(fpgaApi, parameters)
        {
        }

        public override byte Mask => ((AlgoMx25AlgorithmSettings)Parameters).SecurityRegisterMask;
    }
}
