/*
 * Two generic business transactions each wrap one entity. The constructor stores the entity and
 * names the transaction "Save" or "Delete" followed by the entity's class name. ExecuteInternal,
 * run by the base Execute, then calls Persist or Delete on that entity.
 */
using Vortal.CommonLibrary.Entities;

namespace Vortal.CommonLibrary.BusinessTransactions
{
    /// <summary>Persists one entity, with its compositions, as a business transaction.</summary>
    public class SaveBaseEntityBusinessTransaction<T> : BusinessTransaction where T : BaseEntity
    {
        private readonly T _entity;

        public SaveBaseEntityBusinessTransaction(T entity, ApplicationInfo applicationInfo, SessionInfo sessionInfo, ProcessInfo processInfo)
            : base("Save" + typeof(T).Name, applicationInfo, sessionInfo, processInfo)
        {
            _entity = entity;
        }

        protected override void ExecuteInternal()
        {
            // The four-argument base constructor opens a transaction scope, so this write is
            // committed only if Dispose finds no failure.
            _entity.Persist();
        }
    }

    /// <summary>Deletes one entity, with its compositions, as a business transaction.</summary>
    public class DeleteBaseEntityBusinessTransaction<T> : BusinessTransaction where T : BaseEntity
    {
        private readonly T _entity;

        public DeleteBaseEntityBusinessTransaction(T entity, ApplicationInfo applicationInfo, SessionInfo sessionInfo, ProcessInfo processInfo)
            : base("Delete" + typeof(T).Name, applicationInfo, sessionInfo, processInfo)
        {
            _entity = entity;
        }

        protected override void ExecuteInternal()
        {
            // A Delete that throws is logged as a failure by Execute, so Dispose rolls the scope
            // back.
            _entity.Delete();
        }
    }
}
