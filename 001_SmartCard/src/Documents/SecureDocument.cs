/*
 * Holds one document's bytes in memory and in a temporary file, optionally passing them through a
 * symmetric cipher. Content arrives by download or through StoreEncrypted. It is written to a temp
 * file through the encrypting stream, after which the in-memory copy is wiped. ReadPayload
 * decrypts and WritePayload encrypts, and both pass bytes through unchanged when no cipher is set.
 * Because of this, the cipher must be set before any read or write. ComputeFileDigest reloads from
 * the temp file when needed, hashes the bytes and wipes them again.
 */
using System;
using System.Linq;
using System.Net;
using System.IO;
using log4net;
using System.Text.RegularExpressions;
using System.Security.Cryptography;
using Settings;
using ByteConversion;

namespace Documents
{
    public class SecureDocument
    {

        private static readonly ILog Log;
        /// <summary>
        /// True only after ReadPayload has filled payload; ClearPayload resets it, which tells
        /// ComputeFileDigest to reload from the temp file.
        /// </summary>
        private bool payloadLoaded;
        private byte[] payload;
        private SymmetricAlgorithm cipher;
        public string GetContentType()
        {
            return contentType;
        }
        private void SetContentType(string value)
        {
            contentType = value;
        }
        public string GetTempFilePath()
        {
            return tempFilePath;
        }
        private void SetTempFilePath(string value)
        {
            tempFilePath = value;
        }
        public void ClearPayload()
        {
            if (payload != null)
            {
                // The bytes are zeroed before the reference is dropped, so the content does not
                // linger in the array.
                Array.Clear(payload, 0, payload.Length);
                payload = null;
            }
            payloadLoaded = false;
        }
        public void ReleaseCipher()
        {
            if (cipher != null)
            {
                cipher.Dispose();
            }
        }
        public void CreateAesKey()
        {
            // Replaces any cipher set earlier with AES under a freshly generated random key.
            cipher = new AesCryptoServiceProvider();
            cipher.GenerateKey();
            Array.Clear(cipher.IV, 0, cipher.IV.Length);
        }
        public void DownloadFromUri(Uri uri, string soapAction)
        {
            WebRequest request = WebRequest.Create(uri);
            // The setting is in seconds and WebRequest.Timeout takes milliseconds, so 60 becomes
            // 60000.
            request.Timeout = AppSettings2.GetRequestTimeoutSeconds() * 1000;
            HttpWebRequest httpRequest = request as HttpWebRequest;
            if (httpRequest != null)
            {
                if (soapAction != null)
                {
                    // The SOAPAction header is added only for HTTP requests and only when a value
                    // is passed.
                    httpRequest.Headers.Add("SOAPAction", soapAction);
                }
                httpRequest.KeepAlive = false;
            }
            WebResponse response = request.GetResponse();
            HttpWebResponse httpResponse = response as HttpWebResponse;
            if (httpResponse != null)
            {
                Log.Info(string.Format("HttpResponse.StatusCode=[{0}]", httpResponse.StatusCode));
            }

            SetContentType(response.ContentType);
            Stream responseStream = response.GetResponseStream();
            ReadPayload(responseStream);

            if (cipher != null)
            {
                // With a cipher set, the first block of decrypted output is dropped; BlockSize is
                // in bits, so AES (128) skips 16 bytes and TripleDES (64) skips 8.
                payload = payload.Skip(cipher.BlockSize / 8).ToArray();
            }
        }
        public byte[] GetPayload()
        {
            return payload;
        }
        public byte[] ComputeFileDigest(string hashName)
        {
            if (!payloadLoaded)
            {
                // StoreEncrypted and SaveToNewTempFile leave the payload cleared, so a digest
                // taken after them reads the temp file back through the decrypting stream.
                LoadFromTempFile();
            }
            byte[] digest = ComputeHash(hashName);
            // The payload is wiped here even when ComputeHash returned null for an unknown name.
            ClearPayload();
            return digest;
        }
        public void LoadFromTempFile()
        {
            FileStream file = new FileStream(GetTempFilePath(), FileMode.Open, FileAccess.Read);
            ReadPayload(file);
        }
        public void InitializeCipher(string hexKey, string algorithm)
        {
            if (algorithm.ToUpper().Equals("AES"))
            {
                cipher = new AesCryptoServiceProvider();
            }
            else
            {
                cipher = new TripleDESCryptoServiceProvider();
            }
            Array.Clear(cipher.IV, 0, cipher.IV.Length);
            // Setting Key throws a CryptographicException when the decoded length does not suit
            // the algorithm, for example anything but 16, 24 or 32 bytes for AES.
            cipher.Key = BinaryConverter.HexToBytes(hexKey);
        }
        public void StoreEncrypted(byte[] data, string type)
        {
            ClearPayload();
            payload = data;
            SetContentType(type);
            // Path.GetTempFileName creates an empty file, which the write then fills through the
            // encrypting stream.
            SetTempFilePath(Path.GetTempFileName());
            WritePayload(new FileStream(GetTempFilePath(), FileMode.OpenOrCreate, FileAccess.Write));
        }
        public void SaveToNewTempFile()
        {
            SetTempFilePath(Path.GetTempFileName());
            WritePayload(new FileStream(GetTempFilePath(), FileMode.OpenOrCreate, FileAccess.Write));
        }
        private byte[] ComputeHash(string hashName)
        {
            HashAlgorithm algorithm;
            // Punctuation and symbols are removed before matching, so "sha-256" and "SHA_256" both
            // become "SHA256"; any name outside the four families yields null.
            string normalized = Regex.Replace(hashName, "\\p{P}|\\p{S}", string.Empty).ToUpper();
            switch (normalized)
            {
                case "SHA":
                case "SHA1":
                    algorithm = new SHA1CryptoServiceProvider();
                    break;
                case "SHA256":
                    algorithm = new SHA256CryptoServiceProvider();
                    break;
                case "SHA384":
                    algorithm = new SHA384CryptoServiceProvider();
                    break;
                case "SHA512":
                    algorithm = new SHA512CryptoServiceProvider();
                    break;
                default:
                    return null;
            }
            return algorithm.ComputeHash(payload);
        }
        private void CopyStream(Stream source, Stream destination)
        {
            // Disposing the writer and the reader also closes destination and source, which makes
            // a CryptoStream write its final padded block; neither stream can be used afterwards.
            using (BinaryWriter writer = new BinaryWriter(destination))
            {
                using (BinaryReader reader = new BinaryReader(source))
                {
                    byte[] buffer = new byte[4096];
                    int count;
                    while ((count = reader.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        writer.Write(buffer, 0, count);
                    }
                }
            }
        }
        private Stream CreateDecryptingStream(Stream stream)
        {
            if (cipher == null)
            {
                return stream;
            }
            ICryptoTransform transform = cipher.CreateDecryptor();
            return new CryptoStream(stream, transform, CryptoStreamMode.Read);
        }
        private Stream CreateEncryptingStream(Stream stream)
        {
            if (cipher == null)
            {
                return stream;
            }
            ICryptoTransform transform = cipher.CreateEncryptor();
            return new CryptoStream(stream, transform, CryptoStreamMode.Write);
        }
        private void ReadPayload(Stream stream)
        {
            ClearPayload();
            using (MemoryStream buffer = new MemoryStream())
            {
                CopyStream(CreateDecryptingStream(stream), buffer);
                // MemoryStream.ToArray still works after CopyStream has closed the buffer.
                payload = buffer.ToArray();
                payloadLoaded = true;
            }
        }
        private void WritePayload(Stream stream)
        {
            // Payload must be non-null here, since MemoryStream rejects a null array.
            using (MemoryStream buffer = new MemoryStream(payload))
            {
                CopyStream(buffer, CreateEncryptingStream(stream));
            }
            // Once this returns, only the temp file holds the content.
            ClearPayload();
        }
        static SecureDocument()
        {
            Log = LogManager.GetLogger(typeof(SecureDocument));
        }
        private string contentType;
        private string tempFilePath;
    }
}
