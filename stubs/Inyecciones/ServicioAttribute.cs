// Stand-in of the framework's dependency injection attributes, written from this project's calls.
using System;
using System.Linq;
using System.Reflection;

using Microsoft.Extensions.DependencyInjection;

namespace Dalrazo.Inyecciones.Atributos
{
    /// <summary>
    /// Marca una clase como implementación del servicio dado, con el ámbito dado. Nada de este proyecto da tipos
    /// genéricos, así que no se usan.
    /// </summary>
    [AttributeUsage( AttributeTargets.Class, AllowMultiple = true )]
    public class ServicioAttribute : Attribute
    {
        public Type            Tipo            { get; private set; }
        public ServiceLifetime Ambito          { get; private set; }

        public ServicioAttribute( Type p_tipo, ServiceLifetime p_ambito = ServiceLifetime.Scoped, params Type[] p_tiposGenericos )
        {
            Tipo   = p_tipo;
            Ambito = p_ambito;
        }
    }
}

namespace Dalrazo.Inyecciones
{
    using Dalrazo.Inyecciones.Atributos;

    /// <summary>
    /// Registro de los servicios marcados con <see cref="ServicioAttribute"/> (o un atributo que lo extienda).
    /// </summary>
    public static class ExtensionesDeServicios
    {
        /// <summary>
        /// Registra cada clase no abstracta de los ensamblados dados una vez por cada tipo de servicio que declaran sus
        /// atributos.
        /// </summary>
        public static IServiceCollection RegistraServicios( this IServiceCollection p_servicios, params Assembly[] p_ensamblados )
        {
            foreach(var v_clase in p_ensamblados.SelectMany(e => e.GetTypes()).Where(t => t.IsClass && !t.IsAbstract))
                foreach(var v_atributo in v_clase.GetCustomAttributes<ServicioAttribute>(inherit: false).DistinctBy(a => a.Tipo))
                    p_servicios.Add( new ServiceDescriptor(v_atributo.Tipo, v_clase, v_atributo.Ambito) );

            return p_servicios;
        }
    }
}
