/*
 * Talks to a remote HTTP service and falls back to local copies when it can't. The constructor
 * reads the machine's hardware UUID from WMI, then Initialize picks the base URL and fills a map
 * from file names to MD5 values for the server's JSON files. LoadJsonFile uses that map to decide
 * whether a cached file under the local application data directory is still current. If it isn't,
 * it tries the server first, then the cache, then an embedded resource. User data, activity
 * records and shared files are built on it, and activity posts that fail are kept as encrypted
 * .act files and resent after the next post that succeeds.
 */
using Newtonsoft.Json;
using LanvaVo.Annotations;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.Practices.ServiceLocation;
using Microsoft.Practices.Unity;

namespace LanvaVo.Services
{
    /// <summary>
    /// Most network and file errors are swallowed here, so callers get empty strings, empty lists,
    /// blank objects, null or false instead of exceptions.
    /// </summary>
    public class RemoteFunctions: INotifyPropertyChanged
  {
    private IUnityContainer _container;
    private string _baseUrl;
    private string _serviceUrl;
    private string _userUuid;
    /// <summary>
    /// Keys are lower-cased file names as sent by the server, for example "filesinfo.json"; values
    /// are the server's MD5 strings, compared as they stand against the local .md5 text.
    /// </summary>
    private Dictionary<string, string> _remoteFilesMD5;

    public string UserUuid
    {
      get => _userUuid;
      private set
      {
        // An ordinal comparison means PropertyChanged fires only on a real change of value.
        if (string.Equals(_userUuid, value, StringComparison.Ordinal))
          return;
        _userUuid = value;
        OnPropertyChanged(nameof (UserUuid));
      }
    }

    /// <summary>
    /// Each access asks the service locator again; whether that yields the same instance depends on
    /// the container registration.
    /// </summary>
    public static RemoteFunctions Current => ServiceLocator.Current.GetInstance<RemoteFunctions>();

    public string ServiceUrl => _serviceUrl;

    public RemoteFunctions()
    {
      _remoteFilesMD5 = new Dictionary<string, string>();
      // Becomes an empty string when WMI can't supply a UUID, and every request built from it then
      // carries that empty value.
      UserUuid = GetSystemUuid();
      Initialize();
    }

    public event PropertyChangedEventHandler PropertyChanged;

    [NotifyPropertyChangedInvocator]
    protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

    public void Initialize()
    {
      // The first host is used only when DNS resolves it to at least one address; a lookup failure
      // or an empty result keeps the second host.
      string str1 = "api.internal.example";
      string str2 = "api.public.example";
      _baseUrl = "https://" + str2;
      try
      {
        if (System.Net.Dns.GetHostEntry(str1).AddressList.Length != 0)
          _baseUrl = "https://" + str1;
      }
      catch
      {
      }
      _serviceUrl = _baseUrl + "/service.php";
      try
      {
        // If this request fails or returns a non-success status, the MD5 map stays empty, and
        // LoadJsonFile then goes to the server on every call.
        HttpResponseMessage result = new HttpClient().PostAsync(_serviceUrl + "?getMd5", new StringContent("")).Result;
        if (result.IsSuccessStatusCode)
        {
          // The reply must hold an MD5 array of objects with FileName and MD5; if two entries
          // lower-case to the same name, the later one wins.
          dynamic response = JsonConvert.DeserializeObject<dynamic>(result.Content.ReadAsStringAsync().ContinueWith((Func<Task<string>, string>) (type => type.Result)).Result).MD5;
          foreach (dynamic obj in response)
            _remoteFilesMD5[string.Format("{0}", (object) obj.FileName).ToLower()] = string.Format("{0}", (object) obj.MD5);
        }
      }
      catch
      {
      }
      // Started in the background and not awaited, so its outcome never affects the caller.
      Task.Run((Func<Task<HttpResponseMessage>>) (() => new HttpClient().PostAsync(_baseUrl + "/update.php", (HttpContent) new StringContent(""))));
    }

