using System;

#pragma warning disable 1591

namespace LanvaVo.Services
{
  /// <summary>
  /// Exception type for devices errors.
  /// </summary>
  public class InvalidDeviceException : Exception
    {
        /// <summary>
        /// Carries no message or inner exception.
        /// </summary>
        public InvalidDeviceException()
        {
        }
    }
}
