using System;
using System.Collections.Generic;
using System.Threading;
using ExecutionContext = Vortal.CommonLibrary.Common.ExecutionContext;
using System.Transactions;
using Vortal.CommonLibrary.Common;
using Vortal.CommonLibrary.Entities;
using Vortal.CommonLibrary.Entities.Logging;
using Vortal.CommonLibrary.LatePersist;

namespace Vortal.CommonLibrary.BusinessTransactions
{
    /// <summary>
    /// A unit of business work. It is the current context of its thread while open; one opened inside
    /// another is enlisted in it. The outermost one hands its log, with the logs of the enlisted ones and
    /// of the entities they touched, to the LatePersister when it is disposed.
    /// </summary>
    public class BusinessTransaction : IDisposable
    {
        [ThreadStatic]
        private static BusinessTransaction _current;

        private static long _lastLogId;

        private readonly SessionInfo _sessionInfo;
        private readonly ApplicationInfo _applicationInfo;
        private readonly TransactionScope _scope;
        private readonly BTLog _log;
        private readonly Dictionary<string, object> _contextValues = new Dictionary<string, object>();
        private string _persistencePrefix;

        public BusinessTransaction(string name, ApplicationInfo applicationInfo, SessionInfo sessionInfo, ProcessInfo processInfo)
            : this(name, applicationInfo, sessionInfo, processInfo, true)
        {
        }

        /// <param name="useTransactionScope">Whether the work runs in a transaction scope of its own, completed when it succeeds.</param>
        public BusinessTransaction(string name, ApplicationInfo applicationInfo, SessionInfo sessionInfo, ProcessInfo processInfo, bool useTransactionScope)
        {
            Name = name;
            _applicationInfo = applicationInfo ?? new ApplicationInfo();
            _sessionInfo = sessionInfo ?? new SessionInfo();
            ProcessInfo = processInfo ?? new ProcessInfo();
            UniqueId = Guid.NewGuid();
            Messages = new BusinessTransactionMessages();
            ParentBusinessTransaction = _current;
            if (useTransactionScope)
                _scope = BaseEntity.CreateTransactionScope();
            _log = new BTLog
            {
                Id = Interlocked.Increment(ref _lastLogId),
                Name = name,
                ResponsibleUserName = ResponsibleUser,
                RepresentativeUserName = RepresentativeUser,
                ClientApplicationName = ClientApplicationName,
                ClientApplicationDateTime = ClientApplicationDateTime,
                ExecutionUniqueId = ExecutionContext.HasContext ? ExecutionContext.CurrentContext.UniqueId : Guid.Empty,
                Result = BTResultEnum.Successful
            };
            if (ParentBusinessTransaction != null)
            {
                _log.ParentTransactionId = ParentBusinessTransaction._log.Id;
                ParentBusinessTransaction._log.EnlistedTransactions.Add(_log);
            }
            State = BusinessTransactionState.Open;
            _current = this;
        }

        public static BusinessTransaction CurrentContext
        {
            get { return _current; }
        }

        public string Name { get; }
        public Guid UniqueId { get; }
        public ProcessInfo ProcessInfo { get; }
        public BusinessTransaction ParentBusinessTransaction { get; }
        public BusinessTransactionState State { get; private set; }
        public BusinessTransactionMessages Messages { get; }

        public string ResponsibleUser
        {
            get { return _sessionInfo.ResponsibleUser; }
        }

        public string RepresentativeUser
        {
            get { return _sessionInfo.RepresentativeUser; }
        }

        public string LoggedCompanyCode
        {
            get { return _sessionInfo.LoggedCompanyCode; }
        }

        public ApplicationNamesEnum ClientApplicationName
        {
            get { return _applicationInfo.ClientApplicationName; }
        }

        public DateTime ClientApplicationDateTime
        {
            get { return _applicationInfo.ClientApplicationDateTime; }
        }

        /// <summary>The prefix of the tables that the data layer writes and reads in this transaction (its parent's unless set).</summary>
        public string PersistencePrefix
        {
            get { return _persistencePrefix ?? ParentBusinessTransaction?.PersistencePrefix; }
            set { _persistencePrefix = value; }
        }

        /// <summary>Sets a session value: reads of the entities segmented by an attribute of that name filter on it.</summary>
        public void AddContextValue(string name, object value)
        {
            _contextValues[name] = value;
        }

        /// <summary>The session value of the name, set in this transaction or else in the one it is enlisted in.</summary>
        internal object GetContextValue(string name)
        {
            return _contextValues.TryGetValue(name, out object value) ? value : ParentBusinessTransaction?.GetContextValue(name);
        }

        /// <summary>Runs the work; a failure is logged and goes on to the caller.</summary>
        public void Execute()
        {
            try
            {
                ExecuteInternal();
            }
            catch (Exception ex)
            {
                Fail(ex);
                throw;
            }
        }

        /// <summary>Logs the failure that ends the work.</summary>
        internal void Fail(Exception ex)
        {
            _log.Result = BTResultEnum.Failed;
            _log.FailureReason = ex.Message;
            _log.DetailedFailureReason = ex.ToString();
        }

        /// <summary>The work of a derived transaction; a plain one is used as a context around work done in place.</summary>
        protected virtual void ExecuteInternal()
        {
        }

        /// <summary>Notes what the data layer did to an entity inside this transaction.</summary>
        internal void LogNIE(BaseEntity entity, NIEActionEnum action, int versionNumber, bool isRoot)
        {
            _log.RelatedNIEs.Add(new NIELog
            {
                BTLogId = _log.Id,
                NIEClassName = entity.ClassName,
                NIEId = entity.Id,
                NIEVersionNumber = versionNumber,
                NIENickname = entity.GetNickName(),
                Action = action,
                IndexState = NIELogIndexStateEnum.CurrentPremodification,
                IsRoot = isRoot
            });
        }

        public void Dispose()
        {
            if (State == BusinessTransactionState.Disposed)
                return;
            State = BusinessTransactionState.Disposed;
            _current = ParentBusinessTransaction;
            if (Transaction.Current?.TransactionInformation.Status == TransactionStatus.Aborted)
                _log.Result = BTResultEnum.Failed;
            bool failed = _log.Result == BTResultEnum.Failed;
            foreach (NIELog nie in _log.RelatedNIEs)
                nie.ActionResult = failed ? NIEActionResultEnum.Discarded : NIEActionResultEnum.Persisted;
            if (failed)
                Discard(_log.EnlistedTransactions);
            if (_scope != null)
            {
                if (!failed)
                    _scope.Complete();
                _scope.Dispose();
            }
            if (ParentBusinessTransaction == null)
                LatePersister.Add(UniqueId.ToString(), _log);
        }

        /// <summary>Marks discarded the NIEs of enlisted transactions, whose work a failure of the one they are enlisted in rolled back.</summary>
        private static void Discard(IEnumerable<BTLog> enlisted)
        {
            foreach (BTLog log in enlisted)
            {
                foreach (NIELog nie in log.RelatedNIEs)
                    nie.ActionResult = NIEActionResultEnum.Discarded;
                Discard(log.EnlistedTransactions);
            }
        }
    }
}
