using Vortal.CommonLibrary.Entities;
using Vortal.CommonLibrary.Entities.Dal;

namespace Vortal.CommonLibrary.BusinessTransactions
{
    /// <summary>The entities that a CUD business transaction creates, updates and deletes.</summary>
    public class CUDBusinessTransactionInput<T> where T : BaseEntity
    {
        public EntityList<T> EntitiesToCreate { get; set; }
        public EntityList<T> EntitiesToUpdate { get; set; }
        public EntityList<T> EntitiesToDelete { get; set; }
    }

    /// <summary>
    /// What every generated CUD business transaction does: saves the entities to create and those to
    /// update, each list as a list save, and deletes the entities to delete.
    /// </summary>
    public class CUDBusinessTransaction<T> : BusinessTransaction where T : BaseEntity
    {
        /// <summary>
        /// The transaction's name is "CUD" plus the entity class name, e.g. "CUDHouse".
        /// </summary>
        protected CUDBusinessTransaction(ApplicationInfo applicationInfo, SessionInfo sessionInfo, ProcessInfo processInfo)
            : base("CUD" + typeof(T).Name, applicationInfo, sessionInfo, processInfo)
        {
        }

        public CUDBusinessTransactionInput<T> Input { get; set; }

        /// <summary>
        /// Input must be set. Creates run first, then updates, then deletes, and a null list is
        /// skipped.
        /// </summary>
        protected override void ExecuteInternal()
        {
            if (Input.EntitiesToCreate != null)
                DataLayer.Save(Input.EntitiesToCreate);
            if (Input.EntitiesToUpdate != null)
                DataLayer.Save(Input.EntitiesToUpdate);
            if (Input.EntitiesToDelete != null)
                foreach (T entity in Input.EntitiesToDelete)
                    entity.Delete();
        }
    }
}
