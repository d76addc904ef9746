using Dalrazo.Integraciones.Modelos;
using System.Threading.Tasks;

namespace Dalrazo.Integraciones.Servicios
{
	/// <summary>
	/// Integra un evento para una entidad completa
	/// </summary>
	public partial interface IIntegradorDeEntidad
	{
	}
}
