using System;

namespace Dalrazo.Integraciones.Excepciones
{
    /// <summary>
    /// Excepción específica de las integraciones. Lo más normal es que se lance en <c>IntegradorDeEntidadBase</c>,
    /// aunque alguien también la podría lanzar en <c>Integrador</c> en particular si se queda con los brazos cruzados.
    /// </summary>
    public class IntegracionException : Exception
    {
        // CONSTRUCTODRES
        /// <summary>
        /// Constructor a secas de la excepción.
        /// </summary>
        public IntegracionException() {}
        /// <summary>
        /// Constructor con un mensaje para la excepción.
        /// </summary>
        /// <param name="p_mensaje">El mensaje de excepción.</param>
        public IntegracionException( string p_mensaje ) : base(p_mensaje) {}
        /// <summary>
        /// Constructor con un mensaje para la excepción además de la excepción que ha causado esta excepción.
        /// </summary>
        /// <param name="p_mensaje">El mensaje de excepción.</param>
        /// <param name="p_interna">La excepción que ha causado la actual.</param>
        public IntegracionException( string p_mensaje, Exception p_interna ) : base(p_mensaje, p_interna) {}
    }
}
