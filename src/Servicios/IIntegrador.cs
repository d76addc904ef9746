using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Dalrazo.Integraciones.Excepciones;

namespace Dalrazo.Integraciones.Servicios
{
    /// <summary>
    /// Servicio encargado de realizar las integraciones pendientes.
    /// </summary>
    public partial interface IIntegrador
    {
        /// <summary>
        /// Integra en SIBI (u otro sistema externo) las integraciones pendientes. Está pensado para ejecutarse inmediatamente
        /// tras ocurrir un evento en SuMe.
        /// </summary>
        /// <param name="p_evento">El RowId del registro de la tabla cambios_integ asociado al evento.</param>
        public Task<Resultado[]> IntegraAsync( string p_evento );

        /// <summary>
        /// Integra en SIBI (u otro sistema externo) las integraciones dadas para devolver un enumerador asíncrono que
        /// devuelve los resultados de las integraciones realizadas y que, además, guarda el resultado de cada integración
        /// realizada nada más realizarse la misma.
        /// </summary>
        /// <param name="p_integraciones">Las integraciones a realizar</param>
        /// <returns>
        /// Un enumerador asíncrono que devuelve los resultados de las integraciones realizadas y que, además, guarda el
        /// resultado de cada integración realizada nada más realizarse la misma.
        /// </returns>
        public IAsyncEnumerable<Resultado> TratarIntegracionesPendientesAsync( IEnumerable<Integracion> p_integraciones );
    }
}
