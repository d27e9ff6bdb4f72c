// Stand-in for the host order framework's MarsFramework assembly, which can't be had: only the
// types and members that the adapter in src/ uses.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using MarsFramework.Entities;
using MarsFramework.Interfaces;
using Obvifen.MMS.Entities.Order;
using Obvifen.MMS.Entities.Performance;

namespace MarsFramework
{
    /// <summary>
    /// Status constants in the form "code|detail template|status message"; the adapter fills the
    /// template's placeholders by name.
    /// </summary>
    public static class ErrorFields
    {
        public const string SUCCESS = "1000|The request succeeded.|Success";
        public const string PROCESS_FAILURE = "1001|{ExternalServiceCallName} failed with error code {ErrorCode}: {ErrorDescription}|Process failure";
        public const string NOT_IMPLEMENTED = "1002|This operation is not implemented.|Not implemented";
        public const string INVALID_REQUEST = "1003|The request is missing.|Invalid request";
        public const string ORDER_REQUIRED = "1004|An order with items is required.|Order required";
        public const string MISSING_REQUIRED_FIELD = "1005|{RequiredFieldName} is required.|Missing required field";
        public const string INVALID_INTEGER = "1006|{RequiredFieldName} must be a whole number.|Invalid integer";
        public const string INVALID_DECIMAL = "1007|{RequiredFieldName} must be a decimal number.|Invalid decimal";
        public const string INVALID_EMAIL = "1008|{RequiredFieldName} must be an e-mail address.|Invalid e-mail";
        public const string INVALID_ORDER_NUMBER = "1009|{RequiredFieldName} was ordered before.|Invalid order number";
        public const string PAYMENT_FUNDS_ERROR = "1010|The account lacks the funds for the order.|Payment funds error";
        public const string DATA_VALIDATION_ERROR = "1011|The vendor refused the order's data.|Data validation error";
        public const string TIMEOUT = "1012|The vendor did not answer in time.|Timeout";
        public const string SUBSYTEM_EXCEPTION = "1013|The call to the vendor failed.|Subsystem exception";
    }
}

namespace MarsFramework.Entities
{
    public enum Severity { Critical, Information }

    /// <summary>
    /// The host's program settings; a host sets the attributes (AltProgramIdentifier) by code.
    /// </summary>
    public class ApplicationData
    {
        public string ProgramIdentifier { get; set; }
        public Dictionary<string, string> Attributes { get; set; } = new Dictionary<string, string>();

        public string GetAttributeValueByCd(string cd)
        {
            return Attributes.TryGetValue(cd, out string value) ? value : null;
        }
    }

    /// <summary>
    /// What the host hands to each operation: its options, the program settings and the event.
    /// </summary>
    public class ImplementationDataObject
    {
        public object MethodData { get; set; }
        public ApplicationData appData { get; set; }
        public IEvent iEvent { get; set; }
    }
}

namespace MarsFramework.Interfaces
{
    public interface IEvent
    {
        Guid TransactionID { get; set; }
        string ClientName { get; set; }
        DateTime StartDateTime { get; set; }
        DateTime EndDateTime { get; set; }
        Mode Mode { get; set; }
    }

    /// <summary>
    /// The order operations that the host calls on an order service.
    /// </summary>
    public interface IOrderImpl
    {
        CancelOrdersSearchResult CancelOrders(ImplementationDataObject data);
        OrderLinePricingSearchResult GetOrderLinePricing(ImplementationDataObject data);
        OrderStatusSearchResult GetOrderStatus(ImplementationDataObject data);
        OrderStatusExtendedSearchResult GetOrderStatusExtended(ImplementationDataObject data);
        NotifyOrderFulfillmentSearchResult NotifyOrderFulfillment(ImplementationDataObject data);
        SubmitOrdersSearchResult SubmitOrders(ImplementationDataObject data);
        UpdateOrdersSearchResult UpdateOrders(ImplementationDataObject data);
        UpdatePendingFraudOrderSearchResult UpdatePendingFraudOrder(ImplementationDataObject data);
    }
}

namespace MarsFramework.Helpers
{
    /// <summary>
    /// Plain stand-in for the host's event log: every entry and event goes to standard error.
    /// </summary>
    public static class EventServiceHelper
    {
        private static readonly Dictionary<string, int> serviceIds = new Dictionary<string, int>();

        public static void MakeLogEntry(string message, IEvent iEvent, Exception exception, string applicationName, Severity severity)
        {
            Write(message, iEvent, applicationName, severity, exception.ToString());
        }

        public static void MakeLogEntry(string message, IEvent iEvent, string applicationName, object data, Severity severity)
        {
            Write(message, iEvent, applicationName, severity, data as string ?? JsonSerializer.Serialize(data));
        }

        /// <summary>
        /// Each service code gets its own id the first time it is seen.
        /// </summary>
        public static int GetServiceIdFromServiceCode(string serviceCode)
        {
            lock (serviceIds)
            {
                if (!serviceIds.TryGetValue(serviceCode, out int id))
                    serviceIds[serviceCode] = id = serviceIds.Count + 1;
                return id;
            }
        }

        public static void CreateEvent(MMSEvent mmsEvent)
        {
            Console.Error.WriteLine($"event {mmsEvent.EventID} of transaction {mmsEvent.TransactionID}, service {mmsEvent.ServiceID}, parent {mmsEvent.ParentEvent?.EventID}: {mmsEvent.Mode} from {mmsEvent.StartDateTime:O} to {mmsEvent.EndDateTime:O}");
        }

        private static void Write(string message, IEvent iEvent, string applicationName, Severity severity, string detail)
        {
            Console.Error.WriteLine($"{severity} [{applicationName}] transaction {iEvent?.TransactionID}: {message}{Environment.NewLine}{detail}");
        }
    }
}

namespace MarsFramework.Cryptography
{
    /// <summary>
    /// AES-256-CBC decryption with this stand-in's own development key and IV.
    /// </summary>
    public static class AESEncryptionDecryption
    {
        private static readonly byte[] Key = Convert.FromHexString("564609D01B166A22EA07CEF55518EC5B4FF2DD53566B72FD8389A0A442DD4F48");
        private static readonly byte[] IV = Convert.FromHexString("068A31C3A98E05021980E1696A5E2864");

        public static string DecryptStringFromBytes_Aes(byte[] cipherText)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = Key;
                return Encoding.UTF8.GetString(aes.DecryptCbc(cipherText, IV));
            }
        }
    }
}

namespace MarsFramework.ThirdParty
{
    /// <summary>
    /// The adapter only names this namespace in a using; this type keeps it resolvable.
    /// </summary>
    internal static class NamespaceMarker { }
}
