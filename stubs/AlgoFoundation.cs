// Stand-in for the programmer host's foundation library: device enums, versioning and the board
// record that CollectDeviceInfo serializes.
namespace AlgoFoundation
{
    public enum ManufacturerList
    {
        Macronix
    }

    public enum VoltageLevel
    {
        PV33F
    }

    public enum ClockFrequency
    {
        PV16MHz
    }

    public class AlgoVersioning
    {
        public AlgoVersioning(string version)
        {
        }
    }

    public class JSONobj
    {
    }

    public class Board<T1, T2, T3>
    {
        public Board(T1 id, T2 data1, T3 data2)
        {
            Id = id;
            Data1 = data1;
            Data2 = data2;
        }

        public T1 Id { get; }
        public T2 Data1 { get; }
        public T3 Data2 { get; }
    }
}
