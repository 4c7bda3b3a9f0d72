/*
 * Tests the MX25V2033F driver against the stub FPGA, building each driver as the host would: an
 * FPGA whose socket holds a given chip ID or none, then the job numbers, then Init. Helpers
 * flatten an operation queue into "type:operation class:regions" strings, so a whole queue can be
 * compared in order as one array. Validate always gets a fresh error collection. The checks cover
 * what Init sets up, the socket and continuity tests, the queues for several job settings and both
 * flows, and what Validate reports and stores.
 */
using System.Collections.ObjectModel;
using System.Linq;
using AlgoApi;
using AlgoDioBase.StdOperations;
using AlgoMcxMx25;
using AlgoMcxMx25V33F;
using DataIO.Viper.DriverInterface;
using Newtonsoft.Json.Linq;
using ViperExceptions;
using Xunit;

public class DriverTests
{
    static readonly byte[] Mx25Id = { 0xC2, 0x20, 0x12 };

    // Joins the driver as the host does: the FPGA with a chip (or none) in its socket, the job, then Init.
    static AlgoMx25V33F Start(byte[] chipId, int job = 0, int bce = 3)
    {
        AlgoMx25V33F driver = new AlgoMx25V33F { FpgaApi = new AlgoFpgaApiv04 { SocketChipId = chipId }, JobProcessEnum = job, JobBceProcessEnum = bce };
        driver.Init();
        return driver;
    }

    /// <summary>
    /// An empty middle field means the entry carries no operation object, and an empty last field
    /// means it carries no regions. For example, "OperateSequential::1" is a sequential step on
    /// region 1 alone.
    /// </summary>
    static string[] Queue(AlgoMx25V33F driver, ExecutionFlowType flow, params int[] regions)
    {
        return driver.ConstructOperationQueue(flow, regions)
            .Select(o => $"{o.Type}:{o.Operation?.GetType().Name}:{string.Join(",", o.Regions ?? new int[0])}").ToArray();
    }

    /// <summary>
    /// A new collection on each call keeps errors from an earlier Validate out of the Assert.Single
    /// checks below.
    /// </summary>
    static bool Validate(AlgoMx25V33F driver, out Collection<DriverValidationError> errors)
    {
        errors = new Collection<DriverValidationError>();
        return driver.Validate(ref errors);
    }

    [Fact]
    public void DescriptionAndInit()
    {
        AlgoMx25V33F driver = Start(Mx25Id);
        // Split by the layout of BaseAlgo.CalculateDriverId, 0x5B7E020100 is device 0x5B7E from
        // bit 24 up, then version 2, type version 1 and flavor 0, one byte each.
        Assert.Equal(0x5B7E020100, driver.DriverId);
        Assert.Equal(new[] { 130102, 330102 }, driver.AdapterIds);
        Assert.Equal(new[] { "MX25V2033FM1I" }, driver.PartNames);
        Assert.Equal(new[] { "Flash:1024", "OTP:2" }, driver.MemoryRegions.Select(r => $"{r.Name}:{r.NumPages}"));
        // Assert.Same requires the OTP region to be the very object the driver exposes as Otp.
        Assert.Same(driver.Otp, driver.MemoryRegions[1]);
        Assert.Equal(new[] { "IdCheckOperation", "AlgoMx25CheckOtpProtection", "ClearStatusRegister" },
            driver.PreRegionOperations.Select(o => o.GetType().Name));
        AlgoMx25AlgorithmSettings settings = Assert.IsType<AlgoMx25AlgorithmSettings>(driver.Parameters);
        Assert.Equal(0xFC, settings.StatusRegisterMask);
        Assert.Equal(0x02, settings.SecurityRegisterMask);
        Assert.Equal(256, settings.OtpPageSize);
    }

    [Fact]
    public void CollectDeviceInfoSerializesTheBoard()
    {
        JObject board = JObject.Parse(Start(Mx25Id).CollectDeviceInfo());
        Assert.Equal(1, (int)board["Id"]);
        Assert.IsType<JObject>(board["Data1"]);
        Assert.IsType<JObject>(board["Data2"]);
    }

    [Fact]
    public void EmptySocketAndContinuity()
    {
        // A null ID leaves the stub socket reading 0xFF on every byte, so only that case should
        // count as empty; a chip with a different ID still counts as present. After each test the
        // driver must leave the socket unpowered.
        foreach ((byte[] chipId, bool empty) in new[] { (Mx25Id, false), (null, true), (new byte[] { 0xEF, 0x40, 0x18 }, false) })
        {
            AlgoMx25V33F driver = Start(chipId);
            Assert.Equal(empty, driver.DoEmptySocketTest());
            Assert.False(driver.FpgaApi.Powered);
        }
        // The continuity test is expected to report false even with the matching chip in the
        // socket.
        Assert.False(Start(Mx25Id).DoContinuityTest());
    }

