/*
 * Checks that the framework writes the expected log records when work runs through an MVC
 * controller, a service client, a repository or business transactions (BTs). The records are MVC
 * request, service operation call and execution, BT, stored procedure and NIE logs. Each test runs
 * the work, then reads the records back with LatePersister.GetAll<T>() and compares names,
 * execution ids, result set shapes, states and failure details with the values it supplied.
 * LatePersister is shared across the phases of a test. Tests call Clear between phases so that a
 * count such as one stored procedure log refers only to the latest phase. Where a phase skips
 * Clear, an unchanged count shows that the phase added no record. Four private helpers at the end
 * filter NIE logs and compare BT and NIE fields.
 */
using MDAUnitTests.Entities.Test.BusinessTransactions;
using MDAUnitTests.Entities;
using MDAUnitTests.Entities.Test;
using MDAUnitTests.Services.Contracts;
using MDAUnitTests.Services.Contracts.Test;
using Moq;
using NUnit.Framework;
using System;
using System.Linq;
using System.Transactions;
using System.Web.Routing;
using Vortal.CommonLibrary.BusinessTransactions;
using Vortal.CommonLibrary.Collections;
using Vortal.CommonLibrary.Common;
using Vortal.CommonLibrary.Entities;
using Vortal.CommonLibrary.Entities.Logging;
using Vortal.CommonLibrary.LatePersist;
using Vortal.CommonLibrary.MvcLib;
using Vortal.CommonLibrary.MvcLib.StaticContent;
using Vortal.CommonLibrary.SOA;

namespace QuateZo.Tests
{
    /// <summary>
    /// Groups the logging tests. Every assertion on a log record runs only after the request has
    /// been cleaned up or the transaction disposed, because the records are read from LatePersister
    /// afterwards.
    /// </summary>
    [TestFixture]
    public class LoggingTests : BaseTest
    {
        [Test]
        public void MVCRequestLogCreation()
        {
            // The mock has no setups, so under Moq's default loose behaviour any member the
            // controller calls on it returns a default value.
            var staticContentHelper = new Mock<IStaticContentHelper>();
            var controller = new LoggingTestsController(staticContentHelper.Object);
            // Before Initialize the test expects no execution context at all, so the UniqueId
            // captured later can only belong to this request.
            Assert.IsNull(ExecutionContext.CurrentContext);
            Assert.IsFalse(ExecutionContext.HasContext);
            // Initialize is what creates the current execution context; the next assertion checks
            // that it now exists.
            MVCApplicationBase.Initialize();
            Assert.IsNotNull(ExecutionContext.CurrentContext);
            RequestContext requestContext = Helper.MockForTesting(controller, "LoggingTests", "CallService", "QueryStringKey=Value");
            ((System.Web.Mvc.IController)controller).Execute(requestContext);
            // The id is read before CleanUp. Every one of the five log records is expected to
            // carry this value as ExecutionUniqueId.
            var contextUnique = ExecutionContext.CurrentContext.UniqueId;
            MVCApplicationBase.CleanUp(requestContext.HttpContext.Request.Url.GetLeftPart(UriPartial.Path), requestContext.HttpContext.Request.Url.Query);
            // The records are read only after CleanUp. The test expects at least one record of
            // each of the five log types.
            MVCRequestLog mvcLog = LatePersister.GetAll<MVCRequestLog>().First();
            ServiceOperationCallLog soCallLog = LatePersister.GetAll<ServiceOperationCallLog>().First();
            ServiceOperationExecutionLog soExecLog = LatePersister.GetAll<ServiceOperationExecutionLog>().First();
            BTLog btLog = LatePersister.GetAll<BTLog>().First();
            StoredProcedureLog spLog = LatePersister.GetAll<StoredProcedureLog>().First();
            
            Assert.IsNotNull(mvcLog);
            Assert.AreEqual(contextUnique, mvcLog.ExecutionUniqueId);
            Assert.AreEqual("http://localhost/LoggingTests/CallService", mvcLog.Url);
            Assert.AreEqual("?QueryStringKey=Value", mvcLog.Querystring);

            // The service call, its execution, the BT and the stored procedure records all share
            // the request's execution id. This shows the id flows from the MVC request down
            // through every layer the action touches.
            Assert.IsNotNull(soCallLog);
            Assert.AreEqual(contextUnique, soCallLog.ExecutionUniqueId);

            Assert.IsNotNull(soExecLog);
            Assert.AreEqual(contextUnique, soExecLog.ExecutionUniqueId);

            Assert.IsNotNull(btLog);
            Assert.AreEqual(contextUnique, btLog.ExecutionUniqueId);

            Assert.IsNotNull(spLog);
            Assert.AreEqual(contextUnique, spLog.ExecutionUniqueId);
        }

