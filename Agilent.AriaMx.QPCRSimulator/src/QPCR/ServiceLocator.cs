    /*
     * Holds one process-wide instance per service type. Inject registers a service under its own
     * ServiceType, and Lookup returns whatever was registered under typeof(T).
     */
    using System;
using System.Collections.Generic;

namespace Agilent.AriaMx.QPCRSimulator.QPCR
{
    static internal class ServiceLocator
    {
        private static readonly Dictionary<Type, IService> _Services = new Dictionary<Type, IService>();

        public static void Inject( this IService service )
        {
            var serviceType = service.ServiceType;
            // A later registration for the same ServiceType is ignored, so the first one wins.
            if ( !_Services.ContainsKey( serviceType ) )
            {
                _Services.Add( serviceType, service );
            }
        }
        public static T Lookup< T >() where T : IService
        {
            IService service = null;
            var serviceType = typeof( T );
            // When nothing is registered, service stays null and a reference-type T gets null
            // back.
            _Services.TryGetValue( serviceType, out service );
            return ( T )service;
        }
    }
}
