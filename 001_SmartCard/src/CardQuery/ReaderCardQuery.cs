/*
 * Sends a batch of APDU commands to one named reader and returns the card's answers in command
 * order. Under a lock, TransmitCommands opens a user-scope CardReader and connects to the card
 * through OpenCard. BuildResults turns each command's bytes into a ResponseApdu, has the card
 * session read the reply, and CreateResult copies the reply bytes into a new ApduResponse.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Apdu;
using ApduCommands;
using ApduResponses;
using ApduTransport;
using Cards;
using SmartCard;
using SmartCardReader;

namespace CardQuery
{
    public class ReaderCardQuery : ApduProcessor
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override ICollection<ApduResponse> TransmitCommands(IEnumerable<ApduCommand> commands, string readerName, string session, int? timeout)
        {
            // Only one batch per syncRoot object runs at a time, and the reader context and card
            // connection exist only inside it.
            lock (syncRoot)
            {
                // The nested using blocks dispose the card before its context, even when a command
                // throws.
                using (var context = CardReader.ForUser())
                    using (var card = OpenCard(context, readerName))
                    {
                        return BuildResults(commands, card);
                    }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected CardSession OpenCard(CardReader context, string readerName)
        {
            return context.Connect(readerName);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected ICollection<ApduResponse> BuildResults(
            IEnumerable<ApduCommand> commands,
            CardSession card)
        {
            List<ApduResponse> results = new List<ApduResponse>();
            // Select is lazy, so each command is converted just before it is sent; an empty
            // command sequence gives an empty list.
            foreach (ResponseApdu apdu in commands.Select((ApduCommand command) => new ResponseApdu(command.GetBytes())))
            {
                ResponseData response = card.ReadResponse(apdu);
                results.Add(CreateResult(response));
            }
            return results;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static ApduResponse CreateResult(ResponseData response)
        {
            ApduResponse result = new ApduResponse();
            result.SetBytes(response.GetBytes());
            return result;
        }
    }
}
