/*
 * Reads stored welds over the serial link, rebuilds device state from a saved serializable
 * structure, queues and sends calibration corrections, and polls live measurements and free
 * memory. Weld records are deserialized with BinarySerializer and each entry goes to WeldsParser.
 * ParseWelds counts failed entries in the shared _parseErrors field, and DownloadWelds reads that
 * count to decide whether to rescan the raw bytes marker by marker. EnqueueCorrectionUpdate counts
 * correction requests in per-quantity queues; ReadMeasurements skips polling while any are
 * pending, so WriteCorrections can drain them. Property-change handlers keep RecordWelding's
 * configurable options and the list of weld record property names in step.
 */
using LanvaVo.Device.Parameters;
using LanvaVo.Services;
using LanvaVo.Tools.Parsers;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using ICSharpCode.SharpZipLib.GZip;
using Newtonsoft.Json;
using System.Windows;
using System.Windows.Controls.Ribbon;
using System.IO;
using System.Reflection;
using System.Collections.ObjectModel;
using Notification.Wpf;
using Microsoft.Practices.ServiceLocation;

namespace LanvaVo.Device {
    public partial class ZEXN800Device : DeviceBase, ITextDevice, IProgressAction {
		/* No_Override */
		private void OnAccessControlChanged(object sender, PropertyChangedEventArgs e) {
			// Service mode starts only after the device is initialized; access changes before that
			// do nothing here.
			if (Initialized && _accessControl.IsService) {
				UruchomTrybSerwisowy();
			}
		}
		private void DownloadWelds() {
			var buff = new byte[] { };
			Connection.SendData(() => {
				// tries goes back to 5 whenever more than one byte is waiting, so reading stops
				// only after six polls in a row, 100 ms apart, find at most one byte.
				var tries = 5;
				do {
					// One byte is always left unread on each pass; with 10 bytes waiting, 9 are
					// read.
					var size = Connection.Usart.BytesToRead;
					if (size > 1) {
						tries = 5;
						var buff2 = new byte[size - 1];
						Connection.Usart.Read(buff2, 0, size - 1);
						// Chunks are appended in arrival order, and the whole buffer is copied on
						// every pass.
						buff = buff.Concat(buff2).ToArray();
					}
					if (tries > 0)
						Thread.Sleep(100);

				} while (tries-- > 0);
			}, 40);

			var ms = new MemoryStream(buff);
			var bs = BinarySerializer.Deserialize(ms);
			var weldList = ParseWelds(bs);

			// jak jest błąd to pamięć prawdopodobnie jest uszkodzona
			// wyszukujemy tablicę długości i na jej podstawie parsujemy zapisane zgrzewy
			// odbyt - 3 bajty środka + sam odbyt to 4 bajty, stąd trzeba się cofnąć / przesunąć
			if (_parseErrors > 0) {
				// In the fallback scan, the stream is searched for the four-byte value in odbyt,
				// and a weld is deserialized from each place it occurs.
				_parseErrors = 0;
				ms.Position = 0;
				weldList.Clear();
				var odbyt = 0xfe000008;
				while (ms.Position < ms.Length - 4) {
					// On a mismatch the position moves back three of the four bytes just read, so
					// the window slides forward one byte at a time.
					if ((uint)ms.ReadUint32() != odbyt) {
						//znaleziono niepoprawne dane, więc cofnij się do początku przesunięcia i szukaj dalej
						ms.Position -= 3;
						continue;
					}
					// start marks the byte after the marker; stepping back four lets Deserialize
					// begin at the marker itself.
					var start = ms.Position;
					ms.Position -= 4;

					// An entry that fails to parse or throws counts as one error and is skipped.
					// If deserializing used more than 512 bytes past the marker, the scan restarts
					// at start + 1 so markers inside that span are still found.
					try {
						var bs2 = BinarySerializer.Deserialize(ms);
						// parsuj
						dynamic weld = New.Weld();
						var parsed = WeldsParser<SerializableStruct>.TryParse(bs2, DeviceType.DeviceBrand, DeviceType.DeviceModel, SoftwareVersion, dateTimeParser, ref weld);
						if (parsed) {
							//poprawiono zapis, wpisz do listy;
							weldList.Add(weld);
						} else {
							//można przyjąć, że jest to jakiś nieczytelny z innych przyczyn zapis zgrzewu, więc pomijamy
							_parseErrors++;
						}
					} catch (Exception) {
						//można przyjąć, że jest to jakiś nieczytelny z innych przyczyn zapis zgrzewu, więc pomijamy
						_parseErrors++;
					}
					//przypadki gdyby niczym nie kończone dane (tablica danych) została zakwalifikowana jako poprawnie odczytany zgrzew.
					if (ms.Position - start > 512)
						ms.Position = start + 1;
				}

				// jeżeli nikt nie wykrył błędu była 1 iteracja
				if (_parseErrors == 0)
					_parseErrors = 1;
				// _parseErrors is raised to at least 1 before this text is built, so the skipped
				// count shown in Status is never zero.
				Status = "Wpisy w pamięci zgrzewów uległy uszkodzeniu.\n\n"
				+ $"Odczytano poprawnie {weldList.Count} zgrzewów.\n"
				+ $"Pominięto {_parseErrors} błędnie zapisanych zgrzewów .\n"
				+ "\nZarchiwizuj zgrzewy do pliku i sformatuj pamięć zgrzewarki.";
			}

			// WeldList is replaced on both paths, with whatever the fallback scan recovered when
			// parsing failed.
			WeldList = weldList;
		}