    public UserData GetUserData(string uuid = null)
    {
      // A null or empty uuid means the current machine; admin_uuid is always this machine's UUID.
      if (string.IsNullOrEmpty(uuid))
        uuid = UserUuid;
      
      var httpContent = new System.Net.Http.FormUrlEncodedContent(new []
      {
          new KeyValuePair<string, string>("admin_uuid", UserUuid), 
          new KeyValuePair<string, string>("user_uuid", uuid)
      });
      // The name becomes "userdata", so this posts to "?getuserdata". Nothing is saved to the
      // cache, but an existing cache file or embedded resource can still be returned.
      string str = LoadJsonFile(nameof (UserData), httpContent);
      UserData userData = new UserData();
      try
      {
          dynamic data = JsonConvert.DeserializeObject<dynamic>(str);
          // On any parse failure a blank UserData is kept, and Uuid is still set below, so the
          // caller always gets an object.
          userData = data["User"][0].ToObject<UserData>();
      }
      catch
      {
      }
      userData.Uuid = uuid;
      return userData;
    }

    public UserData SetUserData(UserData userData)
    {
      var httpContent = new System.Net.Http.FormUrlEncodedContent(new []
      {
          new KeyValuePair<string, string>("admin_uuid", UserUuid), 
          new KeyValuePair<string, string>("user_uuid", userData.Uuid),
          new KeyValuePair<string, string>("user_name", userData.Name),
          new KeyValuePair<string, string>("user_roles", userData.Roles)
      });
      try
      {
        HttpClient httpClient = new HttpClient();
        // The reply must contain a "User" array, and its first element supplies the fields copied
        // back into userData.
        dynamic data = JsonConvert.DeserializeObject<dynamic>(httpClient.PostAsync(_serviceUrl + "?setUserData", httpContent).ContinueWith((Func<Task<HttpResponseMessage>, HttpResponseMessage>) (type => type.Result)).Result.Content.ReadAsStringAsync().ContinueWith((Func<Task<string>, string>) (type => type.Result)).Result);
        userData.User_Id = (string) data["User"][0].User_Id;
        userData.Name = (string) data["User"][0].Name;
        userData.Roles = (string) data["User"][0].Roles;
        return userData;
      }
      catch
      {
      }
      // Null marks failure, unlike GetUserData, which returns a blank object.
      return null;
    }

    public void AddUserActivity(string action, string uuid = null)
    {
      // Returns true only when the reply body is exactly "ok"; any other body, a missing reply or
      // an exception gives false.
      bool Send(Dictionary<string,string> pp)
      {
        try
        {
          var httpClient = new HttpClient();
          var httpContent = new System.Net.Http.FormUrlEncodedContent(pp);
          HttpResponseMessage response= httpClient.PostAsync(_serviceUrl + "?AddActivity", httpContent).ContinueWith((Func<Task<HttpResponseMessage>, HttpResponseMessage>) (type =>
                                                                                                                    type.Result)).Result;
          if (response.Content.ReadAsStringAsync().ContinueWith((Func<Task<string>, string>) (type => type.Result))
                .Result == "ok")
            return true;
        }
        catch
        {
        }

        return false;
      }

      if (string.IsNullOrEmpty(uuid))
        uuid = UserUuid;
      // The timestamp is UTC Unix seconds, so a record resent later keeps the time the action
      // happened.
      var post_params = new Dictionary<string, string>
      {
        {"admin_uuid", UserUuid},
        {"user_uuid", uuid},
        {"user_activity", action},
        {"user_activity_date", new DateTimeOffset(DateTime.UtcNow).ToUnixTimeSeconds().ToString()}
      };
      if (!Send(post_params))
      {
        // Each failed record gets its own file, named from the local tick count, and must be
        // readable by the Decrypt call in the replay branch.
        string fname = $"{App.LocalApplicationDataDirectory}/{DateTime.Now.Ticks}.act";
        string json = JsonConvert.SerializeObject(post_params);
        File.WriteAllBytes(fname, new ChaCha20().Encrypt(Encoding.UTF8.GetBytes(json)));
      }
      else
      {
        // Queued files are replayed only after a send succeeds. A file is deleted only when its
        // own resend succeeds, and files that fail to decrypt or parse stay in place.
        foreach (string path in Directory.GetFiles(App.LocalApplicationDataDirectory + "/", "*.act"))
        {
          try
          {
            post_params = JsonConvert.DeserializeObject<Dictionary<string, string>>(Encoding.UTF8.GetString(new ChaCha20().Decrypt(File.ReadAllBytes(path))));
            if (Send(post_params))
              File.Delete(path);
          }
          catch
          {
          }
        }
      }
    }

