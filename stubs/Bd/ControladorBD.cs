// Stand-in of the framework's database drivers enumeration, written from this project's calls.
namespace Dalrazo.Bd.Modelos
{
    /// <summary>
    /// El controlador de BD para el que está hecha una configuración.
    /// </summary>
    public enum ControladorBD
    {
        Oracle,
    }
}