		/// <summary>
		/// Resets _parseErrors, then puts each entry of bs.Data either into the list or into the
		/// error count, so for N entries Count + _parseErrors == N. An entry whose Value is not a
		/// SerializableStruct throws at the cast and is counted as an error.
		/// </summary>
		private ObservableCollection<dynamic> ParseWelds(SerializableStruct bs) {
			var weldList = new ObservableCollection<dynamic>();
			_parseErrors = 0;
			foreach (DataSerialized db in bs.Data) {
				try {
					dynamic weld = New.Weld();
					var parsed = WeldsParser<SerializableStruct>.TryParse((SerializableStruct)db.Value, DeviceType.DeviceBrand, DeviceType.DeviceModel, SoftwareVersion, dateTimeParser, ref weld);
					if (parsed) {
						weldList.Add(weld);
					} else {
						_parseErrors++;
					}
				} catch (Exception e) {
					Console.WriteLine(e);
					_parseErrors++;
				}
			}
			return weldList;
		}
		/// <summary>
		/// Sections 1 to 3 go to SettingsGlobalDeserialize, WlascicielDeserialize and
		/// ZestawDeserialize, and section 4 holds the welds. Used space is the number of welds that
		/// parsed, out of a capacity of 3000.
		/// </summary>
		public virtual void LoadFromSerializableStruct(SerializableStruct file) {
			SettingsGlobalDeserialize(file.GetData<SerializableStruct>(1));
			var owner = file.GetData<SerializableStruct>(2);
			WlascicielDeserialize(owner);
			ZestawDeserialize(file.GetData<SerializableStruct>(3));
			WeldList = ParseWelds(file.GetData<SerializableStruct>(4));
			RecordWelding.Enabled = true;
			RecordWelding.Capacity = 3000;
			RecordWelding.UsedSpace = WeldList.Count;
			RecordWelding.UsageText = null; // for default text
			// Silent mode:
			_welderOperatorList.AutoFillEmptyList = false;
			_welderOperatorList.Clear();
			_constructionSiteList.AutoFillEmptyList = false;
			_constructionSiteList.Clear();

			// One operator and one construction site are added per distinct code: welds with
			// operators A, A and B give two operators.
			foreach (dynamic zgrzew in WeldList) {
				if (_welderOperatorList.FirstOrDefault(oper => oper.Code == zgrzew.Operator) == null) {
					WelderOperator newOperator = new WelderOperator {
						Code = zgrzew.Operator
					};
					_welderOperatorList.Add(newOperator);

				}
				if (_constructionSiteList.FirstOrDefault(bud => bud.Code == zgrzew.ConstructionSite) == null) {
					ConstructionSite newBudowa = new ConstructionSite {
						Code = zgrzew.ConstructionSite
					};
					_constructionSiteList.Add(newBudowa);
				}
			}

			_welderOperatorList.AutoFillEmptyList = true;
			_constructionSiteList.AutoFillEmptyList = true;

			Thread.Sleep(500); // wait for the system to do it's magic
			// Initialized is set last, and OnAccessControlChanged waits for it before entering
			// service mode.
			Initialized = true;
		}

