/*
 * Installs a parser selector on WeldsParser when constructed, so that SerializableStruct input is
 * parsed by Zexn4000WeldParser and other input types get no parser. The class also keeps device
 * state: calibration stop flag, settings, operator and site lists, access control, a parse error
 * count and summed correction queues.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using LanvaVo.Device.Parameters;

using LanvaVo.Services;
using LanvaVo.Tools.Parsers;

namespace LanvaVo.Device
{
  public partial class ZEXN4000Device : DeviceBase
  {
    #region Fields
    private bool _stopCalibrationPending;
    private dynamic _otherSettings;
    private dynamic _savedSettings;

    /// <summary>
    /// Connected welder operator.
    /// </summary>
    private LimitedWelderOperatorList _welderOperatorList;

    /// <summary>
    /// Connected construction site.
    /// </summary>
    private LimitedConstructionSiteList _constructionSiteList;
    private Dictionary<DeviceModel, byte> DeviceModelAdapter;
    #endregion

    #region Settings protection

    /// <summary>
    /// Device access control.
    /// </summary>
    private AccessControl _accessControl;
    #endregion

    #region Other
    /// <summary>
    /// Number of parse errors.
    /// </summary>
    private Int32 _parseErrors;

    #endregion

    /// <summary>
    /// Only the input type decides the result; brand, model and version are not read, and any type
    /// other than SerializableStruct yields null.
    /// </summary>
    private Func<object, object, object> SelectParser(Type inputType, DeviceBrand deviceBrand, DeviceModel deviceModel, Version version, IDateTimeParser dateTimeParser)
    {
      if (inputType == typeof(SerializableStruct))
      {
        return (a, b) => Zexn4000WeldParser.Parse((SerializableStruct)a, dateTimeParser, ref b);
      }
      return null;
    }

    private readonly IDateTimeParser dateTimeParser;

    /// <summary>
    /// A null component counts as zero, e.g. queues of 2 and 3 with the rest null give 5.
    /// </summary>
    private Int32 CorrectionsQueue => (Temperatures?.OutsideCorrectionQueue ?? 0)
                                     + (Temperatures?.TransformerCorrectionQueue ?? 0)
                                     + (InputPower?.VoltageCorrectionQueue ?? 0)
                                     + (WeldingPowerSettings?.RequestedVoltageCorrectionQueue ?? 0)
                                     + (WeldingPower?.VoltageCorrectionQueue ?? 0)
                                     + (WeldingPower?.CurrentCorrectionQueue ?? 0);
    public ZEXN4000Device()
    {
      // WeldsParser then calls this device's selector.
      WeldsParser.SelectParser = SelectParser;
    }
  }
}
