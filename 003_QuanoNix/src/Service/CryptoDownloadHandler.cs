/*
 * Encrypts downloaded bytes with Rijndael and writes them to a file that is created when the
 * handler is constructed. The constructor opens the file and wraps it in a CryptoStream, and each
 * ReceiveData call writes one chunk into that stream. A write failure is stored in a shared
 * success flag. CompleteContent closes the stream and deletes the file if any write failed. The
 * finalizer deletes the file only if CompleteContent never ran, which it detects because the
 * stream field is still set.
 */
using System.IO;
using System.Security.Cryptography;
using UnityEngine;
using UnityEngine.Networking;

namespace QuanoNix.Service
{
    /// <summary>
    ///  Download handler that writes the received data encrypted to a file
    /// </summary>
    public class CryptoDownloadHandler : DownloadHandlerScript
    {
        class CryptoConstants
        {
            /// <summary>
            /// Block size is in bits, so 256 bits needs a 32-byte IV, which matches the array
            /// below.
            /// </summary>
            public static readonly int BLOCK_SIZE = 256;
            public static readonly int KEY_SIZE = 256;
            public static readonly byte[] KEY = new byte[32];
            public static readonly byte[] IV = new byte[32];
        }

        CryptoStream _stream;
        string _path;
        bool _success = true;


        public CryptoDownloadHandler(string path) : base()
        {
            _path = path;
            FileStream fileStream = new FileStream(path, FileMode.Create);

            // Encryption
            using (Rijndael rijCrypt = Rijndael.Create())
            {
                rijCrypt.BlockSize = CryptoConstants.BLOCK_SIZE;
                rijCrypt.KeySize = CryptoConstants.KEY_SIZE;            
                ICryptoTransform rijndaelEncryptor = rijCrypt.CreateEncryptor(CryptoConstants.KEY, CryptoConstants.IV);
                _stream = new CryptoStream(fileStream, rijndaelEncryptor, CryptoStreamMode.Write);
            }
        }

        // Dtor to clean file if there is stuff going on
        ~CryptoDownloadHandler()
        {
            if(_stream != null)
            {
                _stream.Close();
                File.Delete(_path);
            }
        }

        protected override bool ReceiveData(byte[] bytes, int dataLength)
        {
            // Returning false for a null or empty chunk tells Unity to stop the download.
            if (bytes == null || bytes.Length < 1)
            {
                return false;
            }

            try
            {
                // Only dataLength bytes are written because the buffer may be larger than the data
                // it holds.
                _stream.Write(bytes, 0, dataLength);
            }
            catch
            {
                // The failure is kept in this flag so that CompleteContent deletes the partial
                // file.
                _success = false;
            }
            return _success;
        }

        protected override void CompleteContent()
        {
            _stream.Close();
            // Clearing the field tells the finalizer that the file is finished and must be kept.
            _stream = null;

            if(!_success)
            {
                File.Delete(_path);
            }
        }
    }
}