		/// <summary>
		/// Increase and decrease requests raise the same counter; only the fact that a write is
		/// pending is recorded here. A requested welding voltage is queued only in calibration
		/// mode.
		/// </summary>
		private void EnqueueCorrectionUpdate(DeviceAction deviceAction) {
            switch (deviceAction)
            {
				case DeviceAction.IncreaseInputVoltageCorrection:
				case DeviceAction.DecreaseInputVoltageCorrection:
					InputPower.VoltageCorrectionQueue++;
					NotifyPropertyChanged("InputPower");
					break;
				case DeviceAction.IncreaseWeldingVoltageCorrection:
				case DeviceAction.DecreaseWeldingVoltageCorrection:
					WeldingPower.VoltageCorrectionQueue++;
					NotifyPropertyChanged("WeldingPower");
					break;
				case DeviceAction.IncreaseWeldingCurrentCorrection:
				case DeviceAction.DecreaseWeldingCurrentCorrection:
					WeldingPower.CurrentCorrectionQueue++;
					NotifyPropertyChanged("WeldingPower");
					break;
				case DeviceAction.IncreaseOutsideTemperatureCorrection:
				case DeviceAction.DecreaseOutsideTemperatureCorrection:
					Temperatures.OutsideCorrectionQueue++;
					NotifyPropertyChanged("Temperatures");
					break;
				case DeviceAction.IncreaseTransformerTemperatureCorrection:
				case DeviceAction.DecreaseTransformerTemperatureCorrection:
					Temperatures.TransformerCorrectionQueue++;
					NotifyPropertyChanged("Temperatures");
					break;
				case DeviceAction.SetRequestedWeldingVoltage:
					if (CalibrationMode.Activated) {
						WeldingPowerSettings.RequestedVoltageCorrectionQueue++;
						NotifyPropertyChanged("WeldingPowerSettings");
					}
					break;
				default:
					break;
			}
		}

        private void ReadMeasurements() {
            // While corrections are pending, polling is skipped so the link stays free for
            // WriteCorrections.
            if (CorrectionsQueue == 0) {
				PobierzAktualneParametry();
				PobierzPamiecRAM();
			}
		}
		private void WriteCorrections() {
            // A counter can stay at 1 only while calibration is active and no stop is pending.
            bool keepStandardQueue = CalibrationMode.Activated && !_stopCalibrationPending;
            // Each call handles either the requested voltage correction or the other corrections,
            // never both, and the requested voltage goes first.
            if (WeldingPowerSettings.RequestedVoltageCorrectionQueue > 0) {
				if (CalibrationMode.Activated)
					UstawNapiecieKalibracji();
                // The queue is decremented and then clamped: 3 becomes 1 in calibration and 0
                // otherwise; 1 becomes 0; 0 becomes -1 and then 0.
                WeldingPowerSettings.RequestedVoltageCorrectionQueue = (--WeldingPowerSettings.RequestedVoltageCorrectionQueue) > 0 && keepStandardQueue ? 1 : 0;
				NotifyPropertyChanged(nameof(WeldingPowerSettings));
				return;
			}
			else if (CorrectionsQueue > 0) {
				UstawKorektyKalibracji();
                // All five counters are stepped together after a single UstawKorektyKalibracji
                // call, each clamped in the same way.
                Temperatures.TransformerCorrectionQueue = (--Temperatures.TransformerCorrectionQueue) > 0 && keepStandardQueue ? 1 : 0;
                Temperatures.OutsideCorrectionQueue = (--Temperatures.OutsideCorrectionQueue) > 0 && keepStandardQueue ? 1 : 0;
                InputPower.VoltageCorrectionQueue = (--InputPower.VoltageCorrectionQueue) > 0 && keepStandardQueue ? 1 : 0;
                WeldingPower.VoltageCorrectionQueue = (--WeldingPower.VoltageCorrectionQueue) > 0 && keepStandardQueue ? 1 : 0;
                WeldingPower.CurrentCorrectionQueue = (--WeldingPower.CurrentCorrectionQueue) > 0 && keepStandardQueue ? 1 : 0;
				NotifyPropertyChanged(nameof(Temperatures));
				NotifyPropertyChanged(nameof(InputPower));
				NotifyPropertyChanged(nameof(WeldingPower));
			}
		}

		private void DeviceTypeChanged(object sender, PropertyChangedEventArgs e) {
			if (e.PropertyName.Equals("DeviceModel")) {
				// Weld recording is enabled only for models whose name starts with "ZEEN".
				RecordWelding.Enabled = DeviceType.DeviceModel.ToString().StartsWith("ZEEN");//zeExNet
                UpdateRecordWeldingCanConfigure();
            }
		}

        private void UpdateRecordWeldingCanConfigure() {
            var canConfigure = new List<string>();
            if (RecordWelding.Enabled) {
				// GpsOnOff is compared with false, so Location is offered when it is true or null;
				// the Enabled handler below tests for null instead.
				if (GpsOnOff != false) {
                    canConfigure.Add("Location");
				}
				canConfigure.Add("Traceability");
			}
            RecordWelding.CanConfigure = canConfigure;
        }