        [Test]
        public void ServiceCallLog()
        {
            // The using block disposes the client after the assertions, which run inside it.
            using (TestServiceClient svcClient = new TestServiceClient())
            {                
                // A fresh Guid is sent as ExecutionContextId. Every log read below is expected to
                // carry it as ExecutionUniqueId, so an id supplied by the caller replaces any
                // generated one.
                SampleQuerySingleRequestMessage request = new SampleQuerySingleRequestMessage(new RequestMessageInfo()
                {
                    ApplicationName = CommonSettings.ApplicationName,
                    UserCode = CommonSettings.SystemUserCode,
                    ExecutionContextId = Guid.NewGuid(),
                    CompanyCode = CommonSettings.SystemCompanyCode
                });
                // One call is expected to produce one record of each of the four log types read
                // below.
                svcClient.SampleQuerySingle(request);
                var soCallLog = LatePersister.GetAll<ServiceOperationCallLog>().First();
                var soExecLog = LatePersister.GetAll<ServiceOperationExecutionLog>().First();
                var btLog = LatePersister.GetAll<BTLog>().First();
                var spLog = LatePersister.GetAll<StoredProcedureLog>().First();

                Assert.IsNotNull(soCallLog);
                // Service, execution and BT logs are all expected to use the operation's full
                // name. The stored procedure log instead carries the bracketed procedure name
                // checked further down.
                Assert.AreEqual("MDAUnitTests.Test.SampleQuerySingle", soCallLog.Name);
                Assert.AreEqual(request.Info.ExecutionContextId, soCallLog.ExecutionUniqueId);

                Assert.IsNotNull(soExecLog);
                Assert.AreEqual("MDAUnitTests.Test.SampleQuerySingle", soExecLog.Name);
                Assert.AreEqual(request.Info.ExecutionContextId, soExecLog.ExecutionUniqueId);

                Assert.IsNotNull(btLog);
                Assert.AreEqual("MDAUnitTests.Test.SampleQuerySingle", btLog.Name);
                Assert.AreEqual(request.Info.ExecutionContextId, btLog.ExecutionUniqueId);

                Assert.IsNotNull(spLog);
                Assert.AreEqual("[dbo].[SampleEntitySampleQuerySingle]", spLog.Name);
                Assert.AreEqual(request.Info.ExecutionContextId, spLog.ExecutionUniqueId);

                Assert.IsNotNull(btLog);
            }
        }

        [Test]
        public void GetCustomAndList()
        {
            // Two entities, "Name" and "Name2", are saved first so that the list query later has
            // rows to return.
            SampleEntity ent = new SampleEntity()
            {
                Name = "Name"
            };
            // The same variable holds each save transaction in turn. Each one is disposed by its
            // own using block before the next is created.
            SaveBaseEntityBusinessTransaction<SampleEntity> bt = null;
            SampleEntity currEnt = ent;
            ApplicationInfo appProps = new ApplicationInfo()
            {
                ClientApplicationName = CommonSettings.ApplicationName,
                ClientApplicationDateTime = DateTime.UtcNow
            };
            {
                // Both saves run as the system user and company from CommonSettings.
                SessionInfo userProps = new SessionInfo();

                userProps.ResponsibleUser = CommonSettings.SystemUserCode;
                userProps.LoggedCompanyCode = CommonSettings.SystemCompanyCode;

                // Execute runs inside using, so the transaction is disposed, and its logs are
                // written, before the next entity is prepared.
                using (bt = new SaveBaseEntityBusinessTransaction<SampleEntity>(currEnt, appProps, userProps, new ProcessInfo()))
                {
                    bt.Execute();
                }
            }

            ent = new SampleEntity()
            {
                Name = "Name2"
            };
            currEnt = ent;
            appProps = new ApplicationInfo()
            {
                ClientApplicationName = CommonSettings.ApplicationName,
                ClientApplicationDateTime = DateTime.UtcNow
            };
            {
                SessionInfo userProps = new SessionInfo();

                userProps.ResponsibleUser = CommonSettings.SystemUserCode;
                userProps.LoggedCompanyCode = CommonSettings.SystemCompanyCode;
                using (bt = new SaveBaseEntityBusinessTransaction<SampleEntity>(currEnt, appProps, userProps, new ProcessInfo()))
                {
                    bt.Execute();
                }
            }

            // Clear drops the logs from the two saves, so the single stored procedure log counted
            // next belongs only to SampleQuerySingle.
            LatePersister.Clear();
            // The repository is called directly, outside any BT created by the test, and it is
            // still expected to log its stored procedure call.
            SampleEntity.Repository.SampleQuerySingle();

            var qList = LatePersister.GetAll<StoredProcedureLog>();
            Assert.IsNotNull(qList);
            // The expected shape is one procedure log holding one result set of 1 row by 18
            // columns.
            Assert.AreEqual(1, qList.Count());
            Assert.IsNotNull(qList.Last().ResultSets);
            Assert.AreEqual(1, qList.Last().ResultSets.Count);
            var resultSet = qList.Last().ResultSets.First();
            Assert.AreEqual(1, resultSet.RowsReturned);
            Assert.AreEqual(18, resultSet.ColumnsReturned);

            // Clear again, so the list query's log is the only stored procedure log present.
            LatePersister.Clear();
            SampleEntity.Repository.SampleQueryList();

            qList = LatePersister.GetAll<StoredProcedureLog>();
            Assert.IsNotNull(qList);
            Assert.AreEqual(1, qList.Count());
            Assert.IsNotNull(qList.Last().ResultSets);
            Assert.AreEqual(1, qList.Last().ResultSets.Count);
            resultSet = qList.Last().ResultSets.First();
            // The list query is expected to return 2 rows, one per entity saved above, with the
            // same 18 columns as the single query.
            Assert.AreEqual(2, resultSet.RowsReturned);
            Assert.AreEqual(18, resultSet.ColumnsReturned);
        }