    public static string GetSystemUuid()
    {
      string systemUuid = "";
      try
      {
        // Takes only the first result; with no rows or a WMI error the UUID stays empty.
        foreach (ManagementBaseObject managementBaseObject in new ManagementObjectSearcher("Select * From Win32_ComputerSystemProduct").Get())
        {
          systemUuid = managementBaseObject["UUID"].ToString();
          break;
        }
      }
      catch
      {
      }
      return systemUuid;
    }

    /// <summary>
    /// The posted user_uuid comes from Current, not necessarily from this instance.
    /// </summary>
    public string LoadJsonFile(string name, bool saveToCache = false)
    {
      var httpContent = new System.Net.Http.FormUrlEncodedContent(new []
      {
          new KeyValuePair<string, string>("user_uuid", Current.UserUuid)
      });
      return LoadJsonFile(name, httpContent, saveToCache);
    }

    public string LoadJsonFile(string name, HttpContent postParams, bool saveToCache = false)
    {
      string s = string.Empty;
      // Lower-casing makes the cache paths, MD5 key and query agree: "FilesInfo" gives
      // cache/filesinfo.json, cache/filesinfo.json.md5 and "?getfilesinfo".
      name = name.ToLower();
      string path1 = App.LocalApplicationDataDirectory + "/cache/" + name + ".json";
      string path2 = App.LocalApplicationDataDirectory + "/cache/" + name + ".json.md5";
      try
      {
        // True means the server must be asked for fresh content.
        bool flag = true;
        if (File.Exists(path1) && File.Exists(path2))
        {
          string str = File.ReadAllText(path2);
          // A cache file that no longer matches its stored hash is deleted together with the hash,
          // and clearing str forces a fetch.
          if (!EasyMD5.Verify(File.ReadAllText(path1), str))
          {
            File.Delete(path1);
            File.Delete(path2);
            str = "";
          }
          // The download is skipped only when the local hash exactly equals the server's hash for
          // this name plus ".json".
          if (!string.IsNullOrEmpty(str) && (this._remoteFilesMD5.TryGetValue(name + ".json", out var xmin) && !string.IsNullOrEmpty(str) &&
                                            !string.IsNullOrEmpty(xmin) && (str.Equals(xmin))))
          {
            flag = false;
          }
        }
        // With a debugger attached the server is always asked, even when the cache is current.
        if (flag || Debugger.IsAttached)
        {
          HttpResponseMessage result = new HttpClient().PostAsync(_serviceUrl + "?get" + name, postParams).Result;
          if (result.IsSuccessStatusCode)
          {
            s = result.Content.ReadAsStringAsync().ContinueWith((Func<Task<string>, string>)(type => type.Result)).Result;
            // The cache is written only when requested and the body isn't empty, so a failed fetch
            // leaves older cache files in place.
            if (saveToCache && !string.IsNullOrEmpty(s))
            {
              File.WriteAllText(path1, s);
              File.WriteAllText(path2, EasyMD5.Hash(s));
            }
          }
        }
      }
      catch
      {
      }
      // Falls back to the cache file, which may be older than the server's copy, and then to the
      // embedded resource.
      if (string.IsNullOrEmpty(s))
      {
        try
        {
          s = File.ReadAllText(path1);
        }
        catch
        {
        }
      }
      if (string.IsNullOrEmpty(s))
      {
        try
        {
          // Single throws when no resource name matches or more than one does; the catch then
          // leaves the result empty.
          string resourceName = Assembly.GetExecutingAssembly().GetManifestResourceNames().Single<string>((Func<string, bool>) (str => str.EndsWith(name + ".json.user")));
          using (StreamReader streamReader = new StreamReader(Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName)))
            s = streamReader.ReadToEnd();
        }
        catch
        {
        }
      }
      // Empty only when the server, the cache and the embedded resource all gave nothing.
      return s;
    }

