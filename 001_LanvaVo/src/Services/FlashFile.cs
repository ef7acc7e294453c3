/*
 * Holds a firmware image as a byte list split into fixed-size pages, loaded from .hex, .bin or
 * .elf files. The HEX and BIN loaders replace Data's contents in place and pad them with 0xFF to a
 * whole number of pages. ELF files are first converted by an external objcopy into a .bin beside
 * them, which is then loaded as BIN. Length and PagesCount are derived from Data and PageSize, so
 * the setters and loaders raise change events for them explicitly. Page hands out one padded page
 * at a time to writers such as Firmware.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;

namespace LanvaVo.Services
{
    public class FlashFile : INotifyPropertyChanged
    {
        private string fileName;
        private string _fileName;
        private int _pageSize;
        private List<byte> _data;

        /// <summary>
        /// Resolved once per instance at construction. It is null when objcopy is in neither
        /// searched location, which disables ELF conversion.
        /// </summary>
        private string ObjcopyPath = GetObjcopyPath();

        public string FileName
        {
            get { return _fileName; }
            set
            {
                if (string.Equals(_fileName, value)) return;
                _fileName = value;
                OnPropertyChanged("FileName");
            }
        }

        public int PageSize
        {
            get { return _pageSize; }
            set
            {
                if (_pageSize == value) return;
                _pageSize = value;
                // PagesCount depends on PageSize, so it is notified too.
                OnPropertyChanged("PagesCount");
                OnPropertyChanged("PageSize");
            }
        }

        /// <summary>
        /// Counts bytes after any 0xFF padding the loaders added.
        /// </summary>
        public int Length => Data.Count;

        public List<byte> Data
        {
            get { return _data; }
            set
            {
                // This is a reference comparison: only assigning a different list raises events,
                // and in-place edits do not.
                if (Equals(_data, value)) return;
                _data = value;
                OnPropertyChanged("Length");
                OnPropertyChanged("PagesCount");
                OnPropertyChanged("Data");
            }
        }

        public FlashFile()
        {
            Data = new List<byte>();
            // Loaders pad to this 256-byte size, so set PageSize before loading to pad to a
            // different boundary.
            PageSize = 256;
        }

        /// <summary>
        /// Picks a loader by extension, ignoring case. Any other extension leaves Data and FileName
        /// unchanged.
        /// </summary>
        public void LoadFile(string fileName)
        {
            var ext = Path.GetExtension(fileName).ToLower();
            if (ext.Equals(".elf")) LoadELFFile(fileName);
            else if (ext.Equals(".hex")) LoadHEXFile(fileName);
            else if (ext.Equals(".bin")) LoadBINFile(fileName);
        }

        /// <summary>
        /// Reads an Intel HEX file line by line and joins the data bytes of each record in the
        /// order they appear.
        /// </summary>
        public void LoadHEXFile(string fileName)
        {
            FileName = fileName;
            var stream = new StreamReader(FileName);

            // Data is cleared in place rather than replaced, so the Data setter raises no event.
            // That is why Length and PagesCount are notified explicitly below.
            Data.Clear();
            while (!stream.EndOfStream)
            {
                var line = stream.ReadLine();
                var bytes = ReadBuffFromLine(line);
                if (bytes != null)
                {
                    Data.AddRange(bytes);
                }
            }
            // After the reader closes, Data is padded with 0xFF to a page boundary; for example,
            // 1000 bytes with 256-byte pages become 1024.
            stream.Close();
            while (Data.Count % PageSize != 0) Data.Add(0xFF);
            OnPropertyChanged("Length");
            OnPropertyChanged("PagesCount");
        }

        public void LoadBINFile(string fileName)
        {
            FileName = fileName;

            Data.Clear();
            // The whole file is read at once, then padded with 0xFF like the HEX loader.
            Data.AddRange(File.ReadAllBytes(fileName));
            while (Data.Count % PageSize != 0) Data.Add(0xFF);
            OnPropertyChanged("Length");
            OnPropertyChanged("PagesCount");
        }

        /// <summary>
        /// Looks for objcopy under sysgcc\avr\avr\bin, first beside the executing assembly and then
        /// under C:\. Returns the first path that exists, or null.
        /// </summary>
        private static string GetObjcopyPath()
        {
            var relativePath = @"sysgcc\avr\avr\bin\objcopy.exe";
            var workDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\" + relativePath;

            var pathes = new[]
            {
                workDir,
                @"C:\" + relativePath
            };
            foreach (var path in pathes)
                if (!string.IsNullOrEmpty(path) && File.Exists(path)) return path;
            return null;
        }

        /// <summary>
        /// Runs objcopy -O binary to write a .bin of the same name beside the ELF, then loads that
        /// .bin.
        /// </summary>
        public void LoadELFFile(string elfFile)
        {
            var timeoutMilliseconds = 2000;
            var outFile = Path.ChangeExtension(elfFile, ".bin");

            // Conversion is skipped when a .bin already exists, and that file is loaded as is. If
            // objcopy is missing and no .bin exists, nothing is loaded.
            if (!string.IsNullOrEmpty(ObjcopyPath) && !File.Exists(outFile))
            {
                using (Process process = new Process())
                {
                    process.StartInfo.CreateNoWindow = true;
                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.RedirectStandardOutput = false;
                    process.StartInfo.RedirectStandardOutput = false;
                    process.StartInfo.RedirectStandardError = true;
                    process.StartInfo.RedirectStandardInput = false;
                    process.StartInfo.FileName = ObjcopyPath;
                    process.StartInfo.Arguments = "-O binary \"" + elfFile + "\" \"" + outFile + "\"";
                    process.Start();
                    // Waits at most 2000 ms. The .bin is loaded only if it exists when the wait
                    // ends.
                    process.WaitForExit(timeoutMilliseconds);
                }
            }

            if (File.Exists(outFile)) LoadBINFile(outFile);
        }

        /// <summary>
        /// Parses one Intel HEX line. It drops the start character and reads the two-digit length,
        /// four-digit address and two-digit type. For types 00 and 01 it returns the data field
        /// without the trailing checksum.
        /// </summary>
        private byte[] ReadBuffFromLine(string line)
        {
            line = line.Substring(1);

            var reclen = line.Substring(0, 2);
            var b = StringToByteArray(reclen);
            // Zero-length records, such as the usual end-of-file record, yield null and add
            // nothing.
            if ((b.Length == 2 ? (ushort)(b[0] | (b[1] << 8)) : (ushort)b[0]) == 0) return null;

            line = line.Substring(2);
            var offset = line.Substring(0, 4);
            line = line.Substring(4);
            var rectyp = line.Substring(0, 2);

            if ((rectyp == "00") || (rectyp == "01"))
            {
                line = line.Substring(2);
                line = line.Substring(0, line.Length - 2);
                return StringToByteArray(line);
            }

            return null;
        }

        /// <summary>
        /// Turns each pair of hex digits into a byte; for example, "0A1B" becomes {0x0A, 0x1B}.
        /// </summary>
        byte[] StringToByteArray(string hex)
        {
            return Enumerable.Range(0, hex.Length)
                .Where(x => x % 2 == 0)
                .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
                .ToArray();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Rounded up; for example, 1000 bytes with 256-byte pages gives 4.
        /// </summary>
        public int PagesCount => (int)Math.Ceiling((double)Data.Count / PageSize);

        /// <summary>
        /// Returns exactly PageSize bytes starting at pageNum * PageSize, with 0xFF past the end of
        /// Data. For example, page 3 of a 1000-byte image holds 232 data bytes and 24 fill bytes.
        /// </summary>
        public byte[] Page(int pageNum)
        {
            var data = new List<byte>();

            var start = pageNum * PageSize;
            for (var i = start; i < start + PageSize; i++)
            {
                if (i < Data.Count) data.Add(Data[i]);
                else data.Add(0xFF);
            }

            return data.ToArray();
        }
    }
}
