using System.Linq;
using System.Text;
using BaseContracts;
using Cards;
using EmptyContracts;
using ReaderContracts;
using RequestHandlers;
using SmartCardErrors;
using SmartCardReader;
using StatusMapping;

namespace ServiceHandlers
{
    /// <summary>
    /// Lists the readers, each with its card status.
    /// </summary>
    internal class ServiceHandler : RequestHandler
    {
        protected override EmptyRecord Parse(byte[] body, Encoding encoding)
        {
            return null;
        }

        protected override RootRecord Process(EmptyRecord record)
        {
            ReaderList result = new ReaderList();
            try
            {
                using (CardReader reader = CardReader.ForUser())
                {
                    // ToList runs the query inside the using block. Left lazy, the statuses would
                    // be read after the reader is disposed.
                    result.Readers = reader.GetReaders()
                        .Select(name => new CardInfo { Name = name, CardStatus = (int)StatusCodeMapper.FromFlags(reader.GetReaderStatus(name)) })
                        .ToList();
                }
            }
            catch (SmartCardException ex)
            {
                // One failing reader fails the whole list: Readers is then not assigned, and only
                // the error fields are set.
                result.ErrorCode = StatusCodeMapper.ToHttpStatus(ex.Kind());
                result.ErrorDetail = ex.NativeErrorCode();
            }

            return result;
        }
    }
}
