// The start: does the host's part. It puts a chip (or nothing) in the socket stand-in, creates the
// driver, hands it the FPGA, sets the job from the arguments, calls Init and prints what each
// public member of the driver returns.
// Arguments, all optional: chip ID in hex or "empty" (C22012), job (0), bce job (3),
// regions (0,1), status register value in hex.
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using AlgoApi;
using AlgoDioBase.StdOperations;
using AlgoMcxMx25V33F;
using DataIO.Viper.DriverInterface;
using DataIO.Viper.DriverInterface.Driver;
using ViperExceptions;

string Arg(int index, string fallback) => args.Length > index ? args[index] : fallback;

string chip = Arg(0, "C22012");
AlgoFpgaApiv04 fpga = new AlgoFpgaApiv04 { SocketChipId = chip == "empty" ? null : Convert.FromHexString(chip) };
AlgoMx25V33F driver = new AlgoMx25V33F
{
    FpgaApi = fpga,
    JobProcessEnum = int.Parse(Arg(1, "0")),
    JobBceProcessEnum = int.Parse(Arg(2, "3"))
};
int[] regions = Arg(3, "0,1").Split(',', StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToArray();
driver.Init();
foreach (int region in regions)
{
    driver.MemoryRanges.Add(new MemoryRange { MemoryRegionIndex = region });
}
if (args.Length > 4)
{
    StatusRegister status = (StatusRegister)driver.PostRegionOperations[0];
    status.Value = byte.Parse(args[4], NumberStyles.HexNumber);
    status.Enabled = true;
}

Console.WriteLine($"Driver: {driver.Name}; part {string.Join(", ", driver.PartNames)}; package {driver.DevicePackage}; driver id 0x{driver.DriverId:X}");
Console.WriteLine($"Adapters: {string.Join(", ", driver.AdapterIds)}");
for (int i = 0; i < driver.MemoryRegions.Count; i++)
{
    Console.WriteLine($"Region {i}: {driver.MemoryRegions[i].Name}, {driver.MemoryRegions[i].NumPages} pages");
}
Console.WriteLine($"Empty socket: {driver.DoEmptySocketTest()}");
Console.WriteLine($"Continuity: {driver.DoContinuityTest()}");
Console.WriteLine($"Device info: {driver.CollectDeviceInfo()}");
foreach (ExecutionFlowType flow in new[] { ExecutionFlowType.Primary, ExecutionFlowType.Secondary })
{
    Console.WriteLine($"{flow} queue:");
    try
    {
        foreach (DriverOperation operation in driver.ConstructOperationQueue(flow, regions))
        {
            string name = operation.Operation == null ? "" : " " + operation.Operation.GetType().Name;
            string regionList = operation.Regions == null ? "" : " regions " + string.Join(",", operation.Regions);
            Console.WriteLine($"  {operation.Type}{name}{regionList}");
        }
    }
    catch (ViperException e)
    {
        Console.WriteLine($"  {e.ErrorCode}: {e.Message}");
    }
}
Collection<DriverValidationError> errors = new Collection<DriverValidationError>();
Console.WriteLine($"Validate: {driver.Validate(ref errors)}");
foreach (DriverValidationError error in errors)
{
    Console.WriteLine($"  {error.Message}");
}
