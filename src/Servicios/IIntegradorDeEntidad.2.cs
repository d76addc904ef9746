using Dalrazo.Integraciones.Modelos;
using System.Threading.Tasks;

namespace Dalrazo.Integraciones.Servicios
{
	/// <summary>
	/// Integra un evento para una entidad completa
	/// </summary>
	public interface IIntegradorDeEntidad
	{

		/// <summary>
		/// Integra un evento para una entidad y un proceso
		/// </summary>
		/// <param name="p_n_sec">Número de secuencia de integración</param>
		/// <param name="p_entidad">Entidad a integrar (ej: "Codigos_Postales")</param>
		/// <param name="p_proceso">Proceso a integrar</param>
		/// <param name="p_datos">Datos a integrar</param>
		/// <returns></returns>
		public Task<string?> IntegraAsync(long p_n_sec, string p_entidad, Proceso p_proceso, string p_datos);
	}
}
