/*
 * Loads a weld file chosen by the user and passes it to the connected device. SetFileName picks a
 * brand and data by file extension: it deserializes .NZG files, keeps the path for the other
 * formats, and for .bin asks the user for brand and model on the UI dispatcher. PublishFileOpen
 * then either has the device load the welds or passes the data to the FileOpened callback. Call
 * SetFileName first, because it clears FileOpened and the memory-dump flag.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Practices.ServiceLocation;
using LanvaVo.Device.Parameters;
using LanvaVo.Properties;
using LanvaVo.Services;
using LanvaVo.View.FileOpen;
using System.IO;

namespace LanvaVo
{
    public class ZgrzewyFileTools
    {
        public Func<object, Device.IDeviceType> FileOpened;

        public string FileName { get; private set; }
        public DeviceBrand DeviceBrand { get; private set; }
        public object FileData { get; private set; }

        public Device.IDeviceType DeviceType { get; private set; } = null;

        private bool _binMemoryDumpFile = false;

        public void PublishFileOpen(out string statusInfo)
        {
            statusInfo = "";

            // The device connection is resolved through the service locator.
            DeviceConnection pDeviceConnection = ServiceLocator.Current.GetInstance<DeviceConnection>();
            if (pDeviceConnection.Device.CanExecute(Device.DeviceAction.LoadWelds))
            {
                pDeviceConnection.Device.WeldsFile.FileName = FileName;
                pDeviceConnection.Device.WeldsFile.FileData = FileData;

                //if bin file loaded then apply device type
                if (DeviceType != null && pDeviceConnection.Device.DeviceType.DeviceModel == DeviceModel.NONE && _binMemoryDumpFile)
                {
                    pDeviceConnection.Device.DeviceType.DeviceModel = this.DeviceType.DeviceModel;
                    pDeviceConnection.Device.WelidingLostFromMemoryDump = true;
                }
                    

                pDeviceConnection.Device.Execute(Device.DeviceAction.LoadWelds);
                statusInfo = pDeviceConnection.Device.Status;
            }
            else
            {
                // When the device cannot load welds, the callback decides the device type from the
                // file data; if no callback is assigned, DeviceType becomes null.
                this.DeviceType = FileOpened?.Invoke(FileData);
            }
       }

        public void SetFileName(string fileName, Dispatcher dispatcher)
        {
            _binMemoryDumpFile = false;
            FileOpened = null;
            FileName = fileName;
            DeviceBrand = DeviceBrand.UNKNOWN;
            // The extension is upper-cased, so ".nzg" matches ".NZG"; the ".bin" check is
            // case-insensitive in any case.
            string ext = Path.GetExtension(FileName)?.ToUpper();
            if (ext == ".NZG")
            {
                using (FileStream fs = File.Open(FileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    FileData = BinarySerializer.Deserialize(fs);
                    try
                    {
                        // The brand is the byte at ID 8 inside the struct with ID 1; if that
                        // lookup fails, the brand stays UNKNOWN.
                        DeviceBrand = (DeviceBrand)((SerializableStruct)FileData).GetData<SerializableStruct>((byte)1).GetData<byte>(8);
                    }
                    catch
                    {
                    }

                }
            }
            if (ext == ".UHN" || ext == ".ZEE")
            {
                FileData = fileName;
                DeviceBrand = DeviceBrand.BASCOM;
            }
            if (ext == ".UHX" || ext == ".UHNX")
            {
                FileData = fileName;
                DeviceBrand = DeviceBrand.BASCOM;
            }
            if (ext == ".ZEE4")
            {
                FileData = fileName;
                DeviceBrand = DeviceBrand.ZEXNv4;
            }
            if (ext.Equals(".bin",StringComparison.OrdinalIgnoreCase))
            {
                FileData = fileName;
                // The dialog runs on the given dispatcher's thread; if the user cancels, the brand
                // stays UNKNOWN and the dump flag stays false.
                dispatcher.Invoke(new Action(() =>
                                             {
                                                 DeviceFamilyBrandSelector dfbs = new DeviceFamilyBrandSelector();
                                                 if ((bool)dfbs.ShowDialog())
                                                 {
                                                     DeviceBrand = dfbs.SelectedBrand;
                                                     DeviceType = new Device.DeviceType();
                                                     DeviceType.DeviceBrand = DeviceBrand;
                                                     DeviceType.DeviceModel = dfbs.SelectedModel;
                                                     _binMemoryDumpFile = true;
                                                 }
                                             }));
            }

            // Any brand that the current branding does not recognise is reduced to UNKNOWN.
            DeviceBrand = Branding.Current.IsKnownDevice(DeviceBrand) ? DeviceBrand : DeviceBrand.UNKNOWN;
        }

        public string GetFileExtensions()
        {
            return Branding.Current.BrandSettings.AccesibleWeldFileExtensions;
        }

    }
}
