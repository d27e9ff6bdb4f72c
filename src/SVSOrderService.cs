/*
 * Adapts a platform order interface to an external vendor's REST ordering API; of all the
 * operations, only order submission does real work. Each public entry point unwraps the
 * ImplementationDataObject and calls a private static overload of the same name. If that call
 * throws, the entry point turns the exception into a PROCESS_FAILURE status and a critical log
 * entry. Submission runs in order: validate, build, post. The AltProgramIdentifier attribute
 * chooses the physical or digital validator, BuildCreateOrderRequest maps item customizations to
 * vendor line items, and InvokeCreateOrders gets a bearer token, posts JSON and maps the HTTP
 * outcome to a status. Statuses are parsed from pipe-delimited error strings by PopulateStatus,
 * and each vendor call is tracked by a child event recorded before and after it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Obvifen.MMS.Entities.Core;
using Obvifen.MMS.Entities.Performance;
using Obvifen.MMS.Entities.Performance.Interfaces;
using MarsFramework.Entities;
using MarsFramework.Helpers;
using MarsFramework.Interfaces;
using MarsFramework.ThirdParty;
using System.Collections.ObjectModel;
using Obvifen.MMS.Entities.Common;
using System.Net;
using System.IO;
using System.Xml.Linq;
using System.Xml;
using System.Xml.XPath;
using Obvifen.MMS.Entities.Participant;
using System.Configuration;
using Newtonsoft.Json;
using static MarsFramework.Cryptography.AESEncryptionDecryption;
using Obvifen.MMS.Entities.Order;
using ErrorFields = MarsFramework.ErrorFields;

namespace SVS
{

    /// <summary>
    /// Deriving from MarshalByRefObject lets code in another application domain use an instance
    /// through a proxy. Apart from the Dispose members, all members are static and share no fields,
    /// so instances carry nothing but the disposed flag.
    /// </summary>
    public class SVSOrderService : MarshalByRefObject, IOrderImpl, IDisposable
    {
        /// <summary>
        /// Read and set only by Dispose(bool), so that a second dispose call does nothing.
        /// </summary>
        private bool disposed;

        #region Protected Member Functions

        /// <summary>
        ///  Cancel a selected group of orders in the OMS.
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public Obvifen.MMS.Entities.Order.CancelOrdersSearchResult CancelOrders(MarsFramework.Entities.ImplementationDataObject data)
        {
            // The variable is assigned only when the inner call returns. Whenever that call
            // throws, it is therefore still null in the catch, and a new result is created to
            // carry the failure status.
            Obvifen.MMS.Entities.Order.CancelOrdersSearchResult cancelOrdersSearchResult = null;
            try
            {
                // The `as` cast yields null when MethodData holds some other type. The inner
                // overload never reads its options, so it still returns its NOT_IMPLEMENTED status
                // in that case.
                cancelOrdersSearchResult = CancelOrders(data.MethodData as Obvifen.MMS.Entities.Order.CancelOrdersSearchOptions, data.appData, data.iEvent);
            }
            catch (Exception e)
            {
                if (cancelOrdersSearchResult == null)
                    cancelOrdersSearchResult = new Obvifen.MMS.Entities.Order.CancelOrdersSearchResult();

                // Values substituted into the PROCESS_FAILURE message. ErrorCode is the numeric
                // first segment of that same pipe-delimited error string, so the message repeats
                // its own code.
                var errorFieldData = new Dictionary<string, string>
                {
                    {"ExternalServiceCallName", "SVS"},
                    {"ErrorCode", GetStatusCodeFromErrorMessage(ErrorFields.PROCESS_FAILURE).ToString()},
                    { "ErrorDescription", "ProcessingError"},
                };

                //here we are setting isUserFacingMessage = true, becaues it will make the field value as original value we enter not as placeholdervalue pair eg "{ErrorCode}".
                cancelOrdersSearchResult.status = PopulateStatus(ErrorFields.PROCESS_FAILURE, errorFieldData, true);
                // The exception is logged at Critical severity and then swallowed; the caller
                // learns of it only through the status on the returned result.
                EventServiceHelper.MakeLogEntry("ProcessingError", data.iEvent, e, AppDomain.CurrentDomain.FriendlyName, Severity.Critical);
                return cancelOrdersSearchResult;
            }
            // On the normal path the inner result is returned untouched, whatever status it
            // carries.
            return cancelOrdersSearchResult;

        }


        /// <summary>
        /// Used to retrieve the pricing specifics of an order via orderline detail
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public Obvifen.MMS.Entities.Order.OrderLinePricingSearchResult GetOrderLinePricing(MarsFramework.Entities.ImplementationDataObject data)
        {
            // Same wrapper shape as CancelOrders. Because this is only assigned when the inner
            // call returns, the catch always builds a fresh result.
            Obvifen.MMS.Entities.Order.OrderLinePricingSearchResult orderLinePricingSearchResult = null;
            try
            {
                // The inner overload ignores the options and answers NOT_IMPLEMENTED, so a null
                // from the cast still yields a normal result.
                orderLinePricingSearchResult = GetOrderLinePricing(data.MethodData as Obvifen.MMS.Entities.Order.OrderLinePricingSearchOptions, data.appData, data.iEvent);
            }
            catch (Exception e)
            {
                if (orderLinePricingSearchResult == null)
                    orderLinePricingSearchResult = new Obvifen.MMS.Entities.Order.OrderLinePricingSearchResult();

                var errorFieldData = new Dictionary<string, string>
                {
                    {"ExternalServiceCallName", "SVS"},
                    {"ErrorCode", GetStatusCodeFromErrorMessage(ErrorFields.PROCESS_FAILURE).ToString()},
                    { "ErrorDescription", "ProcessingError"},
                };

                //here we are setting isUserFacingMessage = true, becaues it will make the field value as original value we enter not as placeholdervalue pair eg "{ErrorCode}".
                orderLinePricingSearchResult.status = PopulateStatus(ErrorFields.PROCESS_FAILURE, errorFieldData, true);
                // Logged against the caller's own event, because this path makes no vendor call
                // and creates no provider event.
                EventServiceHelper.MakeLogEntry("ProcessingError", data.iEvent, e, AppDomain.CurrentDomain.FriendlyName, Severity.Critical);
                return orderLinePricingSearchResult;
            }
            return orderLinePricingSearchResult;

        }

        /// <summary>
        ///  Used to retrieve the status of an order by receiving information such as identifying ID (for example, the basic order number, 
        ///  external order header number, and OMS composite ID). 
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public Obvifen.MMS.Entities.Order.OrderStatusSearchResult GetOrderStatus(MarsFramework.Entities.ImplementationDataObject data)
        {
            // Stays null whenever GetOrderStatus below throws, which is why the catch creates the
            // result before setting its status.
            Obvifen.MMS.Entities.Order.OrderStatusSearchResult orderStatusSearchResult = null;
            try
            {
                // Routed to a stub that reports NOT_IMPLEMENTED; the order identifiers in the
                // options are not read.
                orderStatusSearchResult = GetOrderStatus(data.MethodData as Obvifen.MMS.Entities.Order.OrderStatusSearchOptions, data.appData, data.iEvent);
            }
            catch (Exception e)
            {
                if (orderStatusSearchResult == null)
                    orderStatusSearchResult = new Obvifen.MMS.Entities.Order.OrderStatusSearchResult();

                var errorFieldData = new Dictionary<string, string>
                {
                    {"ExternalServiceCallName", "SVS"},
                    {"ErrorCode", GetStatusCodeFromErrorMessage(ErrorFields.PROCESS_FAILURE).ToString()},
                    { "ErrorDescription", "ProcessingError"},
                };

                //here we are setting isUserFacingMessage = true, becaues it will make the field value as original value we enter not as placeholdervalue pair eg "{ErrorCode}".
                orderStatusSearchResult.status = PopulateStatus(ErrorFields.PROCESS_FAILURE, errorFieldData, true);
                // Critical log with the caller's event; no exception leaves this method.
                EventServiceHelper.MakeLogEntry("ProcessingError", data.iEvent, e, AppDomain.CurrentDomain.FriendlyName, Severity.Critical);
                return orderStatusSearchResult;
            }
            return orderStatusSearchResult;
        }

        /// <summary>
        /// 	Used to retrieve the status of an order by receiving information such as identifying ID (for example, the basic order number, external order header number, and OMS composite ID),
        ///     and optionally including an item level status, historical status that has occurred related to an order, and non-fulfillment-related statuses of orders 
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public Obvifen.MMS.Entities.Order.OrderStatusExtendedSearchResult GetOrderStatusExtended(MarsFramework.Entities.ImplementationDataObject data)
        {
            // Assigned only on a successful return from the inner overload, so it is null inside
            // the catch.
            Obvifen.MMS.Entities.Order.OrderStatusExtendedSearchResult orderStatusExtendedSearchResult = null;
            try
            {
                // The extended-status stub answers NOT_IMPLEMENTED, and none of the history or
                // item-level options are consulted.
                orderStatusExtendedSearchResult = GetOrderStatusExtended(data.MethodData as Obvifen.MMS.Entities.Order.OrderStatusExtendedSearchOptions, data.appData, data.iEvent);
            }
            catch (Exception e)
            {
                if (orderStatusExtendedSearchResult == null)
                    orderStatusExtendedSearchResult = new Obvifen.MMS.Entities.Order.OrderStatusExtendedSearchResult();

                var errorFieldData = new Dictionary<string, string>
                {
                    {"ExternalServiceCallName", "SVS"},
                    {"ErrorCode", GetStatusCodeFromErrorMessage(ErrorFields.PROCESS_FAILURE).ToString()},
                    { "ErrorDescription", "ProcessingError"},
                };

                //here we are setting isUserFacingMessage = true, becaues it will make the field value as original value we enter not as placeholdervalue pair eg "{ErrorCode}".
                orderStatusExtendedSearchResult.status = PopulateStatus(ErrorFields.PROCESS_FAILURE, errorFieldData, true);
                // The exception ends here after logging, and the caller receives a PROCESS_FAILURE
                // status instead.
                EventServiceHelper.MakeLogEntry("ProcessingError", data.iEvent, e, AppDomain.CurrentDomain.FriendlyName, Severity.Critical);
                return orderStatusExtendedSearchResult;
            }
            return orderStatusExtendedSearchResult;
        }

        /// <summary>
        ///   Send to the receiver's email address for physical products - , an access code and the URL of the redemption page (SVS site)
        ///   that can be used to redeem their selected award. 
        ///   For digital products - Send an email to the receiver's email address that has their selected award gift card code and instructions
        ///   on how to use their gift card code.
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public Obvifen.MMS.Entities.Order.NotifyOrderFulfillmentSearchResult NotifyOrderFulfillment(MarsFramework.Entities.ImplementationDataObject data)
        {
            // Same pattern as the other wrappers: null until the inner notification call returns.
            Obvifen.MMS.Entities.Order.NotifyOrderFulfillmentSearchResult notifyOrderFulfillmentSearchResult = null;
            try
            {
                // The notification overload is a stub. No e-mail is sent and the status is
                // NOT_IMPLEMENTED.
                notifyOrderFulfillmentSearchResult = NotifyOrderFulfillment(data.MethodData as Obvifen.MMS.Entities.Order.NotifyOrderFulfillmentSearchOptions, data.appData, data.iEvent);
            }
            catch (Exception e)
            {
                if (notifyOrderFulfillmentSearchResult == null)
                    notifyOrderFulfillmentSearchResult = new Obvifen.MMS.Entities.Order.NotifyOrderFulfillmentSearchResult();

                var errorFieldData = new Dictionary<string, string>
                {
                    {"ExternalServiceCallName", "SVS"},
                    {"ErrorCode", GetStatusCodeFromErrorMessage(ErrorFields.PROCESS_FAILURE).ToString()},
                    { "ErrorDescription", "ProcessingError"},
                };

                //here we are setting isUserFacingMessage = true, becaues it will make the field value as original value we enter not as placeholdervalue pair eg "{ErrorCode}".
                notifyOrderFulfillmentSearchResult.status = PopulateStatus(ErrorFields.PROCESS_FAILURE, errorFieldData, true);
                // Logged against the caller's event, because no provider event exists on this
                // path.
                EventServiceHelper.MakeLogEntry("ProcessingError", data.iEvent, e, AppDomain.CurrentDomain.FriendlyName, Severity.Critical);
                return notifyOrderFulfillmentSearchResult;
            }
            return notifyOrderFulfillmentSearchResult;
        }

        /// <summary>
        /// Submits a group of orders to the OMS.
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public Obvifen.MMS.Entities.Order.SubmitOrdersSearchResult SubmitOrders(MarsFramework.Entities.ImplementationDataObject data)
        {
            // Captured before the inner call so that the catch logs under the same event the
            // submission used, even if the failure comes from reading data.MethodData.
            IEvent iEvent = null;
            Obvifen.MMS.Entities.Order.SubmitOrdersSearchResult submitOrdersSearchResult = null;
            try
            {
                iEvent = data.iEvent;
                // Unlike the other wrappers, this path calls the vendor. Failures of the HTTP call
                // come back from InvokeCreateOrders as statuses, so only exceptions from
                // validation, request building or response mapping reach the catch below.
                submitOrdersSearchResult = SubmitOrders(data.MethodData as Obvifen.MMS.Entities.Order.SubmitOrdersSearchOptions, data.appData, iEvent);
            }
            catch (Exception e)
            {
                // Still null here when the inner call threw, so every exception produces a new
                // result holding only the PROCESS_FAILURE status and no order entry responses.
                if (submitOrdersSearchResult == null)
                    submitOrdersSearchResult = new Obvifen.MMS.Entities.Order.SubmitOrdersSearchResult();

                var errorFieldData = new Dictionary<string, string>
                {
                    {"ExternalServiceCallName", "SVS"},
                    {"ErrorCode", GetStatusCodeFromErrorMessage(ErrorFields.PROCESS_FAILURE).ToString()},
                    { "ErrorDescription", "ProcessingError"},
                };

                //here we are setting isUserFacingMessage = true, becaues it will make the field value as original value we enter not as placeholdervalue pair eg "{ErrorCode}".
                submitOrdersSearchResult.status = PopulateStatus(ErrorFields.PROCESS_FAILURE, errorFieldData, true);
                // Uses the captured event rather than data.iEvent; the two are the same object
                // once the try block has run its first line.
                EventServiceHelper.MakeLogEntry("ProcessingError", iEvent, e, AppDomain.CurrentDomain.FriendlyName, Severity.Critical);
                return submitOrdersSearchResult;
            }
            return submitOrdersSearchResult;
        }

        /// <summary>
        /// Updates a group of orders in the OMS
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public Obvifen.MMS.Entities.Order.UpdateOrdersSearchResult UpdateOrders(MarsFramework.Entities.ImplementationDataObject data)
        {
            Obvifen.MMS.Entities.Order.UpdateOrdersSearchResult updateOrdersSearchResult = null;
            try
            {
                // The update stub returns NOT_IMPLEMENTED regardless of the options passed.
                updateOrdersSearchResult = UpdateOrders(data.MethodData as Obvifen.MMS.Entities.Order.UpdateOrdersSearchOptions, data.appData, data.iEvent);
            }
            catch (Exception e)
            {
                if (updateOrdersSearchResult == null)
                    updateOrdersSearchResult = new Obvifen.MMS.Entities.Order.UpdateOrdersSearchResult();

                var errorFieldData = new Dictionary<string, string>
                {
                    {"ExternalServiceCallName", "SVS"},
                    {"ErrorCode", GetStatusCodeFromErrorMessage(ErrorFields.PROCESS_FAILURE).ToString()},
                    { "ErrorDescription", "ProcessingError"},
                };

                //here we are setting isUserFacingMessage = true, becaues it will make the field value as original value we enter not as placeholdervalue pair eg "{ErrorCode}".
                updateOrdersSearchResult.status = PopulateStatus(ErrorFields.PROCESS_FAILURE, errorFieldData, true);
                // The exception is swallowed after logging; the returned result carries the only
                // trace of it.
                EventServiceHelper.MakeLogEntry("ProcessingError", data.iEvent, e, AppDomain.CurrentDomain.FriendlyName, Severity.Critical);
                return updateOrdersSearchResult;
            }
            return updateOrdersSearchResult;

        }

        /// <summary>
        /// It updates the status of an order that is pending fraud investigation by the vendor.
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public Obvifen.MMS.Entities.Order.UpdatePendingFraudOrderSearchResult UpdatePendingFraudOrder(MarsFramework.Entities.ImplementationDataObject data)
        {
            Obvifen.MMS.Entities.Order.UpdatePendingFraudOrderSearchResult updatePendingFraudOrderSearchResult = null;
            try
            {
                // The fraud-status stub returns NOT_IMPLEMENTED and does not touch any order.
                updatePendingFraudOrderSearchResult = UpdatePendingFraudOrder(data.MethodData as Obvifen.MMS.Entities.Order.UpdatePendingFraudOrderSearchOptions, data.appData, data.iEvent);
            }
            catch (Exception e)
            {
                if (updatePendingFraudOrderSearchResult == null)
                    updatePendingFraudOrderSearchResult = new Obvifen.MMS.Entities.Order.UpdatePendingFraudOrderSearchResult();

                var errorFieldData = new Dictionary<string, string>
                {
                    {"ExternalServiceCallName", "SVS"},
                    {"ErrorCode", GetStatusCodeFromErrorMessage(ErrorFields.PROCESS_FAILURE).ToString()},
                    { "ErrorDescription", "ProcessingError"},
                };

                //here we are setting isUserFacingMessage = true, becaues it will make the field value as original value we enter not as placeholdervalue pair eg "{ErrorCode}".
                updatePendingFraudOrderSearchResult.status = PopulateStatus(ErrorFields.PROCESS_FAILURE, errorFieldData, true);
                // Critical log entry with the caller's event, followed by a normal return of the
                // failure result.
                EventServiceHelper.MakeLogEntry("ProcessingError", data.iEvent, e, AppDomain.CurrentDomain.FriendlyName, Severity.Critical);
                return updatePendingFraudOrderSearchResult;
            }
            return updatePendingFraudOrderSearchResult;

        }

        #endregion

        #region ProviderProxy Methods
        /// <summary>
        /// ProviderProxy method for CancelOrders
        /// </summary>
        /// <param name="searchOptions"></param>
        /// <param name="iEvent"></param>
        /// <returns></returns>
        private static Obvifen.MMS.Entities.Order.CancelOrdersSearchResult CancelOrders(Obvifen.MMS.Entities.Order.CancelOrdersSearchOptions searchOptions, ApplicationData appData, IEvent iEvent)
        {
            Obvifen.MMS.Entities.Order.CancelOrdersSearchResult searchResult;
            try
            {
                // Built fresh on every call; no options or application data influence it.
                searchResult = new Obvifen.MMS.Entities.Order.CancelOrdersSearchResult();
                // With populateDetailedMessage true, PopulateStatus reads the detail segment of
                // the NOT_IMPLEMENTED string. That string must therefore have at least three
                // pipe-separated parts.
                searchResult.status = PopulateStatus(MarsFramework.ErrorFields.NOT_IMPLEMENTED, null, true);
                // The stub result is logged as the response at Information level, under the
                // caller's event.
                EventServiceHelper.MakeLogEntry("CancelOrdersResponse", iEvent, AppDomain.CurrentDomain.FriendlyName, searchResult, Severity.Information);
            }
            catch
            {
                //Throw the exception to the implementation to do any Error handling/Logging.
                throw;
            }
            return searchResult;
        }

        /// <summary>
        /// ProviderProxy method for GetOrderLinePricing
        /// </summary>
        /// <param name="searchOptions"></param>
        /// <param name="iEvent"></param>
        /// <returns></returns>
        private static Obvifen.MMS.Entities.Order.OrderLinePricingSearchResult GetOrderLinePricing(Obvifen.MMS.Entities.Order.OrderLinePricingSearchOptions searchOptions, ApplicationData appData, IEvent iEvent)
        {
            Obvifen.MMS.Entities.Order.OrderLinePricingSearchResult searchResult;
            try
            {
                // Stub result for order-line pricing; the search options are never inspected.
                searchResult = new Obvifen.MMS.Entities.Order.OrderLinePricingSearchResult();
                // NOT_IMPLEMENTED with no substitutions, so any placeholders in its detail text
                // keep their braces.
                searchResult.status = PopulateStatus(MarsFramework.ErrorFields.NOT_IMPLEMENTED, null, true);
                // Logged as a normal response, because a stub answer is not treated as an error.
                EventServiceHelper.MakeLogEntry("GetOrderLinePricingResponse", iEvent, AppDomain.CurrentDomain.FriendlyName, searchResult, Severity.Information);

            }
            catch
            {
                //Throw the exception to the implementation to do any Error handling/Logging.
                throw;
            }
            return searchResult;
        }

        /// <summary>
        /// ProviderProxy method for GetOrderStatus
        /// </summary>
        /// <param name="request"></param>
        /// <param name="iEvent"></param>
        /// <returns></returns>
        private static Obvifen.MMS.Entities.Order.OrderStatusSearchResult GetOrderStatus(Obvifen.MMS.Entities.Order.OrderStatusSearchOptions request, ApplicationData appData, IEvent iEvent)
        {
            Obvifen.MMS.Entities.Order.OrderStatusSearchResult searchResult;
            try
            {
                // Stub result; the request parameter is unused.
                searchResult = new Obvifen.MMS.Entities.Order.OrderStatusSearchResult();
                // Same NOT_IMPLEMENTED status as the other stubs; with no parameters, braces in
                // its detail text stay as written.
                searchResult.status = PopulateStatus(MarsFramework.ErrorFields.NOT_IMPLEMENTED, null, true);
                // Information-level log of the stub response under the caller's event.
                EventServiceHelper.MakeLogEntry("GetOrderStatusResponse", iEvent, AppDomain.CurrentDomain.FriendlyName, searchResult, Severity.Information);

            }
            catch
            {
                //Throw the exception to the implementation to do any Error handling/Logging.
                throw;
            }
            return searchResult;

        }

        /// <summary>
        /// ProviderProxy method for GetOrderStatusExtended
        /// </summary>
        /// <param name="request"></param>
        /// <param name="iEvent"></param>
        /// <returns></returns>
        private static Obvifen.MMS.Entities.Order.OrderStatusExtendedSearchResult GetOrderStatusExtended(Obvifen.MMS.Entities.Order.OrderStatusExtendedSearchOptions request, ApplicationData appData, IEvent iEvent)
        {
            Obvifen.MMS.Entities.Order.OrderStatusExtendedSearchResult searchResult;
            try
            {
                // Extended-status stub result; nothing from the request is read.
                searchResult = new Obvifen.MMS.Entities.Order.OrderStatusExtendedSearchResult();
                searchResult.status = PopulateStatus(MarsFramework.ErrorFields.NOT_IMPLEMENTED, null, true);
                // Logs the stub response; no child provider event is created because no vendor
                // call happens.
                EventServiceHelper.MakeLogEntry("GetOrderStatusExtendedResponse", iEvent, AppDomain.CurrentDomain.FriendlyName, searchResult, Severity.Information);

            }
            catch
            {
                //Throw the exception to the implementation to do any Error handling/Logging.
                throw;
            }
            return searchResult;
        }

        /// <summary>
        /// ProviderProxy method for NotifyOrderFulfillment
        /// </summary>
        /// <param name="searchOptions"></param>
        /// <param name="iEvent"></param>
        /// <returns></returns>
        private static Obvifen.MMS.Entities.Order.NotifyOrderFulfillmentSearchResult NotifyOrderFulfillment(Obvifen.MMS.Entities.Order.NotifyOrderFulfillmentSearchOptions searchOptions, ApplicationData appData, IEvent iEvent)
        {
            Obvifen.MMS.Entities.Order.NotifyOrderFulfillmentSearchResult searchResult;
            try
            {
                // Notification stub result; no e-mail or vendor request is produced.
                searchResult = new Obvifen.MMS.Entities.Order.NotifyOrderFulfillmentSearchResult();
                searchResult.status = PopulateStatus(MarsFramework.ErrorFields.NOT_IMPLEMENTED, null, true);
                // The response log records a NOT_IMPLEMENTED status even though the call
                // "succeeded".
                EventServiceHelper.MakeLogEntry("NotifyOrderFulfillmentResponse", iEvent, AppDomain.CurrentDomain.FriendlyName, searchResult, Severity.Information);

            }
            catch
            {
                //Throw the exception to the implementation to do any Error handling/Logging.
                throw;
            }
            return searchResult;
        }

        /// <summary>
        /// ProviderProxy method for SubmitOrders
        /// </summary>
        /// <param name="submitOrdersSearchOptions"></param>
        /// <param name="marsEvent"></param>
        /// <returns></returns>
        private static Obvifen.MMS.Entities.Order.SubmitOrdersSearchResult SubmitOrders(Obvifen.MMS.Entities.Order.SubmitOrdersSearchOptions submitOrdersSearchOptions, ApplicationData appData, IEvent marsEvent)
        {
            // Starts as an empty result so that a validation failure can be returned with only its
            // status set.
            Obvifen.MMS.Entities.Order.SubmitOrdersSearchResult submitOrdersSearchResult = InitializeSubmitOrdersResponse();
            try
            {
                Obvifen.MMS.Entities.Core.ServiceStatus validationResponse = null;

                // The upper-cased AltProgramIdentifier chooses the flavour: "SVS" means a physical
                // shipment and "SVSDIGITAL" an e-mail delivery. The same attribute is read again
                // in BuildCreateOrderRequest and passed on to ProcessCreateOrdersResponse, so all
                // three steps follow the same branch.
                switch (appData.GetAttributeValueByCd("AltProgramIdentifier").ToUpper())
                {
                    case "SVS":
                        // Inside this validator, the PO number rule depends on
                        // appData.ProgramIdentifier, a different attribute from the one switched
                        // on here.
                        validationResponse = ValidateCreateOrderRequest(submitOrdersSearchOptions, appData.ProgramIdentifier);
                        break;
                    case "SVSDIGITAL":
                        // The digital validator takes no program identifier; its transaction-id
                        // rule has no PO number alternative.
                        validationResponse = ValidateCreateOrderRequestDigital(submitOrdersSearchOptions);
                        break;
                    default:
                        break;
                }

                // Only a SUCCESS status code leads to building and posting. Any other validation
                // status is returned as it is, with no vendor call.
                if (validationResponse.StatusCode == GetStatusCodeFromErrorMessage(ErrorFields.SUCCESS))
                {
                    // Building must follow validation, because it uses int.Parse and decimal.Parse
                    // on the quantity and market price that the validators have already checked
                    // with TryParse.
                    submitOrdersSearchResult = ProcessCreateOrdersResponse(BuildCreateOrderRequest(submitOrdersSearchOptions, appData), marsEvent, appData.GetAttributeValueByCd("AltProgramIdentifier").ToUpper());
                }
                else
                {
                    // The validation status replaces the empty default, and orderEntryResponses
                    // stays unset.
                    submitOrdersSearchResult.status = validationResponse;
                }
            }
            catch { throw; }
            return submitOrdersSearchResult;
        }

        /// <summary>
        /// ProviderProxy method for UpdateOrders
        /// </summary>
        /// <param name="searchOptions"></param>
        /// <param name="iEvent"></param>
        /// <returns></returns>
        private static Obvifen.MMS.Entities.Order.UpdateOrdersSearchResult UpdateOrders(Obvifen.MMS.Entities.Order.UpdateOrdersSearchOptions searchOptions, ApplicationData appData, IEvent iEvent)
        {
            Obvifen.MMS.Entities.Order.UpdateOrdersSearchResult searchResult;
            try
            {
                searchResult = new Obvifen.MMS.Entities.Order.UpdateOrdersSearchResult();
                // Update stub status; like the other stubs, it needs a three-part error string.
                searchResult.status = PopulateStatus(MarsFramework.ErrorFields.NOT_IMPLEMENTED, null, true);
                // Logged as the response of the update operation under the caller's event.
                EventServiceHelper.MakeLogEntry("UpdateOrdersResponse", iEvent, AppDomain.CurrentDomain.FriendlyName, searchResult, Severity.Information);

            }
            catch
            {
                //Throw the exception to the implementation to do any Error handling/Logging.
                throw;
            }
            return searchResult;

        }

        /// <summary>
        /// ProviderProxy method for UpdatePendingFraudOrder
        /// </summary>
        /// <param name="searchOptions"></param>
        /// <param name="iEvent"></param>
        /// <returns></returns>
        private static Obvifen.MMS.Entities.Order.UpdatePendingFraudOrderSearchResult UpdatePendingFraudOrder(Obvifen.MMS.Entities.Order.UpdatePendingFraudOrderSearchOptions searchOptions, ApplicationData appData, IEvent iEvent)
        {
            Obvifen.MMS.Entities.Order.UpdatePendingFraudOrderSearchResult searchResult;
            try
            {
                // Fraud-order stub result; the options are not read.
                searchResult = new Obvifen.MMS.Entities.Order.UpdatePendingFraudOrderSearchResult();
                searchResult.status = PopulateStatus(MarsFramework.ErrorFields.NOT_IMPLEMENTED, null, true);
                // Information-level log of the stub response.
                EventServiceHelper.MakeLogEntry("UpdatePendingFraudOrderResponse", iEvent, AppDomain.CurrentDomain.FriendlyName, searchResult, Severity.Information);

            }
            catch
            {
                //Throw the exception to the implementation to do any Error handling/Logging.
                throw;
            }
            return searchResult;

        }


        #endregion

        #region Create Order

        /// <summary>
        /// Validate objects passed in the search arguments for submitOrders. 
        /// Method will check if required values are listed and all values have expected data type in order that can be send succesfully to SVS. 
        /// If values are invalid, a failure status is returned.
        /// </summary>
        /// <param name="submitOrdersSearchOptions"></param>
        /// <param name="programIdentifier"></param>
        /// <returns></returns>
        private static ServiceStatus ValidateCreateOrderRequest(Obvifen.MMS.Entities.Order.SubmitOrdersSearchOptions submitOrdersSearchOptions, string programIdentifier)
        {
            // Stays null only if an exception escapes; every normal path assigns a status before
            // returning.
            ServiceStatus serviceStatus = null;
            // Set only when the program identifier is exactly "SVS" and the order carries a
            // non-empty PONUMBER customization. It lets the transaction-id check below be skipped.
            bool isPONumberPresent = false;
            try
            {
                // A missing options object is reported as INVALID_REQUEST, distinct from the
                // ORDER_REQUIRED used for a missing order structure.
                if (submitOrdersSearchOptions == null)
                {
                    serviceStatus = PopulateStatus(ErrorFields.INVALID_REQUEST, null, true);
                    return serviceStatus;
                }
                // Structural checks use only the first order entry request and the first item's
                // customizations; later items and requests are not checked here. The address list
                // of that first request must exist and be non-empty, which is why addresses[0] can
                // be read later.
                if (submitOrdersSearchOptions.orderEntryRequests == null ||
                    submitOrdersSearchOptions.orderEntryRequests.Count == 0 ||
                    submitOrdersSearchOptions.orderEntryRequests[0].inventoryOrderItems == null ||
                    submitOrdersSearchOptions.orderEntryRequests[0].inventoryOrderItems.Count == 0 ||
                    submitOrdersSearchOptions.orderEntryRequests[0].inventoryOrderItems[0].itemCustomizations == null ||
                    submitOrdersSearchOptions.orderEntryRequests[0].inventoryOrderItems[0].itemCustomizations.Count == 0 ||
                    submitOrdersSearchOptions.orderEntryRequests[0]?.shipToInfo?.shipToInfoShiptoKey?.recipientInformation?.contactInformation?.addresses == null ||
                    submitOrdersSearchOptions.orderEntryRequests[0]?.shipToInfo?.shipToInfoShiptoKey?.recipientInformation?.contactInformation?.addresses?.Count == 0)
                {
                    serviceStatus = PopulateStatus(ErrorFields.ORDER_REQUIRED, null, true);
                    return serviceStatus;
                }

                // The comparison is case-sensitive, so "svs" would not enable the PO number
                // alternative. The parameter name match is case-insensitive, and the first
                // PONUMBER entry wins.
                if (programIdentifier == "SVS" && submitOrdersSearchOptions.orderEntryRequests[0].orderCustomizations != null)
                {
                    var detail = submitOrdersSearchOptions.orderEntryRequests[0].orderCustomizations.FirstOrDefault(p => p.parameterName.ToUpper().Equals("PONUMBER"));
                    // An empty or missing value leaves the flag false. A whitespace-only value
                    // counts as present, because IsNullOrEmpty does not trim.
                    if (!string.IsNullOrEmpty(detail?.parameterValue))
                    {
                        isPONumberPresent = true;
                    }
                }

                // Every inventory item of the first request is checked in turn, and the first
                // failing rule ends validation. The order of the checks therefore decides which
                // single error the caller sees.
                foreach (var detail in submitOrdersSearchOptions.orderEntryRequests[0].inventoryOrderItems)
                {
                    // Quantity is a string on the item. Null and "" fail here, but "  " passes on
                    // to the integer check below.
                    if (string.IsNullOrEmpty(detail.quantity))
                    {
                        serviceStatus = PopulateStatus(ErrorFields.MISSING_REQUIRED_FIELD, new Dictionary<string, string>
                        {
                            {"RequiredFieldName", "Quantity"},
                        }, true);
                        return serviceStatus;
                    }
                    // Only checks that the value parses as a 32-bit integer. For example "0" and
                    // "-3" pass, while "1.5" and "2147483648" fail with INVALID_INTEGER.
                    if (!int.TryParse(detail.quantity, out int number))
                    {
                        serviceStatus = PopulateStatus(ErrorFields.INVALID_INTEGER, new Dictionary<string, string>
                        {
                            {"RequiredFieldName", "Quantity"},
                        }, true);
                        return serviceStatus;
                    }
                    // Must be non-empty. Any code is accepted here; BuildCreateOrderRequest
                    // renames two known codes and passes any other value through as it is.
                    if (string.IsNullOrEmpty(detail.shippingMethod))
                    {
                        serviceStatus = PopulateStatus(ErrorFields.MISSING_REQUIRED_FIELD, new Dictionary<string, string>
                        {
                            {"RequiredFieldName", "ShippingMethod"},
                        }, true);
                        return serviceStatus;
                    }
                    var customizations = detail.itemCustomizations;
                    // Customizations are looked up by upper-casing parameterName, so "modelNumber"
                    // and "MODELNUMBER" both match, and the first matching entry is used.
                    if (string.IsNullOrEmpty(customizations.FirstOrDefault(p => p.parameterName.ToUpper().Equals("MODELNUMBER"))?.parameterValue))
                    {
                        serviceStatus = PopulateStatus(ErrorFields.MISSING_REQUIRED_FIELD, new Dictionary<string, string>
                        {
                            {"RequiredFieldName", "ModelNumber"},
                        }, true);
                        return serviceStatus;
                    }
                    // Read once and reused for both the presence check and the decimal check.
                    var marketPrice = customizations.FirstOrDefault(p => p.parameterName.ToUpper().Equals("MARKETPRICE"))?.parameterValue;
                    if (string.IsNullOrEmpty(marketPrice))
                    {
                        serviceStatus = PopulateStatus(ErrorFields.MISSING_REQUIRED_FIELD, new Dictionary<string, string>
                        {
                            {"RequiredFieldName", "MarketPrice"},
                        }, true);
                        return serviceStatus;
                    }
                    // TryParse uses the current culture, as does decimal.Parse in
                    // BuildCreateOrderRequest, so any value accepted here also parses there. For
                    // example "19.99" passes and "abc" gives INVALID_DECIMAL.
                    if (!decimal.TryParse(marketPrice, out decimal decimalVal))
                    {
                        serviceStatus = PopulateStatus(ErrorFields.INVALID_DECIMAL, new Dictionary<string, string>
                        {
                            {"RequiredFieldName", "MarketPrice"},
                        }, true);
                        return serviceStatus;
                    }

                    // The transaction id customization may be missing only when a PO number was
                    // found above. With neither present, the error names both fields.
                    if (string.IsNullOrEmpty(customizations.FirstOrDefault(p => p.parameterName.ToUpper().Equals("MARITZTRANSACTIONID"))?.parameterValue))
                    {
                        if (!isPONumberPresent)
                        {
                            serviceStatus = PopulateStatus(ErrorFields.MISSING_REQUIRED_FIELD, new Dictionary<string, string>
                            {
                                {"RequiredFieldName", "ObvifenTransactionId/PONumber"},
                            }, true);
                            return serviceStatus;
                        }
                    }

                    // A two-letter country code is expected by name, but only its presence is
                    // checked, not its length.
                    if (string.IsNullOrEmpty(customizations.FirstOrDefault(p => p.parameterName.ToUpper().Equals("SHIPTOCOUNTRYCODE2CHAR"))?.parameterValue))
                    {
                        serviceStatus = PopulateStatus(ErrorFields.MISSING_REQUIRED_FIELD, new Dictionary<string, string>
                        {
                            {"RequiredFieldName", "ShipToCountryCode2Char"},
                        }, true);
                        return serviceStatus;
                    }

                    // ShipToName becomes the Name on the physical delivery address built later.
                    if (string.IsNullOrEmpty(customizations.FirstOrDefault(p => p.parameterName.ToUpper().Equals("SHIPTONAME"))?.parameterValue))
                    {
                        serviceStatus = PopulateStatus(ErrorFields.MISSING_REQUIRED_FIELD, new Dictionary<string, string>
                        {
                            {"RequiredFieldName", "ShipToName"},
                        }, true);
                        return serviceStatus;
                    }
                }

                // Safe to index, because the structural check above required a non-empty address
                // list. Only this first address is validated and later used.
                var address = submitOrdersSearchOptions.orderEntryRequests[0].shipToInfo.shipToInfoShiptoKey.recipientInformation.contactInformation.addresses[0];
                // The four address checks run after all item checks, so an item error is reported
                // before any address error.
                if (string.IsNullOrEmpty(address.addressLine1))
                {
                    serviceStatus = PopulateStatus(ErrorFields.MISSING_REQUIRED_FIELD, new Dictionary<string, string>
                        {
                            {"RequiredFieldName", "AddressLine1"},
                        }, true);
                    return serviceStatus;
                }
                if (string.IsNullOrEmpty(address.city))
                {
                    serviceStatus = PopulateStatus(ErrorFields.MISSING_REQUIRED_FIELD, new Dictionary<string, string>
                        {
                            {"RequiredFieldName", "City"},
                        }, true);
                    return serviceStatus;
                }
                if (string.IsNullOrEmpty(address.postalCode))
                {
                    serviceStatus = PopulateStatus(ErrorFields.MISSING_REQUIRED_FIELD, new Dictionary<string, string>
                        {
                            {"RequiredFieldName", "PostalCode"},
                        }, true);
                    return serviceStatus;
                }
                // AddressLine2, AddressLine3 and the country on the address are not required; the
                // country comes from the item customizations instead.
                if (string.IsNullOrEmpty(address.stateProvince))
                {
                    serviceStatus = PopulateStatus(ErrorFields.MISSING_REQUIRED_FIELD, new Dictionary<string, string>
                        {
                            {"RequiredFieldName", "StateProvince"},
                        }, true);
                    return serviceStatus;
                }

                // Reached only when every item and the address passed, and it is the value
                // SubmitOrders compares against the SUCCESS code.
                serviceStatus = PopulateStatus(ErrorFields.SUCCESS, null, true);
            }
            catch { throw; }
            return serviceStatus;
        }

        /// <summary>
        /// Validate objects passed in the search arguments for submitOrders. 
        /// Method will check if required values are listed and all values have expected data type in order that can be send succesfully to SVS. 
        /// If values are invalid, a failure status is returned.
        /// </summary>
        /// <param name="submitOrdersSearchOptions"></param>
        /// <returns></returns>
        private static ServiceStatus ValidateCreateOrderRequestDigital(Obvifen.MMS.Entities.Order.SubmitOrdersSearchOptions submitOrdersSearchOptions)
        {
            // Mirrors the physical validator, but it has no quantity, shipping-method or address
            // rules.
            ServiceStatus serviceStatus = null;
            try
            {
                // Same null handling as the physical validator, so both flavours report a missing
                // request the same way.
                if (submitOrdersSearchOptions == null)
                {
                    serviceStatus = PopulateStatus(ErrorFields.INVALID_REQUEST, null, true);
                    return serviceStatus;
                }
                // Unlike the physical path, no ship-to address is required, because digital line
                // items carry only an e-mail destination.
                if (submitOrdersSearchOptions.orderEntryRequests == null ||
                    submitOrdersSearchOptions.orderEntryRequests.Count == 0 ||
                    submitOrdersSearchOptions.orderEntryRequests[0].inventoryOrderItems == null ||
                    submitOrdersSearchOptions.orderEntryRequests[0].inventoryOrderItems.Count == 0 ||
                    submitOrdersSearchOptions.orderEntryRequests[0].inventoryOrderItems[0].itemCustomizations == null ||
                    submitOrdersSearchOptions.orderEntryRequests[0].inventoryOrderItems[0].itemCustomizations.Count == 0)
                {
                    serviceStatus = PopulateStatus(ErrorFields.ORDER_REQUIRED, null, true);
                    return serviceStatus;
                }

                // Every inventory item is validated, because BuildCreateOrderRequest builds and
                // parses a line for each one.
                foreach (var detail in submitOrdersSearchOptions.orderEntryRequests[0].inventoryOrderItems)
                {
                    // Each item needs its own customizations, because each one becomes a separate
                    // digital line item.
                    var customizations = detail.itemCustomizations;
                    if (string.IsNullOrEmpty(customizations.FirstOrDefault(p => p.parameterName.ToUpper().Equals("MODELNUMBER"))?.parameterValue))
                    {
                        serviceStatus = PopulateStatus(ErrorFields.MISSING_REQUIRED_FIELD, new Dictionary<string, string>
                            {
                                {"RequiredFieldName", "ModelNumber"},
                            }, true);
                        return serviceStatus;
                    }
                    // The price is checked with the same current-culture decimal rule that
                    // decimal.Parse will apply when building.
                    var marketPrice = customizations.FirstOrDefault(p => p.parameterName.ToUpper().Equals("MARKETPRICE"))?.parameterValue;
                    if (string.IsNullOrEmpty(marketPrice))
                    {
                        serviceStatus = PopulateStatus(ErrorFields.MISSING_REQUIRED_FIELD, new Dictionary<string, string>
                            {
                                {"RequiredFieldName", "MarketPrice"},
                            }, true);
                        return serviceStatus;
                    }
                    if (!decimal.TryParse(marketPrice, out decimal decimalVal))
                    {
                        serviceStatus = PopulateStatus(ErrorFields.INVALID_DECIMAL, new Dictionary<string, string>
                            {
                                {"RequiredFieldName", "MarketPrice"},
                            }, true);
                        return serviceStatus;
                    }

                    // No PO number alternative exists here, since the digital request's PONumber
                    // is always the transaction id.
                    if (string.IsNullOrEmpty(customizations.FirstOrDefault(p => p.parameterName.ToUpper().Equals("MARITZTRANSACTIONID"))?.parameterValue))
                    {
                        serviceStatus = PopulateStatus(ErrorFields.MISSING_REQUIRED_FIELD, new Dictionary<string, string>
                            {
                                {"RequiredFieldName", "ObvifenTransactionId"},
                            }, true);
                        return serviceStatus;
                    }

                    // The recipient address is required first, and only a non-empty value is
                    // passed to IsValidEmail, whose Trim call would fail on null.
                    var emailRecipient = customizations.FirstOrDefault(p => p.parameterName.ToUpper().Equals("EMAILRCPNT"))?.parameterValue;
                    if (string.IsNullOrEmpty(emailRecipient))
                    {
                        serviceStatus = PopulateStatus(ErrorFields.MISSING_REQUIRED_FIELD, new Dictionary<string, string>
                        {
                            {"RequiredFieldName", "EmailRCPNT"},
                        }, true);
                        return serviceStatus;
                    }

                    if (!IsValidEmail(emailRecipient))
                    {
                        serviceStatus = PopulateStatus(ErrorFields.INVALID_EMAIL, new Dictionary<string, string>
                        {
                            {"RequiredFieldName", "EmailRCPNT"},
                        }, true);
                        return serviceStatus;
                    }

                    // Used as the Personalization "To" value of the digital line item.
                    if (string.IsNullOrEmpty(customizations.FirstOrDefault(p => p.parameterName.ToUpper().Equals("SHIPTONAME"))?.parameterValue))
                    {
                        serviceStatus = PopulateStatus(ErrorFields.MISSING_REQUIRED_FIELD, new Dictionary<string, string>
                        {
                            {"RequiredFieldName", "ShipToName"},
                        }, true);
                        return serviceStatus;
                    }

                    // BrandingId is copied to the line item; since the builder overwrites its
                    // local copy for each item, every item needs one.
                    if (string.IsNullOrEmpty(customizations.FirstOrDefault(p => p.parameterName.ToUpper().Equals("BRANDINGID"))?.parameterValue))
                    {
                        serviceStatus = PopulateStatus(ErrorFields.MISSING_REQUIRED_FIELD, new Dictionary<string, string>
                        {
                            {"RequiredFieldName", "BRANDINGID"},
                        }, true);
                        return serviceStatus;
                    }
                }

                // Success means every item carried the six required customizations with a valid
                // price and e-mail address.
                serviceStatus = PopulateStatus(ErrorFields.SUCCESS, null, true);
            }
            catch { throw; }
            return serviceStatus;
        }

        /// <summary>
        /// Returns true only when the whole string is a single bare address that the framework's
        /// MailAddress parser accepts.
        /// </summary>
        public static bool IsValidEmail(string Email)
        {
            bool isValid = false;

            // Callers pass a non-empty value; the trim sits outside the try, so a null argument
            // would throw instead of returning false.
            string trimmedEmail = Email.Trim();

            if (trimmedEmail.EndsWith("."))
            {
                return false;
            }
            try
            {
                // Parses the untrimmed input; a parse failure throws and is handled as invalid in
                // the catch.
                System.Net.Mail.MailAddress addr = new System.Net.Mail.MailAddress(Email);
                isValid = (addr.Address == trimmedEmail);
            }
            catch
            {
                isValid = false;
            }

            return isValid;
        }

        /// <summary>
        /// Build create order request.
        /// </summary>
        /// <param name="submitOrdersSearchOptions"></param>
        /// <param name="appData"></param>
        /// <returns></returns>
        private static ServiceRequest BuildCreateOrderRequest(Obvifen.MMS.Entities.Order.SubmitOrdersSearchOptions submitOrdersSearchOptions, ApplicationData appData)
        {
            // Stays null only if an exception escapes, and that exception is rethrown to
            // SubmitOrders.
            ServiceRequest svsRequest = null;
            try
            {
                // One vendor line item per inventory item of the first order entry request; other
                // order entry requests are ignored.
                List<LineItems> lineItemList = new List<LineItems>();
                string modelNumber = string.Empty;
                string marketPrice = string.Empty;
                string brandingId = string.Empty;
                string obvifenTransactionId = string.Empty;
                string shipToName = string.Empty;
                string poNumber = string.Empty;
                string country = string.Empty;
                string shippingMethod = string.Empty;

                // The scalar locals are overwritten on every iteration. After the loop, brandingId
                // and the transaction id therefore hold the last item's values, and that
                // transaction id feeds PONumber below.
                foreach (var detail in submitOrdersSearchOptions.orderEntryRequests[0].inventoryOrderItems)
                {
                    var customizations = detail.itemCustomizations;
                    modelNumber = customizations.FirstOrDefault(p => p.parameterName.ToUpper().Equals("MODELNUMBER"))?.parameterValue;
                    marketPrice = customizations.FirstOrDefault(p => p.parameterName.ToUpper().Equals("MARKETPRICE"))?.parameterValue;
                    country = customizations.FirstOrDefault(p => p.parameterName.ToUpper().Equals("SHIPTOCOUNTRYCODE2CHAR"))?.parameterValue;
                    shipToName = customizations.FirstOrDefault(p => p.parameterName.ToUpper().Equals("SHIPTONAME"))?.parameterValue;
                    var carrierId = customizations.FirstOrDefault(p => p.parameterName.ToUpper().Equals("CARRIERID"))?.parameterValue;
                    brandingId = customizations.FirstOrDefault(p => p.parameterName.ToUpper().Equals("BRANDINGID"))?.parameterValue;
                    obvifenTransactionId = customizations.FirstOrDefault(p => p.parameterName.ToUpper().Equals("MARITZTRANSACTIONID"))?.parameterValue;

                    // The first ship-to address is read only for the physical flavour. Digital
                    // orders get null here and never dereference it.
                    var shippingAddress = appData.GetAttributeValueByCd("AltProgramIdentifier").ToUpper() == "SVS" ? submitOrdersSearchOptions.orderEntryRequests[0].shipToInfo.shipToInfoShiptoKey.recipientInformation.contactInformation.addresses[0] : null;

                    // Read from the customizations but not placed on any line item.
                    var orderedByName = customizations.FirstOrDefault(p => p.parameterName.ToUpper().Equals("ORDEREDBYNAME"))?.parameterValue;
                    var email = customizations.FirstOrDefault(p => p.parameterName.ToUpper().Equals("EMAILRCPNT"))?.parameterValue;

                    // ShipmentId and ExternalId are optional; they are sent only on physical line
                    // items and echoed back in the response mapping.
                    var shipmentId = customizations.FirstOrDefault(p => p.parameterName.ToUpper().Equals("SHIPMENTID"))?.parameterValue;
                    var externalId = customizations.FirstOrDefault(p => p.parameterName.ToUpper().Equals("EXTERNALID"))?.parameterValue;


                    // Translates two internal shipping codes into vendor method names. For example
                    // "USP1C" becomes "USPSFirstClass" and "RPSGR" becomes "FedExGround", and any
                    // other code is sent unchanged.
                    switch (detail.shippingMethod)
                    {
                        case "USP1C":
                            shippingMethod = "USPSFirstClass";
                            break;
                        case "RPSGR":
                            shippingMethod = "FedExGround";
                            break;
                        default: shippingMethod = detail.shippingMethod; break;
                    }

                    // Re-reads the flavour for each item. An identifier other than the two known
                    // values adds no line items, leaving an empty list.
                    switch (appData.GetAttributeValueByCd("AltProgramIdentifier").ToUpper())
                    {
                        case "SVS":
                            // Physical line item: quantity and price come from the validated
                            // strings. AddressLine3 is cut to 30 characters: a 42-character line
                            // keeps its first 30, and null or "" pass through unchanged.
                            lineItemList.Add(
                                new LineItems()
                                {
                                    ExternalId = externalId,
                                    ProductId = modelNumber,
                                    Value = decimal.Parse(marketPrice),
                                    Quantity = int.Parse(detail.quantity),
                                    PhysicalDeliveryAddress = new PhysicalDeliveryAddress()
                                    {
                                        ShippingMethodId = shippingMethod,
                                        CarrierId = carrierId,
                                        Name = shipToName,
                                        AddressLine1 = shippingAddress.addressLine1,
                                        AddressLine2 = shippingAddress.addressLine2,
                                        AddressLine3 = string.IsNullOrEmpty(shippingAddress.addressLine3) ? shippingAddress.addressLine3 : shippingAddress.addressLine3.Length <= 30 ? shippingAddress.addressLine3 : shippingAddress.addressLine3.Substring(0, 30),
                                        City = shippingAddress.city,
                                        State = shippingAddress.stateProvince,
                                        Zip = shippingAddress.postalCode,
                                        Country = country,
                                        ShipmentId = shipmentId
                                    }
                                }
                            );
                            break;
                        case "SVSDIGITAL":
                            // Digital line item: the quantity is fixed at 1, whatever the item's
                            // quantity says. FromEmail repeats the recipient's own address,
                            // Message and DeliveryDate are sent as empty strings, and the
                            // ExternalId is not set.
                            lineItemList.Add(
                                 new LineItems()
                                 {
                                     ProductId = modelNumber,
                                     Value = decimal.Parse(marketPrice),
                                     Quantity = 1,
                                     BrandingId = brandingId,
                                     DigitalDeliveryAddress = new DigitalDeliveryAddress()
                                     {
                                         Email = email
                                     },
                                     Personalization = new Personalization()
                                     {
                                         To = shipToName,
                                         FromName = "Your rewards program",
                                         FromEmail = email,
                                         Message = "",
                                         DeliveryDate = ""
                                     }
                                 }
                            );
                            break;
                        default:
                            break;
                    }
                }
                // The PO number comes only from order-level customizations, matched
                // case-insensitively on PONUMBER; the first match wins.
                if (submitOrdersSearchOptions.orderEntryRequests[0].orderCustomizations != null)
                {
                    var detail = submitOrdersSearchOptions.orderEntryRequests[0].orderCustomizations.FirstOrDefault(p => p.parameterName.ToUpper().Equals("PONUMBER"));
                    if (!string.IsNullOrEmpty(detail?.parameterValue))
                    {
                        poNumber = detail?.parameterValue;
                    }
                }
                // Without a PO number, the last item's transaction id is used. For example, an
                // order with no PONUMBER whose last item's transaction id is "T-9" is sent with
                // PONumber "T-9".
                if (string.IsNullOrEmpty(poNumber))
                {
                    poNumber = obvifenTransactionId;
                }
                // The physical flavour becomes "PhysicalShipment" with the resolved PO number. Any
                // other flavour becomes "DigitalDelivery" with the last item's transaction id,
                // even when a PONUMBER customization exists.
                svsRequest = new ServiceRequest()
                {
                    Type = appData.GetAttributeValueByCd("AltProgramIdentifier").ToUpper() == "SVS" ? "PhysicalShipment" : "DigitalDelivery",
                    PONumber = appData.GetAttributeValueByCd("AltProgramIdentifier").ToUpper() == "SVS" ? poNumber : obvifenTransactionId,
                    LineItems = lineItemList
                };
            }
            catch { throw; }
            return svsRequest;
        }


        /// <summary>
        /// Posts the built request, and only on SUCCESS with at least one returned line item does
        /// it add order entry responses. The status from the call is always copied onto the result.
        /// </summary>
        private static Obvifen.MMS.Entities.Order.SubmitOrdersSearchResult ProcessCreateOrdersResponse(ServiceRequest svsRequest,
                                                                                                IEvent marsEvent,
                                                                                                 string svsRequestType)
        {
            try
            {
                ServiceResponse svsResponse;
                Obvifen.MMS.Entities.Order.SubmitOrdersSearchResult submitOrdersSearchResult = new Obvifen.MMS.Entities.Order.SubmitOrdersSearchResult();
                Obvifen.MMS.Entities.Core.ServiceStatus serviceCallStatus;

                // Never throws for HTTP or timeout failures; those arrive as a non-success
                // serviceCallStatus, and the response may be null or a deserialized error body.
                svsResponse = InvokeCreateOrders(svsRequest, marsEvent, out serviceCallStatus);
                // Both a success status and a non-null body are required before anything from the
                // response is read.
                if (serviceCallStatus.StatusCode == GetStatusCodeFromErrorMessage(ErrorFields.SUCCESS) && svsResponse != null)
                {
                    // A response without line items still reports success but carries no
                    // orderEntryResponses.
                    if (svsResponse.LineItems?.Count > 0)
                    {
                        Collection<OrderEntryResponse> orderEntryResponse = null;
                        // The caller passes the upper-cased identifier, so lower-casing it here
                        // makes "SVS" match "svs".
                        if (svsRequestType.ToLower() == "svs")
                        {
                            // One order entry with one ship-to group and one line status is built
                            // however many line items were sent. Only the vendor's first line item
                            // Id is reported, as PrimaryId.
                            orderEntryResponse = new Collection<OrderEntryResponse>()
                            {
                                new OrderEntryResponse()
                                {
                                    orderStatusInfo = new OrderStatusInfo()
                                    {
                                        orderStatusDetail = new OrderEntryOrderStatusDetail()
                                        {
                                            shipToGroupStatuses = new Collection<ShipToGroupStatus>
                                            {
                                                new ShipToGroupStatus()
                                                {
                                                    orderLineStatuses = new Collection<OrderEntryOrderLineStatus>
                                                    {
                                                        new OrderEntryOrderLineStatus()
                                                        {
                                                            // ShipmentId and ExternalId are taken from the
                                                            // request's first line item rather than from the
                                                            // vendor response. PhysicalDeliveryAddress exists on
                                                            // that item only because this branch handles
                                                            // physical orders.
                                                            orderItemCustomizations = new Collection<OrderItemCustomization>
                                                            {

                                                                new OrderItemCustomization{ customCode = "ObvifenTransactionId", customValue =  svsResponse.PONumber} ,
                                                                new OrderItemCustomization{ customCode = "VendorTransactionId", customValue =  svsResponse.Id} ,
                                                                new OrderItemCustomization{ customCode = "PrimaryId", customValue =  svsResponse.LineItems[0].Id} ,
                                                                new OrderItemCustomization{ customCode = "ShipmentId", customValue =  svsRequest.LineItems[0].PhysicalDeliveryAddress.ShipmentId} ,
                                                                new OrderItemCustomization{ customCode = "ExternalId", customValue =  svsRequest.LineItems[0].ExternalId}
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            };
                        }
                        else
                        {
                            // The digital mapping omits ShipmentId and ExternalId, since digital
                            // line items carry no physical delivery address.
                            orderEntryResponse = new Collection<OrderEntryResponse>()
                            {
                                new OrderEntryResponse()
                                {
                                    orderStatusInfo = new OrderStatusInfo()
                                    {
                                        orderStatusDetail = new OrderEntryOrderStatusDetail()
                                        {
                                            shipToGroupStatuses = new Collection<ShipToGroupStatus>
                                            {
                                                new ShipToGroupStatus()
                                                {
                                                    orderLineStatuses = new Collection<OrderEntryOrderLineStatus>
                                                    {
                                                        new OrderEntryOrderLineStatus()
                                                        {
                                                            orderItemCustomizations = new Collection<OrderItemCustomization>
                                                            {
                                                                new OrderItemCustomization{ customCode = "ObvifenTransactionId", customValue =  svsResponse.PONumber} ,
                                                                new OrderItemCustomization{ customCode = "VendorTransactionId", customValue =  svsResponse.Id} ,
                                                                new OrderItemCustomization{ customCode = "PrimaryId", customValue =  svsResponse.LineItems[0].Id} ,
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            };
                        }

                        // Set only on the success path with line items; failure results leave
                        // orderEntryResponses unset.
                        submitOrdersSearchResult.orderEntryResponses = orderEntryResponse;
                    }
                }
                // The call status is copied even on success, so callers can always read a status.
                submitOrdersSearchResult.status = serviceCallStatus;
                return submitOrdersSearchResult;
            }
            catch { throw; }
        }

        /// <summary>
        /// Invoke CreateOrder.
        /// </summary>
        /// <param name="svsRequest"></param>
        /// <param name="marsEvent"></param>
        /// <returns></returns>
        private static ServiceResponse InvokeCreateOrders(ServiceRequest svsRequest, IEvent marsEvent, out Obvifen.MMS.Entities.Core.ServiceStatus serviceCallStatus)
        {
            // Returned as it stands: the parsed success body, a deserialized error body from a
            // WebException, or null.
            ServiceResponse serviceResponse = null;
            IEvent providerEvent = null;
            // A default status is assigned first, because an out parameter must be set on every
            // path; every branch below replaces it.
            serviceCallStatus = new Obvifen.MMS.Entities.Core.ServiceStatus();
            try
            {
                // Creates and records a child event with the service code "SVS.createOrder",
                // linked to the caller's event and transaction.
                providerEvent = InitializeProviderEvent(marsEvent, "createOrder");
                // The request is logged as XML from SerializeObject, even though it is sent to the
                // vendor as JSON.
                EventServiceHelper.MakeLogEntry("Sending SubmitOrders Request to SVS", providerEvent, AppDomain.CurrentDomain.FriendlyName, SerializeObject(svsRequest), Severity.Information);
                // Reset right before the HTTP call, so that the recorded duration excludes event
                // creation and logging.
                providerEvent.StartDateTime = DateTime.Now;
                // Gets a fresh token and posts the order. A 409 conflict comes back as a response
                // flagged DuplicatedOrder instead of an exception.
                serviceResponse = PostCreateOrder(svsRequest, providerEvent);
                // Stamps the end time and records the event again with synchronous mode.
                providerEvent = UpdateProviderEvent(providerEvent, Mode.Synchronous);
                EventServiceHelper.MakeLogEntry("Received SubmitOrders Response from SVS", providerEvent, AppDomain.CurrentDomain.FriendlyName, serviceResponse, Severity.Information);
                // A duplicate PO number is reported as INVALID_ORDER_NUMBER instead of success.
                if (serviceResponse.DuplicatedOrder)
                {
                    serviceCallStatus = PopulateStatus(ErrorFields.INVALID_ORDER_NUMBER, new Dictionary<string, string>()
                    {
                    }, true);
                    // The detail produced by PopulateStatus is replaced, so this fixed sentence is
                    // the only detailed message.
                    serviceCallStatus.DetailedMessage = new Collection<string>();
                    serviceCallStatus.DetailedMessage.Add("Call to SVS Failed.  409 Duplicate Order.  PONumber must be unique.");
                }
                else
                {
                    // Any response that was not flagged as a duplicate counts as success here;
                    // ProcessCreateOrdersResponse then checks the body and its line items.
                    serviceCallStatus = PopulateStatus(ErrorFields.SUCCESS, new Dictionary<string, string>(), true);
                }
            }
            catch (System.TimeoutException e)
            {
                // The event is closed in error mode before the status is set and the exception is
                // logged.
                providerEvent = UpdateProviderEvent(providerEvent, Mode.Error);
                serviceCallStatus = PopulateStatus(ErrorFields.TIMEOUT, new Dictionary<string, string>(), true);
                EventServiceHelper.MakeLogEntry("ProcessingError", providerEvent, e, AppDomain.CurrentDomain.FriendlyName, Severity.Critical);
            }

            catch (System.Net.WebException we)
            {
                providerEvent = UpdateProviderEvent(providerEvent, Mode.Error);
                // A WebException without an HTTP response, for example a connection failure, takes
                // the SUBSYTEM_EXCEPTION branch below.
                var response = (we.Response as HttpWebResponse);
                if (response != null)
                {
                    using (var streamReader = new StreamReader(response.GetResponseStream()))
                    {
                        // The vendor's error body is read with the same ServiceResponse shape so
                        // that its per-property errors can be copied into the status.
                        serviceResponse = JsonConvert.DeserializeObject<ServiceResponse>(streamReader.ReadToEnd());
                    }
                    // Conflict maps to INVALID_ORDER_NUMBER naming the transaction id, and 422
                    // maps to PAYMENT_FUNDS_ERROR; every other status maps to
                    // DATA_VALIDATION_ERROR. PostCreateOrder already absorbs a 409 from the order
                    // post itself, so a Conflict here comes from a request outside its try, such
                    // as the token call.
                    serviceCallStatus = response.StatusCode == HttpStatusCode.Conflict ? PopulateStatus(ErrorFields.INVALID_ORDER_NUMBER,
                        new Dictionary<string, string>()
                        {
                        {"RequiredFieldName", "ObvifenTransactionId" }
                        },
                true) : PopulateStatus(response.StatusCode == 
                    HttpStatusCode.UnprocessableEntity ? ErrorFields.PAYMENT_FUNDS_ERROR : ErrorFields.DATA_VALIDATION_ERROR, 
                        
                        new Dictionary<string, string>() { }, 
                        populateDetailedMessage:false);
                    // With populateDetailedMessage false, DetailedMessage starts as an empty
                    // collection, so the vendor errors below become the whole detail list.
                    if (serviceResponse?.Errors != null)
                    {
                        foreach (var errors in serviceResponse.Errors)
                        {
                            StringBuilder errorResult = new StringBuilder();
                            // The messages for one property are joined without a separator. For
                            // example, errors ["too long", "invalid"] on "Zip" become "Zip: too
                            // longinvalid".
                            foreach (string pro in errors.Errors)
                            {
                                errorResult.Append(pro);
                            }

                            serviceCallStatus.DetailedMessage.Add(errors.Property + ": " + errorResult.ToString());
                        }
                        
                    }
                    
                }
                else
                {
                    // No HTTP response exists, so the failure is reported as a subsystem exception
                    // without vendor detail.
                    serviceCallStatus = PopulateStatus(ErrorFields.SUBSYTEM_EXCEPTION, new Dictionary<string, string>(), true);
                }
                // Logged once for every WebException, after the status has been set.
                EventServiceHelper.MakeLogEntry("ProcessingError", providerEvent, we, AppDomain.CurrentDomain.FriendlyName, Severity.Critical);
            }
            catch (Exception e)
            {
                // Catches anything else, including errors from token retrieval or JSON parsing.
                // The event is closed as an error and the status becomes SUBSYTEM_EXCEPTION.
                providerEvent = UpdateProviderEvent(providerEvent, Mode.Error);
                serviceCallStatus = PopulateStatus(ErrorFields.SUBSYTEM_EXCEPTION, new Dictionary<string, string>(), true);
                EventServiceHelper.MakeLogEntry("ProcessingError", providerEvent, e, AppDomain.CurrentDomain.FriendlyName, Severity.Critical);
            }

            // Callers must check serviceCallStatus before trusting this value, since a failure can
            // still return a parsed error body.
            return serviceResponse;
        }

        #endregion

        #region PrivateMethods
        /// <summary>
        /// Initialize SubmitOrdersResponse
        /// </summary>
        /// <returns></returns>
        private static Obvifen.MMS.Entities.Order.SubmitOrdersSearchResult InitializeSubmitOrdersResponse()
        {
            // Only creates an empty result; status and order entry responses are filled in by the
            // caller.
            Obvifen.MMS.Entities.Order.SubmitOrdersSearchResult submitOrdersSearchResult = null;
            try
            {
                submitOrdersSearchResult = new Obvifen.MMS.Entities.Order.SubmitOrdersSearchResult();
            }
            catch
            {
                throw;
            }

            return submitOrdersSearchResult;
        }

        /// <summary>
        /// Populates the ActionStatus.
        /// </summary>
        /// <param name="errorMessage"></param>
        /// <param name="parameters"></param>
        /// <param name="populateDetailedMessage"></param>
        /// <returns></returns>
        private static Obvifen.MMS.Entities.Core.ServiceStatus PopulateStatus(string errorMessage, Dictionary<string, string> parameters, bool populateDetailedMessage)
        {
            // Receives the parsed first segment; an unparsable code becomes 0.
            int statusCode = 0;
            Obvifen.MMS.Entities.Core.ServiceStatus serviceStatus;
            try
            {
                serviceStatus = new Obvifen.MMS.Entities.Core.ServiceStatus();
                serviceStatus.DetailedMessage = new Collection<string>();
                // Error strings are pipe-delimited: segment 0 is the numeric code, 1 the detail
                // template and 2 the status message. At least three segments are needed, because
                // segment 2 is always read.
                string[] splitErrors = errorMessage.Split('|');
                // Always true, since Split returns at least one element.
                if (splitErrors.Length >= 1)
                {
                    serviceStatus.StatusCode = Int32.TryParse(splitErrors[0], out statusCode) ? statusCode : 0;
                    if (populateDetailedMessage)
                    {
                        // Read only when a detail is requested; with populateDetailedMessage
                        // false, the detail list stays empty.
                        string message = splitErrors[1];

                        if (parameters != null)
                        {
                            foreach (KeyValuePair<string, string> keyValuePair in parameters)
                            {
                                {
                                    // Each key is replaced by its value, and then all braces are
                                    // removed. For "{RequiredFieldName} is required" with
                                    // RequiredFieldName=Quantity, this gives "{Quantity} is
                                    // required" and then "Quantity is required".
                                    message = message.Replace(keyValuePair.Key ?? "", keyValuePair.Value);
                                    // Braces are stripped only inside the loop, so a null or empty
                                    // parameter dictionary leaves any placeholders with their
                                    // braces.
                                    message = message.Replace("{", "");
                                    message = message.Replace("}", "");
                                }
                            }
                        }
                        // Exactly one detail line is added per call; callers that need different
                        // text replace or extend the collection afterwards.
                        serviceStatus.DetailedMessage.Add(message);

                    }
                    // The third segment becomes the short status message, independent of the
                    // detail flag.
                    serviceStatus.StatusMessage = splitErrors[2];
                }
            }
            catch
            {
                throw;
            }
            return serviceStatus;
        }

        /// <summary>
        /// Get status code from ErrorMessage.
        /// </summary>
        /// <param name="errorMessage"></param>
        /// <returns></returns>
        private static long GetStatusCodeFromErrorMessage(string errorMessage)
        {
            // Returns 0 for a blank string or a non-numeric first segment. For example,
            // "12|detail|message" gives 12.
            long statusCode = 0;
            try
            {
                if (!string.IsNullOrWhiteSpace(errorMessage))
                {
                    string[] splitErrors = errorMessage.Split('|');
                    if (splitErrors.Length >= 1)
                    {
                        // TryParse leaves statusCode at 0 on failure, which is the documented
                        // fallback.
                        Int64.TryParse(splitErrors[0], out statusCode);
                    }
                }
            }
            catch
            {
                throw;
            }
            return statusCode;
        }

        /// <summary>
        /// Initialize an event for logging
        /// </summary>
        /// <param name="serviceCode"></param>
        /// <param name="clientName"></param>
        /// <param name="parentEvent"></param>
        /// <returns></returns>
        private static IEvent InitializeEvent(string serviceCode, string clientName, IEvent parentEvent)
        {
            try
            {
                // The parent must be non-null, since its TransactionID is copied. A new GUID
                // identifies this event, and the mode starts as asynchronous until
                // UpdateProviderEvent sets the final mode.
                return new MMSEvent()
                {
                    ParentEvent = parentEvent as MMSEvent,
                    EventID = Guid.NewGuid(),
                    TransactionID = parentEvent.TransactionID,
                    ServiceID = EventServiceHelper.GetServiceIdFromServiceCode(serviceCode),
                    ClientName = clientName,
                    StartDateTime = DateTime.Now,
                    Mode = Mode.Asynchrounous
                };
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Initialize provider event
        /// </summary>
        /// <param name="parentEvent"></param>
        /// <param name="operationName"></param>
        /// <returns></returns>
        private static IEvent InitializeProviderEvent(IEvent parentEvent, string operationName)
        {
            IEvent providerEvent;
            try
            {
                // The service code is the vendor prefix joined to the operation name by a dot, and
                // the client name is inherited from the parent.
                providerEvent = InitializeEvent("SVS" + "." + operationName, parentEvent.ClientName, parentEvent);
                // The event is recorded at creation; UpdateProviderEvent passes the same object to
                // CreateEvent again once the call ends.
                EventServiceHelper.CreateEvent(providerEvent as MMSEvent);
            }
            catch
            {
                throw;
            }
            return providerEvent;
        }

        /// <summary>
        /// Update provider event
        /// </summary>
        /// <param name="iEvent"></param>
        /// <param name="mode"></param>
        /// <returns></returns>
        private static IEvent UpdateProviderEvent(IEvent iEvent, Mode mode)
        {
            try
            {
                // Marks completion time and the final mode on the same event object that was
                // recorded at the start.
                iEvent.EndDateTime = DateTime.Now;
                iEvent.Mode = mode;
                // Records the event again with its end time and mode; the caller keeps using the
                // returned object for logging.
                EventServiceHelper.CreateEvent(iEvent as MMSEvent);
            }
            catch
            {
                throw;
            }

            return iEvent;
        }

        /// <summary>
        /// Used to mask the sensitive data from the xml string
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        private static string MaskSensitiveInfo(string message)
        {
            // Clears configured elements in an XML string. The rules come from the SensitiveInfo
            // app setting as ";"-separated entries of the form namespace|path|depth|action.
            String lstrSensitiveInfoListToBeMasked = String.Empty;
            String[] larrSensitiveInfoListToBeMasked = null;
            string[] larrSensitiveInfoListToBeMaskedSplit = null;
            string lstrNamespaceName = String.Empty;
            string lstrNodeToBeMasked = String.Empty;
            String lstrActionToBeTaken = String.Empty;
            XElement lstrXElement;
            XmlNamespaceManager lobjNamespaceManager;
            String lstrMaskingFlag = String.Empty;
            int unitDepth = 0;
            String lstrReturnvalue = String.Empty;
            // A null or whitespace message skips all processing.
            if (!String.IsNullOrWhiteSpace(message))
            {
                try
                {
                    // Text that is not well-formed XML is returned unchanged.
                    lstrXElement = XElement.Parse(message);
                }
                catch (Exception Ex)
                {
                    return message;
                }

                using (System.IO.StringReader lobjStringReader = new System.IO.StringReader(message))
                {
                    // The reader is created only to supply a name table for the namespace manager;
                    // it is never read.
                    XmlReader lobjXMLReader = XmlReader.Create(lobjStringReader);

                    if (ConfigurationManager.AppSettings["SensitiveInfo"] != null)
                        lstrSensitiveInfoListToBeMasked = ConfigurationManager.AppSettings["SensitiveInfo"];

                    if (!String.IsNullOrWhiteSpace(lstrSensitiveInfoListToBeMasked) && lobjXMLReader != null)
                    {
                        lobjNamespaceManager = new XmlNamespaceManager(lobjXMLReader.NameTable);

                        // Each entry is one masking rule. An entry with fewer than four
                        // pipe-separated parts, or a non-integer depth, is skipped.
                        larrSensitiveInfoListToBeMasked = lstrSensitiveInfoListToBeMasked.Split(';');

                        if (larrSensitiveInfoListToBeMasked != null && larrSensitiveInfoListToBeMasked.Length > 0)
                        {

                            foreach (string lstrItem in larrSensitiveInfoListToBeMasked)
                            {
                                larrSensitiveInfoListToBeMaskedSplit = lstrItem.Split('|');

                                if (larrSensitiveInfoListToBeMaskedSplit != null && larrSensitiveInfoListToBeMaskedSplit.Length > 3)
                                {
                                    lstrNamespaceName = larrSensitiveInfoListToBeMaskedSplit[0];
                                    lstrNodeToBeMasked = larrSensitiveInfoListToBeMaskedSplit[1];
                                    string lstrDepth = larrSensitiveInfoListToBeMaskedSplit[2];
                                    lstrActionToBeTaken = larrSensitiveInfoListToBeMaskedSplit[3];
                                    if (int.TryParse(lstrDepth, out unitDepth))
                                    {
                                        // Every rule binds its namespace to the prefix "a", so all
                                        // XPath steps below are resolved in that rule's namespace.
                                        lobjNamespaceManager.AddNamespace("a", lstrNamespaceName);
                                        // Each path step gets the prefix. For example
                                        // "Card/Number" becomes "Card/a:Number", and with "//a:"
                                        // in front the query is "//a:Card/a:Number".
                                        lstrNodeToBeMasked = lstrNodeToBeMasked.Replace("/", "/a:");
                                        var nodelist = lstrXElement.XPathSelectElements("//a:" + lstrNodeToBeMasked, lobjNamespaceManager);
                                        if (nodelist != null)
                                        {
                                            // Keeps only matches whose count of ancestors plus
                                            // itself equals the configured depth. The root counts
                                            // as 1, so root/Card/Number has depth 3.
                                            foreach (XElement lobjXElement in nodelist.Where(xe => xe.AncestorsAndSelf().Count().Equals(unitDepth)))
                                            {
                                                if (lobjXElement != null)
                                                {
                                                    // "CLEAR" is the only action handled; other action
                                                    // names leave the matched elements alone.
                                                    if (lstrActionToBeTaken == "CLEAR")
                                                        Clear(lobjXElement);

                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // Serialized from the modified tree, so cleared elements appear with empty
                        // content.
                        lstrReturnvalue = lstrXElement.ToString();
                    }
                }
            }
            return lstrReturnvalue;
        }

        /// <summary>
        /// Used to mask the sensitive data
        /// </summary>
        /// <param name="node"></param>
        private static void Clear(XElement node)
        {
            // Setting Value replaces all of the element's child content, including nested
            // elements, with the empty text.
            if (node != null)
                node.Value = string.Empty;
        }

        /// <summary>
        /// Serialize an XML DOM based object into an XML formatted string.
        /// </summary>
        /// <param name="objToSerialize"></param>
        /// <returns></returns>
        private static string SerializeObject(object objToSerialize)
        {
            System.IO.StringWriter stringWriter = null;
            System.Xml.Serialization.XmlSerializerNamespaces nameSpace = null;
            string lstrSerializedData = string.Empty;
            try
            {
                // A null object yields an empty string instead of an exception.
                if (objToSerialize != null)
                {
                    //obj we serializing
                    System.Xml.Serialization.XmlSerializer ser = new System.Xml.Serialization.XmlSerializer(objToSerialize.GetType());
                    //to remove namespaces
                    nameSpace = new System.Xml.Serialization.XmlSerializerNamespaces();
                    // An empty prefix mapped to an empty namespace stops the serializer from
                    // adding the default xsi and xsd namespace declarations to the root element.
                    nameSpace.Add("", "");
                    //removing default encoding
                    stringWriter = new System.IO.StringWriter();

                    // The serializer needs a public parameterless constructor on the runtime type;
                    // types without one fail here and the exception is rethrown.
                    ser.Serialize(stringWriter, objToSerialize, nameSpace);
                    lstrSerializedData = stringWriter.ToString();
                    // Drops the leading XML declaration. StringWriter is UTF-16, so the
                    // declaration is '<?xml version="1.0" encoding="utf-16"?>' (39 characters)
                    // plus the writer's line break, CR LF on Windows and LF elsewhere. Output
                    // shorter than that would throw.
                    lstrSerializedData = lstrSerializedData.Substring(39 + stringWriter.NewLine.Length);
                }
            }
            catch
            {
                throw;
            }
            return lstrSerializedData;
        }

        #endregion

        #region Get & Post Create Order
        /// <summary>
        /// Requests a new bearer token on every call; nothing caches it between orders.
        /// </summary>
        private static string GetToken()
        {
            string url = ConfigurationManager.AppSettings["TokensEndPoint"];
            // Both credentials are stored base64-encoded and AES-encrypted in app settings, and
            // are decoded and decrypted on every call.
            string accessToken = DecryptStringFromBytes_Aes(Convert.FromBase64String(ConfigurationManager.AppSettings["AccessToken"]));
            string email = DecryptStringFromBytes_Aes(Convert.FromBase64String(ConfigurationManager.AppSettings["Email"]));
            string result = string.Empty;

            // POST to the token endpoint with the credentials in headers and an empty body, which
            // is why ContentLength is set to 0.
            HttpWebRequest request = WebRequest.CreateHttp(url);
            request.Method = "POST";
            request.ContentType = "application/json";
            request.Accept = "application/json";
            request.Headers.Add("Email", email);
            request.Headers.Add("AccessToken", accessToken);
            request.ContentLength = 0;

            // A non-success HTTP status throws a WebException from GetResponse; this method does
            // not catch it.
            using (var response = (HttpWebResponse)request.GetResponse())
            {
                using (var streamReader = new StreamReader(response.GetResponseStream()))
                {
                    result = streamReader.ReadToEnd();
                }
            }

            // Only the Value of the token response is returned and used as the bearer credential.
            var deserializedResult = JsonConvert.DeserializeObject<TokenResponse>(result);
            return deserializedResult.Value;
        }

        /// <summary>
        /// Posts the request as JSON and returns the parsed body. A 409 conflict becomes a response
        /// carrying only DuplicatedOrder, and every other failure propagates.
        /// </summary>
        private static ServiceResponse PostCreateOrder(ServiceRequest svsRequest, IEvent providerEvent)
        {
            // The token call runs outside the try below, so its failures are never treated as
            // duplicates.
            string token = GetToken();
            string result = string.Empty;

            HttpWebRequest request = WebRequest.CreateHttp(ConfigurationManager.AppSettings["OrdersEndPoint"]);
            request.Method = "POST";
            request.ContentType = "application/json";
            request.Accept = "application/json";
            request.Headers.Add("Authorization", "Bearer " + token);

            // Newtonsoft JSON serialization of the request, written as UTF-8 bytes.
            var json = JsonConvert.SerializeObject(svsRequest); //Convert Request in Json format.
            var byteArray = Encoding.UTF8.GetBytes(json); //Convert JSon formatted request in Byte format.
            // The body must be written before GetResponse sends the request; a failure opening the
            // stream propagates directly.
            using (var stream = request.GetRequestStream())
            {
                stream.Write(byteArray, 0, byteArray.Length);
            }
            try
            {
                using (WebResponse response = request.GetResponse())
                {
                    using (var streamReader = new StreamReader(response.GetResponseStream()))
                    {
                        result = streamReader.ReadToEnd();
                    }
                }
            }
            catch (WebException wex)
            {
                var response = wex.Response as HttpWebResponse;
                // Only a conflict is absorbed. Any other status, or a missing response, is
                // rethrown for InvokeCreateOrders to map.
                if (response != null && response.StatusCode == HttpStatusCode.Conflict)
                {
                    using (StreamReader stream = new StreamReader(response.GetResponseStream()))
                    {
                        var serviceResponse = JsonConvert.DeserializeObject<ServiceResponse>(stream.ReadToEnd());
                        // The vendor's conflict body is logged as XML for diagnosis but is not
                        // returned.
                        EventServiceHelper.MakeLogEntry("Duplicate order found", providerEvent, AppDomain.CurrentDomain.FriendlyName,
                            SerializeObject(serviceResponse), Severity.Information);
                        // All other fields of this response are left at their defaults, so callers
                        // must check DuplicatedOrder before reading anything else.
                        return new ServiceResponse()
                        {
                            DuplicatedOrder = true,
                        };
                    }
                }
                // Rethrows the original WebException with its stack trace intact.
                throw;
            }

            // The success body is parsed as a ServiceResponse; an empty body would deserialize to
            // null.
            return JsonConvert.DeserializeObject<ServiceResponse>(result);
        }

        /// <summary>
        /// Fetches one order by id with a new token; a non-success status throws from GetResponse.
        /// </summary>
        private static ServiceResponse GetParticularOrder(string orderId, bool isDuplicatedOrder)
        {
            string token = GetToken();
            string result = string.Empty;

            // The order id is appended to the orders endpoint as a path segment without escaping.
            HttpWebRequest request = WebRequest.CreateHttp(string.Format("{0}/{1}", ConfigurationManager.AppSettings["OrdersEndPoint"], orderId));
            request.Method = "GET";
            request.ContentType = "application/json";
            request.Accept = "application/json";
            request.Headers.Add("Authorization", "Bearer " + token);

            using (WebResponse response = request.GetResponse())
            {
                using (var streamReader = new StreamReader(response.GetResponseStream()))
                {
                    result = streamReader.ReadToEnd();
                }
            }
            var deserializedResponse = JsonConvert.DeserializeObject<ServiceResponse>(result);
            // The caller's flag is copied onto the parsed response; the fetch itself does not
            // detect duplicates.
            if (isDuplicatedOrder)
            {
                deserializedResponse.DuplicatedOrder = true;
            }
            return deserializedResponse;
        }
        #endregion

        #region Dispose
        /// <summary>
        /// Class Destructor
        /// </summary>
        ~SVSOrderService()
        {
            // Runs during finalization with false, because other managed objects may already have
            // been finalized.
            Dispose(false);
        }

        /// <summary>
        /// Public dispose method
        /// </summary>
        public void Dispose()
        {
            // Explicit disposal passes true, and suppressing finalization then skips the
            // destructor for this instance.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose method
        /// </summary>
        /// <param name="disposeManagedResources"></param>
        protected virtual void Dispose(bool disposeManagedResources)
        {
            // process only if mananged and unmanaged resources have 
            // not been disposed of. 
            if (!this.disposed)
            {
                // No resources are held, so disposal only marks the instance; a second call sees
                // the flag and does nothing.
                this.disposed = true;
            }
        }
        #endregion
    }
}
