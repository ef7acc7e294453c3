/*
 * Resolves a local file path to a real file, where the name may hold a bracketed wildcard. The
 * resolved path serves as both title and full name, and a version number is parsed from the file
 * name.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;

namespace LanvaVo.Services
{
    public class UTCFileSourceInfo:FileSourceInfo
    {
        public string RealName { get; private set; }

        public UTCFileSourceInfo(string fileFindPath):base(fileFindPath)
        {
            RealName = FindFile(FileFindPath);
        }

        public override bool Check()
        {
            // The path is resolved again here, so a file deleted after construction fails Check,
            // whereas IsOK only looks at the path cached in the constructor.
            return RealName != null && File.Exists(FindFile(FileFindPath));
        }

        public override bool IsOK => RealName != null; 

        public override string Title => RealName;
        public override string FullName => RealName;
        public override string Version
        {
            get
            {
                if (string.IsNullOrEmpty(RealName))
                {
                    return null;
                }

                // Takes the last separator-plus-number run: "fw_v1_2_3.hex" matches "1_2_3", which
                // becomes "1.2.3".
                var m = Regex.Matches(Path.GetFileName(RealName), @"[ v_.-]+(\d+[_.]\d*[_.]?\d*)");

                if (m.Count > 0 && m[m.Count - 1].Groups.Count >= 2)
                {
                    return m[m.Count - 1].Groups[1].Value.Replace('_', '.');
                }

                return "-.-.-";
            }

            set
            {
            }
        }

        private static string FindFile(string filePathFilter)
        {
            var path = Path.GetDirectoryName(filePathFilter);
            var fileName = Path.GetFileNameWithoutExtension(filePathFilter);
            var extention = Path.GetExtension(filePathFilter);

            if(fileName!=null && fileName.Contains('[')&& fileName.Contains(']'))
            {
                // The brackets are removed and the rest becomes a Directory.GetFiles pattern. So
                // "C:\fw\app_[*].hex" searches for "app_*.hex", and the newest file by
                // LastWriteTime wins.
                var regex = fileName.Replace("[", "").Replace("]", "") + extention;
                var files = Directory.GetFiles(path, regex, SearchOption.TopDirectoryOnly);
                if (files.Any())
                {
                    var file = files
                        .Select(fP => new FileInfo(fP))
                        .OrderByDescending(fi => fi.LastWriteTime)
                        .FirstOrDefault();

                    return path + "\\" + file?.Name;
                }
            }

            // Without a bracket match, the name is taken literally and that file must exist.
            var file2 = path + "\\" + fileName + extention;
            if (!File.Exists(file2))
                return null;
            return file2;
        }
    }
}
