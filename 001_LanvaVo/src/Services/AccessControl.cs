/*
 * Holds the signed-in user's record and answers role checks against its Permissions list, raising
 * change notifications for bound views. LoadData fetches the record from RemoteFunctions. When the
 * record has a positive ValidUntil, its Ticket is encrypted into a per-user JSON file. Otherwise
 * that file is read back, re-encrypted under the current time, and used to rebuild the record.
 * State moves from Unknown through Initializing to Initialized, or to ConnectionError.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Practices.Unity;
using Newtonsoft.Json;
using LanvaVo.Annotations;

namespace LanvaVo.Services
{
	public class AccessControl : INotifyPropertyChanged
	{
		private IUnityContainer _container;
		private UserData _userData;
		private string _ticketFile;

		private AccessControlState _state;

		public AccessControlState State
		{
			get { return _state; }
			private set
			{
				if (_state == value)
				{
					return;
				}
				_state = value;
				OnPropertyChanged();
			}
		}

		public UserData UserData => _userData;

		public string UserUuid => _userData.Uuid;

		public string UserFullName => _userData.Name;

		/// <summary>
		/// Through ContainVendorRole, "Service Mode" matches the entry "Vendor Service Mode", and
		/// only for vendors without "Service Blocked".
		/// </summary>
		public bool ServiceMode => ContainRole("Service") || ContainVendorRole("Service Mode");

		public bool CalibrationDate => !IsService && ContainVendorRole("Calibration Date");

		public bool IsClient => ContainRole("Client");

		public bool IsService => ContainRole("Service") || ContainRole("Service Boosted");

		public bool IsAdmin => ContainRole("Admin");

		public bool IsVendor => ContainRole("Vendor") && !ContainRole("Service Blocked");

		public List<string> Permissions => _userData.Permissions;

		public static AccessControl Current { get; private set; }

		public AccessControl()
		{
			Current = this;
			State = AccessControlState.Unknown;
			_userData = new UserData();
		}

		/// <summary>
		/// Duplicates are allowed and no event is raised, so call PermissionsChanged afterwards.
		/// </summary>
		public void AddRole(String role)
		{
			_userData.Permissions.Add(role);
		}

		public void RemoveRole(String role)
		{
			_userData.Permissions.RemoveAll(i => i.Equals(role));
		}

		public bool ContainRole(String role)
		{
			return _userData.Permissions.Contains(role);
		}

		public bool ContainVendorRole(String role)
		{
			return IsVendor && _userData.Permissions.Contains("Vendor " + role);
		}

		public void LoadData()
		{
			State = AccessControlState.Initializing;

			var userData = RemoteFunctions.Current.GetUserData();

			_ticketFile = App.LocalApplicationDataDirectory + "\\" + userData.Uuid + ".json";

			// A positive ValidUntil means the remote record is cached; otherwise the cached copy
			// is tried.
			if (userData.ValidUntil > 0)
			{
				//store ticket in local file
				var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
				// Key and IV are the current Unix seconds as text, padded with '$' to 32 and 16
				// characters, so a ten-digit time gains 22 or 6 '$'. CurrentTime stores that time
				// so decryption can rebuild them.
				var cipher = EncryptString(userData.Ticket ?? "", $"{now}".PadRight(32, '$'), $"{now}".PadRight(16, '$'));
				File.WriteAllText(_ticketFile, JsonConvert.SerializeObject(
					new
					{
						CurrentTime = (int)now,
						userData.ValidUntil,
						Ticket = cipher ?? ""
					})
				);
			}
			else
			{
				// This is never reset, so the check at the end leaves State at ConnectionError
				// even when the cached record loads.
				State = AccessControlState.ConnectionError;

				// Any failure is swallowed and the remote record is kept, such as a missing file,
				// bad JSON or failed decryption.
				try
				{
					var x = JsonConvert.DeserializeObject<dynamic>(File.ReadAllText(_ticketFile));
					var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
					// The cache is accepted only between its last write time and ValidUntil.
					if (now > (int)x.CurrentTime && now < (int)x.ValidUntil)
					{
						string raw = DecryptString($"{x.Ticket}", $"{x.CurrentTime}".PadRight(32, '$'), $"{x.CurrentTime}".PadRight(16, '$'));
						x.CurrentTime = now;
						x.Ticket = EncryptString(raw, $"{now}".PadRight(32, '$'), $"{now}".PadRight(16, '$'));

						File.WriteAllText(_ticketFile, JsonConvert.SerializeObject(x));
						// The decrypted Ticket is itself ciphertext. It is decrypted again with
						// the dashless Uuid as key and the padded ValidUntil as IV, and the
						// resulting JSON replaces userData.
						userData = JsonConvert.DeserializeObject<dynamic>(DecryptString(raw, (string)userData.Uuid.Replace("-", "") + "", $"{x.ValidUntil}".PadRight(16, '$'))).ToObject<UserData>();
					}
				}
				catch { }
			}

			_userData = userData; 

			// Service users get shared files downloaded in the background, and State is
			// re-announced afterwards. For other users the cache folder is deleted, with errors
			// ignored.
			if (ServiceMode)
			{
				Task.Run(() =>
				{
					SharedFileInfo.DownloadAllToCache();
					OnPropertyChanged("State");
				});
			}
			else
			{
				var cachedFiles = new DirectoryInfo(App.LocalApplicationDataDirectory + "\\cache");
				try
				{
					cachedFiles.Delete(true);
				}
				catch { }
			}

			if (State == AccessControlState.Initializing)
			{
				State = AccessControlState.Initialized;
			}
		}

		private string EncryptString(string text, string pass, string iv)
		{
			string outStr = string.Empty;
			using (Aes aesAlg = Aes.Create())
			{
				aesAlg.Mode = CipherMode.CBC;
				aesAlg.KeySize = 256;

				aesAlg.Key = StringTools.ToByteArray(pass);
				aesAlg.IV = StringTools.ToByteArray(iv);

				using (MemoryStream msEncrypt = new MemoryStream())
				{

					using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, aesAlg.CreateEncryptor(), CryptoStreamMode.Write))
					{
						using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
						{
							swEncrypt.Write(text);
						}
						// This is read after the writer is disposed, which closes the CryptoStream
						// and flushes the final padded block.
						outStr = Convert.ToBase64String(msEncrypt.ToArray());
					}
				}
			}
			return outStr;
		}

		/// <summary>
		/// Throws on malformed Base64 or a wrong key; LoadData's catch absorbs this.
		/// </summary>
		private string DecryptString(string cipher, string pass, string iv)
		{
			string plaintext = string.Empty;
			using (Aes aesAlg = Aes.Create())
			{
				aesAlg.Mode = CipherMode.CBC;
				aesAlg.KeySize = 256;

				aesAlg.Key = StringTools.ToByteArray(pass);
				aesAlg.IV = StringTools.ToByteArray(iv);

				using (MemoryStream msDecrypt = new MemoryStream(Convert.FromBase64String(cipher)))
				{
					using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, aesAlg.CreateDecryptor(), CryptoStreamMode.Read))
					{
						using (StreamReader srDecrypt = new StreamReader(csDecrypt))
						{
							plaintext = srDecrypt.ReadToEnd();
						}
					}
				}
			}
			return plaintext;
		}

		public event PropertyChangedEventHandler PropertyChanged;

		[NotifyPropertyChangedInvocator]
		public virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// Raises the events on Current, not on this instance.
		/// </summary>
		public void PermissionsChanged()
		{
			Current.OnPropertyChanged("Permissions");
			Current.OnPropertyChanged("ServiceMode");
			Current.OnPropertyChanged("CalibrationDate");
			Current.OnPropertyChanged("IsService");
			Current.OnPropertyChanged("IsVendor");
		}
	}
}
