// Programa de ejemplo: hace la parte de la aplicación que usa la librería de integraciones y nada más.
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

using Dalrazo.Bd.Servicios;
using Dalrazo.Integraciones.Atributos;
using Dalrazo.Integraciones.Modelos;
using Dalrazo.Integraciones.Repositorios.Contextos;
using Dalrazo.Integraciones.Servicios;
using Dalrazo.Inyecciones;

var v_aplicacion = Host.CreateApplicationBuilder( new HostApplicationBuilderSettings { Args = args, ContentRootPath = AppContext.BaseDirectory } );

v_aplicacion.Services
    .AddDbContext<Contexto>( o => o.UseNpgsql(v_aplicacion.Configuration.GetConnectionString("Defecto")) )
    .RegistraServicios( typeof(Integrador).Assembly, typeof(IProveedorDeUnidadesDeTrabajo).Assembly, typeof(Program).Assembly )
    .AddHostedService<ServicioDeIntegraciones>();

v_aplicacion.Build().Run();

/// <summary>
/// El servicio de integraciones de la aplicación, que atiende las alertas de la tabla de cambios.
/// </summary>
class ServicioDeIntegraciones( IServiceProvider p_servicios ) : ServicioDeIntegracionesBase(p_servicios);

/// <summary>
/// Los datos de un código postal.
/// </summary>
class CodigoPostal
{
    public string? Codigo    { get; set; }
    public string? Poblacion { get; set; }
}

/// <summary>
/// Integrador de los códigos postales: hace las veces del sistema externo al que se mandan los datos.
/// </summary>
[Integrador("CODIGOS_POSTALES")]
class IntegradorDeCodigosPostales( ILogger<IntegradorDeCodigosPostales> p_log ) : IntegradorDeEntidadBase<CodigoPostal>
{
    protected override Task<string?> IntegraAsync( long p_n_sec, string p_entidad, Proceso p_proceso, CodigoPostal p_datos )
    {
        p_log.LogInformation( "{Entidad} {Proceso} {N_Sec}: {Codigo} {Poblacion}", p_entidad, p_proceso, p_n_sec, p_datos.Codigo, p_datos.Poblacion );
        return Task.FromResult<string?>( $"{p_proceso} del código postal {p_datos.Codigo} integrada." );
    }
}
