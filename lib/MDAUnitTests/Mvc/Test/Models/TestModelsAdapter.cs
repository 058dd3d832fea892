/*
 * Connects the Test package's models to the TestService and hands every conversion and service
 * call to ModelAdapter. The Transform overloads that take a model and a contract pass both to
 * ModelAdapter.Transform and return its result. The extension methods turn a model into the
 * contract type a request needs through Contract<TContract>. Persist, Delete and GetById each open
 * a new TestServiceClient for a single call and dispose of it afterwards. Each of these calls
 * sends a RequestMessageInfo built from the current user.
 */
using MDAUnitTests.Services.Contracts.Test;
using Vortal.CommonLibrary.Common;
using Vortal.CommonLibrary.MvcLib.Models;
using Vortal.CommonLibrary.MvcLib.STS;
using Vortal.CommonLibrary.MvcLib.TreeModel;
using Vortal.CommonLibrary.SOA;

namespace MDAUnitTests.Mvc.Test.Models
{
    /// <summary>Transforms the Test package's models to and from the TestService's data contracts, and persists them through it.</summary>
    public static class TestModelsAdapter
    {
        public static AggregatedEntityModel Transform(AggregatedEntityModel model, AggregatedEntityDataContract contract) => ModelAdapter.Transform(model, contract);
        public static RootEntityModel Transform(RootEntityModel model, RootEntityDataContract contract) => ModelAdapter.Transform(model, contract);
        public static HouseModel Transform(HouseModel model, HouseDataContract contract) => ModelAdapter.Transform(model, contract);
        public static HusbandModel Transform(HusbandModel model, HusbandDataContract contract) => ModelAdapter.Transform(model, contract);
        public static WifeModel Transform(WifeModel model, WifeDataContract contract) => ModelAdapter.Transform(model, contract);
        public static SampleEntityModel Transform(SampleEntityModel model, SampleEntityDataContract contract) => ModelAdapter.Transform(model, contract);
        public static HousesForSaleQueryResultSetModel Transform(HousesForSaleQueryResultSetModel model, HousesForSaleQueryResultSetDataContract contract) => ModelAdapter.Transform(model, contract);

        /// <summary>
        /// The type arguments are written out as the node type and the ITestEntityModel value it
        /// wraps. This overload handles a tree of mixed entities rather than one model.
        /// </summary>
        public static NodeBase<ITestEntityModelValueNode> Transform(NodeBase<ITestEntityModelValueNode> nodes, CustomListDataContract<ITestEntityDataContract> contract) =>
            ModelAdapter.Transform<ITestEntityModelValueNode, ITestEntityModel>(nodes, contract);

        /// <summary>
        /// RootEntityModel is the only model here with a conversion to its full data contract. The
        /// other models convert only to their create or update contracts.
        /// </summary>
        public static RootEntityDataContract Transform(this RootEntityModel model) => Contract<RootEntityDataContract>(model);

        /// <summary>
        /// Create contracts are offered for five models: AggregatedEntity, RootEntity, House,
        /// Husband and Wife.
        /// </summary>
        public static AggregatedEntityCreateDataContract TransformToCreate(this AggregatedEntityModel model) => Contract<AggregatedEntityCreateDataContract>(model);
        public static RootEntityCreateDataContract TransformToCreate(this RootEntityModel model) => Contract<RootEntityCreateDataContract>(model);
        public static HouseCreateDataContract TransformToCreate(this HouseModel model) => Contract<HouseCreateDataContract>(model);
        public static HusbandCreateDataContract TransformToCreate(this HusbandModel model) => Contract<HusbandCreateDataContract>(model);
        public static WifeCreateDataContract TransformToCreate(this WifeModel model) => Contract<WifeCreateDataContract>(model);

        /// <summary>
        /// Update contracts are offered only for RootEntity and Husband.
        /// </summary>
        public static RootEntityUpdateDataContract TransformToUpdate(this RootEntityModel model) => Contract<RootEntityUpdateDataContract>(model);
        public static HusbandUpdateDataContract TransformToUpdate(this HusbandModel model) => Contract<HusbandUpdateDataContract>(model);

        internal static void Persist(ModelBase model)
        {
            // The using block disposes of the client once the single call returns, and also when
            // the call throws. A client is therefore never shared between calls.
            using (var client = new TestServiceClient())
                ModelAdapter.Persist(model, client, RequestInfo());
        }

        internal static void Delete(ModelBase model)
        {
            using (var client = new TestServiceClient())
                ModelAdapter.Delete(model, client, RequestInfo());
        }

        /// <summary>
        /// TModel must derive from ModelBase, and ModelAdapter is told which model type to return
        /// for the given id.
        /// </summary>
        internal static TModel GetById<TModel>(long id) where TModel : ModelBase
        {
            using (var client = new TestServiceClient())
                return ModelAdapter.GetById<TModel>(client, RequestInfo(), id);
        }

        /// <summary>
        /// ModelAdapter.ToDataContract is asked for the contract type, and its result is then cast.
        /// An object of another type makes the cast throw InvalidCastException.
        /// </summary>
        private static TContract Contract<TContract>(ModelBase model) => (TContract)ModelAdapter.ToDataContract(model, typeof(TContract));

        /// <summary>A request on behalf of the current user.</summary>
        private static RequestMessageInfo RequestInfo()
        {
            // CurrentUserContext may be null. In that case the ?. operators yield null, and both
            // codes fall back to the system settings. The same fallback applies to each code on
            // its own when a user exists but that code is null. For example, a user with UserCode
            // set and CompanyCode null sends that UserCode with CommonSettings.SystemCompanyCode.
            UserContext user = UserContext.CurrentUserContext;
            return new RequestMessageInfo
            {
                ApplicationName = CommonSettings.ApplicationName,
                CompanyCode = user?.CompanyCode ?? CommonSettings.SystemCompanyCode,
                UserCode = user?.UserCode ?? CommonSettings.SystemUserCode
            };
        }
    }
}
