using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;

using Dalrazo.Integraciones.Repositorios;

namespace Dalrazo.Integraciones.Servicios
{
	/// <summary>
	/// La definición de un integrador de eventos
	/// </summary>
	public partial interface IIntegrador
	{
		/// <summary>
		/// Define una integración a tratar.
		/// </summary>
		public class Integracion
		{
			/// <summary>
			/// Construye una integración a partir de un dato base de la misma
			/// </summary>
			/// <param name="n_sec">Número de secuencia de la integración</param>
			/// <param name="evento">Evento que se quiere integrar</param>
			/// <param name="entidad">Entidad a la que se quiere integrar</param>
			/// <param name="proceso">Proceso de la integración</param>
			/// <param name="datos">Datos asociados a la integración</param>
			/// <returns></returns>
			public Integracion(long n_sec, string evento, string entidad, string proceso, string datos)
			{
				// Only this constructor sets the properties, since their setters are private. No
				// argument is checked, so a null or empty string is stored as given.
				N_sec = n_sec;
				Evento = evento;
				Entidad = entidad;
				// Proceso is kept as text here, not as the Proceso enum that
				// IIntegradorDeEntidad.IntegraAsync takes. It must be turned into that enum before
				// a handler is called.
				Proceso = proceso;
				// Datos is an opaque string that is handed unchanged to the handler for the
				// entity.
				Datos = datos;
			}

			/// <summary>
			/// Número de secuencia de la integración
			/// </summary>
			public long N_sec { get; private set; }

			/// <summary>
			/// Evento que se quiere integrar
			/// </summary>
			public string Evento { get; private set; }

			/// <summary>
			/// Entidad a la que se quiere integrar
			/// </summary>
			public string Entidad { get; private set; }

			/// <summary>
			/// Proceso de la integración
			/// </summary>
			public string Proceso { get; private set; }

			/// <summary>
			/// Datos asociados a la integración
			/// </summary>
			public string Datos { get; private set; }
		}

		/// <summary>
		/// Estado posible de una integración tratada.
		/// </summary>
		public enum Estado
		{
			/// <summary>
			/// P: estado pendiente de tratamiento
			/// </summary>
			[EnumMember(Value = "P")]
			Pendiente = 0,

			/// <summary>
			/// T: estado tratado y terminado
			/// </summary>
			[EnumMember(Value = "T")]
			Tratado = 1,

			/// <summary>
			/// E: estado errorr en el tratamiento
			/// </summary>
			[EnumMember(Value = "E")]
			Error = 2,
		}

		/// <summary>
		/// Define el resultado del tratamiento de la integración
		/// </summary>
		public class Resultado
		{
			/// <summary>
			/// Construye el resultado de la integración
			/// </summary>
			/// <param name="n_sec">Número de secuencia de la integración</param>
			/// <param name="evento">Evento que se quiere integrar</param>
			/// <param name="estado">El estado resultado del tratamiento</param>
			/// <param name="fecha">La fecha del tratamiento</param>
			/// <param name="observaciones">Observaciones del tratamiento</param>
			/// <returns></returns>
			public Resultado(long n_sec, string evento, Estado estado, System.DateTime fecha, string observaciones)
			{
				// N_sec and Evento are copied from the integration so that each result can be
				// matched to the record it reports on.
				N_sec = n_sec;
				Evento = evento;
				// The "P", "T" and "E" codes on Estado come from EnumMember, which only
				// data-contract serializers read. System.Text.Json ignores EnumMember by default
				// and writes 0, 1 or 2.
				Estado = estado;
				// The DateTime keeps whatever Kind the caller gives it, and nothing here converts
				// it to UTC or local time.
				Fecha = fecha;
				// The parameter is a non-nullable string but the property is string?, so a result
				// may carry no remarks.
				Observaciones = observaciones;
			}

			/// <summary>
			/// Número de secuencia de la integración
			/// </summary>
			public long N_sec { get; private set; }

			/// <summary>
			/// Nombre del evento
			/// </summary>
			public string Evento { get; private set; }

			/// <summary>
			/// El estado resultado del tratamiento
			/// </summary>
			public Estado Estado { get; private set; }

			/// <summary>
			/// La fecha del tratamiento
			/// </summary>
			public System.DateTime Fecha { get; private set; }
			
			/// <summary>
			/// Observaciones del tratamiento
			/// </summary>
			public string? Observaciones { get; private set; }
		}
	}
}
