/*
 * Runs the pending integrations of one event. IntegraAsync loads that event's rows in state P
 * through the repository inside a unit of work and maps them. It then streams them through
 * TratarIntegracionesPendientesAsync, which sends each one to the IIntegradorDeEntidad registered
 * for its entity and process. Each result is saved as treated or error as soon as it is yielded,
 * before the next integration starts. A static semaphore lets only one IntegraAsync run at a time
 * in the process.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

using Dalrazo.Bd.Servicios;
using Dalrazo.Inyecciones.Atributos;
using Dalrazo.Integraciones.Atributos;
using Dalrazo.Integraciones.Excepciones;
using Dalrazo.Integraciones.Modelos;
using Dalrazo.Integraciones.Repositorios;
using Dalrazo.Utilidades;

namespace Dalrazo.Integraciones.Servicios
{
    /// <summary>
    /// Servicio que se encarga de realizar las integraciones entre las entidades SIBIs y SuMe.
    /// </summary>
    [Servicio( typeof(IIntegrador) )]
    public class Integrador : IIntegrador
    {
        /// <summary>
        /// Static with a count of 1, so it is shared by every Integrador instance and serializes
        /// their IntegraAsync calls.
        /// </summary>
        private static readonly SemaphoreSlim semaforo = new SemaphoreSlim(1);

        private readonly IUnidadDeTrabajo unidadDeTrabajo;
        private readonly IRepositorioIntegraciones repositorio;
        /// <summary>
        /// Keys pair an entity name with a single Proceso value; one integrator instance can sit
        /// under many keys.
        /// </summary>
        private readonly IDictionary<(string, Proceso), IIntegradorDeEntidad> integradores = new Dictionary<(string, Proceso), IIntegradorDeEntidad>();

        // CONSTRUCTORES
        public Integrador
        (
            IProveedorDeUnidadesDeTrabajo p_unidadesDeTrabajo,
            IRepositorioIntegraciones     p_repositorio,
            IEnumerable<IIntegradorDeEntidad>      p_integradoresDisponibles
        )
        {
            // IdentificadorDeConexion is virtual and read here, so a subclass override runs before
            // the subclass constructor body.
            unidadDeTrabajo = p_unidadesDeTrabajo.DameUnidadDeTrabajo(IdentificadorDeConexion);
            repositorio     = p_repositorio;

            // A Proceso value is registered when all its bits are in the attribute's flags. For
            // example, Alta | Baja registers (entity, Alta) and (entity, Baja) but not
            // Modificacion.
            foreach(var v_integrador in p_integradoresDisponibles)
                foreach(var (v_entidad, v_procesos) in v_integrador.GetType().GetCustomAttributes<IntegradorAttribute>(inherit: false))
                    foreach(var v_proceso in Enum.GetValues<Proceso>())
                        if( (v_proceso & v_procesos) == v_proceso )
                        {
                            // A second registration for the same pair, from another integrator or
                            // attribute, makes construction throw instead of picking one.
                            if( integradores.ContainsKey( (v_entidad, v_proceso) ) )
                                throw new Exception($"Ya existe un integrador para la entidad \"{v_entidad}\" y el proceso \"{v_proceso}\".");

                            integradores.Add( (v_entidad, v_proceso), v_integrador );
                        }
        }
        
        /// <summary>
        /// Passed to DameUnidadDeTrabajo in the constructor; subclasses can override it.
        /// </summary>
        public virtual string IdentificadorDeConexion => null;

        /// <summary>
        /// Integra en SIBIS los cambios realizados en SuMe que no se han integrado todavía.
        /// Está pensado para ejecutarse inmediatamente tras ocurrir un evento en SuMe.
        /// </summary>
        /// <param name="p_evento">El rowid del registro de la tabla cambios_integ asociado al evento.</param>
        public async Task<IIntegrador.Resultado[]> IntegraAsync( string p_evento )
        {
            // Wait blocks synchronously; it sits before the try so Release runs only after the
            // semaphore was acquired.
            semaforo.Wait();
            try
            {
                var v_resultado = new List<IIntegrador.Resultado>();

                // Rows come back in N_Sec order, and the mapping keeps that order.
                var v_integraciones = (await unidadDeTrabajo.EjecutaAsync
                    (
                        () => repositorio.DamePendientesAsync(p_evento)
                    )
                ).Select(Mapea);
                
                // Each result is pulled and saved before the next integration runs, so earlier
                // results stay stored if a later save throws.
                await foreach( var v_integracionTratada in TratarIntegracionesPendientesAsync(v_integraciones) )
                {
                    v_resultado.Add(v_integracionTratada);
                    // Results with Estado Pendiente match neither case and are returned without being
                    // saved.
                    switch(v_integracionTratada.Estado)
                    {
                        // The repository throws when no row matches N_sec and Evento. The
                        // exception leaves IntegraAsync, and the finally still releases the
                        // semaphore.
                        case IIntegrador.Estado.Tratado:
                            await unidadDeTrabajo.EjecutaAsync
                            (
                                () => repositorio.GuardaEstadoTratadoAsync
                                (
                                    v_integracionTratada.N_sec,
                                    v_integracionTratada.Evento,
                                    v_integracionTratada.Fecha,
                                    v_integracionTratada.Observaciones
                                )
                            );
                            break;

                        case IIntegrador.Estado.Error:
                            await unidadDeTrabajo.EjecutaAsync
                            (
                                () => repositorio.GuardaEstadoErrorAsync
                                (
                                    v_integracionTratada.N_sec,
                                    v_integracionTratada.Evento,
                                    v_integracionTratada.Fecha,
                                    v_integracionTratada.Observaciones
                                )
                            );
                            break;
                    }
                }

                // No pending rows gives an empty array.
                return v_resultado.ToArray();
            }
            finally
            {
                semaforo.Release();
            }
        }

        /// <summary>
        /// Copies the repository record field by field into the service model.
        /// </summary>
        private static IIntegrador.Integracion Mapea(IRepositorioIntegraciones.IntegracionPendiente p_integracion)
        {
            return new IIntegrador.Integracion
            (
                p_integracion.N_sec,
                p_integracion.Evento,
                p_integracion.Entidad,
                p_integracion.Proceso,
                p_integracion.Datos
            );
        }
        
		/// <summary>
		/// Integra en SIBI (u otro sistema externo) las integraciones dadas.
		/// </summary>
		/// <param name="p_integraciones">Las integraciones a realizar</param>
		/// <returns>
        /// Un enumerador asíncrono que devuelve los resultados de las integraciones realizadas y que, además, guarda el
        /// resultado de cada integración realizada nada más realizarse la misma.
        /// </returns>
        public async IAsyncEnumerable<IIntegrador.Resultado> TratarIntegracionesPendientesAsync( IEnumerable<IIntegrador.Integracion> p_integraciones )
        {
            foreach(var v_integracion in p_integraciones)
            {
                System.Diagnostics.Trace.WriteLine(
                    $"INICIO DE INTEGRACIÓN: {v_integracion.N_sec} {v_integracion.Evento}"
                );

                // Taken before dispatch, so the saved date is when the attempt began.
                var v_fecha        = DateTime.Now;
                string v_resultado = null;
                // Stays at its default when the code can't be mapped; v_error then skips every
                // later use.
                var v_proceso      = default(Proceso);
                IIntegradorDeEntidad? v_integrador = null;

                var v_error        = false;

                // Captures v_error and v_resultado, so the error text becomes the observaciones
                // that are saved.
                void MarcaComoError(string p_observaciones)
                {
                    v_error        = true;
                    v_resultado    = p_observaciones;
                }

                try
                {
                    // El proceso debería ser A, B o M, pero por si acaso...
                    
                    try
                    {
                        // Caught separately, so a bad code gets a message listing the valid codes
                        // instead of the generic one.
                        v_proceso = Enumeradores.MapeaEnum<Proceso>(v_integracion.Proceso);
                    }
                    catch(Exception)
                    {
                        MarcaComoError( $"No se ha indicado el proceso o no es un proceso válido " +
                            $"(\"{v_integracion.Proceso}\"). Debe ser alta (\"A\"), baja (\"B\") o modificación (\"M\")."
                        );
                    }

                    // Tuple keys compare strings with default ordinal equality, so the entity name
                    // must match exactly, including case.
                    if( !v_error )
                        if( !integradores.TryGetValue( (v_integracion.Entidad, v_proceso), out v_integrador ) )
                            MarcaComoError( $"Sin integrador para la entidad \"{v_integracion.Entidad}\" y el proceso \"{v_integracion.Proceso}\"." );
                    
                    if( !v_error )
                        try
                        {
                            // On success the integrator's returned text, possibly null, becomes
                            // the observaciones saved with the treated state.
                            v_resultado = await v_integrador.IntegraAsync
                            (
                                v_integracion.N_sec,
                                v_integracion.Entidad,
                                v_proceso,
                                v_integracion.Datos
                            );
                        }
                        catch(IntegracionException  e) { e.Trazar(); MarcaComoError(e.Message); }
                }
                catch(Exception e) { e.Trazar(); MarcaComoError( $"[{e.GetType().Name}] {e.Message}" ); }

                // Only Error or Tratado is produced here; Pendiente never is.
                var v_estado = v_error ? IIntegrador.Estado.Error : IIntegrador.Estado.Tratado;
                // The iterator pauses here until the caller asks for the next item, which gives
                // IntegraAsync time to save this result first.
                yield return new IIntegrador.Resultado(v_integracion.N_sec, v_integracion.Evento, v_estado, v_fecha, v_resultado);

                // Written only when the caller resumes enumeration; if it stops early, this trace
                // is skipped.
                System.Diagnostics.Trace.WriteLine(
                    $"FIN DE INTEGRACIÓN: {v_integracion.N_sec} {v_integracion.Evento}"
                );
            }
        }
    }
}
