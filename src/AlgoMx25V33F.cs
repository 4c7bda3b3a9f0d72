/*
 * Defines the driver for one Macronix MX25 serial NOR flash part: fixed device properties, an
 * empty-socket probe, and the build-up and ordering of device operations. The constructor fills in
 * constant properties. Init then turns them into one shared settings object and builds the flash
 * and OTP regions and the pre-, post- and erase operations on top of it. ConstructOperationQueue
 * refers to those regions and operations by list position, so Init's insertion order is a contract
 * with it. Validate marks whether any requested range falls in the OTP region before checking the
 * operation sets.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using ViperExceptions;
using DataIO.Viper.DriverInterface.Driver;
using AlgoMcxMx25;
using AlgoApi;
using AlgoDioBase;
using AlgoDioBase.StdOperations;
using AlgoFoundation;
using static AlgoDioBase.BaseAlgo;
using DataIO.Viper.DriverInterface;
using Newtonsoft.Json;

namespace AlgoMcxMx25V33F
{
    public class AlgoMx25V33F : AlgoMx25
    {
        /// <summary>
        /// Always reports false, so no continuity check is run for this part.
        /// </summary>
        public override bool DoContinuityTest()
        {
            return false;
        }

        /// <summary>
        /// Returns true when no usable device answers: the read call failed, returned other than
        /// three bytes, or returned all 0xFF as from an open bus. Each check can set the flag on
        /// its own, and the part is powered down again before returning.
        /// </summary>
        public override bool DoEmptySocketTest()
        {
            bool retVal = false;
            PowerUp.Run();
            byte[] openReadId = { 0xFF, 0xFF, 0xFF };
            apiResponseDetails readResponse = FpgaApi.ReadSpecialData(0x9F, 3, 10, 0);
            if (readResponse.Status != spiApiResponseStatus.SUCCESS)
            {
                retVal = true;
            }
            if (readResponse.ResponseData.Length != 3)
            {
                retVal = true;
            }
            if (readResponse.ResponseData.SequenceEqual(openReadId))
            {
                retVal = true;
            }

            PowerDown.Run();
            return retVal;
        }
        /// <summary>
        /// Properties are set first so that CalculateDriverId below sees the final DeviceId,
        /// Version, AlgoTypeVersion and AlgoFlavor values.
        /// </summary>
        public AlgoMx25V33F()
        {
            // Driver Properties.  
            Name = "Macronix MX25 support";
            DriverFeature = "Main and OTP Memory, Register Support: Status and Security";
            Keywords = "Serial NOR Flash";
            AlgoTypeVersion = 1;
            Version = 2;
            AlgoFlavor = 0;
            Manufacturer = ManufacturerList.Macronix;
            DeviceId = 0x5B7E;
            MemorySize = "2MBit";
            DeviceMenuName = "MX25V2033FM1I";
            PartNamesString = "MX25V2033FM1I";
            DevicePackage = "SO8";
            AdapterListString = "130102,330102";
            NumUserPages = 1024;
            NumOtpPages = 2;
            StatusRegisterMask = 0xFC;
            IoVoltage = VoltageLevel.PV33F;
            ChipId = new byte[] { 0xc2, 0x20, 0x12 };

            // Calculate driver id
            DriverId = CalculateDriverId(DeviceId, Version, AlgoTypeVersion, AlgoFlavor);

            // Timeouts and clock
            InitTimeoutMs = 3000;
            BusyTimeoutMs = 500;
            ClockSpeed = ClockFrequency.PV16MHz;

            FootNotes = "Device Register Information:";
            // The footnote text is built by appending to the string started above, with CR-LF line
            // breaks between rows.
            FootNotes += "\r\n" + "Status Register:" +
                "\r\n" + "  Bit        Name                            Settings:    " +
                "\r\n" + "   7         Status Register Write Enable    0: Enabled (Default), 1: Disabled" +
                "\r\n" + "   6         QE - Quad Bit                   0: Disabled (Default), 1: Enabled" +
                "\r\n" + "  5-2        BP[3:0]                         See Protected Area table";
            FootNotes += "\r\n" +
                "\r\n" + "Security Register:" +
                "\r\n" + "  Bit        Name                            Settings:    " +
                "\r\n" + "   1         LDSO (Lock Down Security OTP)   0: Disabled (Default), 1: Enabled";
            PinResourceFilter = new string[] { "EX1", "EX9", "EX10", "EX11", "EX12", "EX18" };

            AlgoVersioning = new AlgoVersioning("spi_V04");
        }

        [MemoryRegion("OTP")]
        public AlgoMx25Otp Otp { get; set; }

        [Configurable(ConfigurationAccess.ReadOnly)]
        public long NumOtpPages { get; set; }

        public override void Init()
        {
            // Turns the comma-separated adapter and part-name strings from the constructor into
            // lists, so both strings must be set before Init runs.
            AdapterIds = CreateAdapterListFromAdapterString(AdapterListString);
            PartNames = CreatePartNamesListFromPartNamesString(PartNamesString);

            // Get FPGA Api
            FpgaApiV04 = FpgaApi as AlgoFpgaApiv04;

            // Create command parameters for each operation
            SQspiCommandParameters readCommand = new SQspiCommandParameters("Fast Read Dual", 0x3B, 1, 1, 2, 3, 0, 8);

            // Same parameter shape as the read command but with 4 in the third position instead of
            // 2, matching its quad name against the dual read.
            SQspiCommandParameters progVerifyCommand = new SQspiCommandParameters("Fast ProgVerify Quad", 0x6B, 1, 1, 4, 3, 0, 8);

            // Page programming passes a longer parameter list than the read commands, including a
            // 0xFC value that is also this part's StatusRegisterMask.
            SQspiCommandParameters pageProgramCommand = new SQspiCommandParameters("Page Programming Quad", 0x38, 1, 4, 4, 3, 0, 0, 5, 6, 0xFC, 0x00, 0xFF);

            // All operations built below receive this one settings object through Parameters, so
            // it is filled in before any of them is created.
            AlgoMx25AlgorithmSettings algoMx25AlgorithmSettings = new AlgoMx25AlgorithmSettings(this);
            algoMx25AlgorithmSettings.DutId = DutId;
            algoMx25AlgorithmSettings.PageSize = PageSize;
            algoMx25AlgorithmSettings.NumUserPages = NumUserPages;
            algoMx25AlgorithmSettings.ClockSpeed = ClockSpeed;
            algoMx25AlgorithmSettings.DataWidth = DataWidth;
            algoMx25AlgorithmSettings.DataMode = DataMode;
            algoMx25AlgorithmSettings.IoVoltage = IoVoltage;
            algoMx25AlgorithmSettings.InitTimeoutMs = InitTimeoutMs;
            algoMx25AlgorithmSettings.BusyTimeoutMs = BusyTimeoutMs;
            algoMx25AlgorithmSettings.EraseTimeoutMs = EraseTimeoutMs;
            algoMx25AlgorithmSettings.ChipId = ChipId;
            algoMx25AlgorithmSettings.BlankState = BlankState;
            // OTP page size and security register mask are fixed here rather than taken from
            // properties.
            algoMx25AlgorithmSettings.OtpPageSize = 256;
            algoMx25AlgorithmSettings.StatusRegisterMask = StatusRegisterMask;
            algoMx25AlgorithmSettings.SecurityRegisterMask = 0x02;
            Parameters = algoMx25AlgorithmSettings;
            
            // 4194304 is 4 × 1024 × 1024, so the CRC operation uses sub-ranges of at most 4 MiB.
            IDictionary<string, string> crcOperationOptions = new Dictionary<string, string>
            {                
                { "MaxSubRangeSize", "4194304" }
            };
            // Added first, so the flash region is region index 0, the index
            // ConstructOperationQueue uses for erase and flash programming.
            FlashCrc32 = new FlashOperationCrc32("Flash", NumUserPages, crcOperationOptions, FpgaApiV04, Parameters, readCommand, progVerifyCommand, pageProgramCommand);
            MemoryRegions.Add(FlashCrc32);
            

            // Create all pre-region operations    
            PowerUp = new PowerUpOperation(FpgaApiV04, Parameters);
            PowerDown = new PowerDownOperation(FpgaApiV04, Parameters);
            // Pre-region operations are read by position: 0 is the ID check, 1 the OTP protection
            // check, 2 the status register clear, and reordering these adds breaks the queue
            // logic.
            PreRegionOperations.Add(new IdCheckOperation(FpgaApiV04, Parameters));
            PreRegionOperations.Add(new AlgoMx25CheckOtpProtection(FpgaApiV04, Parameters));
            PreRegionOperations.Add(new ClearStatusRegister(FpgaApiV04, Parameters, 0x40));

            // Post-region operations are appended to every queue after the region work, in this
            // order.
            PostRegionOperations.Add(new StatusRegister(FpgaApiV04, Parameters));
            PostRegionOperations.Add(new AlgoMx25SecurityRegister(FpgaApiV04, Parameters));
            
            IDictionary<string, string> otpOperationOptions = new Dictionary<string, string>
            {
                // Empty...
            };
            // Added second, so OTP is region index 1, the index tested by ConstructOperationQueue
            // and Validate.
            Otp = new AlgoMx25Otp("OTP", NumOtpPages, otpOperationOptions, FpgaApiV04, Parameters, readCommand, pageProgramCommand);
            MemoryRegions.Add(Otp);
            
            EraseOperation = new AlgoMx25Erase(FpgaApiV04, Parameters);
        }

        /// <summary>
        /// Serializes a board with the number 1 and two new JSON objects, which are filled with no
        /// data here.
        /// </summary>
        public override string CollectDeviceInfo()
        {
            JSONobj jsonObj1 = new JSONobj();
            JSONobj jsonObj2 = new JSONobj();

            var myBoard = new Board<int, JSONobj, JSONobj>(1, jsonObj1, jsonObj2);

            return JsonConvert.SerializeObject(myBoard);
        }

        /// <summary>
        /// Builds the ordered steps for one job. Primary flow: ID check, extra write checks,
        /// optional OTP and flash work, then verify or program. Secondary flow: ID check and
        /// erase-verify. Post-region operations are appended last in both.
        /// </summary>
        public override Queue<DriverOperation> ConstructOperationQueue(ExecutionFlowType type, int[] enabledRegions)
        {
            Queue<DriverOperation> operations = new Queue<DriverOperation>();
            int primaryJobOperation = Convert.ToInt32(JobProcessEnum);
            if (type == ExecutionFlowType.Primary)
            {
                switch (primaryJobOperation)
                {
                    // Only job value 0 counts as a write; any other value, including 1, sets the
                    // job operation to Read.
                    case 0:
                        Parameters.JobOperation = JobOperation.Write;
                        break;
                    default:
                        Parameters.JobOperation = JobOperation.Read;
                        break;
                }
                int JobBceProcessEnumInt = Convert.ToInt32(JobBceProcessEnum);
                // The ID check (position 0) always runs first in the primary flow.
                operations.Enqueue(new DriverOperation(DriverOperationType.SerialPreOperation, PreRegionOperations[0], null));
                if (Parameters.JobOperation == JobOperation.Write)
                {
                    operations.Enqueue(new DriverOperation(DriverOperationType.SerialPreOperation, PreRegionOperations[1], null)); // Check for Otp Protection
                    operations.Enqueue(new DriverOperation(DriverOperationType.SerialPreOperation, PreRegionOperations[2], null)); // Clear Status Register
                }

                // The OTP region is processed sequentially only for a write job with region 1
                // enabled.
                if (enabledRegions != null && enabledRegions.Contains(1) && primaryJobOperation == 0)
                {
                    operations.Enqueue(new DriverOperation(DriverOperationType.OperateSequential, null, new int[] { 1 }));
                }                
                if (enabledRegions != null && enabledRegions.Contains(0)) //FlashCrc32                                                                                     
                {                    
                    // BCE value 4 starts API operation control ahead of the erase. Example traces:
                    // 4 gives control start, erase and sequential run; 3 gives erase and
                    // sequential run; 1 erase only; 2 sequential run only; any other value adds
                    // nothing for region 0.
                    if (JobBceProcessEnumInt == 4)
                    {
                        // Enable abort and bce on fail for parallel operation/ erase group
                        operations.Enqueue(new DriverOperation(DriverOperationType.StartApiOperationControl, null, new int[]{ 0 }));
                    }

                    if (JobBceProcessEnumInt == 4 ||
                        JobBceProcessEnumInt == 3 ||
                        JobBceProcessEnumInt == 1)
                    {
                        operations.Enqueue(new DriverOperation(DriverOperationType.SerialEraseOperation, EraseOperation, null));
                    }
                    if (JobBceProcessEnumInt == 4 ||
                        JobBceProcessEnumInt == 3 ||
                        JobBceProcessEnumInt == 2)
                    {
                        operations.Enqueue(new DriverOperation(DriverOperationType.OperateSequential, null, new int[]{ 0 }));
                    }
                }
                // Job 0 enqueues a verify pass followed by program-and-verify over all enabled
                // regions; job 1 enqueues only program-and-verify; other job values add no region
                // step here.
                if (enabledRegions != null && enabledRegions.Length > 0)
                {
                    switch (primaryJobOperation)
                    {
                        case 0:
                            // Verify without sanity check
                            operations.Enqueue(new DriverOperation(DriverOperationType.ParallelROandRegionVerify, null, enabledRegions));
                            operations.Enqueue(new DriverOperation(DriverOperationType.ParallelROandRegionProgAndVerify, null, enabledRegions));
                            break;
                        case 1:
                            // Program and verify all enabled regions
                            operations.Enqueue(new DriverOperation(DriverOperationType.ParallelROandRegionProgAndVerify, null, enabledRegions));
                            break;
                    }
                }
            }
            else if (type == ExecutionFlowType.Secondary)
            {
                // The secondary flow is always an erase job, and it requires at least one enabled
                // region or it throws a ViperException.
                Parameters.JobOperation = JobOperation.Erase;
                operations.Enqueue(new DriverOperation(DriverOperationType.SerialPreOperation, PreRegionOperations[0], null));
            
                if (enabledRegions != null && enabledRegions.Length > 0)
                {
                    operations.Enqueue(new DriverOperation(DriverOperationType.ParallelROandEraseVerify, null, enabledRegions));
                }
                else
                {
                    throw new ViperException(ErrorCodes.DriverFailure, "ConstructOperationQueue has been called without a region enabled.");
                }
            }
            
            // In the primary flow only enabled post-region operations are added; in the secondary
            // flow all of them are. Any other flow type gets only these steps.
            foreach (IRun operation in PostRegionOperations)
            {
                if (operation.Enabled || type == ExecutionFlowType.Secondary)
                {
                    operations.Enqueue(new DriverOperation(DriverOperationType.SerialPreOperation, operation, null));
                }
            }
            return operations;
        }

        public override bool Validate(ref Collection<DriverValidationError> errors)
        {
            // Reset first so a flag set by an earlier validation does not carry over when the OTP
            // region is no longer requested.
            OtpDataFlags = 0;
            foreach (MemoryRange memoryRange in MemoryRanges)
            {
                if (memoryRange.MemoryRegionIndex == 1)
                {
                    // Any range in region 1 (OTP) sets the low two bits, giving 0x03; repeated OTP
                    // ranges leave it at 0x03, and with none it stays 0x00.
                    OtpDataFlags = (byte)(OtpDataFlags | 3);
                }
            }

            BaseAlgo.Logger.Info($" Info Row Flag = 0x{OtpDataFlags:X2} ");
            // Validation of the four operation sets is delegated to the base class after the flag
            // is logged.
            return ValidateOperations(ref errors, PreRegionOperations, PreRegionOperationsSet2, PostRegionOperations, PostRegionOperationsSet2);
        }
    }
}
