// Stand-in for the programmer's FPGA with one socket (a device): it holds the ID of the chip put
// in the socket, or none, knows whether the socket is powered and answers reads from that.
using AlgoFoundation;

namespace AlgoApi
{
    public enum spiApiResponseStatus
    {
        SUCCESS,
        FAILURE
    }

    public class apiResponseDetails
    {
        public spiApiResponseStatus Status { get; set; }
        public byte[] ResponseData { get; set; }
    }

    public class AlgoFpgaApi
    {
        // The ID the chip in the socket answers to command 0x9F; null for an empty socket.
        public byte[] SocketChipId { get; set; }
        public bool Powered { get; private set; }

        public void PowerUp(VoltageLevel voltage)
        {
            Powered = true;
        }

        public void PowerDown()
        {
            Powered = false;
        }

        public apiResponseDetails ReadSpecialData(byte command, int length, int timeoutMs, int address)
        {
            if (!Powered)
            {
                return new apiResponseDetails { Status = spiApiResponseStatus.FAILURE, ResponseData = new byte[0] };
            }
            byte[] data = new byte[length];
            for (int i = 0; i < length; i++)
            {
                // Bytes no chip drives read as 0xFF, an undriven bus.
                data[i] = command == 0x9F && SocketChipId != null && i < SocketChipId.Length ? SocketChipId[i] : (byte)0xFF;
            }
            return new apiResponseDetails { Status = spiApiResponseStatus.SUCCESS, ResponseData = data };
        }
    }

    public class AlgoFpgaApiv04 : AlgoFpgaApi
    {
    }
}