        [Test]
        public void InsertUpdateDelete()
        {
            // One entity goes through four phases: insert, a save with no changes, a save after a
            // change, and a delete. The logs are checked after each phase.
            SampleEntity ent = new SampleEntity()
            {
                Name = "Name"
            };
            SaveBaseEntityBusinessTransaction<SampleEntity> bt = null;
            SampleEntity currEnt = ent;
            ApplicationInfo appProps = new ApplicationInfo()
            {
                ClientApplicationName = CommonSettings.ApplicationName,
                ClientApplicationDateTime = DateTime.UtcNow
            };
            {
                SessionInfo userProps = new SessionInfo();

                userProps.ResponsibleUser = CommonSettings.SystemUserCode;
                userProps.LoggedCompanyCode = CommonSettings.SystemCompanyCode;

                // The entity is new, so this save performs an insert.
                using (bt = new SaveBaseEntityBusinessTransaction<SampleEntity>(currEnt, appProps, userProps, new ProcessInfo()))
                {
                    bt.Execute();
                }
                {
                    // After the insert, the test expects one stored procedure log with one result
                    // set of 1 row by 1 column.
                    var btLog = LatePersister.GetAll<BTLog>().First();
                    var qList = LatePersister.GetAll<StoredProcedureLog>();
                    Assert.IsNotNull(btLog);
                    Assert.IsNotNull(qList);
                    Assert.AreEqual(1, qList.Count());
                    Assert.IsNotNull(qList.First().ResultSets);
                    Assert.AreEqual(1, qList.First().ResultSets.Count);
                    var qR = qList.First().ResultSets.First();
                    Assert.AreEqual(1, qR.RowsReturned);
                    Assert.AreEqual(1, qR.ColumnsReturned);
                    // Execute updates the entity in place: it is no longer new and its
                    // VersionNumber becomes 1.
                    Assert.IsFalse(ent.IsNew);
                    Assert.AreEqual(1, ent.VersionNumber);
                };
            }

            {
                // The same entity instance is saved again unchanged. LatePersister is not cleared
                // first, so the insert's logs are still present.
                SaveBaseEntityBusinessTransaction<SampleEntity> updBt = null;
                currEnt = ent;
                appProps = new ApplicationInfo()
                {
                    ClientApplicationName = CommonSettings.ApplicationName,
                    ClientApplicationDateTime = DateTime.UtcNow
                };
                {
                    SessionInfo userProps = new SessionInfo();
                    userProps.ResponsibleUser = CommonSettings.SystemUserCode;
                    userProps.LoggedCompanyCode = CommonSettings.SystemCompanyCode;
                    using (updBt = new SaveBaseEntityBusinessTransaction<SampleEntity>(currEnt, appProps, userProps, new ProcessInfo()))
                    {
                        updBt.Execute();
                    }
                    var btLog = LatePersister.GetAll<BTLog>().First();
                    var qList = LatePersister.GetAll<StoredProcedureLog>();
                    Assert.IsNotNull(btLog);
                    Assert.IsNotNull(qList);
                    // The count stays at 1, and that one record is the insert's procedure log. An
                    // unchanged entity therefore added no stored procedure call.
                    Assert.AreEqual(1, qList.Count(), "Since the entity its not dirty, it must not call the stored procedure.");
                }
            }

            {
                // Clear comes first and the name change follows, so the entity is dirty and this
                // save's procedure log is the only one counted.
                LatePersister.Clear();
                ent.Name = "Name2";
                SaveBaseEntityBusinessTransaction<SampleEntity> updBt = null;
                currEnt = ent;
                appProps = new ApplicationInfo()
                {
                    ClientApplicationName = CommonSettings.ApplicationName,
                    ClientApplicationDateTime = DateTime.UtcNow
                };
                {
                    SessionInfo userProps = new SessionInfo();
                    userProps.ResponsibleUser = CommonSettings.SystemUserCode;
                    userProps.LoggedCompanyCode = CommonSettings.SystemCompanyCode;
                    using (updBt = new SaveBaseEntityBusinessTransaction<SampleEntity>(currEnt, appProps, userProps, new ProcessInfo()))
                    {
                        updBt.Execute();
                    }
                    var btLog = LatePersister.GetAll<BTLog>().First();
                    var qList = LatePersister.GetAll<StoredProcedureLog>();
                    Assert.IsNotNull(btLog);
                    Assert.IsNotNull(qList);
                    Assert.AreEqual(1, qList.Count());
                    Assert.IsNotNull(qList.Last().ResultSets);
                    Assert.AreEqual(1, qList.Last().ResultSets.Count);
                    // With exactly one log, First() and the Last() used on the line above refer to
                    // the same record.
                    var qR = qList.First().ResultSets.First();
                    Assert.AreEqual(1, qR.RowsReturned);
                    Assert.AreEqual(1, qR.ColumnsReturned);
                }
            }

            {
                // Clear again, so the count below covers only the delete.
                LatePersister.Clear();
                DeleteBaseEntityBusinessTransaction<SampleEntity> delBt = null;
                currEnt = ent;
                appProps = new ApplicationInfo()
                {
                    ClientApplicationName = CommonSettings.ApplicationName,
                    ClientApplicationDateTime = DateTime.UtcNow
                };
                {
                    SessionInfo userProps = new SessionInfo();
                    userProps.ResponsibleUser = CommonSettings.SystemUserCode;
                    userProps.LoggedCompanyCode = CommonSettings.SystemCompanyCode;
                    using (delBt = new DeleteBaseEntityBusinessTransaction<SampleEntity>(currEnt, appProps, userProps, new ProcessInfo()))
                    {
                        delBt.Execute();
                    }
                    var btLog = LatePersister.GetAll<BTLog>().First();
                    var qList = LatePersister.GetAll<StoredProcedureLog>();
                    Assert.IsNotNull(btLog);
                    Assert.IsNotNull(qList);
                    Assert.AreEqual(1, qList.Count());
                    // The delete's procedure log is expected to carry no result sets at all,
                    // unlike the insert and the update.
                    Assert.AreEqual(0, qList.Last().ResultSets.Count);
                }
            }
        }

