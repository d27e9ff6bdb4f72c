/*
 * Data shapes for order results with no logic of their own. ServiceResponse repeats the request's
 * fields and adds an id, timestamps, status, errors, previous order ids, balance, cost and a
 * duplicate flag. LineItems is shared by request and response and nests delivery addresses,
 * personalization and claim data, and claim data holds label/value code pairs. TokenResponse and
 * Error sit outside that tree. Every member is a public get/set property, so reference fields stay
 * null and numbers stay zero until something sets them.
 */
using Newtonsoft.Json;
using System.Collections.Generic;


namespace SVS
{
    public class ServiceResponse
    {
        public string Id { get; set; }
        public string Timestamp { get; set; }
        public string Date { get; set; }
        public string Status { get; set; }
        public List<LineItems> LineItems { get; set; }
        public string Type { get; set; }
        public string PONumber { get; set; }
        public string Note { get; set; }
        public WebhookSettings WebhookSettings { get; set; }
        /// <summary>
        /// Each entry pairs a Property name with its own list of messages, so one property can
        /// carry several errors.
        /// </summary>
        public List<Error> Errors { get; set; }
        public List<string> PreviousOrderIds { get; set; }
        /// <summary>
        /// Money amounts use decimal, which keeps values such as 0.10 exact instead of binary
        /// approximations.
        /// </summary>
        public decimal AvailableBalance { get; set; }
        public decimal OrderCost { get; set; }
        public bool DuplicatedOrder { get; set; }
    }

    /// <summary>
    /// One type carries both order inputs (product, value, quantity, addresses, personalization)
    /// and result fields (Id, Status, Cost, ClaimData).
    /// </summary>
    public class LineItems
    {
        public string Id { get; set; }
        public string Status { get; set; }
        public List<ClaimData> ClaimData { get; set; }
        public decimal Cost { get; set; }
        public string ExternalId { get; set; }
        public string ProductId { get; set; }
        public decimal Value { get; set; }
        /// <summary>
        /// Quantity is an int that reads 0 when unset, and nothing here requires a positive count.
        /// </summary>
        public int Quantity { get; set; }
        public string BrandingId { get; set; }
        public PhysicalDeliveryAddress PhysicalDeliveryAddress { get; set; }
        public DigitalDeliveryAddress DigitalDeliveryAddress { get; set; }
        public Personalization Personalization { get; set; }
    }

    public class DigitalDeliveryAddress
    {
        public string Email { get; set; }
    }

    public class PhysicalDeliveryAddress
    {
        public string ShippingMethodId { get; set; }
        public string CarrierId { get; set; }
        public string Name { get; set; }
        public string AddressLine1 { get; set; }
        public string AddressLine2 { get; set; }
        public string AddressLine3 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Zip { get; set; }
        public string Country { get; set; }
        public string ShipmentId { get; set; }
    }

    public class Personalization
    {
        public string To { get; set; }
        public string FromName { get; set; }
        public string FromEmail { get; set; }
        public string Message { get; set; }
        /// <summary>
        /// DeliveryDate is kept as a string, so no date format is checked at this level.
        /// </summary>
        public string DeliveryDate { get; set; }
    }

    public class ClaimData
    {
        public string Id { get; set; }
        public string ClaimLink { get; set; }
        public string ClaimLinkChallengeAnswer { get; set; }
        public string BarcodePath { get; set; }
        public string BarcodeChars { get; set; }
        public string BarcodeType { get; set; }
        /// <summary>
        /// Each Codes instance is a single Label/Value pair, and this list holds several of them.
        /// </summary>
        public List<Codes> Codes { get; set; }
    }

    public class Codes
    {
        public string Label { get; set; }
        public string Value { get; set; }
    }

    public class WebhookSettings
    {
        public string FulfillmentComplete { get; set; }
    }

    public class TokenResponse
    {
        public string Value { get; set; }
        /// <summary>
        /// ExpiresIn reads 0 when it is not set.
        /// </summary>
        public int ExpiresIn { get; set; }
    }

    public class Error
    {
        public string Property { get; set; }
        public List<string> Errors { get; set; }
    }
}
