/*
 * Serves a session request. It parses the body as JSON into a SessionRequest, encodes each APDU
 * command in place and sends the batch through the shared connection to the reader named by the
 * factory's route. The result is a SessionResponse. A SmartCardException becomes an error category
 * plus a native error code in the response. Other exceptions propagate to the caller.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;
using ApduCommands;
using ApduResponses;
using BaseContracts;
using EmptyContracts;
using Factories;
using JsonSerialization;
using log4net;
using SessionRequests;
using SessionResponses;
using SmartCardErrors;
using ErrorCategories;
using RequestHandlers;
using Strings = StringTable.StringTable;

namespace Serialization
{
    public class ResponseDeserializer : RequestHandler
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ResponseDeserializer));
        private readonly PrimaryFactory factory;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ResponseDeserializer(PrimaryFactory primaryFactory)
        {
            factory = primaryFactory;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override EmptyRecord Parse(byte[] data, Encoding encoding)
        {
            // The same encoding is used both to decode the bytes and for the JSON parse.
            return JsonSerializer.FromJsonWithEncoding<SessionRequest>(encoding.GetString(data), encoding);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override RootRecord Process(EmptyRecord record)
        {
            var request = (SessionRequest)record;
            var response = new SessionResponse();
            var commands = request.Commands;
            // The route was set on the shared factory by ApplyRequestOptions from the decoded
            // fourth path segment.
            string readerName = factory.GetRoute();
            string session = request.Session;
            int? timeout = request.Timeout;
            // A null or empty command list returns a response with default fields and never
            // touches the connection.
            if (commands == null || commands.Count == 0)
            {
                return response;
            }
            try 
            {
                // Replaces each command's bytes before transmission, so the request's commands are
                // changed in place.
                EncodeCommands(commands);               
                ICollection<ApduResponse> apduResponses =  
                    RequestHandler.Connection.TransmitCommands(
                            commands, 
                            readerName, 
                            session, 
                            timeout);
                response.ErrorCode = ErrorCategory.HttpCode0;
                response.ErrorDetail = 0;
                response.ApduResponses = apduResponses; 
            }
            catch (SmartCardException ex)
            {
                Log.Error(Strings.Get(3436), ex);
                // The error kind is mapped through StatusCodeMapper.ToHttpStatus, and
                // ApduResponses is cleared so that an error carries no partial card data.
                response.ErrorCode = StatusMapping.StatusCodeMapper.ToHttpStatus(ex.Kind());                                
                response.ErrorDetail = ex.NativeErrorCode();
                response.ApduResponses = null;
            }

            return response;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void EncodeCommands(ICollection<ApduCommand> commands)
        {
            IValueWriter writer = new ValueWriter();
            foreach (var command in commands)
            {
                // One writer is shared across all commands, and each command's bytes are swapped
                // for the writer's output.
                command.SetBytes(writer.Write(command.GetBytes()));
            }
        }
    }
}