        [Test]
        public void SaveList()
        {
            // Ten new entities are named Name0 to Name9 and saved as one batch.
            EntityList<SampleEntity> ents = new EntityList<SampleEntity>();
            for (int idx = 0; idx < 10; idx++)
            {
                var ent = new SampleEntity()
                    {
                        Name = $"Name{idx}"
                    };
                ents.Add(ent);
            }
            {
                CUDSampleEntityBusinessTransaction bt = null;
                ApplicationInfo appProps = new ApplicationInfo()
                {
                    ClientApplicationName = CommonSettings.ApplicationName,
                    ClientApplicationDateTime = DateTime.UtcNow
                };
                {
                    SessionInfo userProps = new SessionInfo();

                    userProps.ResponsibleUser = CommonSettings.SystemUserCode;
                    userProps.LoggedCompanyCode = CommonSettings.SystemCompanyCode;

                    using (bt = new CUDSampleEntityBusinessTransaction(appProps, userProps, new ProcessInfo()))
                    {
                        // Input must be assigned before Execute, because the transaction reads the
                        // lists to create or update from it.
                        bt.Input = new CUDSampleEntityBusinessTransactionInput();
                        // All ten creates are expected in a single stored procedure call, whose
                        // one result set has 10 rows by 1 column.
                        bt.Input.EntitiesToCreate = ents;
                        bt.Execute();
                    }
                    var btLog = LatePersister.GetAll<BTLog>().First();
                    var qList = LatePersister.GetAll<StoredProcedureLog>();
                    Assert.IsNotNull(btLog);
                    Assert.IsNotNull(qList);
                    Assert.AreEqual(1, qList.Count());
                    Assert.IsNotNull(qList.First().ResultSets);
                    Assert.AreEqual(1, qList.First().ResultSets.Count);
                    var qR = qList.First().ResultSets.First();
                    Assert.AreEqual(10, qR.RowsReturned);
                    Assert.AreEqual(1, qR.ColumnsReturned);
                };
            }

            {
                // The same ten entities, unchanged since the create, are passed as
                // EntitiesToUpdate with no Clear beforehand.
                CUDSampleEntityBusinessTransaction bt = null;
                ApplicationInfo appProps = new ApplicationInfo()
                {
                    ClientApplicationName = CommonSettings.ApplicationName,
                    ClientApplicationDateTime = DateTime.UtcNow
                };
                {
                    SessionInfo userProps = new SessionInfo();

                    userProps.ResponsibleUser = CommonSettings.SystemUserCode;
                    userProps.LoggedCompanyCode = CommonSettings.SystemCompanyCode;
                    using (bt = new CUDSampleEntityBusinessTransaction(appProps, userProps, new ProcessInfo()))
                    {
                        bt.Input = new CUDSampleEntityBusinessTransactionInput();
                        bt.Input.EntitiesToUpdate = ents;
                        bt.Execute();
                    }
                    var btLog = LatePersister.GetAll<BTLog>().First();
                    var qList = LatePersister.GetAll<StoredProcedureLog>();
                    Assert.IsNotNull(btLog);
                    Assert.IsNotNull(qList);
                    // The count stays at 1, the create's log, so unchanged entities produced no
                    // new procedure call.
                    Assert.AreEqual(1, qList.Count());
                    // Renaming each entity to NameUpd0 to NameUpd9 makes all ten dirty before the
                    // next save.
                    for (int idx = 0; idx < 10; idx++)
                    {
                        SampleEntity ent = ents[idx];
                        ent.Name = $"NameUpd{idx}";
                    }

                    // Clear so that the next count covers only the save of the renamed list.
                    LatePersister.Clear();
                    appProps = new ApplicationInfo()
                    {
                        ClientApplicationName = CommonSettings.ApplicationName,
                        ClientApplicationDateTime = DateTime.UtcNow
                    };
                    {
                        SessionInfo createUserProps = new SessionInfo();
                        createUserProps.ResponsibleUser = CommonSettings.SystemUserCode;
                        createUserProps.LoggedCompanyCode = CommonSettings.SystemCompanyCode;
                        using (bt = new CUDSampleEntityBusinessTransaction(appProps, createUserProps, new ProcessInfo()))
                        {
                            bt.Input = new CUDSampleEntityBusinessTransactionInput();
                            // The renamed list goes in EntitiesToCreate. The test expects one
                            // procedure call whose result set has 10 rows but 3 columns, not the 1
                            // column seen at creation.
                            bt.Input.EntitiesToCreate = ents;
                            bt.Execute();
                        }
                        btLog = LatePersister.GetAll<BTLog>().First();
                        qList = LatePersister.GetAll<StoredProcedureLog>();
                        Assert.IsNotNull(btLog);
                        Assert.IsNotNull(qList);
                        Assert.AreEqual(1, qList.Count());
                        Assert.IsNotNull(qList.Last().ResultSets);
                        Assert.AreEqual(1, qList.Last().ResultSets.Count);

                        StoredProcedureResultSetLog qR = qList.Last().ResultSets.First();
                        Assert.AreEqual(10, qR.RowsReturned);
                        Assert.AreEqual(3, qR.ColumnsReturned);
                    }
                }
            }
        }

