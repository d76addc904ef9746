// Stand-in of the framework's database alerts service, written from this project's calls. PostgreSQL's
// LISTEN/NOTIFY stands in for the Oracle alerts.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Npgsql;

using Dalrazo.Bd.Utilidades;
using Dalrazo.Utilidades;

namespace Dalrazo.Bd.Utilidades
{
    /// <summary>
    /// Los datos de una alerta recibida.
    /// </summary>
    public class RecibidoEventArgs : EventArgs
    {
        /// <summary>
        /// El texto de la alerta.
        /// </summary>
        public string Evento { get; private set; }

        public RecibidoEventArgs( string p_evento ) => Evento = p_evento;
    }
}

namespace Dalrazo.Bd.Servicios
{
    /// <summary>
    /// Servicio que espera las alertas de BD de la conexión por defecto (la cadena de conexión "Defecto") y atiende
    /// cada una en su propio ámbito de servicios.
    /// </summary>
    public abstract class ServicioDeAlertasBDBase : BackgroundService
    {
        private readonly IServiceProvider servicios;

        protected ServicioDeAlertasBDBase( IServiceProvider p_servicios ) => servicios = p_servicios;

        /// <summary>
        /// El nombre de la alerta a esperar.
        /// </summary>
        protected abstract string Alerta { get; }

        /// <summary>
        /// Método llamado al recibir cada alerta.
        /// </summary>
        protected abstract Task RecibidoAsync( IServiceProvider p_servicios, RecibidoEventArgs p_args );

        /// <inheritdoc />
        protected override async Task ExecuteAsync( CancellationToken p_cancelacion )
        {
            var v_recibidos = new Queue<string>();

            await using var v_conexion = new NpgsqlConnection
            (
                servicios.GetRequiredService<IConfiguration>().GetConnectionString("Defecto")
            );
            v_conexion.Notification += (_, e) => v_recibidos.Enqueue(e.Payload);
            await v_conexion.OpenAsync(p_cancelacion);

            await using( var v_escucha = new NpgsqlCommand($"LISTEN \"{Alerta.Replace("\"", "\"\"")}\"", v_conexion) )
                await v_escucha.ExecuteNonQueryAsync(p_cancelacion);

            while(true)
            {
                await v_conexion.WaitAsync(p_cancelacion);

                while(v_recibidos.TryDequeue(out var v_evento))
                    try
                    {
                        await using var v_ambito = servicios.CreateAsyncScope();
                        await RecibidoAsync( v_ambito.ServiceProvider, new RecibidoEventArgs(v_evento) );
                    }
                    catch(Exception e) { e.Trazar(); }
            }
        }
    }
}
