using System.Text;
using BaseContracts;
using CardStatusContracts;
using EmptyContracts;
using ProxyProviders;
using RequestHandlers;
using SmartCardErrors;
using SmartCardReader;
using StatusMapping;

namespace ProxyHandlers
{
    /// <summary>
    /// The card status of the reader named by the route.
    /// </summary>
    internal class ProxyHandler : RequestHandler
    {
        private readonly ProxyFactory factory;

        public ProxyHandler(ProxyFactory factory)
        {
            this.factory = factory;
        }

        protected override EmptyRecord Parse(byte[] body, Encoding encoding)
        {
            return null;
        }

        protected override RootRecord Process(EmptyRecord record)
        {
            // On success ErrorCode keeps its default, which the tests read as 0, meaning no error.
            CardStatusRecord result = new CardStatusRecord();
            try
            {
                // Each request opens its own reader context and disposes it before the reply is
                // returned.
                using (CardReader reader = CardReader.ForUser())
                {
                    result.CardStatus = (int)StatusCodeMapper.FromFlags(reader.GetReaderStatus(factory.GetRoute()));
                }
            }
            catch (SmartCardException ex)
            {
                // Only SmartCardException is caught. Its native code, for example 0x80100009 for
                // an unknown reader, is passed on unchanged.
                result.ErrorCode = StatusCodeMapper.ToHttpStatus(ex.Kind());
                result.ErrorDetail = ex.NativeErrorCode();
            }

            return result;
        }
    }
}
