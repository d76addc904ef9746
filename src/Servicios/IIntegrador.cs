using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Dalrazo.Integraciones.Excepciones;

namespace Dalrazo.Integraciones.Servicios
{
    /// <summary>
    /// Servicio encargado de realizar las integraciones pendientes.
    /// </summary>
    public interface IIntegrador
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

        /// <summary>
        /// Una integración pendiente de realizar.
        /// </summary>
        /// <param name="N_sec">El identificador de la integración.</param>
        /// <param name="Evento">El evento detrás de la integración.</param>
        /// <param name="Entidad">La entidad que se pretende integrar.</param>
        /// <param name="Proceso">El proceso a realizar sobre la entidad.</param>
        /// <param name="Datos">Los datos de la entidad afectada en formato JSON.</param>
        public record Integracion( long N_sec, string Evento, string Entidad, string Proceso, string Datos );
        
        /// <summary>
        /// El resultado de una integración realizada.
        /// </summary>
        /// <param name="N_sec">El identificador de la integración.</param>
        /// <param name="Evento">El evento detrás de la integración.</param>
        /// <param name="Estado">El estado obtenido tras la integración.</param>
        /// <param name="Fecha">La fecha de realización de la integración.</param>
        /// <param name="Observaciones">Un mensaje de observaciones, típicamente no <c>null</c> en caso de error.</param>
        public record Resultado(long N_sec, string Evento, Estado? Estado, DateTime Fecha, string? Observaciones);

        /// <summary>
        /// El estado de una integración realizada.
        /// </summary>
        public enum Estado
        {
            /// <summary>
            /// La integración se ha realizado correctamente.
            /// </summary>
            Tratado = 1, // T
            /// <summary>
            /// La integración ha resultado en un error.
            /// </summary>
            Error   = 2  // E
        }
    }
}
