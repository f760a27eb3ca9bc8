/*
 * Supplies ResponseDeserializer handlers for the inherited factory name, with the secure,
 * cacheable and enabled flags all set to true.
 */
#region

using ProviderBases;
using Serialization;
using RequestHandlers;

#endregion

// ReSharper disable InconsistentNaming

namespace Factories
{
    public class PrimaryFactory : NamedFactoryBase
    {
        public PrimaryFactory()
        {
            SetIsSecure(true);
            SetIsCacheable(true);
            SetIsEnabled(true);
        }

        public override RequestHandler CreateHandler()
        {
            // The handler receives this factory instance itself, not a copy of its flags.
            return new ResponseDeserializer(this);
        }
    }
}
