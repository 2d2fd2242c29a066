/*
 * Transport contract: connect to an address, then send text, one byte array or an array of
 * byte-array chunks, each returning a response.
 */
using PelleDor.Status;

namespace PelleDor.Printers
{
    interface IConnectionModule
    {

        bool Connect(string address);

        LanroTorResponse SendData(string data);
        LanroTorResponse SendData(byte[] data);
        LanroTorResponse SendData(byte[][] data);
    }
}
