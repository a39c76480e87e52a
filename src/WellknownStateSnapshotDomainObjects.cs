/*
 * Defines the Guid ids of the three snapshot domain objects and builds a display-name index for
 * them in the static constructor. GetDisplayName falls back to the Guid text for ids it does not
 * know.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using SydeVia.Wattle3.Primitives;

namespace SydeVia.Wattle3.StateSnapshots.Common;

public static class WellknownStateSnapshotDomainObjects
{
    public static readonly IReadOnlyDictionary<Guid, string> DisplayNames;

    /// <summary>
    /// Attribute arguments must be compile-time constants, so the ids are kept as const strings
    /// here. Both the Guid fields below and the Guid attributes in
    /// WellknownStateSnapshotDomainObjectFields are built from these strings.
    /// </summary>
    public static class Text
    {
        public const string StateSnapshotEvent = "D40230FB-A53E-4FE1-B26C-2EBB8AE6AFD9";
        public const string StateSnapshot = "17DF9978-5ED4-4912-8D03-DBE2975024C0";
        public const string StateSnapshotsSlimCompressing = "890A1EB6-79D3-4694-A986-110111944BB8";
    }

    [Description("Cобытие с состоянием объекта")]
    public static readonly Guid StateSnapshotEvent = new Guid(Text.StateSnapshotEvent);

    [Description("Снимок состояний объектов")]
    public static readonly Guid StateSnapshot = new Guid(Text.StateSnapshot);
    
    [Description("Служебный объект для полного сжатия снимков")]
    public static readonly Guid StateSnapshotsSlimCompressing = new Guid(Text.StateSnapshotsSlimCompressing);
    
    static WellknownStateSnapshotDomainObjects()
    {
        // A static readonly field may be passed by ref only inside the static constructor.
        // DeclaringType is this class.
        WellknowConstantsHelper.CollectDisplayNames(ref DisplayNames, MethodInfo.GetCurrentMethod()!.DeclaringType);
    }

    public static string GetDisplayName(Guid id)
    {
	    return DisplayNames.TryGetValue(id, out var displayName) ? displayName : id.ToString();
    }
}