    [Fact]
    public void WriteJobQueue()
    {
        // With job 0 and bce 3, all three pre-region operations run. The OTP region 1 is handled
        // on its own before the erase and the flash region 0 after it, and then both regions share
        // the verify and program-and-verify steps.
        Assert.Equal(new[]
        {
            "SerialPreOperation:IdCheckOperation:", "SerialPreOperation:AlgoMx25CheckOtpProtection:", "SerialPreOperation:ClearStatusRegister:",
            "OperateSequential::1", "SerialEraseOperation:AlgoMx25Erase:", "OperateSequential::0",
            "ParallelROandRegionVerify::0,1", "ParallelROandRegionProgAndVerify::0,1"
        }, Queue(Start(Mx25Id), ExecutionFlowType.Primary, 0, 1));
    }

    [Fact]
    public void ReadJobWithAbortControlQueue()
    {
        // Job 1 with bce 4 keeps only the ID check among the pre-region operations. It also puts a
        // StartApiOperationControl entry on the requested region ahead of the erase.
        Assert.Equal(new[]
        {
            "SerialPreOperation:IdCheckOperation:", "StartApiOperationControl::0", "SerialEraseOperation:AlgoMx25Erase:",
            "OperateSequential::0", "ParallelROandRegionProgAndVerify::0"
        }, Queue(Start(Mx25Id, 1, 4), ExecutionFlowType.Primary, 0));
    }

    [Fact]
    public void EnabledPostRegionOperationEndsThePrimaryQueue()
    {
        AlgoMx25V33F driver = Start(Mx25Id, 1, 2);
        // Index 1 holds the security register, which once enabled is appended after the region
        // steps. With bce 2 the queue has no erase entry.
        driver.PostRegionOperations[1].Enabled = true;
        Assert.Equal(new[] { "SerialPreOperation:IdCheckOperation:", "OperateSequential::0", "ParallelROandRegionProgAndVerify::0", "SerialPreOperation:AlgoMx25SecurityRegister:" },
            Queue(driver, ExecutionFlowType.Primary, 0));
    }

    [Fact]
    public void SecondaryQueue()
    {
        AlgoMx25V33F driver = Start(Mx25Id);
        // The secondary flow lists both post-region registers here, even though neither is
        // enabled.
        Assert.Equal(new[]
        {
            "SerialPreOperation:IdCheckOperation:", "ParallelROandEraseVerify::0,1",
            "SerialPreOperation:StatusRegister:", "SerialPreOperation:AlgoMx25SecurityRegister:"
        }, Queue(driver, ExecutionFlowType.Secondary, 0, 1));
        // With no regions requested, the secondary queue is not built and a DriverFailure is
        // thrown instead.
        ViperException e = Assert.Throws<ViperException>(() => Queue(driver, ExecutionFlowType.Secondary));
        Assert.Equal(ErrorCodes.DriverFailure, e.ErrorCode);
    }

    [Fact]
    public void ValidateSetsOtpDataFlags()
    {
        AlgoMx25V33F driver = Start(Mx25Id);
        // A range on region 1, the OTP region, sets OtpDataFlags to 0x03. Moving the same range to
        // region 0 brings the flags back to 0x00, and both settings validate.
        driver.MemoryRanges.Add(new MemoryRange { MemoryRegionIndex = 1 });
        Assert.True(Validate(driver, out _));
        Assert.Equal(0x03, driver.OtpDataFlags);
        driver.MemoryRanges[0].MemoryRegionIndex = 0;
        Assert.True(Validate(driver, out _));
        Assert.Equal(0x00, driver.OtpDataFlags);
    }

    [Fact]
    public void ValidateChecksRegisterValuesAgainstTheirMasks()
    {
        AlgoMx25V33F driver = Start(Mx25Id);
        StatusRegister status = (StatusRegister)driver.PostRegionOperations[0];
        status.Enabled = true;
        // The status mask is 0xFC, so 0x03 & ~0xFC leaves 0x03 and gives one error quoting that
        // value. The later value 0x40 stays inside the mask and passes.
        status.Value = 0x03;
        Assert.False(Validate(driver, out Collection<DriverValidationError> errors));
        Assert.Contains("0x03", Assert.Single(errors).Message);
        status.Value = 0x40;
        Assert.True(Validate(driver, out _));
        ((StatusRegister)driver.PostRegionOperations[1]).Value = 0x01;
        Assert.False(Validate(driver, out errors));
        Assert.Contains("AlgoMx25SecurityRegister", Assert.Single(errors).Message);
    }
}
