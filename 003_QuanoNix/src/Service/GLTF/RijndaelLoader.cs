/*
 * Reads encrypted files under a fixed root directory for the UnityGLTF importer, decrypts each one
 * fully into memory and exposes the plaintext through LoadedStream. The async and sync paths
 * follow the same steps: join the root with the requested relative path, check that the file
 * exists, then pass the opened file to DecryptRead. The async path only moves the open-and-decrypt
 * work onto a thread-pool task. Each load replaces LoadedStream, so read it after the matching
 * load finishes and before starting another.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Threading.Tasks;
using UnityGLTF.Loader;

namespace QuanoNix.Service.GLTF
{
    public class RijndaelLoader : ILoader
    {
        private readonly string _rootDirectoryPath;

        public RijndaelLoader(string rootDirectoryPath)
        {
            _rootDirectoryPath = rootDirectoryPath;
            // Set to true so the importer may call LoadStreamSync instead of awaiting LoadStream.
            HasSyncLoadMethod = true;
        }
  
        public Stream LoadedStream { get; private set; }
        public bool HasSyncLoadMethod { get; private set; }

        public Task LoadStream(string gltfFilePath)
        {
            if (gltfFilePath == null)
            {
                throw new ArgumentNullException("gltfFilePath");
            }

            return LoadFileStream(_rootDirectoryPath, gltfFilePath);
        }
        
        private Task LoadFileStream(string rootPath, string fileToLoad)
        {
            var pathToLoad = Path.Combine(rootPath, fileToLoad);

            if (!File.Exists(pathToLoad))
            {
                // Thrown on the caller's thread before any task exists, so async callers get it at
                // call time rather than when awaiting.
                throw new FileNotFoundException("Buffer file not found", fileToLoad);
            }

            return Task.Run(() => 
                { 
                    // The assignment happens inside the task, so LoadedStream changes only when
                    // decryption completes.
                    return LoadedStream = DecryptRead(File.OpenRead(pathToLoad));
                }
            );
        }

        public void LoadStreamSync(string gltfFilePath)
        {
            if (gltfFilePath == null)
            {
                throw new ArgumentNullException("gltfFilePath");
            }

            LoadFileStreamSync(_rootDirectoryPath, gltfFilePath);
        }

        private void LoadFileStreamSync(string rootPath, string fileToLoad)
        {
            var pathToLoad = Path.Combine(rootPath, fileToLoad);

            if (!File.Exists(pathToLoad))
            {
                throw new FileNotFoundException("Buffer file not found", fileToLoad);
            }

            LoadedStream = DecryptRead(File.OpenRead(pathToLoad));
        }

        private Stream DecryptRead(Stream src)
        {
            using (var rijn = Rijndael.Create())
            {
                // A 256-bit block means the IV must be 32 bytes (256 / 8).
                rijn.BlockSize = 256;
                rijn.KeySize = 256;
                // Placeholder values: supply the real 32-byte key and IV.
                byte[] key = new byte[32];
                byte[] iv = new byte[32];
                var decryptor = rijn.CreateDecryptor(key, iv);
                var mem = new MemoryStream();
                using (src)
                using (var crypto = new CryptoStream(src, decryptor, CryptoStreamMode.Read))
                {
                    // The whole plaintext is buffered into memory before the stream is returned.
                    crypto.CopyTo(mem);
                }

                return mem;
            }
        }
    }
}
