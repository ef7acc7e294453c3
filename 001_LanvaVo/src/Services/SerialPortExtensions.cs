/*
 * Writes a single byte to a serial port as a one-byte buffer.
 */
using System.IO.Ports;

namespace LanvaVo.Services
{
  public static class SerialPortExtensions
  {
    public static void WriteByte(this SerialPort sp, byte data)
    {
      sp.Write(new byte[] { data }, 0, 1);
    }
  }
}
