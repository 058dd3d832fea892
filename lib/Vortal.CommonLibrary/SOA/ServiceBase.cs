using System;
using System.Collections;
using System.Linq;
using System.Runtime.CompilerServices;
using Vortal.CommonLibrary.BusinessTransactions;
using Vortal.CommonLibrary.Collections;
using Vortal.CommonLibrary.Entities;
using Vortal.CommonLibrary.Entities.Logging;
using Vortal.CommonLibrary.LatePersist;
using ExecutionContext = Vortal.CommonLibrary.Common.ExecutionContext;

namespace Vortal.CommonLibrary.SOA
{
    /// <summary>
    /// The base of a service: each operation runs in the execution context of its request and in a business
    /// transaction named after the service and the operation, on behalf of the request's user, company and
    /// application; the service logs each execution.
    /// </summary>
    public abstract class ServiceBase
    {
        /// <summary>The prefix of the operations' names, e.g. "MDAUnitTests.Test".</summary>
        protected abstract string Name { get; }

        protected TResponse Run<TResponse>(RequestMessageBase request, Func<TResponse> operation, [CallerMemberName] string operationName = null)
        {
            string name = Name + "." + operationName;
            ExecutionContext context = ExecutionContext.HasContext ? null
                : new ExecutionContext(request.Info.ExecutionContextId == Guid.Empty ? Guid.NewGuid() : request.Info.ExecutionContextId);
            try
            {
                LatePersister.Add(Guid.NewGuid().ToString(), new ServiceOperationExecutionLog { Name = name, ExecutionUniqueId = ExecutionContext.CurrentContext.UniqueId });
                var applicationInfo = new ApplicationInfo { ClientApplicationName = request.Info.ApplicationName, ClientApplicationDateTime = DateTime.UtcNow };
                var sessionInfo = new SessionInfo { ResponsibleUser = request.Info.UserCode, LoggedCompanyCode = request.Info.CompanyCode };
                using (var transaction = new OperationBusinessTransaction<TResponse>(name, applicationInfo, sessionInfo, operation))
                {
                    transaction.Execute();
                    return transaction.Response;
                }
            }
            finally
            {
                context?.Dispose();
            }
        }

        /// <summary>Creates, updates and deletes entities of one class as a CUD request asks, answering them as persisted.</summary>
        protected static TResponse Cud<TEntity, TData, TResponse>(object request)
            where TEntity : BaseEntity, new() where TResponse : CUDResponseMessage<TData>, new() where TData : class
        {
            var cud = (ICUDRequestMessage)request;
            var response = new TResponse();
            var created = new EntityList<TEntity>();
            foreach (object contract in cud.CreateItems)
            {
                var entity = new TEntity();
                DataContractMapper.Apply(contract, entity);
                created.Add(entity);
            }
            var updated = new EntityList<TEntity>();
            foreach (object contract in cud.UpdateItems)
            {
                TEntity entity = Repository<TEntity>().GetById((long)contract.GetType().GetProperty("Id").GetValue(contract));
                DataContractMapper.Apply(contract, entity);
                updated.Add(entity);
            }
            Repository<TEntity>().Save(new EntityList<TEntity>(created.Concat(updated)));
            foreach (long id in cud.DeleteIds)
                Repository<TEntity>().GetById(id)?.Delete();
            if (created.Count > 0)
                response.CreatedEntities = List<TEntity, TData>(created);
            if (updated.Count > 0)
                response.UpdatedEntities = List<TEntity, TData>(updated);
            return response;
        }

        protected static Repository<TEntity> Repository<TEntity>() where TEntity : BaseEntity, new()
        {
            return (Repository<TEntity>)Entities.Repository.For(typeof(TEntity));
        }

        /// <summary>The entities as data contracts; null when there are none, as a query that found nothing answers.</summary>
        protected static CustomListDataContract<TData> List<TEntity, TData>(IEnumerable entities) where TData : class
        {
            var items = new CustomList<TData>(entities.Cast<BaseEntity>().Select(DataContractMapper.ToDataContract<TData>));
            return items.Count == 0 ? null : new CustomListDataContract<TData> { Items = items };
        }

        private sealed class OperationBusinessTransaction<TResponse> : BusinessTransaction
        {
            private readonly Func<TResponse> _operation;

            public OperationBusinessTransaction(string name, ApplicationInfo applicationInfo, SessionInfo sessionInfo, Func<TResponse> operation)
                : base(name, applicationInfo, sessionInfo, new ProcessInfo())
            {
                _operation = operation;
            }

            public TResponse Response { get; private set; }

            protected override void ExecuteInternal()
            {
                Response = _operation();
            }
        }
    }

    /// <summary>
    /// The client of a service that runs in this process: it logs each call and hands the request, with the
    /// caller's execution context, to the service.
    /// </summary>
    public abstract class ServiceClientBase<TService> : IDisposable where TService : class, new()
    {
        private TService _service = new TService();

        /// <summary>The prefix of the operations' names, e.g. "MDAUnitTests.Test".</summary>
        protected abstract string Name { get; }

        protected TResponse Call<TResponse>(RequestMessageBase request, Func<TService, TResponse> operation, [CallerMemberName] string operationName = null)
        {
            if (request.Info.ExecutionContextId == Guid.Empty)
                request.Info.ExecutionContextId = ExecutionContext.HasContext ? ExecutionContext.CurrentContext.UniqueId : Guid.NewGuid();
            LatePersister.Add(Guid.NewGuid().ToString(), new ServiceOperationCallLog { Name = Name + "." + operationName, ExecutionUniqueId = request.Info.ExecutionContextId });
            if (_service == null)
                throw new ObjectDisposedException(GetType().Name);
            return operation(_service);
        }

        /// <summary>Closes the client: it calls the service no more.</summary>
        public void Dispose()
        {
            _service = default(TService);
        }
    }
}
