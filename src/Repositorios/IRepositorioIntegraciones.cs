using Dalrazo.Integraciones.Servicios;
using System;
using System.Text.Json.Serialization;
using System.Threading.Tasks;

namespace Dalrazo.Integraciones.Repositorios
{

	/// <summary>
	/// Interfaz del repositorio de las integraciones
	/// </summary>
	public interface IRepositorioIntegraciones
	{
		/// <summary>
		/// Obtiene los datos pndientes de integración para un evento
		/// </summary>
		/// <param name="p_evento">Evento que se quiere integrar</param>
		/// <returns>La lista de de datos pendietes de integración</returns>
		public Task<IntegracionPendiente[]> DamePendientesAsync(string p_evento);

		/// <summary>
		/// Datos pendientes de integración
		/// </summary>
		public class IntegracionPendiente
		{
			/// <summary>
			/// Construye un dato pendiente de integración
			/// </summary>
			/// <param name="n_sec">Número de secuencia de integración</param>
			/// <param name="evento">Evento que se quiere integrar</param>
			/// <param name="entidad">Entidad a la que se quiere integrar</param>
			/// <param name="proceso">Proceso a integrar</param>
			/// <param name="datos">Datos a integrar</param>
			/// <returns></returns>
			public IntegracionPendiente(long n_sec, string evento, string entidad, string proceso, string datos)
			{
				// This has the same shape as IIntegrador.Integracion but is a separate type, so
				// each field must be copied across by hand. A new field has to be added to both
				// types.
				N_sec = n_sec;
				// The pair N_sec and Evento is what the GuardaEstado methods take back to mark
				// this record's outcome, so both must be kept exactly as they were read.
				Evento = evento;
				Entidad = entidad;
				// The process is still raw text as stored, such as "A", "M" or "B", with no check
				// that it matches a Proceso value.
				Proceso = proceso;
				// No argument is checked, so null values from storage pass through unchanged.
				Datos = datos;
			}
			/// <summary>
			/// Número de secuencia de integración
			/// </summary>
			public long N_sec { get; private set; }

			/// <summary>
			/// Evento que se quiere integrar
			/// </summary>
			public string Evento { get; private set; }

			/// <summary>
			/// Entidad a la que se quiere integrar
			///	</summary>
			public string Entidad { get; private set; }

			/// <summary>
			/// Proceso a integrar
			/// </summary>
			public string Proceso { get; private set; }

			/// <summary>
			/// Datos a integrar
			/// </summary>
			public string Datos { get; private set; }
		}

		/// <summary>
		/// Guarda un estado de pendiente
		/// </summary>
		/// <param name="p_n_sec">Número de secuencia de la integración</param>
		/// <param name="p_evento">Evento que se quiere integrar</param>
		/// <param name="p_fecha">Fecha del integración</param>
		/// <param name="p_observaciones">Observaciones de la integración</param>
		/// <returns></returns>
		public Task GuardaEstadoPendienteAsync(long p_n_sec, string p_evento, DateTime p_fecha, string p_observaciones);

		/// <summary>
		/// Guarda un estado de tratado
		/// </summary>
		/// <param name="p_n_sec">Número de secuencia de la integración</param>
		/// <param name="p_evento">Evento que se quiere integrar</param>
		/// <param name="p_fecha">Fecha de la integración</param>
		/// <param name="p_observaciones">Observaciones de la integración</param>
		/// <returns></returns>
		public Task GuardaEstadoTratadoAsync(long p_n_sec, string p_evento, DateTime p_fecha, string p_observaciones);

		/// <summary>
		/// Guarda un estado de error
		/// </summary>
		/// <param name="p_n_sec">Número de secuencia de la integración</param>
		/// <param name="p_evento">Evento que se quiere integrar</param>
		/// <param name="p_fecha">Fecha de la integración</param>
		/// <param name="p_observaciones">Observaciones de la integración</param>
		/// <returns></returns>
		public Task GuardaEstadoErrorAsync(long p_n_sec, string p_evento, DateTime p_fecha, string p_observaciones);

	}
}