        [Test]
        public void Single()
        {
            // The date, name and user are kept in locals so the same values can be compared first
            // with the live BT and then with its log.
            DateTime btDate = DateTime.UtcNow;
            string btName = "Single";
            ApplicationNamesEnum clientAppName = CommonSettings.ApplicationName;
            string respUserName = Environment.UserName;
            // The same string is used as LoggedCompanyCode here and as the process code below.
            string connName = "CoreTests";
            string processCode = "CoreTests";
            ApplicationInfo appInfo = new ApplicationInfo()
            {
                ClientApplicationName = clientAppName,
                ClientApplicationDateTime = btDate
            };
            SessionInfo sessInfo = new SessionInfo()
            {
                ResponsibleUser = respUserName,
                LoggedCompanyCode = connName
            };
            ProcessInfo procInfo = new ProcessInfo()
            {
                ProcessCode = processCode
            };
            {
                // Constructing a BusinessTransaction makes it the current context at once. Since
                // no transaction was open, it has no parent.
                BusinessTransaction bt = new BusinessTransaction(btName, appInfo, sessInfo, procInfo);
                Assert.IsNotNull(bt);
                Assert.IsNotNull(BusinessTransaction.CurrentContext);
                Assert.IsTrue(bt == BusinessTransaction.CurrentContext);
                Assert.IsNull(bt.ParentBusinessTransaction);
                // No representative user is set, so both the BT and its log are expected to report
                // null.
                string respRUserName = null;
                AssertBTInformation(btDate, btName, clientAppName, respUserName, respRUserName, BusinessTransactionState.Open, bt);
                // The empty using block only disposes the transaction. Dispose clears
                // CurrentContext and moves State from Open to Disposed.
                using (bt)
                {
                }
                Assert.IsNull(BusinessTransaction.CurrentContext);
                AssertBTInformation(btDate, btName, clientAppName, respUserName, respRUserName, BusinessTransactionState.Disposed, bt);

                // The BT log is read after disposal and is expected to show Successful with no
                // failure details.
                BTLog btLog = LatePersister.GetAll<BTLog>().First();

                AssertBTLogInformation(btDate, btName, clientAppName, respUserName, respRUserName, null, BTResultEnum.Successful, btLog, null);
            }
        }

        [Test]
        public void SingleWithError()
        {
            DateTime btDate = DateTime.UtcNow;
            ApplicationNamesEnum clientAppName = CommonSettings.ApplicationName;
            string connName = "CoreTests";
            string processCode = "CoreTests";
            string respUserName = Environment.UserName;
            // The variable is declared outside the try so that the catch block can still inspect
            // the disposed transaction.
            BusinessTransactionWithException bt = null;
            try
            {
                ApplicationInfo appInfo = new ApplicationInfo()
                {
                    ClientApplicationName = clientAppName,
                    ClientApplicationDateTime = btDate
                };
                SessionInfo sessInfo = new SessionInfo()
                {
                    ResponsibleUser = respUserName,
                    LoggedCompanyCode = connName
                };
                ProcessInfo procInfo = new ProcessInfo()
                {
                    ProcessCode = processCode
                };

                // Execute is expected to throw InvalidOperationException. The using block disposes
                // the transaction before the catch runs, so the catch sees CurrentContext null and
                // State Disposed.
                using (bt = new BusinessTransactionWithException(appInfo, sessInfo, procInfo))
                {
                    bt.Execute();
                }
            }
            catch (InvalidOperationException ex)
            {
                Assert.IsNull(BusinessTransaction.CurrentContext);
                Assert.IsNotNull(bt);
                AssertBTInformation(btDate, "BusinessTransactionWithException", clientAppName, respUserName, null, BusinessTransactionState.Disposed, bt);

                var btLog = LatePersister.GetAll<BTLog>().First();

                // Passing the caught exception makes the helper check that FailureReason equals
                // its message and that DetailedFailureReason contains it.
                AssertBTLogInformation(btDate, "BusinessTransactionWithException", clientAppName, respUserName, null, ex, BTResultEnum.Failed, btLog, null);
            }
        }

        [Test]
        public void Enlisted()
        {
            // The test starts with no open transaction, so "Root" becomes the outermost BT.
            Assert.IsNull(BusinessTransaction.CurrentContext);
            string sParentBtName = "Root";
            string sparentRespUserName = Environment.UserName;
            string sparentRepUserName = null;
            DateTime dSparentDate = DateTime.UtcNow;
            ApplicationNamesEnum sparentClientAppName = CommonSettings.ApplicationName;
            string connName = "CoreTests";
            string processCode = "CoreTests";
            // The root transaction becomes the current context as soon as it is constructed.
            BusinessTransaction btRoot = new BusinessTransaction(sParentBtName, new ApplicationInfo()
                {
                    ClientApplicationName = sparentClientAppName,
                    ClientApplicationDateTime = dSparentDate
                }, new SessionInfo()
                {
                    ResponsibleUser = sparentRespUserName,
                    LoggedCompanyCode = connName
                }, new ProcessInfo()
                {
                    ProcessCode = processCode
                });
            Assert.IsNotNull(BusinessTransaction.CurrentContext);
            Assert.AreEqual(btRoot, BusinessTransaction.CurrentContext);
            AssertBTInformation(dSparentDate, sParentBtName, sparentClientAppName, sparentRespUserName, sparentRepUserName, BusinessTransactionState.Open, btRoot);

            string btName = "Child";
            string respUserName = Environment.UserName + "Child";
            string repUserName = null;
            DateTime btDate = DateTime.UtcNow;
            ApplicationNamesEnum clientAppName = CommonSettings.ApplicationName;
            // A BT created while the root is open becomes the current context and records the root
            // as its ParentBusinessTransaction.
            BusinessTransaction btChld = new BusinessTransaction(btName, new ApplicationInfo()
            {
                ClientApplicationName = clientAppName,
                ClientApplicationDateTime = btDate
            }, new SessionInfo()
            {
                ResponsibleUser = respUserName,
                LoggedCompanyCode = connName
            }, new ProcessInfo()
            {
                ProcessCode = processCode
            });

            AssertBTInformation(btDate, btName, clientAppName, respUserName, repUserName, BusinessTransactionState.Open, btChld);

            Assert.IsNotNull(BusinessTransaction.CurrentContext);
            Assert.AreEqual(btChld, BusinessTransaction.CurrentContext);
            Assert.AreEqual(btRoot, btChld.ParentBusinessTransaction);
            // Disposing the child restores the root as the current context. The child's log is not
            // yet stored under the child's UniqueId.
            btChld.Dispose();
            Assert.AreEqual(BusinessTransactionState.Disposed, btChld.State);
            Assert.IsFalse(LatePersister.Exists(btChld.UniqueId.ToString()), "Logs are persisted only when the ParentTransaction gets closed.");
            Assert.IsNotNull(BusinessTransaction.CurrentContext);
            Assert.AreEqual(btRoot, BusinessTransaction.CurrentContext);
            // Disposing the root clears the context entirely. Only then is a log written, and the
            // child's entry is nested inside it.
            btRoot.Dispose();
            Assert.AreEqual(BusinessTransactionState.Disposed, btRoot.State);
            Assert.IsNull(BusinessTransaction.CurrentContext);

            BTLog btLog, btLogEnlisted = null;

            // The first BT log is expected to be the root's, holding exactly one enlisted entry
            // for the child.
            btLog = LatePersister.GetAll<BTLog>().First();

            Assert.AreEqual(1, btLog.EnlistedTransactions.Count);
            btLogEnlisted = btLog.EnlistedTransactions.First();

            AssertBTLogInformation(dSparentDate, sParentBtName, sparentClientAppName, sparentRespUserName, sparentRepUserName, null, BTResultEnum.Successful, btLog, null);
            // parentLog is passed as null, so the helper skips its parent-link checks and compares
            // only the child's own fields.
            AssertBTLogInformation(btDate, btName, clientAppName, respUserName, repUserName, null, BTResultEnum.Successful, btLogEnlisted, null);
        }