    public List<SharedFileInfo> GetFilesInfo()
    {
      List<SharedFileInfo> sharedFileInfoList = new List<SharedFileInfo>();
      string s = LoadJsonFile("FilesInfo", true);
      try
      {
        dynamic response = JsonConvert.DeserializeObject<dynamic>(s);
        // Expects a "FileInfo" array. If an element fails to convert, the items added before it
        // are still returned.
        foreach (dynamic obj in response["FileInfo"])
        {
          SharedFileInfo sharedFileInfo = new SharedFileInfo(null)
          {
            GUID = (string) obj["GUID"],
            Name = (string) obj["Name"],
            FileName = (string) obj["FileName"],
            Hash = (string) obj["Hash"],
            Version = (string) obj["Version"]
          };
          sharedFileInfoList.Add(sharedFileInfo);
        }
      }
      catch
      {
      }
      return sharedFileInfoList;
    }

    public bool GetFile(SharedFileInfo info)
    {
      // A zero-length file counts as missing and is deleted, so an interrupted write is tried
      // again.
      FileInfo fileinfo = new FileInfo(info.FullName);
      fileinfo.Directory?.Create();
      if (fileinfo.Exists && fileinfo.Length == 0L)
        fileinfo.Delete();
      if (!fileinfo.Exists)
      {
        try
        {
          string name = Assembly.GetExecutingAssembly().GetManifestResourceNames().Single<string>(
            str => str.EndsWith("filesdata.zip.user"));
          using (ZipFile file = new ZipFile(Assembly.GetExecutingAssembly().GetManifestResourceStream(name), false))
          {
            // The archive entry is looked up as GUID/FileName; index -1 means the archive has no
            // such entry.
            int index = file.FindEntry(info.GUID + "/" + info.FileName, false);
            if (index != -1)
            {
              file.Password = "ZIP_PASSWORD_PLACEHOLDER";
              // Password and key size are set before GetInputStream so that the encrypted entry
              // can be read.
              file[index].AESKeySize = 256;
              using (Stream inputStream = file.GetInputStream(file[index]))
              {
                using (FileStream fileStream = File.Create(fileinfo.FullName))
                  inputStream.CopyTo(fileStream);
              }
            }
          }
        }
        catch
        {
        }
      }
      fileinfo.Refresh();
      // The server is asked only when the embedded archive didn't produce the file.
      if (!fileinfo.Exists)
      {
        try
        {
          var httpContent = new System.Net.Http.FormUrlEncodedContent(new []
          {
            new KeyValuePair<string, string>("user_uuid", UserUuid), 
            new KeyValuePair<string, string>("file_guid", info.GUID)
          });
          var response = new HttpClient().PostAsync(_serviceUrl + "?getFileData", httpContent).Result;
          if (response.IsSuccessStatusCode)
          {
            using (MemoryStream source = response.Content.ReadAsStreamAsync().Result as MemoryStream)
            {
              using (FileStream fileStream = File.Create(fileinfo.FullName))
                source.CopyTo(fileStream);
            }
          }
          fileinfo.Refresh();
          // An empty download is deleted, so it counts as a failure and isn't kept.
          if (fileinfo.Exists && fileinfo.Length == 0L)
            fileinfo.Delete();
        }
        catch
        {
        }
      }
      fileinfo.Refresh();
      // Succeeds only when a non-empty file exists at FullName.
      return fileinfo.Exists && fileinfo.Length != 0L;
    }

    public byte[] GetFileData(SharedFileInfo info)
    {
      // Returns null when the file couldn't be obtained or couldn't be read.
      if (GetFile(info))
      {
        try
        {
          return File.ReadAllBytes(info.FullName);
        }
        catch
        {
        }
      }
      return null;
    }
  }
}
