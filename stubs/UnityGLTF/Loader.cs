// Stand-in for UnityGLTF.Loader: how the importer gets the bytes of a glTF file and of the files it refers to.
using System;
using System.IO;
using System.Threading.Tasks;

namespace UnityGLTF.Loader
{
    /// <summary>Opens a file by its path relative to the loader's root; the result is in LoadedStream.</summary>
    public interface ILoader
    {
        Stream LoadedStream { get; }

        bool HasSyncLoadMethod { get; }

        Task LoadStream(string relativeFilePath);

        void LoadStreamSync(string relativeFilePath);
    }

    /// <summary>Reads files from a directory on disk.</summary>
    public class FileLoader : ILoader
    {
        private readonly string _rootDirectoryPath;

        public FileLoader(string rootDirectoryPath)
        {
            _rootDirectoryPath = rootDirectoryPath;
        }

        public Stream LoadedStream { get; private set; }

        public bool HasSyncLoadMethod => true;

        public Task LoadStream(string relativeFilePath)
        {
            string path = FullPath(relativeFilePath);
            return Task.Run(() =>
            {
                LoadedStream = File.OpenRead(path);
            });
        }

        public void LoadStreamSync(string relativeFilePath)
        {
            LoadedStream = File.OpenRead(FullPath(relativeFilePath));
        }

        private string FullPath(string relativeFilePath)
        {
            if (relativeFilePath == null)
            {
                throw new ArgumentNullException(nameof(relativeFilePath));
            }
            string path = Path.Combine(_rootDirectoryPath, relativeFilePath);
            if (!File.Exists(path))
            {
                throw new FileNotFoundException("Buffer file not found", relativeFilePath);
            }
            return path;
        }
    }

    public static class URIHelper
    {
        /// <summary>Everything up to and including the last '/' or '\' ("" when there is none).</summary>
        public static string GetDirectoryName(string url)
        {
            int slash = url.LastIndexOfAny(new[] { '/', '\\' });
            return slash < 0 ? "" : url.Substring(0, slash + 1);
        }

        /// <summary>The file name at the end of the URI, unescaped.</summary>
        public static string GetFileFromUri(Uri uri)
        {
            string path = uri.IsAbsoluteUri ? uri.LocalPath : Uri.UnescapeDataString(uri.OriginalString);
            return Path.GetFileName(path);
        }
    }
}
