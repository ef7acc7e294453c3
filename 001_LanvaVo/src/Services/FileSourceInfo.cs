/*
 * Resolves a source string into one of three kinds of file source through Create. An empty string
 * gives a WrongSourceInfo. Otherwise a local-path UTCFileSourceInfo is tried first, then a
 * GUID-based SharedFileInfo, and WrongSourceInfo is the fallback when neither passes Check.
 */
namespace LanvaVo.Services
{
    public abstract class FileSourceInfo
    {
        public string FileFindPath { get; set; }

        public abstract string Title { get; }
        public abstract string FullName { get; }
        public abstract string Version { get; set; }
        
        protected FileSourceInfo(string fileFindPath)
        {
            FileFindPath = fileFindPath;
        }

        public abstract bool Check();

        public abstract bool IsOK { get; }

        public static FileSourceInfo Create(string source="")
        {
            if (string.IsNullOrEmpty(source))
            {
                return new WrongSourceInfo();
            }

            // The local lookup runs first, so the shared list is consulted only when no local file
            // is found.
            FileSourceInfo fileInfo = new UTCFileSourceInfo(source);
            if (fileInfo.Check())
            {
                return fileInfo;
            }
            fileInfo = new SharedFileInfo(source);
            if (fileInfo.Check())
            {
                return fileInfo;
            }
            return new WrongSourceInfo();
        }
    }
}
