/*
 * Checks that the arguments form NAME ROOMS pairs, and if not prints a usage line and exits with
 * 2; otherwise it persists one for-sale House per pair inside a single BusinessTransaction. Once
 * the transaction block has been disposed, it lists the houses for sale twice, first through
 * House.Repository.HousesForSale and then through a TestServiceClient request. Last, it looks up
 * the BTLog named after the same transaction and prints its result and the NIE logs tied to it.
 * TransactionName links the write step to that lookup, so both uses must keep the same value.
 */
using System;
using System.Linq;
using MDAUnitTests.Entities.Test;
using MDAUnitTests.Services.Contracts.Test;
using Vortal.CommonLibrary.BusinessTransactions;
using Vortal.CommonLibrary.Common;
using Vortal.CommonLibrary.Entities.Logging;
using Vortal.CommonLibrary.LatePersist;
using Vortal.CommonLibrary.SOA;

namespace MDAUnitTests.Example
{
    /// <summary>
    /// Persists the houses given as pairs of a name and a number of rooms, in one business transaction, then
    /// reads the houses for sale back through the repository and through the TestService, and prints what the
    /// business transaction logged.
    /// </summary>
    internal static class Program
    {
        private const string TransactionName = "Example.SaveHouses";

        private static int Main(string[] args)
        {
            // Rejects an empty list, an odd count, or any pair whose second item is not an int.
            // For example, "Villa 4 Flat x" fails because "x" does not parse, and "Villa" fails on
            // the odd count, so the int.Parse calls below never see bad input.
            if (args.Length == 0 || args.Length % 2 != 0 || !Enumerable.Range(0, args.Length / 2).All(i => int.TryParse(args[2 * i + 1], out _)))
            {
                Console.Error.WriteLine("usage: mono Example.exe NAME ROOMS [NAME ROOMS ...]");
                return 2;
            }

            var applicationInfo = new ApplicationInfo { ClientApplicationName = CommonSettings.ApplicationName, ClientApplicationDateTime = DateTime.UtcNow };
            var sessionInfo = new SessionInfo { ResponsibleUser = CommonSettings.SystemUserCode, LoggedCompanyCode = CommonSettings.SystemCompanyCode };
            using (new BusinessTransaction(TransactionName, applicationInfo, sessionInfo, new ProcessInfo()))
            {
                for (int i = 0; i < args.Length; i += 2)
                    new House { Name = args[i], NumberOfRooms = int.Parse(args[i + 1]), IsForSale = true }.Persist();
            }

            Console.WriteLine("Houses for sale, read through the repository:");
            foreach (House house in House.Repository.HousesForSale())
                Console.WriteLine("  #{0} {1}: {2} rooms", house.Id, house.Name, house.NumberOfRooms);

            Console.WriteLine("Houses for sale, read through the TestService:");
            using (var client = new TestServiceClient())
            {
                var request = new HousesForSaleRequestMessage(new RequestMessageInfo
                {
                    ApplicationName = CommonSettings.ApplicationName,
                    CompanyCode = CommonSettings.SystemCompanyCode,
                    UserCode = CommonSettings.SystemUserCode
                });
                foreach (HousesForSaleQueryResultSetDataContract house in client.HousesForSale(request).QueryResult.Items)
                    Console.WriteLine("  #{0} {1}: {2} rooms", house.Id, house.Name, house.NumberOfRooms);
            }

            // First throws InvalidOperationException when no BTLog has this name; if several have
            // it, the first in GetAll's order is printed.
            BTLog log = LatePersister.GetAll<BTLog>().First(candidate => candidate.Name == TransactionName);
            Console.WriteLine("Business transaction {0}: {1}, by {2}", log.Name, log.Result, log.ResponsibleUserName);
            foreach (NIELog nie in log.RelatedNIEs)
                Console.WriteLine("  {0} {1} #{2} (version {3}): {4}", nie.Action, nie.NIEClassName, nie.NIEId, nie.NIEVersionNumber, nie.ActionResult);
            return 0;
        }
    }
}
