// Stand-in of the framework's EF contexts and configurators, written from this project's calls.
using System.Collections.Generic;

using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

using Dalrazo.Bd.Modelos;

namespace Dalrazo.EF.Servicios
{
    /// <summary>
    /// Configurador del modelo de un contexto de BD.
    /// </summary>
    public interface IConfiguradorDeContextoBd<TContexto> where TContexto : DbContext
    {
        /// <summary>
        /// Aplica la configuración al modelo del contexto.
        /// </summary>
        public void Configura( ModelBuilder p_modelo );
    }

    /// <summary>
    /// Configurador de una entidad de un contexto de BD.
    /// </summary>
    public abstract class ConfiguradorDeContextoBd<TContexto, TEntidad> : IConfiguradorDeContextoBd<TContexto>, IEntityTypeConfiguration<TEntidad>
        where TContexto : DbContext
        where TEntidad  : class
    {
        /// <summary>
        /// El controlador de BD para el que está hecha la configuración.
        /// </summary>
        public abstract ControladorBD Controlador { get; }

        /// <inheritdoc />
        public abstract void Configure( EntityTypeBuilder<TEntidad> builder );

        /// <inheritdoc />
        public void Configura( ModelBuilder p_modelo ) => p_modelo.ApplyConfiguration(this);
    }

    /// <summary>
    /// Contexto de BD cuyo modelo montan los configuradores inyectados.
    /// </summary>
    public abstract class ContextoBd<TContexto> : DbContext where TContexto : DbContext
    {
        private readonly IEnumerable<IConfiguradorDeContextoBd<TContexto>> configuradores;

        protected ContextoBd( DbContextOptions<TContexto> p_opciones, IEnumerable<IConfiguradorDeContextoBd<TContexto>> p_configuradores )
            : base(p_opciones) => configuradores = p_configuradores;

        /// <inheritdoc />
        protected override void OnModelCreating( ModelBuilder modelBuilder )
        {
            foreach(var v_configurador in configuradores)
                v_configurador.Configura(modelBuilder);
        }
    }
}