        [Test]
        public void WithNIEs()
        {
            DateTime btDate = DateTime.UtcNow;
            ApplicationNamesEnum clientAppName = CommonSettings.ApplicationName;
            string connName = "CoreTests";
            string processCode = "CoreTests";
            string respUserName = Environment.UserName;
            // The graph is a root that aggregates aggEnt and composes childEnt. The BT is given
            // the aggregate and the root, not the child.
            AggregatedEntity aggEnt = new AggregatedEntity();
            aggEnt.Name = "Name";
            RootEntity rootEnt = new RootEntity();
            rootEnt.SimpleAggregation = aggEnt;
            ChildEntity childEnt = new ChildEntity();
            childEnt.Name = "Name";
            rootEnt.SimpleComposition = childEnt;
            BusinessTransactionWithNIE bt = null;

            {
                ApplicationInfo appInfo = new ApplicationInfo()
                {
                    ClientApplicationName = clientAppName,
                    ClientApplicationDateTime = btDate
                };
                SessionInfo sessInfo = new SessionInfo()
                {
                    ResponsibleUser = respUserName,
                    LoggedCompanyCode = connName
                };
                ProcessInfo procInfo = new ProcessInfo()
                {
                    ProcessCode = processCode
                };
                // The first run inserts all three entities, since each is new.
                using (bt = new BusinessTransactionWithNIE(appInfo, sessInfo, procInfo))
                {
                    bt.Agg = aggEnt;
                    bt.Root = rootEnt;
                    bt.Execute();
                }
                {
                    // The BT log is read before Clear. Clearing then leaves the store empty, so
                    // the next phase's GetAll().First() returns that phase's log.
                    var btLog = LatePersister.GetAll<BTLog>().First();
                    EntityList<NIELog> aggList = null;
                    EntityList<NIELog> rootList = null;
                    EntityList<NIELog> childList = null;

                    LatePersister.Clear();
                    AssertBTLogInformation(btDate, "BusinessTransactionWithNIE", clientAppName, respUserName, null, null, BTResultEnum.Successful, btLog, null);

                    // NIE logs are looked up by the entity's Id and full class name inside the BT
                    // log's RelatedNIEs.
                    aggList = GetNIELog(btLog, aggEnt.Id, "MDAUnitTests.Entities.Test.AggregatedEntity");
                    rootList = GetNIELog(btLog, rootEnt.Id, "MDAUnitTests.Entities.Test.RootEntity");
                    childList = GetNIELog(btLog, childEnt.Id, "MDAUnitTests.Entities.Test.ChildEntity");

                    Assert.IsNotNull(aggList);
                    Assert.AreEqual(1, aggList.Count);
                    Assert.IsNotNull(rootList);
                    Assert.AreEqual(1, rootList.Count);
                    Assert.IsNotNull(childList);
                    Assert.AreEqual(1, childList.Count);

                    // An insert is expected to be logged at version 0 as Persisted and
                    // CurrentPremodification. isRoot is true for the aggregate and the root but
                    // false for the composed child.
                    AssertNIELogInformation(aggEnt, btLog, aggList.First(), NIEActionEnum.Insert, NIEActionResultEnum.Persisted, NIELogIndexStateEnum.CurrentPremodification, 0, true);
                    AssertNIELogInformation(rootEnt, btLog, rootList.First(), NIEActionEnum.Insert, NIEActionResultEnum.Persisted, NIELogIndexStateEnum.CurrentPremodification, 0, true);
                    AssertNIELogInformation(childEnt, btLog, childList.First(), NIEActionEnum.Insert, NIEActionResultEnum.Persisted, NIELogIndexStateEnum.CurrentPremodification, 0, false);

                    // Renaming all three makes them dirty, so the second run logs a modification
                    // for each.
                    aggEnt.Name = "Name2";
                    rootEnt.Name = "Name2";
                    childEnt.Name = "Name2";
                    appInfo = new ApplicationInfo()
                    {
                        ClientApplicationName = clientAppName,
                        ClientApplicationDateTime = btDate
                    };
                    sessInfo = new SessionInfo()
                    {
                        ResponsibleUser = respUserName,
                        LoggedCompanyCode = connName
                    };
                    procInfo = new ProcessInfo()
                    {
                        ProcessCode = processCode
                    };
                    using (bt = new BusinessTransactionWithNIE(appInfo, sessInfo, procInfo))
                    {
                        bt.Agg = aggEnt;
                        bt.Root = rootEnt;
                        bt.Execute();
                    }

                    btLog = LatePersister.GetAll<BTLog>().First();
                    LatePersister.Clear();
                    AssertBTLogInformation(btDate, "BusinessTransactionWithNIE", clientAppName, respUserName, null, null, BTResultEnum.Successful, btLog, null);

                    // ClassName is the same value AssertNIELogInformation compares against
                    // NIEClassName, so the lookup key and the checked field agree.
                    aggList = GetNIELog(btLog, aggEnt.Id, aggEnt.ClassName);
                    rootList = GetNIELog(btLog, rootEnt.Id, "MDAUnitTests.Entities.Test.RootEntity");
                    childList = GetNIELog(btLog, childEnt.Id, "MDAUnitTests.Entities.Test.ChildEntity");

                    Assert.IsNotNull(aggList);
                    Assert.AreEqual(1, aggList.Count);
                    Assert.IsNotNull(rootList);
                    Assert.AreEqual(1, rootList.Count);
                    Assert.IsNotNull(childList);
                    Assert.AreEqual(1, childList.Count);

                    // Each list holds one entry, so Last() is that entry. Modify is expected at
                    // version 1, one higher than at insert.
                    AssertNIELogInformation(aggEnt, btLog, aggList.Last(), NIEActionEnum.Modify, NIEActionResultEnum.Persisted, NIELogIndexStateEnum.CurrentPremodification, 1, true);
                    AssertNIELogInformation(rootEnt, btLog, rootList.Last(), NIEActionEnum.Modify, NIEActionResultEnum.Persisted, NIELogIndexStateEnum.CurrentPremodification, 1, true);
                    AssertNIELogInformation(childEnt, btLog, childList.Last(), NIEActionEnum.Modify, NIEActionResultEnum.Persisted, NIELogIndexStateEnum.CurrentPremodification, 1, false);

                    {
                        // The deletion transaction is also given only the aggregate and the root,
                        // yet the child is expected to get a Delete entry as well.
                        BusinessTransactionWithNIEDeletion delBt = null;
                        appInfo = new ApplicationInfo()
                        {
                            ClientApplicationName = clientAppName,
                            ClientApplicationDateTime = btDate
                        };
                        sessInfo = new SessionInfo()
                        {
                            ResponsibleUser = respUserName,
                            LoggedCompanyCode = connName
                        };
                        procInfo = new ProcessInfo()
                        {
                            ProcessCode = processCode
                        };
                        using (delBt = new BusinessTransactionWithNIEDeletion(appInfo, sessInfo, procInfo))
                        {
                            delBt.Agg = aggEnt;
                            delBt.Root = rootEnt;
                            delBt.Execute();
                        }

                        btLog = LatePersister.GetAll<BTLog>().First();

                        LatePersister.Clear();
                        AssertBTLogInformation(btDate, "BusinessTransactionWithNIEDeletion", clientAppName, respUserName, null, null, BTResultEnum.Successful, btLog, null);

                        aggList = GetNIELog(btLog, aggEnt.Id, aggEnt.ClassName);
                        rootList = GetNIELog(btLog, rootEnt.Id, "MDAUnitTests.Entities.Test.RootEntity");
                        childList = GetNIELog(btLog, childEnt.Id, "MDAUnitTests.Entities.Test.ChildEntity");

                        Assert.IsNotNull(aggList);
                        Assert.AreEqual(1, aggList.Count);
                        Assert.IsNotNull(rootList);
                        Assert.AreEqual(1, rootList.Count);
                        Assert.IsNotNull(childList);
                        Assert.AreEqual(1, childList.Count);

                        // Delete entries are expected at version 2, after the insert at 0 and the
                        // modify at 1.
                        AssertNIELogInformation(aggEnt, btLog, aggList.Last(), NIEActionEnum.Delete, NIEActionResultEnum.Persisted, NIELogIndexStateEnum.CurrentPremodification, 2, true);
                        AssertNIELogInformation(rootEnt, btLog, rootList.Last(), NIEActionEnum.Delete, NIEActionResultEnum.Persisted, NIELogIndexStateEnum.CurrentPremodification, 2, true);
                        AssertNIELogInformation(childEnt, btLog, childList.Last(), NIEActionEnum.Delete, NIEActionResultEnum.Persisted, NIELogIndexStateEnum.CurrentPremodification, 2, false);
                    }
                }
            }
        }

