using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using Vortal.CommonLibrary.MvcLib.TreeModel;
using Vortal.CommonLibrary.SOA;

namespace Vortal.CommonLibrary.MvcLib.Models
{
    /// <summary>
    /// Moves models to and from the data contracts of a service, node by node of the same name as the
    /// contract's property, and persists and reads models through the service's generated operations
    /// ("CUD[Entity]", "[Entity]GetById").
    /// </summary>
    public static class ModelAdapter
    {
        /// <summary>The model updated in place (or a new one, when none is given) from a contract; null for no contract.</summary>
        public static TModel Transform<TModel>(TModel model, object contract) where TModel : ModelBase
        {
            return (TModel)Transform(model, contract, typeof(TModel));
        }

        internal static ModelBase Transform(ModelBase model, object contract, Type modelType)
        {
            if (contract == null)
                return null;
            if (model == null)
                model = (ModelBase)Activator.CreateInstance(ModelTypeFor(contract.GetType(), modelType));
            foreach (PropertyInfo source in contract.GetType().GetProperties())
            {
                object value = source.GetValue(contract);
                if (source.Name == "AuditFields")
                    model.AuditFields = value == null ? null : new AuditFieldsModelValueNode(Copy(value, new AuditFieldsModel()));
                else if (model.GetType().GetProperty(source.Name)?.GetValue(model) is Node node)
                    node.FromContract(value);
            }
            model.MarkClean();
            return model;
        }

        /// <summary>The list of model value nodes updated (or a new one, when none is given) from a list contract; null when it lists nothing.</summary>
        public static NodeBase<TValueNode> Transform<TValueNode, TModel>(NodeBase<TValueNode> nodes, object contract)
            where TValueNode : ModelValueNode<TModel>, new() where TModel : class
        {
            var collection = new ModelValueNodeCollection<TValueNode, TModel>();
            collection.Load(nodes);
            collection.FromContract(contract);
            return collection.Value;
        }

        /// <summary>The contract of the given type (the model's own class, for an interface) that the model's nodes fill; temporary (negative) ids go as none, read-only audit fields not at all.</summary>
        public static object ToDataContract(ModelBase model, Type contractType)
        {
            if (contractType.IsInterface)
                contractType = ClassOf(contractType, model.EntityName + "DataContract");
            object contract = Activator.CreateInstance(contractType);
            foreach (PropertyInfo target in contractType.GetProperties().Where(p => p.CanWrite && p.Name != "AuditFields"))
            {
                if (!(model.GetType().GetProperty(target.Name)?.GetValue(model) is Node node))
                    continue;
                object value = node.ToContract(target.PropertyType);
                if (target.Name.EndsWith("Id") && value is long id && id < 0)
                    value = Nullable.GetUnderlyingType(target.PropertyType) == null ? (object)0L : null;
                target.SetValue(contract, value);
            }
            return contract;
        }

        /// <summary>Creates the model through the service, or updates it when it is not new, and takes back what the service answers.</summary>
        public static void Persist(ModelBase model, object client, RequestMessageInfo info)
        {
            object request = Request(client, "CUD" + model.EntityName + "RequestMessage", info);
            PropertyInfo entities = request.GetType().GetProperty(model.IsNew ? "EntitiesToCreate" : "EntitiesToUpdate");
            object list = Activator.CreateInstance(entities.PropertyType);
            list.GetType().GetMethod("Add").Invoke(list, new[] { ToDataContract(model, entities.PropertyType.GetGenericArguments()[0]) });
            entities.SetValue(request, list);
            object response = Call(client, "CUD" + model.EntityName, request);
            object answered = response.GetType().GetProperty(model.IsNew ? "CreatedEntities" : "UpdatedEntities").GetValue(response);
            Transform(model, ((IList)answered.GetType().GetProperty("Items").GetValue(answered))[0], model.GetType());
        }

        /// <summary>Deletes the model's entity through the service.</summary>
        public static void Delete(ModelBase model, object client, RequestMessageInfo info)
        {
            object request = Request(client, "CUD" + model.EntityName + "RequestMessage", info);
            var ids = new CustomListDataContract<long>();
            ids.Add(model.Id.Value.GetValueOrDefault());
            Call(client, "CUD" + model.EntityName, request.With("EntitiesToDelete", ids));
        }

        /// <summary>The model of the entity with the id, read through the service; null when there is none.</summary>
        public static TModel GetById<TModel>(object client, RequestMessageInfo info, long id) where TModel : ModelBase
        {
            string entity = ((ModelBase)Activator.CreateInstance(typeof(TModel))).EntityName;
            object request = Request(client, entity + "GetByIdRequestMessage", info).With("Id", id);
            object response = Call(client, entity + "GetById", request);
            return Transform<TModel>(null, response.GetType().GetProperty("QueryResult").GetValue(response));
        }

        private static object Request(object client, string name, RequestMessageInfo info)
        {
            Type type = client.GetType().Assembly.GetTypes().Single(t => t.Name == name && t.Namespace == client.GetType().Namespace);
            return Activator.CreateInstance(type, info);
        }

        private static object Call(object client, string operation, object request)
        {
            try
            {
                return client.GetType().GetMethod(operation).Invoke(client, new[] { request });
            }
            catch (TargetInvocationException ex)
            {
                throw ex.InnerException;
            }
        }

        /// <summary>The model class of a contract where the declared one is an interface: "[Entity]Model" for "[Entity]DataContract".</summary>
        private static Type ModelTypeFor(Type contractType, Type declared)
        {
            if (!declared.IsInterface && !declared.IsAbstract)
                return declared;
            return ClassOf(declared, contractType.Name.Replace("DataContract", "Model"));
        }

        /// <summary>The class of the name that implements an interface (or derives from an abstract class), from the assembly that declares it.</summary>
        private static Type ClassOf(Type declared, string name)
        {
            return declared.Assembly.GetTypes().First(t => t.Name == name && declared.IsAssignableFrom(t));
        }

        private static AuditFieldsModel Copy(object contract, AuditFieldsModel model)
        {
            foreach (PropertyInfo property in typeof(AuditFieldsModel).GetProperties())
                ((Node)property.GetValue(model)).FromContract(contract.GetType().GetProperty(property.Name).GetValue(contract));
            return model;
        }
    }
}
