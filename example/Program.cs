// The start: does the host order framework's part in one run. It builds the host's objects, calls
// one operation of SVSOrderService through IOrderImpl and prints the result as indented JSON.
using System;
using System.IO;
using MarsFramework.Entities;
using MarsFramework.Interfaces;
using Newtonsoft.Json;
using Obvifen.MMS.Entities.Order;
using Obvifen.MMS.Entities.Performance;

namespace SVS.Example
{
    public static class Program
    {
        /// <summary>
        /// Arguments: the operation's name (one of IOrderImpl's eight), the AltProgramIdentifier
        /// (SVS or SVSDIGITAL, also the ProgramIdentifier) and a JSON file with the operation's
        /// search options.
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.Error.WriteLine("usage: Example <operation> <AltProgramIdentifier> <search options JSON file>");
                return 2;
            }
            var operation = typeof(IOrderImpl).GetMethod(args[0]);
            // GetOrderStatus takes OrderStatusSearchOptions, SubmitOrders SubmitOrdersSearchOptions.
            var optionsType = typeof(SubmitOrdersSearchOptions).Assembly.GetType(typeof(SubmitOrdersSearchOptions).Namespace + "." +
                (args[0].StartsWith("Get") ? args[0].Substring(3) : args[0]) + "SearchOptions");
            var data = new ImplementationDataObject
            {
                MethodData = JsonConvert.DeserializeObject(File.ReadAllText(args[2]), optionsType),
                appData = new ApplicationData { ProgramIdentifier = args[1], Attributes = { ["AltProgramIdentifier"] = args[1] } },
                iEvent = new MMSEvent { EventID = Guid.NewGuid(), TransactionID = Guid.NewGuid(), ClientName = "SVS.Example", StartDateTime = DateTime.Now, Mode = Mode.Synchronous },
            };

            using (var orderService = new SVSOrderService())
            {
                Console.WriteLine(JsonConvert.SerializeObject(operation.Invoke(orderService, new object[] { data }), Formatting.Indented));
            }
            return 0;
        }
    }
}