        [Test]
        public void WithNIEAndWithException()
        {
            DateTime btDate = DateTime.UtcNow;
            ApplicationNamesEnum clientAppName = CommonSettings.ApplicationName;
            string connName = "CoreTests";
            string processCode = "CoreTests";
            string respUserName = Environment.UserName;
            AggregatedEntity aggEnt = new AggregatedEntity();
            aggEnt.Name = "Name";
            // Declared outside the try, so the catch can inspect the transaction after it has been
            // disposed.
            BusinessTransactionWithNIEAndException bt = null;
            try
            {
                ApplicationInfo appInfo = new ApplicationInfo()
                {
                    ClientApplicationName = clientAppName,
                    ClientApplicationDateTime = btDate
                };
                SessionInfo sessInfo = new SessionInfo()
                {
                    ResponsibleUser = respUserName,
                    LoggedCompanyCode = connName
                };
                ProcessInfo procInfo = new ProcessInfo()
                {
                    ProcessCode = processCode
                };

                // Execute is expected to throw. The catch accepts any Exception type, and using
                // has already disposed the transaction when it runs.
                using (bt = new BusinessTransactionWithNIEAndException(appInfo, sessInfo, procInfo))
                {
                    bt.Agg = aggEnt;
                    bt.Execute();
                }
            }
            catch (Exception ex)
            {
                Assert.IsNull(BusinessTransaction.CurrentContext);
                Assert.IsNotNull(bt);
                AssertBTInformation(btDate, "BusinessTransactionWithNIEAndException", clientAppName, respUserName, null, BusinessTransactionState.Disposed, bt);

                var btLog = LatePersister.GetAll<BTLog>().First();

                // The failed BT log must carry the caught exception's message as FailureReason.
                AssertBTLogInformation(btDate, "BusinessTransactionWithNIEAndException", clientAppName, respUserName, null, ex, BTResultEnum.Failed, btLog, null);

                EntityList<NIELog> aggList = GetNIELog(btLog, aggEnt.Id, "MDAUnitTests.Entities.Test.AggregatedEntity");

                Assert.IsNotNull(aggList);
                Assert.AreEqual(1, aggList.Count);

                // The aggregate's insert is still logged, but as Discarded rather than Persisted,
                // at version 0, because the transaction failed.
                AssertNIELogInformation(aggEnt, btLog, aggList.First(), NIEActionEnum.Insert, NIEActionResultEnum.Discarded, NIELogIndexStateEnum.CurrentPremodification, 0, true);
            }
        }

