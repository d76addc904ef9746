using System.Text.Json;
using System.Threading.Tasks;

using Dalrazo.Integraciones.Excepciones;
using Dalrazo.Integraciones.Modelos;

namespace Dalrazo.Integraciones.Servicios
{
    /// <summary>
    /// Versión base de un integrador de entidades usada por ejemplo por <see cref="Integrador"/> al propio integrador
    /// no le importan los tipos de datos que mueven las integraciones.
    /// </summary>
    public abstract class IntegradorDeEntidadBase : IIntegradorDeEntidad
    {
        /// <inheritdoc />
        public abstract Task<string?> IntegraAsync
        (
            long     p_n_sec,
            string   p_entidad,
            Proceso  p_proceso,
            string   p_datos
        );

        /// <summary>
        /// Devuelve una excepción de integración para remarcar que la integración no ha podido llevarse a cabo y que estamos al tanto de ello.
        /// </summary>
        /// <param name="p_observaciones">
        /// Las observaciones del error. Se trata de información en formato libre para el administrador u operador para que sea capaz de identificar el problema y poder solucionarlo.
        /// </param>
        /// <returns>La excepción con el mensaje dado como observaciones.</returns>
        protected IntegracionException ExcepcionDeIntegracion(string p_observaciones) => new IntegracionException(p_observaciones);
    }

    /// <summary>
    /// Versión base de un integrador de una entidad específica con datos concretos (como por ejemplo
    /// <see cref="Dalrazo.Core.Integraciones.Comunes.Servicios.IntegradorDeProductoExternoConGreet"/> o
    /// <see cref="Dalrazo.Core.Integraciones.Comunes.Servicios.Proveedores.Productos.Externos.IntegradorDeProductoExterno"/>.
    /// </summary>
    /// <typeparam name="TDatos">Los datos asociados a la integración.</typeparam>
    public abstract class IntegradorDeEntidadBase<TDatos> : IntegradorDeEntidadBase where TDatos : class
    {
        /// <summary>
        /// Used for every payload this handler reads; the parameterless constructor makes
        /// property-name matching case-insensitive.
        /// </summary>
        private readonly JsonSerializerOptions opciones;
        
        /// <inheritdoc cref="IIntegradorDeEntidad.IntegraAsync" />
        protected abstract Task<string?> IntegraAsync
        (
            long         p_n_sec,
            string       p_entidad,
            Proceso      p_proceso,
            TDatos       p_datos
        );

        
        // CONSTRUCTORES
        
        /// <summary>
        /// Constructor a secas para el integrador.
        /// </summary>
        public IntegradorDeEntidadBase() : this( new JsonSerializerOptions { PropertyNameCaseInsensitive = true } ) {}
		/// <summary>
		/// Constructor a secas para el integrador con unas opciones para la serialización de datos en JSON.
		/// </summary>
		/// <param name="p_opciones">Las opciones de serialización.</param>
        public IntegradorDeEntidadBase( JsonSerializerOptions p_opciones ) => opciones = p_opciones;
        
        /// <inheritdoc />
        public override Task<string?> IntegraAsync
        (
            long     p_n_sec,
            string   p_entidad,
            Proceso  p_proceso,
            string   p_datos
        )
        {
            // A payload of the JSON literal null deserializes to null and reaches the typed
            // IntegraAsync as such; malformed JSON throws a JsonException, which the caller
            // records as an Error with the exception type prefixed.
            var v_datos = JsonSerializer.Deserialize<TDatos>( p_datos, opciones );
            // The entity and process are passed through unchanged, so one handler class registered
            // for several processes can branch on p_proceso.
            return IntegraAsync(p_n_sec, p_entidad, p_proceso, v_datos);
        }
    }
}
