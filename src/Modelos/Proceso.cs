using System;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace Dalrazo.Integraciones.Modelos
{
	/// <summary>
	/// El tipo de proceso de la integración
	/// </summary>
	[Flags]
	public enum Proceso
	{
		/// <summary>
		/// Alta: A
		/// </summary>
		[EnumMember(Value = "A")]
		Alta = 0b0001,
		
		/// <summary>
		/// Modificación: M
		/// </summary>
		[EnumMember(Value = "M")]
		Modificacion = 0b0010,

		/// <summary>
		/// Bja: B
		/// </summary>
		[EnumMember(Value = "B")]
		Baja = 0b0100,
	}
}