        /// <summary>
        /// Both Id and class name are matched, so an entity of another class with the same Id is
        /// not picked up. No match yields an empty list, which is why callers check Count.
        /// </summary>
        private EntityList<NIELog> GetNIELog(BTLog btLog, long nieId, string className)
        {
            return new EntityList<NIELog>(btLog.RelatedNIEs.Where(inLog => inLog.NIEId.Equals(nieId) && inLog.NIEClassName.Equals(className)));
        }

        /// <summary>
        /// Compares one NIE log entry with the entity and the BT log. The entry's BTLogId must
        /// equal the BT log's Id, and its nickname must be non-empty and equal to
        /// ent.GetNickName().
        /// </summary>
        private static void AssertNIELogInformation(BaseEntity ent, BTLog btLog, NIELog nieLog, NIEActionEnum act, NIEActionResultEnum result, NIELogIndexStateEnum idx, int version, bool isRoot)
        {
            Assert.IsNotNull(nieLog);
            Assert.AreEqual(ent.ClassName, nieLog.NIEClassName);
            Assert.AreEqual(ent.Id, nieLog.NIEId);
            Assert.AreEqual(version, nieLog.NIEVersionNumber);
            Assert.AreEqual(act, nieLog.Action);
            Assert.AreEqual(result, nieLog.ActionResult);
            Assert.AreEqual(idx, nieLog.IndexState);
            Assert.AreEqual(btLog.Id, nieLog.BTLogId);
            Assert.AreEqual(isRoot, nieLog.IsRoot);

            string nickName = ent.GetNickName();

            Assert.IsFalse(string.IsNullOrEmpty(nickName));
            Assert.AreEqual(nickName, nieLog.NIENickname);
        }

        /// <summary>
        /// Checks the live transaction's own properties rather than its log, so it can run both
        /// while the BT is open and after it is disposed.
        /// </summary>
        private static void AssertBTInformation(DateTime btDate, string btName, ApplicationNamesEnum clientAppName, string respUserName, string repUserName, BusinessTransactionState state, BusinessTransaction bt)
        {
            Assert.AreEqual(btName, bt.Name);
            Assert.AreEqual(respUserName, bt.ResponsibleUser);
            Assert.AreEqual(repUserName, bt.RepresentativeUser);
            Assert.AreEqual(clientAppName, bt.ClientApplicationName);
            Assert.AreEqual(btDate, bt.ClientApplicationDateTime);
            Assert.AreEqual(state, bt.State);
        }

        /// <summary>
        /// With ex null the failure checks are skipped. With parentLog null the enlisted checks are
        /// skipped. Passing a parent requires that its EnlistedTransactionsFilled is true and that
        /// exactly one enlisted entry has this log's Id; SingleOrDefault throws if more than one
        /// does.
        /// </summary>
        private static void AssertBTLogInformation(DateTime btDate, string btName, ApplicationNamesEnum clientAppName, string respUserName, string repUserName, Exception ex, BTResultEnum result, BTLog btLog, BTLog parentLog)
        {
            Assert.IsNotNull(btLog);
            Assert.AreEqual(btName, btLog.Name);
            Assert.AreEqual(respUserName, btLog.ResponsibleUserName);
            Assert.AreEqual(repUserName, btLog.RepresentativeUserName);
            Assert.AreEqual(clientAppName, btLog.ClientApplicationName);
            Assert.AreEqual(btDate, btLog.ClientApplicationDateTime);
            Assert.AreEqual(result, btLog.Result);
            if (ex != null)
            {
                Assert.AreEqual(ex.Message, btLog.FailureReason);
                Assert.IsTrue(btLog.DetailedFailureReason.Contains(btLog.FailureReason));
            }

            if (parentLog != null)
            {
                Assert.IsTrue(parentLog.EnlistedTransactionsFilled);
                EntityList<BTLog> enlistedList = parentLog.EnlistedTransactions;
                Assert.IsNotNull(enlistedList.SingleOrDefault(inEnlisted => inEnlisted.Id.Equals(btLog.Id)));
                // The child log must point back to the parent through ParentTransactionId, in
                // addition to appearing in the parent's enlisted list.
                Assert.AreEqual(btLog.ParentTransactionId, parentLog.Id);
            }
        }
    }
}
