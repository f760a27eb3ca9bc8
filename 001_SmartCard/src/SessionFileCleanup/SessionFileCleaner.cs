using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using FitWnTHL4gyPcHByBvF;
using fxeDhw00tTFEGchHaf;
using log4net;
using ufcidTHBRFuhfUVs5EC;
using uyKOqeySaVADrFgQSm;
using yq0VkkHHyFasGZfUZkk;

namespace SessionFileCleanup
{
    class SessionFileCleaner : sDGphf34aSbsI0R6fP
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void DeleteSessionFile(string sessionId)
        {
            // Every failure is swallowed, so a missing or locked file never stops the caller; the
            // log line is also skipped then.
            try
            {
                y2rhQM4TDtEhHtGBcN sessionFile = TNtc1mSYKA.XqoxvMUkMO(sessionId);
                if (sessionFile != null)
                {
                    // This runs before the delete so the path is still usable when the file is
                    // removed.
                    sessionFile.NJWaPpnIK();
                    System.IO.File.Delete(sessionFile.kukxyOCwHg());
                }

                // The session entry is removed even when no file was found, so repeated calls for
                // the same id are harmless.
                TNtc1mSYKA.fofxOWFyks(sessionId);
                Log.Info(sessionFile != null
                    ? string.Format(OgOCKQHjAOuQPKo3x1W.qG24sjHCR3y3G5xPaFS.jSCwcgOCKQ(3330), sessionId, sessionFile.kukxyOCwHg())
                    : string.Format(OgOCKQHjAOuQPKo3x1W.qG24sjHCR3y3G5xPaFS.jSCwcgOCKQ(3274), sessionId));
            }
            catch (Exception)
            {
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override oxWFEsHIg9tbxnmFoBO ParseContent(byte[] content, Encoding encoding)
        {
            return q9Kq01xzuD27b2FbBWg.ux1gpHxbqv4NHl3F9wC.Eq2Hf7MQJW<lujkrGHcu3JUScj1RgG>(encoding.GetString(content), encoding);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override iMj0qNHoWsnTOr2aK3k ProcessContent(oxWFEsHIg9tbxnmFoBO content)
        {
            // Only the session id is used; nothing is returned to the caller.
            DeleteSessionFile(((lujkrGHcu3JUScj1RgG)content).tvfPLgX5hP);
            return null;
        }
    }
}
