/*
 * Holds one programmable board's description: processor, remote firmware identifier, local
 * firmware path, fuse string and whether the firmware was fetched. Each setter raises
 * PropertyChanged only when the value really changes, so bound views refresh without echo.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace LanvaVo.View
{
	public class BoardInfo : INotifyPropertyChanged
	{
		private string _processor;
		private string _remoteFileGUID;
		private string _localFileName;
		private string _fuses;
		private bool _firmwareAvailable;

		public string Processor
		{
			get => _processor;
			// Ordinal comparison makes a value that differs only in case count as a change, while
			// assigning the same string raises nothing.
			set { if (string.Equals(_processor, value, System.StringComparison.Ordinal)) return; _processor = value; NotifyPropertyChanged();  }
		}

		public string RemoteFileGUID
		{
			get => _remoteFileGUID;
			set { if (string.Equals(_remoteFileGUID, value, System.StringComparison.Ordinal)) return; _remoteFileGUID = value; NotifyPropertyChanged();  }
		}

		public string LocalFileName
		{
			get => _localFileName;
			set { if (string.Equals(_localFileName, value, System.StringComparison.Ordinal)) return; _localFileName = value; NotifyPropertyChanged();  }
		}

		public string FUSES
		{
			get => _fuses;
			set { if (string.Equals(_fuses, value, System.StringComparison.Ordinal)) return; _fuses = value; NotifyPropertyChanged();  }
		}

		public bool FirmwareAvailable
		{
			get => _firmwareAvailable;
			set { if (_firmwareAvailable == value) return; _firmwareAvailable = value; NotifyPropertyChanged();  }
		}

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// CallerMemberName fills in the calling property's name. The handler is copied to a local
		/// first, so an unsubscribe between the null check and the call cannot leave it null.
		/// </summary>
		protected void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
