using System;

using SydeVia.Wattle3.Utils;
using SydeVia.Wattle3.RawDocuments;

using SydeVia.Wattle3.Common;

/// <summary>
/// Уровень: Common
/// </summary>
namespace SydeVia.Wattle3.StateSnapshots.Common.SlimSerializers.Tlv
{
	#region FieldWithRevisionAttribute
	/// <summary>
	/// Уровень: Common
	/// Аннотация для поля, параметрами сериализации которого управляет сериализатор-родитель.
	/// </summary>
	[AttributeUsage(
		AttributeTargets.Field | AttributeTargets.Property,
		Inherited = true,
		AllowMultiple = false)]
	public class FieldWithRevisionAttribute : Attribute
	{
		/// <summary>
		/// Тип, в котором определены параметры. 
		/// </summary>
		public Type SerializerRevision;

		/// <summary>
		/// Тип сериализатора, использующего внешние параметры сериализации.
		/// </summary>
		public Type SerializerData;
		
		/// <summary>
		/// Both types are set through named arguments and stay null when omitted.
		/// </summary>
		public FieldWithRevisionAttribute()
		{
			
		}
	}
	#endregion
	
	#region SlimFieldTlvAttribute
	/// <summary>
	/// Уровень: Common
	/// Аннотация для поля с указанием необходимости сериализации вторым проходом. 
	/// </summary>
	[AttributeUsage(
		AttributeTargets.Field | AttributeTargets.Property,
		Inherited = true,
		AllowMultiple = false)]
	public class SlimFieldTlvAttribute : Attribute
	{
		/// <summary>
		/// Альтернативный именованный сериализатор (вместо сериализатора типа).
		/// </summary>
		public Type SerializerType;

		/// <summary>
		/// The type identifier is required, so every field marked for the second serialization pass
		/// carries one; SerializerType stays null unless set by name.
		/// </summary>
		public SlimFieldTlvAttribute(string typeId)
		{
			// TypeId hides Attribute.TypeId, which the runtime uses to tell attribute instances
			// apart; reading it through an Attribute reference still calls the base member, so
			// only code typed as SlimFieldTlvAttribute sees this string.
			TypeId = typeId;
		}
		
		/// <summary>
		/// Идентификатор типа для сериализации.
		/// </summary>
		public new string TypeId { get; }
	}
	#endregion
}
