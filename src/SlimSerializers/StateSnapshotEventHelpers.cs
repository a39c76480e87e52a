/*
 * Folds a source chain object into a target state event and reports whether the target changed. A
 * delete-style source only advances the target's cutoff and prunes the state. A state-style source
 * has its fields merged, after which the later of the two cutoffs is kept and applied. Any other
 * source type throws.
 */
using System;
using System.Runtime.CompilerServices;
using SydeVia.Wattle3.Common.Exceptions;
using SydeVia.Wattle3.ObjectsChains;
using SydeVia.Wattle3.ObjectsChains.Slim;
using SydeVia.Wattle3.Primitives;

namespace SydeVia.Wattle3.StateSnapshots.Common.SlimSerializers;

public static class StateSnapshotEventHelpers
{
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool Collect<TState, TRevision>(
        ISlimStateSnapshotEventAsTargetCollect<TState, TRevision> target,
        object source) 
        where TState: ISlimChainObjectState<TRevision> 
        where TRevision: IComparable<TRevision>
    {
        #region Проверки

        if (target == null)
        {
            ThrowsHelper.ThrowArgumentNullException(nameof(target));
        }
            
        if (source == null)
        {
            ThrowsHelper.ThrowArgumentNullException(nameof(source));
        }
        #endregion

        // Delete source: with target cutoff 5 and source revision 8, the comparison yields
        // FirstOlder, so the cutoff becomes 8, fields are pruned to it, and the result is true.
        // With source revision 3, nothing changes and the result is false.
        if (source is ISlimStateSnapshotEventAsCutoffCollect<TRevision> asDelete)
        {
            if (SlimObjectsChain.RevisionCompareTo(target.CutoffRevision, asDelete.Revision) == RevisionCompareCodes.FirstOlder)
            {
                target.CutoffRevision = asDelete.Revision;
                target.State.DeleteFields(target.CutoffRevision);
                return true;
            }

            return false;
        }

        if (source is ISlimStateSnapshotEventAsTargetCollect<TState, TRevision> asState)
        {
            #region Если удален объект, который старее отсекающей ревизии, то игнорируем и его

            // The source's whole revision is already at or below the target's cutoff, so its
            // fields would be pruned anyway.
            if (SlimObjectsChain.RevisionCompareTo(target.CutoffRevision, asState.Revision) != RevisionCompareCodes.FirstOlder)
            {
                return false;
            }
            #endregion

            // The cutoffs are compared before merging because CollectFields may change the state
            // but never touches either cutoff.
            RevisionCompareCodes cutoffComparison =
                SlimObjectsChain.RevisionCompareTo(target.CutoffRevision, asState.CutoffRevision);

            if (target.State.CollectFields(target.Revision, asState.Revision, asState.State))
            {
                // The source's cutoff is older, so the merge may have brought back fields below
                // the target's cutoff; pruning again removes them.
                if (cutoffComparison == RevisionCompareCodes.SecondOlder)
                {
                    target.State.DeleteFields(target.CutoffRevision);
                    return true;
                }

                if (cutoffComparison == RevisionCompareCodes.FirstOlder)
                {
                    target.CutoffRevision = asState.CutoffRevision;
                    target.State.DeleteFields(target.CutoffRevision);
                }
                return true;
            }
                
            // No fields were merged, but a newer source cutoff still moves the target cutoff
            // forward and prunes, which counts as a change.
            if (cutoffComparison == RevisionCompareCodes.FirstOlder)
            {
                target.CutoffRevision = asState.CutoffRevision;
                target.State.DeleteFields(target.CutoffRevision);
                return true;
            }

            return false;
        }

        // This return follows the throw helper so that every path returns a value.
        WattleThrowsHelper.ThrowInternalException($"Не известный тип '{source.GetType().AssemblyQualifiedName}' старшего объекта.");
        return false;
    }
}
