using System;
using System.IO;
using System.Linq;
using MarsFramework;
using MarsFramework.Entities;
using MarsFramework.Interfaces;
using Newtonsoft.Json;
using Obvifen.MMS.Entities.Core;
using Obvifen.MMS.Entities.Order;
using Obvifen.MMS.Entities.Performance;
using SVS;
using Xunit;

namespace SVS.Tests
{
    /// <summary>
    /// Calls the adapter as the host does: an SVSOrderService used through IOrderImpl with an
    /// ImplementationDataObject.
    /// </summary>
    public class SVSOrderServiceTests
    {
        private const string Physical = "physical-order.json";
        private const string Digital = "digital-order.json";

        private readonly IOrderImpl orderService = new SVSOrderService();

        [Fact]
        public void TheOtherOperationsAnswerNotImplemented()
        {
            var data = Data("SVS", null);
            var statuses = new ServiceStatus[]
            {
                orderService.CancelOrders(data).status,
                orderService.GetOrderLinePricing(data).status,
                orderService.GetOrderStatus(data).status,
                orderService.GetOrderStatusExtended(data).status,
                orderService.NotifyOrderFulfillment(data).status,
                orderService.UpdateOrders(data).status,
                orderService.UpdatePendingFraudOrder(data).status,
            };

            Assert.All(statuses, status => Assert.Equal(Code(ErrorFields.NOT_IMPLEMENTED), status.StatusCode));
        }

        [Fact]
        public void SubmitOrdersRefusesABadOrderWithTheFieldNamed()
        {
            Assert.Equal(Code(ErrorFields.INVALID_REQUEST), orderService.SubmitOrders(Data("SVS", null)).status.StatusCode);

            var cases = new (string sample, Action<SubmitOrdersSearchOptions> spoil, string error, string field)[]
            {
                (Physical, o => o.orderEntryRequests[0].inventoryOrderItems.Clear(), ErrorFields.ORDER_REQUIRED, ""),
                (Physical, o => o.orderEntryRequests[0].inventoryOrderItems[0].quantity = "", ErrorFields.MISSING_REQUIRED_FIELD, "Quantity"),
                (Physical, o => o.orderEntryRequests[0].inventoryOrderItems[0].quantity = "2.0", ErrorFields.INVALID_INTEGER, "Quantity"),
                (Physical, o => Set(o, 1, "MODELNUMBER", ""), ErrorFields.MISSING_REQUIRED_FIELD, "ModelNumber"),
                (Physical, o => Set(o, 0, "MARKETPRICE", "25 USD"), ErrorFields.INVALID_DECIMAL, "MarketPrice"),
                (Physical, o => { Set(o, 0, "MARITZTRANSACTIONID", ""); o.orderEntryRequests[0].orderCustomizations.Clear(); }, ErrorFields.MISSING_REQUIRED_FIELD, "ObvifenTransactionId/PONumber"),
                (Physical, o => o.orderEntryRequests[0].shipToInfo.shipToInfoShiptoKey.recipientInformation.contactInformation.addresses[0].postalCode = null, ErrorFields.MISSING_REQUIRED_FIELD, "PostalCode"),
                (Digital, o => Set(o, 0, "MARITZTRANSACTIONID", ""), ErrorFields.MISSING_REQUIRED_FIELD, "ObvifenTransactionId"),
                (Digital, o => Set(o, 0, "EMAILRCPNT", "grace.hopper@example."), ErrorFields.INVALID_EMAIL, "EmailRCPNT"),
                (Digital, o => Set(o, 0, "BRANDINGID", ""), ErrorFields.MISSING_REQUIRED_FIELD, "BRANDINGID"),
            };
            foreach (var (sample, spoil, error, field) in cases)
            {
                var order = Sample(sample);
                spoil(order);

                var status = orderService.SubmitOrders(Data(sample == Physical ? "SVS" : "SVSDIGITAL", order)).status;

                Assert.Equal(Code(error), status.StatusCode);
                Assert.Contains(field, status.DetailedMessage.Single());
            }
        }

        [Fact]
        public void AnUnknownProgramBecomesAProcessFailure()
        {
            var status = orderService.SubmitOrders(Data("OTHER", Sample(Physical))).status;

            Assert.Equal(Code(ErrorFields.PROCESS_FAILURE), status.StatusCode);
            Assert.Contains("SVS", status.DetailedMessage.Single());
            Assert.Contains(Code(ErrorFields.PROCESS_FAILURE).ToString(), status.DetailedMessage.Single());
            Assert.Contains("ProcessingError", status.DetailedMessage.Single());
        }

        [Fact]
        public void IsValidEmailAcceptsOnlyAPlainAddress()
        {
            Assert.True(SVSOrderService.IsValidEmail("grace.hopper@example.com"));
            Assert.False(SVSOrderService.IsValidEmail("grace.hopper@example.com."));
            Assert.False(SVSOrderService.IsValidEmail("Grace Hopper"));
        }

        private static ImplementationDataObject Data(string altProgramIdentifier, object methodData)
        {
            return new ImplementationDataObject
            {
                MethodData = methodData,
                appData = new ApplicationData { ProgramIdentifier = altProgramIdentifier, Attributes = { ["AltProgramIdentifier"] = altProgramIdentifier } },
                iEvent = new MMSEvent { EventID = Guid.NewGuid(), TransactionID = Guid.NewGuid(), ClientName = "SVS.Tests", StartDateTime = DateTime.Now },
            };
        }

        private static SubmitOrdersSearchOptions Sample(string file)
        {
            return JsonConvert.DeserializeObject<SubmitOrdersSearchOptions>(File.ReadAllText(file));
        }

        private static void Set(SubmitOrdersSearchOptions order, int item, string name, string value)
        {
            order.orderEntryRequests[0].inventoryOrderItems[item].itemCustomizations.Single(c => c.parameterName == name).parameterValue = value;
        }

        private static long Code(string errorField)
        {
            return long.Parse(errorField.Split('|')[0]);
        }
    }
}
