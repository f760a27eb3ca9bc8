/*
 * Answers a request with the application version and ignores whatever body was sent.
 */
#region

using System.Text;
using AppInfo;
using BaseContracts;
using EmptyContracts;
using RequestHandlers;
using VersionContracts;

#endregion

namespace EmptyHandlers
{
    internal class EmptyResponseHandler : RequestHandler
    {
        protected override EmptyRecord Parse(byte[] body, Encoding encoding)
        {
            // The body is never read, so Process always receives null here.
            return null;
        }

        protected override RootRecord Process(EmptyRecord record)
        {
            // The record argument is unused, and only AppDetails.GetVersion feeds the reply.
            return new VersionRecord {Version = AppDetails.GetVersion()};
        }
    }
}
