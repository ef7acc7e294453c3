using System;
using System.IO.Ports;

namespace LanvaVo.Services
{
  /// <summary>
  /// SerialPort timeouts tools
  /// </summary>
  public static class SerialPortExt
  {
    /// <summary>
    /// The saved values are static and shared by all ports, so only one port can hold modified
    /// timeouts at a time.
    /// </summary>
    private static int _readTimeout;
    private static int _writeTimeout;
    private static bool _saved;

    /// <summary>
    /// Modify timeouts
    /// </summary>
    /// <param name="serialPort">Port to apply new timeouts</param>
    /// <param name="readwriteTimeout">Read/Write timeout in ms</param>
    /// <exception cref="ArgumentException"></exception>
    public static void ModifyTimeouts(this SerialPort serialPort, int readwriteTimeout)
    {
      // Throws rather than nest, because a second save would overwrite the originals.
      if (_saved)
      {
        throw new ArgumentException("Already saved, use RestoreTimeouts first.");
      }

      _saved = true;
      _readTimeout = serialPort.ReadTimeout;
      _writeTimeout = serialPort.WriteTimeout;

      serialPort.ReadTimeout = readwriteTimeout;
      serialPort.WriteTimeout = readwriteTimeout;
    }
    /// <summary>
    /// Modify timeouts
    /// </summary>
    /// <param name="serialPort">Port to apply new timeouts</param>
    /// <param name="readTimeout">Read timeout in ms</param>
    /// <param name="writeTimeout">Write timeout in ms</param>
    /// <exception cref="ArgumentException"></exception>
    public static void ModifyTimeouts(this SerialPort serialPort, int readTimeout, int writeTimeout)
    {
      if (_saved)
      {
        throw new ArgumentException("Already saved, use RestoreTimeouts first.");
      }

      _saved = true;
      _readTimeout = serialPort.ReadTimeout;
      _writeTimeout = serialPort.WriteTimeout;

      serialPort.ReadTimeout = readTimeout;
      serialPort.WriteTimeout = writeTimeout;
    }

    /// <summary>
    /// Restore timeouts saved by <see cref="ModifyTimeouts(System.IO.Ports.SerialPort,int)"/> or <see cref="ModifyTimeouts(System.IO.Ports.SerialPort,int,int)"/>.
    /// </summary>
    /// <param name="serialPort">Port with timeouts saved.</param>
    /// <exception cref="ArgumentException"></exception>
    public static void RestoreTimeouts(this SerialPort serialPort)
    {
      if (!_saved)
      {
        throw new ArgumentException("No saved data. Use ModifyTimeouts first.");
      }

      // Clears the flag before restoring. The values go to whatever port is passed, which need not
      // be the one saved from.
      _saved = false;
      serialPort.ReadTimeout = _readTimeout;
      serialPort.WriteTimeout = _writeTimeout;
    }
  }
}
