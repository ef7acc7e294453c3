/*
 * Holds part of a welding device's state as observable properties, private working fields, a
 * parser selector and a computed count of pending corrections. Each public setter compares the new
 * value with the stored one before assigning, so assigning an equal value raises no change
 * notification. SelectParser picks a parse delegate from the input type alone. CorrectionsQueue
 * totals queue counts read from sections of the device's data, counting any section that is not
 * present as zero.
 */
using Newtonsoft.Json;
using LanvaVo.Device.Parameters;
using LanvaVo.Services;
using LanvaVo.Tools.Parsers;
using LanvaVo.View;
using OxyPlot;
using OxyPlot.Annotations;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Management;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;

namespace LanvaVo.Device
{
    public partial class ZEXN800Device : DeviceBase, ITextDevice, IProgressAction
    {
        private ZEXN800Statistics _statistics;

        public ZEXN800Statistics Statistics
        {
            get => _statistics;
            set
            {
                // The static Equals accepts null on either side, so clearing an already null value
                // returns early without notifying.
                if (Equals(_statistics, value)) return;
                _statistics = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Both lists are created here with a MaxCount of 10, so they exist before any other member
        /// touches them.
        /// </summary>
        private LimitedWelderOperatorList _welderOperatorList = new LimitedWelderOperatorList() { MaxCount = 10 };
        private LimitedConstructionSiteList _constructionSiteList = new LimitedConstructionSiteList() { MaxCount = 10 };
        private AccessControl _accessControl;
        private bool _stopCalibrationPending;
        private dynamic _otherSettings;
        private dynamic _savedSettings;
        private Dictionary<DeviceModel, byte> DeviceModelAdapter;
        private int _parseErrors = 0;
        private MemoryStream _memoryStream;

        /// <summary>
        /// Only the input type is checked; brand, model, version and dateTimeParser are ignored.
        /// Any type other than SerializableStruct yields null, so callers must handle a null
        /// delegate.
        /// </summary>
        private Func<object, object, object> SelectParser(Type inputType, DeviceBrand deviceBrand, DeviceModel deviceModel, Version version, IDateTimeParser dateTimeParser)
        {
            if (inputType == typeof(SerializableStruct))
                return (a, b) => Zexn800WeldParser.Parse((SerializableStruct)a, ref b);
            return null;
        }

        private TextsResource _textsResource;

        public TextsResource TextsResource
        {
            get
            {
                return _textsResource;
            }
            set
            {
                if (Equals(_textsResource, value))
                    return;

                _textsResource = value;
                NotifyPropertyChanged();
            }
        }

        private string _textsErrorMessage;

        public string TextsErrorMessage
        {
            get
            {
                return _textsErrorMessage;
            }
            set
            {
                // string.Equals is ordinal and case sensitive, and treats two nulls as equal, so
                // setting null over null raises nothing.
                if (string.Equals(_textsErrorMessage, value))
                    return;

                _textsErrorMessage = value;
                NotifyPropertyChanged();
            }
        }

        public MemoryStream Texts;

        private Action<int> _progressAction;

        public Action<int> ProgressAction
        {
            get
            {
                return _progressAction;
            }
            set
            {
                if (Equals(_progressAction, value))
                    return;

                _progressAction = value;
                NotifyPropertyChanged();
            }
        }

        private string _logs;

        public string Logs
        {
            get
            {
                return _logs;
            }
            set
            {
                if (string.Equals(_logs, value))
                    return;

                _logs = value;
                NotifyPropertyChanged();
            }
        }

        private bool? _gpsOnOff;
        /// <summary>
        /// The nullable bool keeps a third state, null, apart from false. Equals compares the boxed
        /// values, so setting true over true does not notify.
        /// </summary>
        private bool? GpsOnOff
        {
            get
            {
                return _gpsOnOff;
            }
            set
            {
                if (Equals(_gpsOnOff, value))
                    return;

                _gpsOnOff = value;
                NotifyPropertyChanged();
            }
        }

        private readonly IDateTimeParser dateTimeParser;
        public ZEXN800Device()
        {

        }

        /// <summary>
        /// Each part falls back to 0 when its section is null. With Temperatures null,
        /// InputPower.VoltageCorrectionQueue at 2 and WeldingPower.CurrentCorrectionQueue at 3, the
        /// total is 5.
        /// </summary>
        private int CorrectionsQueue => (Temperatures?.OutsideCorrectionQueue ?? 0) + (Temperatures?.TransformerCorrectionQueue ?? 0) + (InputPower?.VoltageCorrectionQueue ?? 0) + (WeldingPowerSettings?.RequestedVoltageCorrectionQueue ?? 0) + (WeldingPower?.VoltageCorrectionQueue ?? 0) + (WeldingPower?.CurrentCorrectionQueue ?? 0);
    }
}
