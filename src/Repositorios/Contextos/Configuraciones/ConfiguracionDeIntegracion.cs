/*
 * Maps the Integracion entity to the Oracle change table for the integrations Contexto. It is
 * registered as a singleton IConfiguradorDeContextoBd, so Contexto receives it among the
 * configurators it applies when building its model.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.Extensions.DependencyInjection;

using Dalrazo.Bd.Modelos;
using Dalrazo.EF.Servicios;
using Dalrazo.Inyecciones.Atributos;
using Dalrazo.Integraciones.Repositorios.Contextos.Modelos;

namespace Dalrazo.Integraciones.Repositorios.Contextos.Configuraciones
{
    /// <summary>
    /// Configuración para la gestión de cambios en BD.
    /// </summary>
    [Servicio( typeof(IConfiguradorDeContextoBd<Contexto>), ServiceLifetime.Singleton )]
    public class ConfiguracionDeIntegracion : ConfiguradorDeContextoBd<Contexto, Integracion>
    {
        /// <summary>
        /// El nombre de la tabla que contendrá los datos de los cambios realizados.
        /// </summary>
        public const string NombreDeTablaDeCambios = "CAMBIOS_INTEG";
        
        /// <inheritdoc />
        public override ControladorBD Controlador => ControladorBD.Oracle;

        /// <inheritdoc cref="IEntityTypeConfiguration{Integracion}.Configure" />
        public override void Configure( EntityTypeBuilder<Integracion> builder )
        {
            builder.ToTable(NombreDeTablaDeCambios);

            // A row is identified by N_Sec and Evento together, which is why the repository
            // filters by event and attaches update stubs carrying both values.
            builder.HasKey(e => new { e.N_Sec, e.Evento }).HasName("CAMBIOS_INTEG_PK");

            builder.Property(e => e.N_Sec).HasColumnName("N_SEC").HasColumnType("NUMBER(18,0)").IsRequired();

            builder.Property(e => e.Evento).HasColumnName("EVENTO").HasMaxLength(40).IsUnicode().IsRequired();

            builder.Property(e => e.Entidad).HasColumnName("ENTIDAD").HasMaxLength(40).IsUnicode().IsRequired();

            // Stored as a short code string; Integrador converts it to the Proceso enum when the
            // row is processed.
            builder.Property(e => e.Proceso).HasColumnName("PROCESO").HasMaxLength(2).IsUnicode().IsRequired();

            // The entity's JSON, kept in column CAMPOS_MODIF; IntegradorDeEntidadBase<TDatos>
            // deserializes it.
            builder.Property(e => e.Datos).HasColumnName("CAMPOS_MODIF").HasColumnType("CLOB").IsRequired();

            // Nullable state code; the repository reads rows in "P" and writes "P", "T" or "E".
            builder.Property(e => e.Estado).HasColumnName("ESTADO").HasMaxLength(10).IsUnicode();

            // F_ENVIO is written by the repository on each state update.
            builder.Property(e => e.Fecha).HasColumnName("F_ENVIO").HasColumnType("DATE");

            builder.Property(e => e.Observaciones).HasColumnName("OBSERVACION").HasColumnType("CLOB");
        }
    }
}
