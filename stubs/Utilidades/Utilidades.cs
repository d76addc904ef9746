// Stand-in of the framework's utilities, written from this project's calls.
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace Dalrazo.Utilidades
{
    /// <summary>
    /// Utilidades sobre enumerados.
    /// </summary>
    public static class Enumeradores
    {
        /// <summary>
        /// Devuelve el valor del enumerado cuyo <see cref="EnumMemberAttribute.Value"/> es el texto dado.
        /// </summary>
        public static T MapeaEnum<T>( string p_valor ) where T : struct, Enum =>
            (T)(typeof(T).GetFields(BindingFlags.Public | BindingFlags.Static)
                .FirstOrDefault(f => p_valor != null && f.GetCustomAttribute<EnumMemberAttribute>()?.Value == p_valor)
                ?.GetValue(null)
            ?? throw new ArgumentException($"\"{p_valor}\" no es un valor de {typeof(T).Name}.", nameof(p_valor)));
    }

    /// <summary>
    /// Utilidades sobre excepciones.
    /// </summary>
    public static class ExtensionesDeExcepciones
    {
        /// <summary>
        /// Escribe la excepción en la traza.
        /// </summary>
        public static void Trazar( this Exception p_excepcion ) => Trace.WriteLine(p_excepcion.ToString());
    }
}
