/*
 * Registers a class as an IIntegradorDeEntidad service that handles one entity name for one or
 * more Proceso flags. The short constructor defaults the flags to Alta, Modificacion and Baja
 * combined and forwards to the full constructor, which passes the service type, lifetime and
 * generic types to ServicioAttribute. Deconstruct lets Integrador unpack entity and flags in a
 * foreach when it builds its lookup.
 */
using System;
using Microsoft.Extensions.DependencyInjection;
using Dalrazo.Inyecciones.Atributos;
using Dalrazo.Integraciones.Modelos;
using Dalrazo.Integraciones.Servicios;

namespace Dalrazo.Integraciones.Atributos
{
    /// <summary>
    /// AllowMultiple lets one integrator class serve several entities, with one attribute for each
    /// entity.
    /// </summary>
    [AttributeUsage( AttributeTargets.Class, AllowMultiple = true )]
    public class IntegradorAttribute : ServicioAttribute
    {
        public string    Entidad { get; private set; }
        public Proceso   Proceso { get; private set; }

        public IntegradorAttribute
        (
            string                                        p_entidad,
            ServiceLifetime                               p_ambito            = ServiceLifetime.Scoped,
            params System.Type[]                          p_tiposGenericos
        ) : this
            (
                p_entidad,
                Proceso.Alta | Proceso.Modificacion | Proceso.Baja,
                p_ambito,
                p_tiposGenericos
            )
        {
        }

        public IntegradorAttribute
        (
            string                                        p_entidad,
            Proceso                                       p_proceso,
            ServiceLifetime                               p_ambito            = ServiceLifetime.Scoped,
            params System.Type[]                          p_tiposGenericos
        ) : base
            (
                typeof(IIntegradorDeEntidad),
                p_ambito,
                p_tiposGenericos
            )
        {
            Entidad = p_entidad;
            // May hold combined flags; Integrador splits them into single values, one lookup key
            // each.
            Proceso = p_proceso;
        }
        
        public void Deconstruct( out string p_entidad, out Proceso p_proceso )
        {
            p_entidad = Entidad;
            p_proceso = Proceso;
        }
    }
}