		private void AdjustWeldProperties() {
			// Starts from every property name of IZexn800Weld and removes those that don't apply.
			WeldRecordPropertyNameList = typeof(IZexn800Weld).GetProperties().Select(pi => pi.Name).ToList();
			if (!RecordWelding.Location || !RecordWelding.CanConfigure.Contains("Location")) {
				WeldRecordPropertyNameList.Remove("Location");
			}
			// With ?. the comparison is true only when VerifyWeldFitting exists and the flag is
			// false; a null VerifyWeldFitting keeps the property.
			if (VerifyWeldFitting?.PowerSourceMessage == false) {
				WeldRecordPropertyNameList.Remove("InputPowerSource");
			}
			if (VerifyWeldFitting?.AlignerMessage == false) {
				WeldRecordPropertyNameList.Remove("AlignerUsed");
			}
		}

		private void DevicePropertyChanged(object sender, PropertyChangedEventArgs e) {
			if (e.PropertyName.Equals("Location") || e.PropertyName.Equals("CanConfigure")) {
				AdjustWeldProperties();
			}
			if (e.PropertyName.Equals("Traceability")) {
				// The database is fetched from ServiceLocator when traceability is on or the user
				// has service access, and is null otherwise. The button is hidden only when there
				// is no database and no service access.
				TraceabilityDataBase = RecordWelding.Traceability || _accessControl.IsService ? ServiceLocator.Current.GetInstance<ITraceabilityDataBase>() : null;
				VisibilityManager.UpdateTraceabilityButton.Visible = TraceabilityDataBase == null && !_accessControl.IsService ? Visibility.Collapsed : Visibility.Visible;
			}
			if (e.PropertyName.Equals("Enabled")) {
				// CanConfigure is rebuilt from scratch; disabling recording also switches off
				// Location and Traceability.
				RecordWelding.CanConfigure.Clear();
				if (RecordWelding.Enabled == false) {
					RecordWelding.Location = false;
					RecordWelding.Traceability = false;
				} else {
					if (GpsOnOff != null) {
						RecordWelding.CanConfigure.Add("Location");
					}
					RecordWelding.CanConfigure.Add("Traceability");
				}
				NotifyPropertyChanged(nameof(RecordWelding));
			}
		}
		public virtual void PobierzPamiecRAM() {
			Connection.SendDataIfIdle(() => {
				// The reply is one UInt16, taken as the free memory count.
				WelderMemory.Free = Connection.Stream.ReadUint16();
				NotifyPropertyChanged(nameof(WelderMemory));
			}, 200);
		}

		public virtual void PobierzAktualneParametry() {
			Connection.SendDataIfIdle(() => {
				var bs = BinarySerializer.Deserialize(Connection.Stream);
				// Values come from IDs 1, 3, 4, 5, 6 and 7; ID 9 is optional, and Resistance is
				// null when it is absent.
				Temperatures.Outside = Math.Round(bs.GetData<double>(1), 1);
				Temperatures.Transformer = Math.Round(bs.GetData<double>(3), 1);

				InputPower.Voltage = bs.GetData<UInt16>(4);
				// The frequency byte is cast to sbyte, so a byte of 200 becomes -56.
				InputPower.Frequency = (sbyte)bs.GetData<byte>(5);

				WeldingPower.Voltage = Math.Round(bs.GetData<double>(6), 1);
				WeldingPower.Current = Math.Round(bs.GetData<double>(7), 1);
				// Power is computed from the already rounded values and rounded to a whole number:
				// 40.1 V × 12.5 A = 501.25, giving 501.
				WeldingPower.Power = Math.Round(WeldingPower.Voltage * WeldingPower.Current);
				WeldingPower.Resistance = bs.ExistsID(9) ? (double?)Math.Round(bs.GetData<double>(9), 1) : null;

				NotifyPropertyChanged(nameof(Temperatures));
				NotifyPropertyChanged(nameof(InputPower));
				NotifyPropertyChanged(nameof(WeldingPower));
			}, 205);
		}

		public virtual void PobierzUstawieniaGlobalne() {
			// This uses SendData rather than the SendDataIfIdle used by the polling methods.
			Connection.SendData(() => {
				var bs = BinarySerializer.Deserialize(Connection.Stream);
				SettingsGlobalDeserialize(bs);
			}, 50);
		}
	}
}
