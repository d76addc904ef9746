using System;
using System.Linq;
using System.Threading.Tasks;

using Microsoft.EntityFrameworkCore;

using Dalrazo.Inyecciones.Atributos;
using Dalrazo.Integraciones.Repositorios.Contextos;
using Dalrazo.Integraciones.Repositorios.Contextos.Modelos;

namespace Dalrazo.Integraciones.Repositorios
{
    /// <summary>
    /// Repositorio de integraciones basado en EF que opera contra la tabla de integraciones (CAMBIOS_INTEG).
    /// </summary>
    [Servicio( typeof(IRepositorioIntegraciones) )]
    public class RepositorioIntegraciones : IRepositorioIntegraciones
    {
        private readonly Contexto contexto;

        /// <summary>
        /// Constructor a secas del repositorio de integraciones.
        /// </summary>
        /// <param name="p_contexto">El contexto de BD a usar.</param>
        public RepositorioIntegraciones(Contexto p_contexto) => contexto = p_contexto;

        /// <inheritdoc />
        public async Task<IRepositorioIntegraciones.IntegracionPendiente[]> DamePendientesAsync( string p_evento ) =>
            await contexto.Set<Integracion>().AsNoTracking()
                .Where( i => i.Evento == p_evento && i.Estado == "P" )
                .OrderBy( i => i.N_Sec )
                .Select( i => new IRepositorioIntegraciones.IntegracionPendiente
                    (
                        i.N_Sec,
                        p_evento,
                        i.Entidad,
                        i.Proceso,
                        i.Datos
                    )
                )
                .ToArrayAsync();

        /// <inheritdoc />
        public Task GuardaEstadoPendienteAsync( long p_n_sec, string p_evento, DateTime p_fecha, string? p_observaciones ) =>
            GuardaEstadoAsync( p_n_sec, p_evento, "P", p_fecha, p_observaciones );
        
        /// <inheritdoc />
        public Task GuardaEstadoTratadoAsync( long p_n_sec, string p_evento, DateTime p_fecha, string? p_observaciones ) =>
            GuardaEstadoAsync( p_n_sec, p_evento, "T", p_fecha, p_observaciones );

        /// <inheritdoc />
        public Task GuardaEstadoErrorAsync( long p_n_sec, string p_evento, DateTime p_fecha, string? p_observaciones ) =>
            GuardaEstadoAsync( p_n_sec, p_evento, "E", p_fecha, p_observaciones );

        /// <summary>
        /// Updates the record without reading it first: a stub holding only the key is attached and
        /// just Estado, Fecha and Observaciones are marked modified.
        /// </summary>
        private async Task GuardaEstadoAsync
        (
            long     p_n_sec,
            string   p_evento,
            string   p_estado,
            DateTime p_fecha,
            string?  p_observaciones
        )
        {
            // Attach never returns null, so the check below never fires; a missing row shows up
            // only as zero rows saved below.
            var v_entidad = contexto.Attach(new Integracion { N_Sec = p_n_sec, Evento = p_evento });
            //Verificamos que la entidad exista
            if(v_entidad?.Entity == null)
                throw new Exception($"No se ha podido guardar el estado de la integracion {p_n_sec} de {p_evento}: integración no encontrada");
            
            v_entidad.Entity.Estado               = p_estado;
            v_entidad.Property(x => x.Estado).IsModified = true;

            v_entidad.Entity.Fecha                = p_fecha;
            v_entidad.Property(x => x.Fecha).IsModified = true;

            v_entidad.Entity.Observaciones        = p_observaciones;
            v_entidad.Property(x => x.Observaciones).IsModified = true;
            // Zero rows saved means no record with that N_Sec and Evento exists; EF reports it as a
            // concurrency exception.
            int v_guardados;
            try
            {
                v_guardados = await contexto.SaveChangesAsync();
            }
            catch(DbUpdateConcurrencyException)
            {
                v_guardados = 0;
            }
            finally
            {
                // Detaching, saved or not, lets the same context attach another stub with the same key
                // later without a tracking conflict, and keeps a failed stub out of later saves.
                v_entidad.State = EntityState.Detached;
            }
            if(v_guardados == 0)
                throw new Exception($"No se ha podido guardar el estado de la integracion {p_n_sec} de {p_evento}: integración no encontrada");
            
        }
    }
}
