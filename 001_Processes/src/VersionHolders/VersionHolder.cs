/*
 * Keeps one version stamp per holder and maps each holder to the entity names it depends on. The
 * stamp is the hex of UtcNow ticks at the holder's last change. GetProcesses subscribes to insert,
 * update and delete of every listed entity. When such a save completes, HandleStage restamps each
 * holder indexed under that entity. TryGetChanges compares a client's stamp with the stored ones
 * to report which holders changed, all under the base store's reader and writer locks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using VCLib.Common;

using KeyedStores;
using ProcessEvents;
using ProcessModel;
using ProcessTargets;

namespace VersionHolders
{
    public class VersionHolder : KeyedStoreBase<string, string>
    {
        /// <summary>
        /// Set by every constructor call, so it refers to the most recently created holder.
        /// </summary>
        public static VersionHolder Instance;

        public VersionHolder()
        {
            entitiesByHolder = new SortedList<string, List<string>>();
            holdersByEntity = new SortedList<string, List<string>>();
            SetName("VersionHolder");
            SetCaption("Холдер версий");
            Instance = this;
        }

        /// <summary>
        /// Maps a holder name to its entity names and is filled by AddVersion. holdersByEntity is
        /// its inverse and is built only by RebuildIndex.
        /// </summary>
        private SortedList<string, List<string>> entitiesByHolder;
        private SortedList<string, List<string>> holdersByEntity;

        public bool TryGetChanges(string version, out string currentVersion, out List<string> changed)
        {
            AcquireReaderLock();
            try
            {
                changed = new List<string>();
                // When stamps have the same number of hex digits, string order matches tick order.
                // A client stamp later than now counts every holder as changed.
                currentVersion = DateTime.UtcNow.Ticks.ToString("X8");
                if (version.CompareTo(currentVersion) > 0)
                {
                    foreach (string key in innerHashtable.Keys)
                    {
                        changed.Add(key);
                    }
                    return true;
                }
                // A holder refreshed within the tick of the client's stamp carries that same
                // stamp, so an equal stamp counts as changed too.
                foreach (KeyValuePair<string, string> pair in innerHashtable)
                {
                    // Example: holder A at stamp ...10 and holder B at ...05, with client stamp
                    // ...08, give changed = [A] and a result of true.
                    if (pair.Value.CompareTo(version) >= 0)
                    {
                        changed.Add(pair.Key);
                    }
                }
                // False means every stamp is older than the given one.
                return changed.Count > 0;
            }
            finally
            {
                ReleaseReaderLock();
            }
        }

        public void AddVersion(string holder, List<string> entities)
        {
            AcquireWriterLock();
            try
            {
                // SortedList.Add throws on a holder that is already registered. holdersByEntity is
                // not updated here, so saves of the new entities restamp this holder only after
                // RebuildIndex runs.
                entitiesByHolder.Add(holder, entities);
                innerHashtable.Add(holder, DateTime.UtcNow.Ticks.ToString("X8"));
            }
            finally
            {
                ReleaseWriterLock();
            }
        }

        public override void HandleStage(ProcessStage stage, Process callee, ProcessOutput output)
        {
            if (stage == ProcessStage.Completed)
            {
                var saved = callee.Object as EntityLookup;
                // Only completed saves of EntityLookup objects restamp holders; other objects are
                // ignored.
                if (saved != null)
                {
                    string entity = saved.GetEntityName();
                    AcquireReaderLock();
                    try
                    {
                        if (holdersByEntity.ContainsKey(entity))
                        {
                            // The key check runs under the read lock, and the lock is upgraded
                            // only when there are holders to restamp. The downgrade in finally
                            // returns to read mode, so the outer ReleaseReaderLock still matches.
                            LockCookie cookie = UpgradeToWriterLock();
                            try
                            {
                                foreach (string holder in holdersByEntity[entity])
                                {
                                    if (!innerHashtable.ContainsKey(holder))
                                    {
                                        innerHashtable.Add(holder, DateTime.UtcNow.Ticks.ToString("X8"));
                                    }
                                    else
                                    {
                                        innerHashtable[holder] = DateTime.UtcNow.Ticks.ToString("X8");
                                    }
                                }
                            }
                            finally
                            {
                                DowngradeFromWriterLock(ref cookie);
                            }
                        }
                    }
                    finally
                    {
                        ReleaseReaderLock();
                    }
                }
            }
        }

        //Обработаемые задачи
        public override List<CommandInfo> GetProcesses()
        {
            var result = base.GetProcesses();
            // Example: a holder with entities X and Y adds six commands. An entity listed under
            // two holders is added once per holder.
            foreach (KeyValuePair<string, List<string>> holder in entitiesByHolder)
            {
                foreach (string entity in holder.Value)
                {
                    result.Add(new CommandInfo("KERNEL_INSERT", entity));
                    result.Add(new CommandInfo("KERNEL_UPDATE", entity));
                    result.Add(new CommandInfo("KERNEL_DELETE", entity));
                }
            }
            return result;
        }

        /// <summary>
        /// Inverts entitiesByHolder into holdersByEntity, adding each holder once per entity.
        /// </summary>
        protected override void RebuildIndex()
        {
            foreach (KeyValuePair<string, List<string>> holder in entitiesByHolder)
            {
                foreach (string entity in holder.Value)
                {
                    List<string> holders;
                    if (!holdersByEntity.TryGetValue(entity, out holders))
                    {
                        holders = new List<string>();
                        holders.Add(holder.Key);
                        holdersByEntity.Add(entity, holders);
                    }
                    else if (!holders.Contains(holder.Key))
                    {
                        holders.Add(holder.Key);
                    }
                }
            }
        }

        protected override void ClearIndex()
        {
            // Clears only the inverse index. entitiesByHolder and the stamps stay, so RebuildIndex
            // can refill the index from them.
            holdersByEntity.Clear();
        }
    }
}
