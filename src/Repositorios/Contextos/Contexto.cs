using System.Collections.Generic;

using Microsoft.EntityFrameworkCore;

using Dalrazo.EF.Servicios;

namespace Dalrazo.Integraciones.Repositorios.Contextos
{
    /// <summary>
    /// Contexto de BD necesario para las operaciones con integraciones.
    /// </summary>
    public class Contexto : ContextoBd<Contexto>
    {
        /// <summary>
        /// Constructor a secas del contexto de BD de integraciones.
        /// </summary>
        /// <param name="p_opciones">Las opciones del contexto.</param>
        /// <param name="p_configuradores">
        /// Los configuradores a lanzar en el método <see cref="DbContext.OnModelCreating" />, que normalmente se habrán
        /// inyectado por parte de los proveedores de configuraciones.
        /// </param>
        public Contexto
        (
            DbContextOptions<Contexto>                        p_opciones,
            IEnumerable<IConfiguradorDeContextoBd<Contexto>>  p_configuradores
        ) : base( p_opciones, p_configuradores ) {}
    }
}
