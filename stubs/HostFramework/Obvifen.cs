// Stand-in for the host order framework's Obvifen.MMS.Entities assembly, which can't be had: only
// the types and members that the adapter in src/ reads and builds.
using System;
using System.Collections.ObjectModel;
using MarsFramework.Interfaces;
using Obvifen.MMS.Entities.Common;
using Obvifen.MMS.Entities.Core;
using Obvifen.MMS.Entities.Participant;

namespace Obvifen.MMS.Entities.Core
{
    public class ServiceStatus
    {
        public long StatusCode { get; set; }
        public string StatusMessage { get; set; }
        public Collection<string> DetailedMessage { get; set; }
    }
}

namespace Obvifen.MMS.Entities.Performance
{
    public enum Mode { Synchronous, Asynchrounous, Error }

    public class MMSEvent : IEvent
    {
        public MMSEvent ParentEvent { get; set; }
        public Guid EventID { get; set; }
        public Guid TransactionID { get; set; }
        public int ServiceID { get; set; }
        public string ClientName { get; set; }
        public DateTime StartDateTime { get; set; }
        public DateTime EndDateTime { get; set; }
        public Mode Mode { get; set; }
    }
}

namespace Obvifen.MMS.Entities.Performance.Interfaces
{
    /// <summary>
    /// The adapter only names this namespace in a using; this type keeps it resolvable.
    /// </summary>
    internal static class NamespaceMarker { }
}

namespace Obvifen.MMS.Entities.Common
{
    /// <summary>
    /// A named value attached to an order or an item.
    /// </summary>
    public class Customization
    {
        public string parameterName { get; set; }
        public string parameterValue { get; set; }
    }
}

namespace Obvifen.MMS.Entities.Participant
{
    public class RecipientInformation
    {
        public ContactInformation contactInformation { get; set; }
    }

    public class ContactInformation
    {
        public Collection<Address> addresses { get; set; }
    }

    public class Address
    {
        public string addressLine1 { get; set; }
        public string addressLine2 { get; set; }
        public string addressLine3 { get; set; }
        public string city { get; set; }
        public string postalCode { get; set; }
        public string stateProvince { get; set; }
    }
}

namespace Obvifen.MMS.Entities.Order
{
    public class SubmitOrdersSearchOptions
    {
        public Collection<OrderEntryRequest> orderEntryRequests { get; set; }
    }

    public class OrderEntryRequest
    {
        public Collection<InventoryOrderItem> inventoryOrderItems { get; set; }
        public Collection<Customization> orderCustomizations { get; set; }
        public ShipToInfo shipToInfo { get; set; }
    }

    public class InventoryOrderItem
    {
        public string quantity { get; set; }
        public string shippingMethod { get; set; }
        public Collection<Customization> itemCustomizations { get; set; }
    }

    public class ShipToInfo
    {
        public ShipToInfoShiptoKey shipToInfoShiptoKey { get; set; }
    }

    public class ShipToInfoShiptoKey
    {
        public RecipientInformation recipientInformation { get; set; }
    }

    public class SubmitOrdersSearchResult
    {
        public ServiceStatus status { get; set; }
        public Collection<OrderEntryResponse> orderEntryResponses { get; set; }
    }

    public class OrderEntryResponse
    {
        public OrderStatusInfo orderStatusInfo { get; set; }
    }

    public class OrderStatusInfo
    {
        public OrderEntryOrderStatusDetail orderStatusDetail { get; set; }
    }

    public class OrderEntryOrderStatusDetail
    {
        public Collection<ShipToGroupStatus> shipToGroupStatuses { get; set; }
    }

    public class ShipToGroupStatus
    {
        public Collection<OrderEntryOrderLineStatus> orderLineStatuses { get; set; }
    }

    public class OrderEntryOrderLineStatus
    {
        public Collection<OrderItemCustomization> orderItemCustomizations { get; set; }
    }

    public class OrderItemCustomization
    {
        public string customCode { get; set; }
        public string customValue { get; set; }
    }

    // The operations that the adapter does not implement read no options and return only a status.
    public class CancelOrdersSearchOptions { }
    public class CancelOrdersSearchResult { public ServiceStatus status { get; set; } }
    public class OrderLinePricingSearchOptions { }
    public class OrderLinePricingSearchResult { public ServiceStatus status { get; set; } }
    public class OrderStatusSearchOptions { }
    public class OrderStatusSearchResult { public ServiceStatus status { get; set; } }
    public class OrderStatusExtendedSearchOptions { }
    public class OrderStatusExtendedSearchResult { public ServiceStatus status { get; set; } }
    public class NotifyOrderFulfillmentSearchOptions { }
    public class NotifyOrderFulfillmentSearchResult { public ServiceStatus status { get; set; } }
    public class UpdateOrdersSearchOptions { }
    public class UpdateOrdersSearchResult { public ServiceStatus status { get; set; } }
    public class UpdatePendingFraudOrderSearchOptions { }
    public class UpdatePendingFraudOrderSearchResult { public ServiceStatus status { get; set; } }
}
