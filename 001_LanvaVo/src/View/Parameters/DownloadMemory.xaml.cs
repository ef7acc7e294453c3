/*
 * Lets the user pick dump file names and copies welder memory between the device and a local file
 * over the shared device connection. The DataContext handler captures the device and seeds default
 * file names. Each transfer shows the busy window and runs a handshake on a worker thread inside
 * DeviceConnection.SendData. Progress text is updated as offsets advance.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Practices.ServiceLocation;
using Microsoft.Win32;
using LanvaVo.Device;
using LanvaVo.Resources;
using LanvaVo.Services;

namespace LanvaVo.View.Parameters
{
  /// <summary>
  /// Interaction logic for DownloadMemory.xaml
  /// </summary>
  public partial class DownloadMemory : UserControl
  {
    /// <summary>
    /// Set only from DataContext; every handler and transfer assumes it has already been assigned.
    /// </summary>
    private IDevice _device;
    public string WeldsFileName { get; set; }


    /// <summary>
    /// The trailing backslash lets file names be appended by plain concatenation.
    /// </summary>
    private readonly string appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\";
    private readonly string myDocumentsPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\";

    public DownloadMemory()
    {
      InitializeComponent();
      DataContextChanged += OnDataContextChanged;

      _busyService = ServiceLocator.Current.GetInstance<BusyService>();
      _connection = ServiceLocator.Current.GetInstance<DeviceConnection>();
    }
    
    private void OnDataContextChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
    {
      if (DataContext is IDevice device)
      {
        _device = device;
        // When download is enabled, a fresh default name is made in Documents with a
        // yyyyMMdd_HHmmss timestamp, so repeated dumps do not overwrite each other. The upload
        // name is cleared so a file must be chosen.
        if (_device.WelderFlash?.DownloadFlash == true)
          _device.WelderFlash.DownloadFileName = myDocumentsPath + "welder_memory_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".bin";
        if (_device.WelderFlash?.UploadFlash == true)
          _device.WelderFlash.UploadFileName = "";
      }
    }

    private void DownloadFileNameButton_Click(object sender, System.Windows.RoutedEventArgs e)
    {
      SelectDownloadFileName();
    }

    private void UploadFileNameButton_Click(object sender, System.Windows.RoutedEventArgs e)
    {
      SelectUploadFileName();
    }

    private void DownloadWeldsMemory_Click(object sender, RoutedEventArgs e)
    {
      DownloadWeldsMemory();
    }

    private void UploadWeldsMemory_Click(object sender, RoutedEventArgs e)
    {
      UploadWeldsMemory();
    }



    public void SelectDownloadFileName()
    {
      var saveFileDialog = new SaveFileDialog
      {
        InitialDirectory = appDataPath,
      };
      // The dialog starts in local app data unless a name already exists; then it opens that
      // name's folder with the name prefilled.
      if (!string.IsNullOrEmpty(_device.WelderFlash.DownloadFileName))
      {
        saveFileDialog.InitialDirectory = Path.GetDirectoryName(_device.WelderFlash.DownloadFileName) ?? "";
        saveFileDialog.FileName = Path.GetFileName(_device.WelderFlash.DownloadFileName);
      }
      saveFileDialog.Filter = "Memory dump|*.bin";

      // Cancelling keeps the previous name. NotifyPropertyChanged needs the device to derive from
      // DeviceBase, or the cast throws.
      if (saveFileDialog.ShowDialog() != true) 
        return;
      _device.WelderFlash.DownloadFileName = saveFileDialog.FileName;
      ((DeviceBase)_device).NotifyPropertyChanged(nameof(_device.WelderFlash));
    }

    public void SelectUploadFileName()
    {
      var openFileDialog = new OpenFileDialog
      {
        InitialDirectory = appDataPath,
      };
      if (!string.IsNullOrEmpty(_device.WelderFlash.UploadFileName))
      {
        openFileDialog.InitialDirectory = Path.GetDirectoryName(_device.WelderFlash.UploadFileName) ?? "";
        openFileDialog.FileName = Path.GetFileName(_device.WelderFlash.UploadFileName);
      }
      openFileDialog.Filter = "Memory dump|*.bin";
      if (openFileDialog.ShowDialog() != true) 
        return;
      _device.WelderFlash.UploadFileName = openFileDialog.FileName;
      ((DeviceBase)_device).NotifyPropertyChanged(nameof(_device.WelderFlash));
    }

    private readonly BusyService _busyService;
    private readonly DeviceConnection _connection;

    private async void DownloadWeldsMemory()
    {
      _busyService.ShowBusyWindow(Lang.DownloadingWeldsMemory);
      try
      {
        // Runs the blocking stream exchange off the UI thread. The finally block hides the busy
        // window even if the transfer throws.
        await Task.Run(() =>
        {
          using (var file = File.Create(_device.WelderFlash.DownloadFileName))
          {
            _connection.SendData(() =>
            {
              // The device first sends a total size and its chunk size. A zero chunk size ends the
              // exchange before any acknowledgement, leaving an empty file.
              var start = _connection.Stream.ReadUint32();
              var buffSize = _connection.Stream.ReadUint32();
              if (buffSize <= 0)
                return;
              const byte Done = 1;
              _connection.Stream.WriteByte(Done);
              byte[] buf = new byte[buffSize];
              while (true)
              {
                var pos = _connection.Stream.ReadUint32();
                var size = _connection.Stream.ReadUint32();

                // Refreshes the text only when the chunk crosses a multiple of 100 bytes. For
                // example, pos 250 and buffSize 64 give 2 versus 3, so the text updates.
                if (pos / 100 != (pos + buffSize) / 100)
                  _busyService.ShowBusyWindow($"Downloading {pos}/{start} - {100 * pos / start}%");
            
                // A zero size marks the end. A size larger than the buffer also stops the loop
                // rather than overrun buf.
                if (size == 0)
                  break;

                if (size < 0 || size > buf.Length)
                  break;

                _connection.Stream.ReadBuff(buf, size);
                file.Write(buf, 0, size);
                // Each chunk is written to the file and then acknowledged with byte 1 before the
                // device sends the next header.
                _connection.Stream.WriteByte(Done);
              }
            }, 101);

            file.Close();
          }
        });
      }
      finally
      {
        _busyService.HideBusyWindow();
      }
    }

    private async void UploadWeldsMemory()
    {
      _busyService.ShowBusyWindow(Lang.DownloadingWeldsMemory);
      await Task.Run(() =>
      {
        using (System.IO.FileStream file = File.Open(_device.WelderFlash.UploadFileName, FileMode.Open))
        {
          _connection.SendData(() =>
          {
            var start = _connection.Stream.ReadUint32();
            var buffSize = _connection.Stream.ReadUint32();
            // Accepts only when the file length equals the size the device reports and the chunk
            // size is positive. On 0 nothing more is sent.
            byte ok = (byte)(file.Length == start && buffSize > 0 ? 1 : 0);
            _connection.Stream.WriteByte(ok);

            if (ok == 1)
            {
              byte[] buf = new byte[buffSize];
              var pos = 0;
              while (pos < start)
              {
                if (pos / 100 != (pos + buffSize) / 100)
                  _busyService.ShowBusyWindow($"Uploading {pos}/{start} - {100 * pos / start}%");
                _connection.Stream.WriteUint32((uint)pos);
                // Chunks are capped by the bytes that remain. For start 1000 and buffSize 256, the
                // chunks are 256, 256, 256 and 232.
                var chunk = (int)Math.Min(buffSize, start - pos);
                _connection.Stream.WriteUint32((uint)chunk);
                file.Read(buf, 0, chunk);
                _connection.Stream.Write(buf, 0, chunk);
                // One reply byte is read after every chunk to keep the exchange in step.
                ok = (byte)_connection.Stream.ReadByte();
                pos += chunk;
              }
              // A header with offset start and size 0 ends the upload, matching the zero-size end
              // marker the download loop expects.
              _connection.Stream.WriteUint32((uint)start);
              _connection.Stream.WriteUint32(0);
            }
          }, 102);

          file.Close();
        }
      });
      _busyService.HideBusyWindow();
    }
  }
}
