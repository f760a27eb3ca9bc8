using System.Linq;
using System.Text;
using BaseContracts;
using Cards;
using EmptyContracts;
using ReaderContracts;
using SkYVsIUt77T2KadKEZ;
using SmartCardErrors;
using SmartCardReader;
using StatusMapping;

namespace ps0rcVPviW5cbDS0Fq
{
    /// <summary>
    /// Lists the readers, each with its card status.
    /// </summary>
    internal class ServiceHandler : RequestHandler
    {
        protected override EmptyRecord Parse(byte[] o, Encoding p)
        {
            return null;
        }

        protected override RootRecord Process(EmptyRecord o)
        {
            ReaderList result = new ReaderList();
            try
            {
                using (CardReader reader = CardReader.ForUser())
                {
                    result.Readers = reader.GetReaders()
                        .Select(name => new CardInfo { Name = name, CardStatus = (int)StatusCodeMapper.FromFlags(reader.GetReaderStatus(name)) })
                        .ToList();
                }
            }
            catch (SmartCardException ex)
            {
                result.ErrorCode = StatusCodeMapper.ToHttpStatus(ex.Kind());
                result.ErrorDetail = ex.NativeErrorCode();
            }

            return result;
        }
    }
}
