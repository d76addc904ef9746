using System;
using System.Threading.Tasks;

using Microsoft.Extensions.DependencyInjection;

using Dalrazo.Bd.Servicios;
using Dalrazo.Bd.Utilidades;
using Dalrazo.Integraciones.Repositorios.Contextos.Configuraciones;

namespace Dalrazo.Integraciones.Servicios
{
    /// <summary>
    /// Versión abstracta de un servicio de integraciones.
    /// Lo normal es que dicho servicio, tras extenderlo y prepararlo, se lance nada más arrancar la aplicación para
    /// quedarse esperando peticiones de integraciones que serán atendidas por aquél.
    /// </summary>
    public abstract class ServicioDeIntegracionesBase : ServicioDeAlertasBDBase
    {
        /// <summary>
        /// Constructor a secas del servicio de integraciones.
        /// </summary>
        /// <param name="p_servicios">El inyector de servicios.</param>
        public ServicioDeIntegracionesBase( IServiceProvider p_servicios ) : base(p_servicios) {}

        /// <summary>
        /// Las alertas que se esperan son las de la tabla de cambios de integraciones.
        /// </summary>
        protected override string Alerta => ConfiguracionDeIntegracion.NombreDeTablaDeCambios;
        
        /// <summary>
        /// Método llamado al recibir una alerta de modificación sobre la tabla de cambios de integraciones.
        /// </summary>
        /// <param name="p_servicios">El servicio inyector.</param>
        /// <param name="p_args">Los argumentos de la notificación.</param>
        protected override async Task RecibidoAsync( IServiceProvider p_servicios, RecibidoEventArgs p_args )
        {
            // Por cada recepción de aviso, buscamos todas las integraciones pendientes y tratamos cada una de ellas.
            
            await p_servicios.GetRequiredService<IIntegrador>().IntegraAsync(p_args.Evento);
        }
    }
}
