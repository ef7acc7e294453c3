/*
 * Drives a welder over a serial link through short request–reply exchanges, and loads the same
 * settings and weld records from local files. Each exchange takes a lock on Connection, writes a
 * command byte and reads one status byte. Only when that byte is 1 does it go on to send or
 * receive lines or bytes, then take a closing byte or send an acknowledgement, and pause before
 * releasing the lock. SetWelderModel must run before SetVersion, because SetVersion prunes the
 * property-name list that SetWelderModel builds. The calibration and correction methods also
 * change observable state before or after their exchange, so listeners see an operation as in
 * progress.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Xml.Linq;
using System.Xml.Serialization;
using LanvaVo.Device.Parameters;
using LanvaVo.Services;
using LanvaVo.Tools.Parsers;

namespace LanvaVo.Device
{
  public partial class BascomDevice : DeviceBase, IXmlSerializable
  {
    /// <summary>
    /// Picks the model family from the name prefix and builds the list of models for that family.
    /// Names outside the "ZE" family are given the prefix that their model description is expected
    /// to carry. For example, "315RCNC" becomes "ZHCN-315RCNC", "25 CNC" becomes "UHEN 25 CNC", and
    /// "UHEN 25 CNC" is left as it is. If no description matches, FirstOrDefault yields a default
    /// pair, so DeviceModel becomes the enum's default value.
    /// </summary>
    private void SetWelderModel(string welderName)
    {
      Dictionary<DeviceModel, string> dictionary = new Dictionary<DeviceModel, string>();
      if (welderName.StartsWith("ZE"))
      {
        // This family has no actuator or hotplate, so both stay null; WyslijUstawieniaZaawansowane
        // returns early for it, before any step that would dereference them.
        HydraulicActuator = null;
        Hotplate = null;
        WeldRecordPropertyNameList = typeof(IZexnBascomWeld)
                                     .GetProperties()
                                     .Select(pi => pi.Name)
                                     .ToList();
        dictionary.Add(DeviceModel.BASCOM_ZEEN_1500, DeviceModel.BASCOM_ZEEN_1500.GetDescription());
        dictionary.Add(DeviceModel.BASCOM_ZEEN_4000, DeviceModel.BASCOM_ZEEN_4000.GetDescription());
        dictionary.Add(DeviceModel.BASCOM_ZERN_1500, DeviceModel.BASCOM_ZERN_1500.GetDescription());
        dictionary.Add(DeviceModel.BASCOM_ZERN_4000, DeviceModel.BASCOM_ZERN_4000.GetDescription());
        WeldingPower = New.WeldingPower();
        WeldingPower.Voltage = 0.0;
        WeldingPower.VoltageCorrectionQueue = 0;
        WeldingPower.Current = 0.0;
        WeldingPower.CurrentCorrectionQueue = 0;
        // Read later to skip the actuator and hotplate commands for this family.
        _zexnDevice = true;
      }
      else
      {
        HydraulicActuator = new HydraulicActuator();
        CalibrationMode.HydraulicActuator = HydraulicActuator;
        Hotplate = new Hotplate();
        WeldRecordPropertyNameList = (from pi in typeof(IUhenBascomWeld).GetProperties()
                                      select pi.Name).ToList();
        dictionary.Add(DeviceModel.BASCOM_UHEN25_CNC, DeviceModel.BASCOM_UHEN25_CNC.GetDescription());
        dictionary.Add(DeviceModel.BASCOM_UHEN25_PLUS, DeviceModel.BASCOM_UHEN25_PLUS.GetDescription());
        dictionary.Add(DeviceModel.BASCOM_UHEN10_PLUS, DeviceModel.BASCOM_UHEN10_PLUS.GetDescription());
        dictionary.Add(DeviceModel.BASCOM_ZHCN_315RCNC, DeviceModel.BASCOM_ZHCN_315RCNC.GetDescription());
        if (welderName.StartsWith("315RCNC"))
          welderName = "ZHCN-" + welderName;
        else if (!welderName.StartsWith("UHEN ") && !welderName.StartsWith("ZHCN-"))
          welderName = "UHEN " + welderName;
      }
      DeviceType.DeviceModelList = dictionary;
      // Matches on the full description text, which is why the prefixes are added above;
      // WyslijNazweUrzadzenia strips them again before sending.
      DeviceType.DeviceModel = DeviceType.DeviceModelList
                                          .FirstOrDefault(x => x.Value == welderName)
                                          .Key;
    }

    /// <summary>
    /// Reads two name lines after a status byte of 1 and confirms them by writing 1; Address1 is
    /// cleared because the reply carries no address.
    /// </summary>
    public void PobierzWlasciciel()
    {
      lock (Connection)
      {
        WriteByte(200);
        if (ReadByte() == 1)
        {
          WelderOwner.Name1 = ReadLine();
          WelderOwner.Name2 = ReadLine();
          WelderOwner.Address1 = null;
          WriteByte(1);
        }
        Thread.Sleep(_shortWait);
      }
    }

    /// <summary>
    /// Turns on recording features by firmware version and trims the weld field list. For example,
    /// 2.3.0 enables the calibration date, weather and area protection, and removes PS1, PS2 and
    /// T6. 3.1.6 adds Location and removes only PIII.
    /// </summary>
    private void SetVersion(Version version)
    {
      SoftwareVersion = version;
      if (SoftwareVersion > Version.Parse("1.0.1"))
        CalibrationDateIncluded = true;
      // The major-version check keeps a 3.x release from passing the 2.2.2 test by itself; 3.x
      // gets the same flags from its own threshold.
      if (SoftwareVersion.Major == 2 && SoftwareVersion >= Version.Parse("2.2.2"))
      {
        RecordWelding.WeatherCondition = true;
        RecordWelding.AreaProtection = true;
      }
      if (SoftwareVersion.Major == 3 && SoftwareVersion >= Version.Parse("3.0.7"))
      {
        RecordWelding.WeatherCondition = true;
        RecordWelding.AreaProtection = true;
      }
      if (SoftwareVersion.Major == 3 && SoftwareVersion >= Version.Parse("3.1.0"))
        RecordWelding.Location = true;
      if (SoftwareVersion < Version.Parse("3.1.6"))
      {
        WeldRecordPropertyNameList.Remove("PS1");
        WeldRecordPropertyNameList.Remove("PS2");
        WeldRecordPropertyNameList.Remove("T6");
      }
      else
        WeldRecordPropertyNameList.Remove("PIII");
    }

    /// <summary>
    /// Expects exactly five site codes followed by five operator codes, and writes them into
    /// indices 0 to 4, so both lists must already hold at least five entries.
    /// </summary>
    public void PobierzBudowyOperatorzy()
    {
      lock (Connection)
      {
        WriteByte(202);
        if (ReadByte() == 1)
        {
          for (int index = 0; index < 5; ++index)
            ConstructionSiteList[index].Code = ReadLine();
          for (int index = 0; index < 5; ++index)
            WelderOperatorList[index].Code = ReadLine();
          WriteByte(1);
        }
        Thread.Sleep(_shortWait);
      }
    }

    public void PobierzDateKalibracji()
    {
      lock (Connection)
      {
        WriteByte(162);
        if (ReadByte() == 1)
        {
          // Year, month and day arrive as three separate lines and are joined with hyphens for
          // DateTime.Parse, which throws if the text is not a valid date.
          CalibrationDates.ValidityDate = new DateTime?(DateTime.Parse(ReadLine() + "-" + ReadLine() + "-" + ReadLine()));
          WriteByte(1);
        }
        Thread.Sleep(_shortWait);
      }
    }

    public void WyslijUstawieniaPodstawowe()
    {
      WyslijWlasciciel();
      WyslijBudowyOperatorzy();
      // The logo is optional, and WyslijLogo reads its pixels, so it is sent only when present.
      if (Connection.Device.WelderOwner.Logo == null)
        return;
      WyslijLogo();
    }

    public void WyslijWlasciciel()
    {
      lock (Connection)
      {
        WriteByte(99);
        if (ReadByte() == 1)
        {
          WriteLine(WelderOwner.Name1);
          WriteLine(WelderOwner.Name2);
          ReadByte();
        }
        Thread.Sleep(_longWait);
      }
    }

    public void WyslijDateTime()
    {
      lock (Connection)
      {
        WriteByte(101);
        if (ReadByte() == 1)
        {
          // Fixed-width fields: the year is padded to four digits and the rest to two, so March is
          // sent as "03".
          WriteLine(WelderDate.Year.ToString("0000"));
          WriteLine(WelderDate.Month.ToString("00"));
          WriteLine(WelderDate.Day.ToString("00"));
          WriteLine(WelderDate.Hour.ToString("00"));
          WriteLine(WelderDate.Minute.ToString("00"));
          ReadByte();
        }
        Thread.Sleep(_longWait);
      }
    }

    public void WyslijBudowyOperatorzy()
    {
      lock (Connection)
      {
        WriteByte(102);
        if (ReadByte() == 1)
        {
          for (int index = 0; index < 5; ++index)
            WriteLine(index < ConstructionSiteList.Count ? ConstructionSiteList[index].Code : " ");
          for (int index = 0; index < 5; ++index)
            WriteLine(index < WelderOperatorList.Count ? WelderOperatorList[index].Code : " ");
          ReadByte();
        }
        Thread.Sleep(_longWait);
      }
    }

    public void WyslijLogo()
    {
      lock (Connection)
      {
        WriteByte(103);
        if (ReadByte() == 1)
        {
          // 128×100 pixels at one bit each with a 16-byte stride take 1600 bytes. With offset 1
          // they land at indices 1 to 1600, and the bytes after that stay zero while the full
          // 2049-byte buffer is still sent.
          byte[] buff = new byte[2049];
          // A WPF bitmap may only be read on the thread that owns its dispatcher, so the copy is
          // marshalled there.
          Connection.Device.WelderOwner.Logo.Dispatcher.Invoke(() =>
          {
            Connection.Device.WelderOwner.Logo.CopyPixels(new System.Windows.Int32Rect(0, 0, 128, 100), buff, 128 / 8, 1);
          });
          // Inverts only the pixel bytes, which flips every bit's on/off state; byte 0 is set to
          // zero afterwards.
          for (int index = 1; index < 1601; ++index)
            buff[index] = (byte)~buff[index];
          buff[0] = (byte)0;
          Connection.Usart.Write(buff, 0, buff.Length);
          ReadByte();
        }
        Thread.Sleep(_longWait);
      }
    }

    /// <summary>
    /// Order of the sends follows the device sequence. Devices flagged by SetWelderModel stop after
    /// the calibration date, since their actuator and hotplate objects are null.
    /// </summary>
    public void WyslijUstawieniaZaawansowane()
    {
      WyslijNumerFabryczny();
      WyslijRokProdukcji();
      WyslijNazweUrzadzenia();
      WyslijDateTime();
      WyslijZadaniePinu();
      WyslijPIN();
      WyslijDateKalibracji();
      if (_zexnDevice)
        return;
      WyslijPrzetwornik();
      WyslijMaxTempPlyty();
      WyslijAK();
      WyslijSprawnosc();
    }

    public void WyslijNumerFabryczny()
    {
      lock (Connection)
      {
        WriteByte(120);
        if (ReadByte() == 1)
        {
          WriteLine(SerialNumber.Text);
          ReadByte();
        }
        Thread.Sleep(_longWait);
      }
    }

    public void WyslijNazweUrzadzenia()
    {
      lock (Connection)
      {
        WriteByte(122);
        if (ReadByte() == 1)
        {
          // Removes the family prefixes that SetWelderModel added, so the device gets back the
          // bare name it reported, e.g. "UHEN 25 CNC" becomes "25 CNC".
          WriteLine(this.DeviceType.DeviceModel.GetDescription().Replace("UHEN ", "").Replace("ZHCN-", ""));
          ReadByte();
        }
        Thread.Sleep(_longWait);
      }
    }

    public void WyslijRokProdukcji()
    {
      lock (Connection)
      {
        WriteByte(121);
        if (ReadByte() == 1)
        {
          WriteLine(SerialNumber.ManufactureYear.ToString());
          ReadByte();
        }
        Thread.Sleep(_longWait);
      }
    }

    public void WyslijZadaniePinu()
    {
      lock (Connection)
      {
        // Both states are a single command byte with no payload; the flag only decides which byte
        // is written.
        WriteByte(Protection.PinCodeOnOff ? (byte)159 : (byte)160);
        ReadByte();
        Thread.Sleep(_longWait);
      }
    }

    public void WyslijPIN()
    {
      // A null or empty PIN skips the exchange entirely.
      if (string.IsNullOrEmpty(Protection.PinCode))
        return;
      lock (Connection)
      {
        WriteByte(124);
        if (ReadByte() == 1)
        {
          WriteLine(Protection.PinCode);
          ReadByte();
        }
        Thread.Sleep(_longWait);
      }
    }

    public void WyslijDateKalibracji()
    {
      lock (Connection)
      {
        WriteByte(161);
        if (ReadByte() == 1)
        {
          // When ValidityDate is null, the three lines are written with a null value.
          WriteLine(CalibrationDates.ValidityDate?.Year.ToString("0000"));
          WriteLine(CalibrationDates.ValidityDate?.Month.ToString("00"));
          WriteLine(CalibrationDates.ValidityDate?.Day.ToString("00"));
          ReadByte();
        }
        Thread.Sleep(_longWait);
      }
    }

    /// <summary>
    /// The local used-space counter is reset after the reply byte, whatever its value.
    /// </summary>
    public void WyslijZerujLicznik()
    {
      lock (Connection)
      {
        WriteByte(127);
        ReadByte();
        RecordWelding.UsedSpace = 0;
        Thread.Sleep(_longWait);
      }
    }

    /// <summary>
    /// The device sends the factor as a whole number in tenths, so "125" becomes 12.5. Text that
    /// does not parse leaves the old value, but the reply is still acknowledged.
    /// </summary>
    public void PobierzAK()
    {
      lock (Connection)
      {
        WriteByte(169);
        if (ReadByte() == 1)
        {
          int result;
          if (Int32.TryParse(ReadLine(), out result))
            HydraulicActuator.AkFactor = (double)result / 10.0;
          WriteByte(1);
        }
        Thread.Sleep(_longWait);
      }
    }

    /// <summary>
    /// Zero or negative factors are not sent. Otherwise the factor goes back in tenths, the inverse
    /// of PobierzAK, so 12.5 is sent as "125".
    /// </summary>
    public void WyslijAK()
    {
      if (HydraulicActuator.AkFactor <= 0.0)
        return;
      lock (Connection)
      {
        WriteByte(170);
        if (ReadByte() == 1)
        {
          WriteLine((HydraulicActuator.AkFactor * 10.0).ToString());
          ReadByte();
        }
        Thread.Sleep(_longWait);
      }
    }

    public void WyslijMaxTempPlyty()
    {
      // The temperature is sent as a single byte, so only values from 1 to 255 are sent as they
      // are.
      if (Hotplate.MaxTemperature <= 0)
        return;
      lock (Connection)
      {
        WriteByte(164);
        if (ReadByte() == 1)
        {
          WriteByte((byte)Hotplate.MaxTemperature);
          ReadByte();
        }
        Thread.Sleep(_longWait);
      }
    }


    public void WyslijPrzetwornik()
    {
      // Values of -1 or less skip the send; anything else goes out as one byte.
      if (HydraulicActuator.PressureTransducer <= -1)
        return;
      lock (Connection)
      {
        WriteByte(163);
        if (ReadByte() == 1)
        {
          WriteByte((byte)HydraulicActuator.PressureTransducer);
          ReadByte();
        }
        Thread.Sleep(_longWait);
      }
    }

    private void StartCalibration()
    {
      // Activation is flagged and announced before the device is contacted, so the UI reflects it
      // while the exchange is still running.
      CalibrationMode.Activated = true;
      NotifyPropertyChanged(nameof(CalibrationMode));
      lock (Connection)
      {
        WriteByte(149);
        ReadByte();
        Thread.Sleep(_longWait);
      }
    }

    private void StopCalibration()
    {
      // The pending flag blocks a second stop call from starting while one is in progress, and the
      // finally block clears it even when the exchange throws.
      if (_stopCalibrationPending || !CalibrationMode.Activated)
        return;
      _stopCalibrationPending = true;
      try
      {
        lock (Connection)
        {
          WriteByte(150);
          ReadByte();
          Thread.Sleep(_longWait);
          CalibrationMode.Activated = false;
          NotifyPropertyChanged(nameof(CalibrationMode));

          // Runs while the connection lock is still held, right after calibration ends.
          PingDeviceNoLock();

        }
      }
      finally
      {
        _stopCalibrationPending = false;
      }
    }

    /// <summary>
    /// The queue counter is raised before the exchange and lowered after it, with a notification
    /// each time, so bound views see a correction in flight. The other correction methods follow
    /// the same pattern with their own command byte and counter.
    /// </summary>
    private void DecreaseInputVoltageCorrection()
    {
      ++InputPower.VoltageCorrectionQueue;
      NotifyPropertyChanged(nameof(InputPower));
      lock (Connection)
      {
        WriteByte(157);
        ReadByte();
        Thread.Sleep(_shortWait);
      }
      --InputPower.VoltageCorrectionQueue;
      NotifyPropertyChanged(nameof(InputPower));
    }

    private void IncreaseInputVoltageCorrection()
    {
      ++InputPower.VoltageCorrectionQueue;
      NotifyPropertyChanged(nameof(InputPower));
      lock (Connection)
      {
        WriteByte(158);
        ReadByte();
        Thread.Sleep(_shortWait);
      }
      --InputPower.VoltageCorrectionQueue;
      NotifyPropertyChanged(nameof(InputPower));
    }


    private void DecreaseWeldingVoltageCorrection()
    {
      ++WeldingPower.VoltageCorrectionQueue;
      NotifyPropertyChanged(nameof(WeldingPower));
      lock (Connection)
      {
        WriteByte(152);
        ReadByte();
        Thread.Sleep(_shortWait);
      }
      --WeldingPower.VoltageCorrectionQueue;
      NotifyPropertyChanged(nameof(WeldingPower));
    }

    private void IncreaseWeldingVoltageCorrection()
    {
      ++WeldingPower.VoltageCorrectionQueue;
      NotifyPropertyChanged(nameof(WeldingPower));
      lock (Connection)
      {
        WriteByte(151);
        ReadByte();
        Thread.Sleep(_shortWait);
      }
      --WeldingPower.VoltageCorrectionQueue;
      NotifyPropertyChanged(nameof(WeldingPower));
    }

    private void DecreaseWeldingCurrentCorrection()
    {
      ++WeldingPower.CurrentCorrectionQueue;
      NotifyPropertyChanged(nameof(WeldingPower));
      lock (Connection)
      {
        WriteByte(153);
        ReadByte();
        Thread.Sleep(_shortWait);
      }
      --WeldingPower.CurrentCorrectionQueue;
      NotifyPropertyChanged(nameof(WeldingPower));
    }

    private void IncreaseWeldingCurrentCorrection()
    {
      ++WeldingPower.CurrentCorrectionQueue;
      NotifyPropertyChanged(nameof(WeldingPower));
      lock (Connection)
      {
        WriteByte(154);
        ReadByte();
        Thread.Sleep(_shortWait);
      }
      --WeldingPower.CurrentCorrectionQueue;
      NotifyPropertyChanged(nameof(WeldingPower));
    }

    private void DecreaseHotPlateTemperatureCorrection()
    {
      ++Hotplate.TemperatureCorrectionQueue;
      NotifyPropertyChanged(nameof(Hotplate));
      lock (Connection)
      {
        WriteByte(153);
        ReadByte();
        Thread.Sleep(_shortWait);
      }
      --Hotplate.TemperatureCorrectionQueue;
      NotifyPropertyChanged(nameof(Hotplate));
    }

    private void IncreaseHotPlateTemperatureCorrection()
    {
      ++Hotplate.TemperatureCorrectionQueue;
      NotifyPropertyChanged(nameof(Hotplate));
      lock (Connection)
      {
        WriteByte(154);
        ReadByte();
        Thread.Sleep(_shortWait);
      }
      --Hotplate.TemperatureCorrectionQueue;
      NotifyPropertyChanged(nameof(Hotplate));
    }

    private void ActuatorSlideBack()
    {
      // Sliding is set before the command is sent and stays true until ActuatorSlideStop clears it
      // after the device replies.
      HydraulicActuator.Sliding = true;
      lock (Connection)
      {
        WriteByte(165);
        ReadByte();
        Thread.Sleep(_longWait);
      }
    }

    private void ActuatorSlideForth()
    {
      HydraulicActuator.Sliding = true;
      lock (Connection)
      {
        WriteByte(166);
        ReadByte();
        Thread.Sleep(_longWait);
      }
    }

    private void ActuatorSlideStop()
    {
      lock (Connection)
      {
        WriteByte(167);
        ReadByte();
        Thread.Sleep(_longWait);
        HydraulicActuator.Sliding = false;
      }
    }

    private void ActuatorTestStart()
    {
      // Nothing is sent unless the actuator reports that a test can start. The three parameters
      // follow the status byte as single bytes, in the order forth time, back time, count.
      if (!HydraulicActuator.TestCanStart)
        return;
      lock (Connection)
      {
        WriteByte(172);
        if (ReadByte() == 1)
        {
          WriteByte((byte)HydraulicActuator.TestSlideForthTime);
          WriteByte((byte)HydraulicActuator.TestSlideBackTime);
          WriteByte((byte)HydraulicActuator.TestSlideCount);
          ReadByte();
        }
        Thread.Sleep(_longWait);
      }
    }

    private void WyslijSprawnosc()
    {
      // Zero or negative efficiency is not sent; otherwise it goes out as its text form.
      if (HydraulicActuator.Efficiency <= 0)
        return;
      lock (Connection)
      {
        WriteByte(171);
        if (ReadByte() == 1)
        {
          WriteLine(HydraulicActuator.Efficiency.ToString());
          ReadByte();
        }
        Thread.Sleep(_longWait);
      }
    }




    /// <summary>
    /// Single-byte command with one reply byte and the shorter pause, like the other step
    /// adjustments.
    /// </summary>
    public void IncreaseDisplayBrightness()
    {
      lock (Connection)
      {
        WriteByte(156);
        ReadByte();
        Thread.Sleep(_shortWait);
      }
    }

    public void DecreaseDisplayBrightness()
    {
      lock (Connection)
      {
        WriteByte(155);
        ReadByte();
        Thread.Sleep(_shortWait);
      }
    }

    /// <summary>
    /// Reads a record count, then that many records. Each record starts with '&gt;' and ends with
    /// '&lt;', and may span several lines that are joined with ';'. For example, "&gt;a" followed
    /// by "b&lt;" gives "a;b". Lines not starting with '&gt;' are read and ignored without counting
    /// toward the total.
    /// </summary>
    public void PobierzZgrzewy()
    {
      // A fresh list is filled and assigned to WeldList only after the exchange succeeds; an
      // exception is logged and rethrown, leaving WeldList unchanged.
      _weldList = new ObservableCollection<object>();
      lock (Connection)
      {
        try
        {
          WriteByte(105);
          if (ReadByte() == 1)
          {
            int j = 0;
            int welds = Int32.Parse(ReadLine());
            if (welds == 0)
            {
              // With no records the device may still send trailing bytes, so the reader waits
              // briefly and drops whatever is in the input buffer.
              Thread.Sleep(200);
              Connection.Usart.DiscardInBuffer();
            }
            while (j < welds)
            {
              string str = ReadLine();
              if (!string.IsNullOrEmpty(str) && str[0] == '>')
              {
                str = str.Remove(0, 1);
                int num = 0;
                // A record is given up after 15 attempts to find its closing '<'; it still counts
                // toward the total.
                int maxCount = 15;
                while (num++ < maxCount)
                {
                  if (str[str.Length - 1] == '<')
                  {
                    str = str.Remove(str.Length - 1);
                    try
                    {
                      object w = New.Weld();
                      // Records that fail to parse, or that throw while parsing, are dropped but
                      // still counted, so UsedSpace reflects only parsed records.
                      if (WeldsParser<string>.TryParse(str, DeviceType.DeviceBrand, DeviceType.DeviceModel,
                                                       SoftwareVersion, dateTimeParser, ref w))
                      {
                        _weldList.Add(w);
                      }
                      break;
                    }
                    catch (Exception ex)
                    {
                      Console.WriteLine(ex);
                      break;
                    }
                  }
                  else
                  {
                    str = str + ";" + ReadLine();
                  }
                }
                ++j;
              }
            }
          }
        }
        catch (Exception err)
        {
          Console.WriteLine(err);
          throw;
        }
      }
      WeldList = _weldList;
      RecordWelding.UsedSpace = WeldList.Count;
    }
    #region local_file_load_metodhs

    /// <summary>
    /// Clears the first five operators and sites and the weld list, then picks a loader by
    /// extension, case-insensitively. An unknown extension loads nothing, but the device is still
    /// marked initialized with an empty list.
    /// </summary>
    public void LoadFromFile(string filename)
    {
      for (int index = 0; index < 5; ++index)
      {
        WelderOperatorList[index] = new WelderOperator();
        ConstructionSiteList[index] = new ConstructionSite();
      }
      _weldList = new ObservableCollection<object>();

      switch (System.IO.Path.GetExtension(filename)?.ToLower())
      {
        case ".uhn":
        case ".zee":
          LoadFromTextFile(filename);
          break;
        case ".uhx":
          LoadFromXmlFile(new UhxDocument(XDocument.Load(filename)));
          break;
        case ".uhnx":
          LoadFromXmlFile(new UhnxDocument(XDocument.Load(filename)));
          break;
      }
      Initialized = true;
      WeldList = _weldList;
      RecordWelding.UsedSpace = WeldList.Count;
    }
    #endregion
  }
}
