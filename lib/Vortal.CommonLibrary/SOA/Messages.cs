using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Vortal.CommonLibrary.BusinessTransactions;
using Vortal.CommonLibrary.Collections;
using Vortal.CommonLibrary.Common;
using ExecutionContext = Vortal.CommonLibrary.Common.ExecutionContext;

namespace Vortal.CommonLibrary.SOA
{
    /// <summary>Who calls a service operation, for which application and company, in which execution.</summary>
    public class RequestMessageInfo
    {
        public ApplicationNamesEnum ApplicationName { get; set; }
        public string CompanyCode { get; set; }
        public string UserCode { get; set; }
        public Guid ExecutionContextId { get; set; }
    }

    public abstract class RequestMessageBase
    {
        protected RequestMessageBase(RequestMessageInfo info)
        {
            Info = info ?? new RequestMessageInfo();
        }

        /// <summary>A request on behalf of the users, company and application of a business transaction.</summary>
        protected RequestMessageBase(BusinessTransaction businessTransaction)
            : this(new RequestMessageInfo
            {
                ApplicationName = businessTransaction.ClientApplicationName,
                CompanyCode = businessTransaction.LoggedCompanyCode,
                UserCode = businessTransaction.ResponsibleUser,
                ExecutionContextId = ExecutionContext.HasContext ? ExecutionContext.CurrentContext.UniqueId : Guid.Empty
            })
        {
        }

        public RequestMessageInfo Info { get; }
    }

    public abstract class ResponseMessageBase
    {
    }

    /// <summary>A list of data contracts (or ids) as messages carry it.</summary>
    public class CustomListDataContract<T>
    {
        public CustomList<T> Items { get; set; }

        public int Count => Items?.Count ?? 0;

        public void Add(T item)
        {
            (Items ?? (Items = new CustomList<T>())).Add(item);
        }

        public void AddRange(IEnumerable<T> items)
        {
            (Items ?? (Items = new CustomList<T>())).AddRange(items);
        }
    }

    /// <summary>The ids of an aggregation list: those it holds, and those a request adds or deletes.</summary>
    public class AggregationListDataContract
    {
        public CustomList<long> ExistingAggregationIds { get; set; }
        public CustomList<long> NewAggregationIds { get; set; }
        public CustomList<long> DeletedAggregationIds { get; set; }
    }

    internal interface ICompositionListDataContract
    {
        IEnumerable NewItems { get; }
        IEnumerable ExistingItems { get; }
        IEnumerable<long> DeletedIds { get; }
        void SetExisting(IEnumerable items);
    }

    /// <summary>The entities of a composition list: new ones to create, existing ones, ids of those to delete.</summary>
    public class CompositionListDataContract<TCreate, TUpdate> : ICompositionListDataContract
    {
        public CustomListDataContract<TCreate> NewEntities { get; set; }
        public CustomListDataContract<TUpdate> ExistingEntities { get; set; }
        public CustomListDataContract<long> DeletedEntities { get; set; }

        IEnumerable ICompositionListDataContract.NewItems => NewEntities?.Items ?? Enumerable.Empty<TCreate>();
        IEnumerable ICompositionListDataContract.ExistingItems => ExistingEntities?.Items ?? Enumerable.Empty<TUpdate>();
        IEnumerable<long> ICompositionListDataContract.DeletedIds => DeletedEntities?.Items ?? Enumerable.Empty<long>();

        void ICompositionListDataContract.SetExisting(IEnumerable items)
        {
            ExistingEntities = new CustomListDataContract<TUpdate> { Items = new CustomList<TUpdate>(items.Cast<TUpdate>()) };
        }
    }

    internal interface ICUDRequestMessage
    {
        IEnumerable CreateItems { get; }
        IEnumerable UpdateItems { get; }
        IEnumerable<long> DeleteIds { get; }
    }

    /// <summary>Entities to create, to update and ids of entities to delete, of one class.</summary>
    public abstract class CUDRequestMessage<TCreate, TUpdate> : RequestMessageBase, ICUDRequestMessage
    {
        protected CUDRequestMessage(RequestMessageInfo info) : base(info)
        {
        }

        public CustomListDataContract<TCreate> EntitiesToCreate { get; set; }
        public CustomListDataContract<TUpdate> EntitiesToUpdate { get; set; }
        public CustomListDataContract<long> EntitiesToDelete { get; set; }

        IEnumerable ICUDRequestMessage.CreateItems => EntitiesToCreate?.Items ?? Enumerable.Empty<TCreate>();
        IEnumerable ICUDRequestMessage.UpdateItems => EntitiesToUpdate?.Items ?? Enumerable.Empty<TUpdate>();
        IEnumerable<long> ICUDRequestMessage.DeleteIds => EntitiesToDelete?.Items ?? Enumerable.Empty<long>();
    }

    /// <summary>The entities as created and updated, with their ids and version numbers.</summary>
    public abstract class CUDResponseMessage<TData> : ResponseMessageBase
    {
        public CustomListDataContract<TData> CreatedEntities { get; set; }
        public CustomListDataContract<TData> UpdatedEntities { get; set; }
    }

    public abstract class GetAllRequestMessage : RequestMessageBase
    {
        protected GetAllRequestMessage(RequestMessageInfo info) : base(info)
        {
        }

        public bool GetAuditFields { get; set; }
    }

    public abstract class GetByIdRequestMessage : RequestMessageBase
    {
        protected GetByIdRequestMessage(RequestMessageInfo info) : base(info)
        {
        }

        public long Id { get; set; }
        public bool GetAuditFields { get; set; }
    }

    /// <summary>The answer of a query: null when it found nothing.</summary>
    public abstract class QueryResponseMessage<TResult> : ResponseMessageBase
    {
        public TResult QueryResult { get; set; }
    }
}
