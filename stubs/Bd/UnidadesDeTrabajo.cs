// Stand-in of the framework's units of work, written from this project's calls.
using System;
using System.Threading.Tasks;
using System.Transactions;

using Dalrazo.Inyecciones.Atributos;

namespace Dalrazo.Bd.Servicios
{
    /// <summary>
    /// Da las unidades de trabajo de cada conexión.
    /// </summary>
    public interface IProveedorDeUnidadesDeTrabajo
    {
        /// <summary>
        /// Devuelve la unidad de trabajo de la conexión dada (<c>null</c> para la conexión por defecto).
        /// </summary>
        public IUnidadDeTrabajo DameUnidadDeTrabajo( string p_identificadorDeConexion );
    }

    /// <summary>
    /// Ejecuta operaciones de BD en una transacción.
    /// </summary>
    public interface IUnidadDeTrabajo
    {
        /// <summary>
        /// Ejecuta la operación en una transacción que se confirma al terminar y se deshace si lanza una excepción.
        /// </summary>
        public Task<T> EjecutaAsync<T>( Func<Task<T>> p_operacion );

        /// <inheritdoc cref="EjecutaAsync{T}" />
        public Task EjecutaAsync( Func<Task> p_operacion );
    }

    [Servicio( typeof(IProveedorDeUnidadesDeTrabajo) )]
    public class ProveedorDeUnidadesDeTrabajo : IProveedorDeUnidadesDeTrabajo
    {
        /// <inheritdoc />
        public IUnidadDeTrabajo DameUnidadDeTrabajo( string p_identificadorDeConexion ) => new UnidadDeTrabajo();

        /// <summary>
        /// Cada operación corre en un <see cref="TransactionScope"/> en el que se alistan las conexiones que abra.
        /// </summary>
        private class UnidadDeTrabajo : IUnidadDeTrabajo
        {
            public async Task<T> EjecutaAsync<T>( Func<Task<T>> p_operacion )
            {
                using var v_transaccion = new TransactionScope
                (
                    TransactionScopeOption.Required,
                    new TransactionOptions { IsolationLevel = IsolationLevel.ReadCommitted },
                    TransactionScopeAsyncFlowOption.Enabled
                );
                var v_resultado = await p_operacion();
                v_transaccion.Complete();
                return v_resultado;
            }

            public Task EjecutaAsync( Func<Task> p_operacion ) =>
                EjecutaAsync( async () => { await p_operacion(); return true; } );
        }
    }
}
