using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using b8U72hc2uGgRUPfOeyk;
using GLMrJxcHQOlUDM4ea6S;
using IuqLNjclfMTmWTmGTW6;
using SmartCard;
using XA0RD2cpSVfVjmg8h2j;
using xVbj7VcdBHOggSdoyEL;
using zu9g35cMtNRbv9b5f5g;

namespace CardQuery
{
    public class ReaderCardQuery : CoFZVcc91W18ii9akZH
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override ICollection<eqY3OjchK8X7jWEpW2E> gsSY4rRnge(IEnumerable<c0P6UUcV3Ek9W4mJRLh> commands, string readerName, string parameter, int? option)
        {
            // The lock serialises whole batches, so one batch's commands never interleave with
            // another's on the card.
            lock (iRGrUdZvdj)
            {
                // Context and card are disposed in reverse order on every exit, including when a
                // command throws partway through a batch.
                using (var context = SmartCardContext.EstablishUserScope())
                    using (var card = OpenCard(context, readerName))
                    {
                        return BuildResults(commands, card);
                    }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected dCsmFGcwetx4fEIx871 OpenCard(SmartCardContext context, string readerName)
        {
            return context.ConnectReader(readerName);
        }

        /// <summary>
        /// Commands run in the order given and each response is stored at the same position; an
        /// empty sequence yields an empty list. If one command throws, the results gathered so far
        /// are lost.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected ICollection<eqY3OjchK8X7jWEpW2E> BuildResults(
            IEnumerable<c0P6UUcV3Ek9W4mJRLh> commands,
            dCsmFGcwetx4fEIx871 card)
        {
            List<eqY3OjchK8X7jWEpW2E> results = new List<eqY3OjchK8X7jWEpW2E>();
            // Select is lazy, so each command is converted just before it is sent rather than all
            // up front.
            foreach (IMqgHKcc8ogZiP9CMdJ apdu in commands.Select((c0P6UUcV3Ek9W4mJRLh command) => new IMqgHKcc8ogZiP9CMdJ(command.yWxPs1t1Im())))
            {
                NMHmO2cXot9nsqbm7wc response = card.EeGHbs5Kkt(apdu);
                results.Add(CreateResult(response));
            }
            return results;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static eqY3OjchK8X7jWEpW2E CreateResult(NMHmO2cXot9nsqbm7wc response)
        {
            eqY3OjchK8X7jWEpW2E result = new eqY3OjchK8X7jWEpW2E();
            result.k4oPDrDofD(response.V81HYochS9());
            return result;
        }
    }
}
