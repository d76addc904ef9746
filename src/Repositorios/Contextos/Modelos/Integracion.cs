using System;

namespace Dalrazo.Integraciones.Repositorios.Contextos.Modelos
{
    /// <summary>
    /// Entidad que asociamos en BD a la integracion en BD.
    /// </summary>
    public class Integracion
    {
        /// <summary>
        /// El identificador único de la integracion en nuestra tabla.
        /// </summary>
        public virtual long    N_Sec    { get; set; }
        /// <summary>
        /// El RowId del registro de la tabla cambios_integ añadido al hacer una modificación.
        /// </summary>
        public virtual string  Evento { get; set; }
        /// <summary>
        /// La entidad afectada.
        /// </summary>
        public virtual string  Entidad   { get; set; }
        /// <summary>
        /// Proceso relacionado con la integracion.
        /// </summary>
        public virtual string  Proceso   { get; set; }
        /// <summary>
        /// Los datos de la integracion en JSON.
        /// </summary>
        public virtual string  Datos     { get; set; }
        /// <summary>
        /// El estdo de la integracion indica en que fase está.
        /// </summary>
        public virtual string? Estado    { get; set; }
        /// <summary>
        /// La fecha en la que se realizo la integracion.
        /// Inicialmente es null y se rellena cuando termina la integracion pasando el estado de la integracion a T.
        /// </summary>
        public virtual DateTime  Fecha      { get; set; }
        /// <summary>
        /// Observaciones sobre la integracion, en general anotaciones sobre errores producidos.
        /// </summary>
        public virtual string?   Observaciones { get; set; }
    }
}
