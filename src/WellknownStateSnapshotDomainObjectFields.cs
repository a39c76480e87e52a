/*
 * Lists the fields of each snapshot domain object as Guid constants and builds a display-name
 * index from them. Each nested class carries schema-mapping attributes (table name, delete mode)
 * and ties itself to a domain-object id through a Guid attribute taken from
 * WellknownStateSnapshotDomainObjects.Text. Each field's SchemaMapperField attribute gives its
 * column type and whether it can be filtered, ordered or updated. The static constructor scans the
 * nested classes once, and GetDisplayName reads the result.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.InteropServices;
using SydeVia.Wattle3.CodeGeneration.Common;
using SydeVia.Wattle3.Primitives;

namespace SydeVia.Wattle3.StateSnapshots.Common;

/// <summary>
///     Well-known domain objects fields.
/// </summary>
public static class WellknownStateSnapshotDomainObjectFields
{
	/// <summary>
	///     Display names index.
	/// </summary>
	public static readonly IReadOnlyDictionary<Guid, string> DisplayNames;

	/// <summary>
	/// GetNestedTypes with no arguments returns only public nested types, so a field moved into a
	/// non-public class gets no display name.
	/// </summary>
	static WellknownStateSnapshotDomainObjectFields()
	{
		var context = new Dictionary<Guid, string>();
		var nested = typeof(WellknownStateSnapshotDomainObjectFields).GetNestedTypes();
		foreach (var nestedType in nested)
		{
			// Every nested type writes into one shared dictionary, which is published only after
			// all four have been processed.
			context.CollectDisplayNames(nestedType);
		}

		DisplayNames = context;
	}

	/// <summary>
	/// An unknown id does not throw; it returns the Guid's standard string form instead.
	/// </summary>
	public static string GetDisplayName(Guid id)
	{
		return DisplayNames.TryGetValue(id, out var displayName) ? displayName : id.ToString();
	}

	/// <summary>
	///     Common fields mappers.
	/// </summary>
	public static class CommonFields
	{
		/// <summary>
		/// Unlike the other nested classes, CommonFields has no schema attributes; its two ids
		/// carry only a Description.
		/// </summary>
		[Description("ID объекта")]
		public static readonly Guid Identity = new Guid("27DE1400-79B0-4149-B2FB-D9AFD26A2DD8");
		
		[Description("Тип объекта")]
		public static readonly Guid TypeId = new Guid("21C6E73F-F2B1-473F-B422-94EE2917D244");
	}

	/// <summary>
	///     Cобытие с состоянием объекта
	/// </summary>
	[Guid(WellknownStateSnapshotDomainObjects.Text.StateSnapshotEvent)]
	[Description("Cобытие с состоянием объекта")]
	[SchemaMapper(IsOverrideTableName = true,
		DeleteMode = SchemaMapperDeleteMode.Transfer, DbTableName = "StateSnapshotEvents_#StateServiceName#")]
	[SchemaMapperAvailableField]
	public static class StateSnapshotEvent
	{
		/// <summary>
		/// Creation time is stored as DateTime and marked as usable in both filters and ordering.
		/// </summary>
		[Description("Дата создания")]
		[SchemaMapperField(typeof(DateTime), 
			Where = true, Order = true)]
		public static readonly Guid CreateDate = new Guid("E0432564-B14F-4E03-9A52-976D8E058F07");
		
		/// <summary>
		/// The serialized events are stored in one binary column.
		/// </summary>
		[Description("Сериализованые бинарные данные событий")]
		[SchemaMapperField(typeof(byte[]))]
		public static readonly Guid EventData = new Guid("716D1856-6F41-4EA2-876A-2F83CD7E23A6");
		
		/// <summary>
		/// This is the number of events packed into that binary column.
		/// </summary>
		[Description("Количетсво событий в бинарных данных")]
		[SchemaMapperField(typeof(int))]
		public static readonly Guid EventsCount = new Guid("BAA67145-5AFC-4F2D-B829-CC2559315C86");
	}
	
    /// <summary>
    ///     Снимок состояний объектов
    /// </summary>
    [Guid(WellknownStateSnapshotDomainObjects.Text.StateSnapshot)]
    [Description("Снимок состояний объектов")]
    [SchemaMapper(IsOverrideTableName = true,
        DeleteMode = SchemaMapperDeleteMode.Transfer, DbTableName = "StateSnapshots_#StateServiceName#")]
    [SchemaMapperAvailableField]
    [SchemaMapperRevisionField(IsVersion = true)]
    public static class StateSnapshot
    {
	       /// <summary>
	       /// This id differs from the CreateDate ids of the other objects, so each object's column
	       /// has its own key.
	       /// </summary>
	       [Description("Дата создания")]
        [SchemaMapperField(typeof(DateTime), 
            Where = true, Order = true)]
        public static readonly Guid CreateDate = new Guid("E180848F-DA99-45E1-97DB-4D3F46869C3D");

        /// <summary>
        /// Unlike CreateDate, this field has the GetForStoreProcedure update mode.
        /// </summary>
        [Description("Дата изменения")]
        [SchemaMapperField(typeof(DateTime), 
            Where = true, Order = true, UpdateMode = SchemaMapperFieldUpdateMode.GetForStoreProcedure)]
        public static readonly Guid ModificationDate = new Guid("BBAF6F74-33EC-49D5-8FC0-8E9B462DDB54");

        /// <summary>
        /// Both binary data fields use the Full update mode.
        /// </summary>
        [Description("Сериализованые бинарные данные снимка")]
        [SchemaMapperField(typeof(byte[]),
            UpdateMode = SchemaMapperFieldUpdateMode.Full)]
        public static readonly Guid DataForInnerUse = new Guid("F25A51C5-2FF2-4907-98C3-827DDAC7795B");
        
        [Description("Сериализованые бинарные данные снимка для внешних потребителей")]
        [SchemaMapperField(typeof(byte[]),
	        UpdateMode = SchemaMapperFieldUpdateMode.Full)]
        public static readonly Guid DataForExternalCustomers = new Guid("2BF11525-04AC-4D57-8BCB-6C851902401F");
        
        /// <summary>
        /// This field is a long that can be used in filters and ordering, alongside the internal
        /// id.
        /// </summary>
        [Description("Id для внешних потребителей")]
        [SchemaMapperField(typeof(long),
	        Where = true, Order = true)]
        public static readonly Guid IdForExternalCustomers = new Guid("70AEC00D-3EA8-4B63-9243-B8A265E281F0");
        
        /// <summary>
        /// This flag is a bool that can be used in filters and ordering and has the Full update
        /// mode.
        /// </summary>
        [Description("Использовался ли снимок в полной очистке хвоста")]
        [SchemaMapperField(typeof(bool),
	        Where = true, Order = true,
	        UpdateMode = SchemaMapperFieldUpdateMode.Full)]
        public static readonly Guid UsedInTailClean = new Guid("ABEE9750-2A38-4AFB-899B-86A05E77D401");
        
        /// <summary>
        /// The class also declares SchemaMapperRevisionField with IsVersion set, besides this
        /// explicit version column.
        /// </summary>
        [Description("Версия снимка")]
        [SchemaMapperField(typeof(long),
	        Where = true, Order = true,
	        UpdateMode = SchemaMapperFieldUpdateMode.Full)]
        public static readonly Guid SnapshotVersion = new Guid("7D7F359E-5CED-48F8-B93F-54E17D66CD83");
    }
    
    /// <summary>
    /// Unlike the other two objects, this one uses DeleteMode.None and has no
    /// SchemaMapperAvailableField attribute.
    /// </summary>
    [Description("Служебный объект для полного сжатия снимков")]
    [Guid(WellknownStateSnapshotDomainObjects.Text.StateSnapshotsSlimCompressing)]
    [SchemaMapper(IsOverrideTableName = true,
	    DeleteMode = SchemaMapperDeleteMode.None, DbTableName = "StateSnapshotsSlimCompressing_#StateServiceName#")]
    public static class StateSnapshotsSlimCompressing
    {
	    [Description("Дата создания")]
	    [SchemaMapperField(typeof(DateTime), 
		    Where = true, Order = true)]
	    public static readonly Guid CreateDate = new Guid("4CA40610-A56D-413A-822A-234B03751947");

	    /// <summary>
	    /// Both data columns set DbIsNull, so either one may be stored empty.
	    /// </summary>
	    [Description("Сериализованые бинарные данные для слияния с текущим снимком")]
	    [SchemaMapperField(typeof(byte[]), DbIsNull = true)]
	    public static readonly Guid DataForMerge = new Guid("5BADC7CF-C681-474A-A067-4F3D4898AAB0");
	    
	    [Description("Сериализованые бинарные данные для удаления из снимка")]
	    [SchemaMapperField(typeof(byte[]), DbIsNull = true)]
	    public static readonly Guid DataForRemove = new Guid("5A3ED33D-A1DB-4C84-995D-B99C71538976");
	    
	    /// <summary>
	    /// This is a Guid column that can be used in filters and ordering to select the records of
	    /// one compression session.
	    /// </summary>
	    [Description("Уникальный идентификатор сессии сжатия")]
	    [SchemaMapperField(typeof(Guid), 
		    Where = true, Order = true)]
	    public static readonly Guid CompressSession = new Guid("510B89E5-8F66-48B6-8257-07ADD6204C7E");
	    
	    [Description("Id снимка внутренний")]
	    [SchemaMapperField(typeof(long),  Where = true, Order = true)]
	    public static readonly Guid SourceSnapshotId = new Guid("3EDB5CFD-30A3-41F5-9A7C-9B2B6F40ADFF");

	    /// <summary>
	    /// PrevId is a long? with DbIsNull set, so a record may have no predecessor.
	    /// </summary>
	    [Description("Указатель на предшествующий служебный объект для снимка")]
	    [SchemaMapperField(typeof(long?),  Where = true, Order = true, DbIsNull = true)]
	    public static readonly Guid PrevId = new Guid("819F2B62-41C8-4C1A-A4A2-B23B1E9A3A76");
	    
	    /// <summary>
	    /// This is the revision of the snapshot the compression applies to, stored next to
	    /// SourceSnapshotId.
	    /// </summary>
	    [Description("Версия снимка к которому применяется сжатие")]
	    [SchemaMapperField(typeof(long), Where = true, Order = true)]
	    public static readonly Guid SourceSnapshotRevision = new Guid("8384F9AD-8ECB-43FD-B861-E11BB42FE175");
    }
}
