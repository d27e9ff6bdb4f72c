/*
 * Runs SVSOrderService against a new in-memory VendorServer for each test, feeding it orders read
 * from the physical and digital sample files, sometimes changed first. Data wraps the options the
 * way the host does. Status codes are compared with the leading number of an ErrorFields constant,
 * taken by Code. Accepted submits are checked both in the customizations the adapter returns and
 * in the vendor's Orders dictionary. Refused ones are checked by code and DetailedMessage text,
 * while OrdersPosted shows whether a request reached the vendor at all.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using MarsFramework;
using MarsFramework.Entities;
using MarsFramework.Interfaces;
using Newtonsoft.Json;
using Obvifen.MMS.Entities.Core;
using Obvifen.MMS.Entities.Order;
using Obvifen.MMS.Entities.Performance;
using SVS.VendorApi;
using Xunit;

namespace SVS.Tests
{
    /// <summary>
    /// Calls the adapter as the host does: an SVSOrderService used through IOrderImpl with an
    /// ImplementationDataObject, against the vendor stand-in on the endpoints of src/App.config.
    /// </summary>
    public class SVSOrderServiceTests : IDisposable
    {
        private const string Physical = "physical-order.json";
        private const string Digital = "digital-order.json";

        /// <summary>
        /// Typed as IOrderImpl so the tests call the operations through the interface, as the host
        /// does; Dispose casts back to IDisposable to release it.
        /// </summary>
        private readonly IOrderImpl orderService = new SVSOrderService();
        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts with an empty Orders
        /// table and an available balance of 1000. Dispose closes this listener before the next
        /// test starts another on the same endpoints.
        /// </summary>
        private readonly VendorServer vendor = new VendorServer(ConfigurationManager.AppSettings["TokensEndPoint"],
            ConfigurationManager.AppSettings["OrdersEndPoint"], "developer@example.com", "dev-access-key-0001", 1000m);

        public void Dispose()
        {
            vendor.Dispose();
            ((IDisposable)orderService).Dispose();
        }

        [Fact]
        public void SubmitOrdersPlacesAPhysicalOrder()
        {
            var result = orderService.SubmitOrders(Data("SVS", Sample(Physical)));

            Assert.Equal(Code(ErrorFields.SUCCESS), result.status.StatusCode);
            var placed = vendor.Orders["PO-20261213-01"];
            Assert.Equal("PhysicalShipment", placed.Type);
            // The adapter has to turn each item's shippingMethod into one of the four names the
            // vendor's Check accepts; the expected pair follows the order of the two items.
            Assert.Equal(new[] { "USPSFirstClass", "FedExGround" }, placed.LineItems.Select(line => line.PhysicalDeliveryAddress.ShippingMethodId));
            Assert.Equal("Attention: Rewards Fulfilment ", placed.LineItems[0].PhysicalDeliveryAddress.AddressLine3);
            // The list is compared in exact order. The vendor gives the order and each line a new
            // GUID Id, so the expected VendorTransactionId and PrimaryId are read back from the
            // stored order rather than fixed.
            Assert.Equal(new[] { "ObvifenTransactionId=PO-20261213-01", "VendorTransactionId=" + placed.Id, "PrimaryId=" + placed.LineItems[0].Id, "ShipmentId=SHIP-0001", "ExternalId=EXT-0001" },
                Customizations(result));

            // Without a PONUMBER, the (last item's) transaction id is the PONumber.
            var withoutPONumber = Sample(Physical);
            // Clearing the order customizations drops the PONUMBER, so this order is stored under
            // a different key and the vendor does not answer 409 for the order placed just above.
            withoutPONumber.orderEntryRequests[0].orderCustomizations.Clear();
            Assert.Equal(Code(ErrorFields.SUCCESS), orderService.SubmitOrders(Data("SVS", withoutPONumber)).status.StatusCode);
            Assert.Contains("TX-20261213-0002", vendor.Orders.Keys);
        }

        [Fact]
        public void SubmitOrdersPlacesADigitalOrder()
        {
            var result = orderService.SubmitOrders(Data("SVSDIGITAL", Sample(Digital)));

            Assert.Equal(Code(ErrorFields.SUCCESS), result.status.StatusCode);
            var placed = vendor.Orders["TX-20261213-0101"];
            Assert.Equal("DigitalDelivery", placed.Type);
            // Every digital line should arrive with quantity 1 and the same recipient e-mail,
            // branding id and personalization name.
            Assert.All(placed.LineItems, line => Assert.Equal((1, "grace.hopper@example.com", "BRAND-REWARDS", "Grace Hopper"),
                (line.Quantity, line.DigitalDeliveryAddress.Email, line.BrandingId, line.Personalization.To)));
            Assert.Equal(new[] { "ObvifenTransactionId=TX-20261213-0101", "VendorTransactionId=" + placed.Id, "PrimaryId=" + placed.LineItems[0].Id },
                Customizations(result));
        }

        [Fact]
        public void SubmitOrdersReportsTheVendorsRefusals()
        {
            orderService.SubmitOrders(Data("SVS", Sample(Physical)));
            // The second identical submit repeats the PONumber. The vendor answers 409 before it
            // looks at cost, so only the first order's cost has been taken from the balance.
            var duplicate = orderService.SubmitOrders(Data("SVS", Sample(Physical))).status;
            Assert.Equal(Code(ErrorFields.INVALID_ORDER_NUMBER), duplicate.StatusCode);
            Assert.Equal("Call to SVS Failed.  409 Duplicate Order.  PONumber must be unique.", duplicate.DetailedMessage.Single());

            var expensive = Sample(Digital);
            Set(expensive, 0, "MARKETPRICE", "5000.00");
            var unpaid = orderService.SubmitOrders(Data("SVSDIGITAL", expensive)).status;
            Assert.Equal(Code(ErrorFields.PAYMENT_FUNDS_ERROR), unpaid.StatusCode);
            // 1000 less the first physical order leaves the 900.00 in the message. 5010.00 is item
            // 0's new 5000.00 plus the other lines' cost, which is more than 900.00, so the vendor
            // answers 422.
            Assert.Equal("OrderCost: The order costs 5010.00 but the available balance is 900.00.", unpaid.DetailedMessage.Single());

            var invalid = Sample(Physical);
            // "0" is a whole number, so it gets past the adapter's checks and reaches the vendor,
            // whose Check wants a quantity above 0. The two errors come back in the order Check
            // adds them.
            invalid.orderEntryRequests[0].inventoryOrderItems[0].quantity = "0";
            invalid.orderEntryRequests[0].inventoryOrderItems[1].shippingMethod = "PIGEON";
            var refused = orderService.SubmitOrders(Data("SVS", invalid)).status;
            Assert.Equal(Code(ErrorFields.DATA_VALIDATION_ERROR), refused.StatusCode);
            Assert.Equal(new[] { "LineItems[0].Quantity: Must be above 0.", "LineItems[1].PhysicalDeliveryAddress.ShippingMethodId: Unknown shipping method." },
                refused.DetailedMessage);

            // With the listener closed the POST gets no answer, and the adapter is expected to
            // report that as SUBSYTEM_EXCEPTION.
            vendor.Dispose();
            Assert.Equal(Code(ErrorFields.SUBSYTEM_EXCEPTION), orderService.SubmitOrders(Data("SVSDIGITAL", Sample(Digital))).status.StatusCode);
        }

        [Fact]
        public void TheOtherOperationsAnswerNotImplemented()
        {
            // Null options are enough here, because each of these operations is expected to answer
            // NOT_IMPLEMENTED.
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

            // Each case names a sample, a change that spoils it, the expected ErrorFields constant
            // and a text that the single detail message must contain. The first case's empty text
            // matches any message, so that case checks only the code.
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

                // Physical samples are sent under program SVS and digital ones under SVSDIGITAL.
                var status = orderService.SubmitOrders(Data(sample == Physical ? "SVS" : "SVSDIGITAL", order)).status;

                Assert.Equal(Code(error), status.StatusCode);
                Assert.Contains(field, status.DetailedMessage.Single());
            }
            // The vendor counts every POST to the orders endpoint, whether refused or not. Zero
            // therefore shows that every case above, the null request included, was rejected by
            // the adapter without calling the vendor.
            Assert.Equal(0, vendor.OrdersPosted);
        }

        [Fact]
        public void AnUnknownProgramBecomesAProcessFailure()
        {
            // OTHER is neither SVS nor SVSDIGITAL. The detail message should be PROCESS_FAILURE's
            // template filled in, so the assertions look for the service name, the code 1001 and
            // ProcessingError in it.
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
            // A trailing dot after the domain is rejected, and so is a text without an @.
            Assert.False(SVSOrderService.IsValidEmail("grace.hopper@example.com."));
            Assert.False(SVSOrderService.IsValidEmail("Grace Hopper"));
        }

        /// <summary>
        /// ProgramIdentifier and the AltProgramIdentifier attribute get the same value, as in the
        /// example program. Mode is not set, so it keeps its default, Synchronous.
        /// </summary>
        private static ImplementationDataObject Data(string altProgramIdentifier, object methodData)
        {
            return new ImplementationDataObject
            {
                MethodData = methodData,
                appData = new ApplicationData { ProgramIdentifier = altProgramIdentifier, Attributes = { ["AltProgramIdentifier"] = altProgramIdentifier } },
                iEvent = new MMSEvent { EventID = Guid.NewGuid(), TransactionID = Guid.NewGuid(), ClientName = "SVS.Tests", StartDateTime = DateTime.Now },
            };
        }

        /// <summary>
        /// Each call reads the file again, so a copy spoiled by one case never leaks into another.
        /// The relative path is resolved against the working directory.
        /// </summary>
        private static SubmitOrdersSearchOptions Sample(string file)
        {
            return JsonConvert.DeserializeObject<SubmitOrdersSearchOptions>(File.ReadAllText(file));
        }

        private static string[] Customizations(SubmitOrdersSearchResult result)
        {
            // Single throws, and so fails the test, unless there is exactly one response, one
            // ship-to group and one order line.
            var line = result.orderEntryResponses.Single().orderStatusInfo.orderStatusDetail.shipToGroupStatuses.Single().orderLineStatuses.Single();
            // The customizations come back as code=value strings, in the order the adapter
            // returned them.
            return line.orderItemCustomizations.Select(c => c.customCode + "=" + c.customValue).ToArray();
        }

        private static void Set(SubmitOrdersSearchOptions order, int item, string name, string value)
        {
            // Changes the item customization with that parameterName on the given item of the
            // first request; Single throws if the name is missing or appears twice.
            order.orderEntryRequests[0].inventoryOrderItems[item].itemCustomizations.Single(c => c.parameterName == name).parameterValue = value;
        }

        private static long Code(string errorField)
        {
            // SUCCESS, "1000|The request succeeded.|Success", splits on '|' into three parts, and
            // the first part parses to 1000.
            return long.Parse(errorField.Split('|')[0]);
        }
    }
}
