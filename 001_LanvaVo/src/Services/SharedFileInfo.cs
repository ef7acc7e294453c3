/*
 * Describes a file taken from a shared list, which RemoteFunctions.Current.GetFilesInfo fetches
 * when the class is first used. The constructor matches a source of the form "GUID:<id>" against
 * that list, and the matched entry supplies the file name, title and version. The cache path is
 * built from the GUID and the file name. DownloadAllToCache fetches every entry and records a
 * count in CacheState.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LanvaVo.Services
{
    public class SharedFileInfo:FileSourceInfo
    {
        /// <summary>
        /// Static, so every instance shares this one list.
        /// </summary>
        private static List<SharedFileInfo> _sharedFilesInfo=RemoteFunctions.Current.GetFilesInfo();
        private readonly SharedFileInfo info;
        private string _GUID;
        private string _Version;
        public string GUID
        {
            get
            {
                // An instance built from a source string derives its GUID from that string, while
                // list entries with an empty FileFindPath fall back to the stored _GUID.
                if (!string.IsNullOrEmpty(FileFindPath))
                {
                    if (!FileFindPath.Contains("GUID:"))
                    {
                        return null;
                    }

                    // Every "GUID:" occurrence is removed, so "GUID:ab12" yields "ab12".
                    return FileFindPath.Replace("GUID:", "");
                }

                return _GUID;
            }

            set
            {
                _GUID = value;
            }
        }

        public string Name { get; set; }
        private string _FileName;
        public string FileName
        {
            get
            {
                if (!string.IsNullOrEmpty(FileFindPath))
                {
                    return info?._FileName;
                }

                return _FileName;
            }

            set
            {
                _FileName = value;
            }
        }

        public override string FullName => App.LocalApplicationDataDirectory + "\\cache\\" + GUID + "\\" + FileName;

        public string Hash { get; set; }

        public override string Title => info?.Name ?? "Wrong GUID!";

        public override string Version
        {
            get
            {
                if (!string.IsNullOrEmpty(FileFindPath))
                {
                    return info?.Version ?? "-.-.-";
                }
                return _Version;
            }

            set
            {
                _Version = value;
            }
        }
        /// <summary>
        /// Check only tests that a GUID is present. This also needs a matching list entry and a
        /// true result from RemoteFunctions.Current.GetFile, which is called on every read.
        /// </summary>
        public override bool IsOK => info != null&&RemoteFunctions.Current.GetFile(info);
        public static void Initialize()
        {

        }

        public SharedFileInfo(string fileFindPath):base(fileFindPath)
        {
            if (!string.IsNullOrEmpty(GUID))
            {
                info = _sharedFilesInfo.FirstOrDefault(i=>i.GUID==GUID);
            }
        }

        public override bool Check()
        {
            return !string.IsNullOrEmpty(GUID);
        }

        public static string CacheState;

        public static void DownloadAllToCache()
        {
            var copyed = 0;

            foreach (var file in _sharedFilesInfo)
            {
                if (RemoteFunctions.Current.GetFile(file))
                {
                    copyed++; 
                }
            }

            // For example, "3/5" when three of five entries were fetched.
            CacheState = $"{copyed}/{_sharedFilesInfo.Count}";
        }
    }
}
