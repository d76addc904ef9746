using System.Threading.Tasks;

using Dalrazo.Integraciones.Modelos;

namespace Dalrazo.Integraciones.Servicios
{
    /// <summary>
    /// Integra un evento para una entidad completa.
    /// Servicio que, a partir de los datos de una integración dada y los tipos de datos que caractericen dicha
    /// integración, es capaz de realizar dicha integración. Implementaciones de este servicio podrían ser
    /// <c>IntegradorDeTarifa</c>, <c>IntegradorTarifaEnGreet</c> o <c>IntegradorDeProducto</c>.
    ///
    /// Estos servicios tendrían una correspondencia 1 a 1 con las propias definiciones de Entidad.Proceso del servicio
    /// <see cref="IIntegrador"/> definido en SIBIs.
    /// Se hace así para permitir la opción de que se trate de modo diferente cada evento de cada entidad gracias a lo
    /// accesible que es (o debería) ser implementar un <see cref="IIntegradorDeEntidad"/> respecto a lo que
    /// supondría rehacer el servicio <see cref="IIntegrador"/>.
    /// </summary>
    public interface IIntegradorDeEntidad
    {
        /// <summary>
        /// Realiza la integración de un evento sobre una entidad e información en JSON de la entidad modificada
        /// para ser atendida posteriormente por otro sistema (a través de una API o similar).
        /// </summary>
        /// <param name="p_n_sec">El número de secuencia de la integración.</param>
        /// <param name="p_entidad">La entidad sobre la que se ha realizado el evento.</param>
        /// <param name="p_proceso">El evento o proceso a tratar sobre la entidad.</param>
        /// <param name="p_datos">Los datos de la entidad en cuestión en JSON.</param>
        public Task<string?> IntegraAsync
        (
            long     p_n_sec,
            string   p_entidad,
            Proceso  p_proceso,
            string   p_datos
        );
    }
}
