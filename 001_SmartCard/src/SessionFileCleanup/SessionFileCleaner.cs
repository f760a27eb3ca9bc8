/*
 * Handles a request that names a session and removes that session's stored document and temporary
 * file. Parse decodes the raw bytes with the supplied encoding and reads them as JSON into a
 * SessionReference. Process casts that value back, passes its SessionRef to DeleteSessionFile and
 * returns null. DeleteSessionFile is public and static, so it can also be called directly, and it
 * catches and ignores any exception, so callers never see a failure.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using BaseContracts;
using Documents;
using EmptyContracts;
using JsonSerialization;
using log4net;
using SessionReferences;
using RequestHandlers;

namespace SessionFileCleanup
{
    class SessionFileCleaner : RequestHandler
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void DeleteSessionFile(string sessionId)
        {
            try
            {
                SecureDocument sessionFile = SessionStore.GetDocument(sessionId);
                if (sessionFile != null)
                {
                    // The document's cipher is released first, and only then is the file at its
                    // temp path deleted.
                    sessionFile.ReleaseCipher();
                    System.IO.File.Delete(sessionFile.GetTempFilePath());
                }

                // The store entry is removed whether or not a document was found; the log message
                // then differs for the two cases.
                SessionStore.RemoveDocument(sessionId);
                Log.Info(sessionFile != null
                    ? string.Format(OgOCKQHjAOuQPKo3x1W.qG24sjHCR3y3G5xPaFS.jSCwcgOCKQ(3330), sessionId, sessionFile.GetTempFilePath())
                    : string.Format(OgOCKQHjAOuQPKo3x1W.qG24sjHCR3y3G5xPaFS.jSCwcgOCKQ(3274), sessionId));
            }
            catch (Exception)
            {
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override EmptyRecord Parse(byte[] content, Encoding encoding)
        {
            return JsonSerializer.FromJsonWithEncoding<SessionReference>(encoding.GetString(content), encoding);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override RootRecord Process(EmptyRecord content)
        {
            DeleteSessionFile(((SessionReference)content).SessionRef);
            return null;
        }
    }
}
