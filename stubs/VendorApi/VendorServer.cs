// Stand-in for the gift-card vendor's REST API, which can't be had: an HttpListener program on the
// loopback address of the adapter's settings that keeps its orders in memory. It serves only what
// the adapter calls: a POST to the tokens endpoint and a POST to the orders endpoint.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace SVS.VendorApi
{
    /// <summary>
    /// Issues bearer tokens to the one account it was started with and takes orders against that
    /// account's available balance.
    /// </summary>
    public class VendorServer : IDisposable
    {
        private static readonly string[] ShippingMethods = { "USPSFirstClass", "USPSPriority", "FedExGround", "FedExOvernight" };

        private readonly HttpListener listener = new HttpListener();
        private readonly string tokensPath;
        private readonly string ordersPath;
        private readonly string email;
        private readonly string accessKey;
        private readonly Dictionary<string, DateTime> tokenExpiries = new Dictionary<string, DateTime>();
        private decimal availableBalance;

        /// <summary>
        /// Every order placed, by PONumber.
        /// </summary>
        public Dictionary<string, ServiceResponse> Orders { get; } = new Dictionary<string, ServiceResponse>();

        /// <summary>
        /// Every POST to the orders endpoint, placed or refused.
        /// </summary>
        public int OrdersPosted { get; private set; }

        public VendorServer(string tokensEndPoint, string ordersEndPoint, string email, string accessKey, decimal availableBalance)
        {
            tokensPath = new Uri(tokensEndPoint).AbsolutePath;
            ordersPath = new Uri(ordersEndPoint).AbsolutePath;
            this.email = email;
            this.accessKey = accessKey;
            this.availableBalance = availableBalance;
            listener.Prefixes.Add(new Uri(tokensEndPoint).GetLeftPart(UriPartial.Authority) + "/");
            listener.Start();
            Task.Run(Serve);
        }

        /// <summary>
        /// Starts the stand-in on the endpoints of the adapter's App.config, with the account's
        /// e-mail, access key and available balance from the command line.
        /// </summary>
        public static void Main(string[] args)
        {
            using (new VendorServer(ConfigurationManager.AppSettings["TokensEndPoint"], ConfigurationManager.AppSettings["OrdersEndPoint"],
                args[0], args[1], decimal.Parse(args[2], CultureInfo.InvariantCulture)))
            {
                Console.WriteLine("Vendor stand-in listening on " + ConfigurationManager.AppSettings["OrdersEndPoint"] + "; Ctrl+C stops it.");
                Thread.Sleep(Timeout.Infinite);
            }
        }

        public void Dispose()
        {
            listener.Close();
        }

        /// <summary>
        /// Answers one request at a time until the listener is closed.
        /// </summary>
        private async Task Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                string path = context.Request.Url.AbsolutePath;
                if (context.Request.HttpMethod == "POST" && path == tokensPath)
                    IssueToken(context);
                else if (context.Request.HttpMethod == "POST" && path == ordersPath)
                    PlaceOrder(context);
                else
                    Reply(context, 404, Refusal("Path", "No such resource."));
            }
        }

        private void IssueToken(HttpListenerContext context)
        {
            if (context.Request.Headers["Email"] != email || context.Request.Headers["AccessToken"] != accessKey)
            {
                Reply(context, 401, Refusal("AccessToken", "The Email and AccessToken match no account."));
                return;
            }
            var token = new TokenResponse { Value = Convert.ToHexString(RandomNumberGenerator.GetBytes(32)), ExpiresIn = 3600 };
            tokenExpiries[token.Value] = DateTime.UtcNow.AddSeconds(token.ExpiresIn);
            Reply(context, 200, token);
        }

        private void PlaceOrder(HttpListenerContext context)
        {
            OrdersPosted++;
            string authorization = context.Request.Headers["Authorization"] ?? "";
            if (!authorization.StartsWith("Bearer ") || !tokenExpiries.TryGetValue(authorization.Substring(7), out DateTime expiry) || expiry < DateTime.UtcNow)
            {
                Reply(context, 401, Refusal("Authorization", "A bearer token issued by the tokens endpoint is required."));
                return;
            }
            ServiceRequest order;
            using (var reader = new StreamReader(context.Request.InputStream))
            {
                order = JsonConvert.DeserializeObject<ServiceRequest>(reader.ReadToEnd());
            }

            List<Error> errors = Check(order);
            if (errors.Count > 0)
            {
                Reply(context, 400, new ServiceResponse { Errors = errors });
                return;
            }
            if (Orders.TryGetValue(order.PONumber, out ServiceResponse previous))
            {
                var duplicate = Refusal("PONumber", "An order with this PONumber was placed before.");
                duplicate.PreviousOrderIds = new List<string> { previous.Id };
                Reply(context, 409, duplicate);
                return;
            }
            decimal orderCost = order.LineItems.Sum(line => line.Value * line.Quantity);
            if (orderCost > availableBalance)
            {
                Reply(context, 422, Refusal("OrderCost", $"The order costs {orderCost} but the available balance is {availableBalance}."));
                return;
            }

            availableBalance -= orderCost;
            foreach (var line in order.LineItems)
            {
                line.Id = Guid.NewGuid().ToString();
                line.Cost = line.Value * line.Quantity;
            }
            var placed = new ServiceResponse
            {
                Id = Guid.NewGuid().ToString(),
                Timestamp = DateTime.UtcNow.ToString("O"),
                Status = "Open",
                Type = order.Type,
                PONumber = order.PONumber,
                LineItems = order.LineItems,
                OrderCost = orderCost,
                AvailableBalance = availableBalance,
            };
            Orders[order.PONumber] = placed;
            Reply(context, 201, placed);
        }

        /// <summary>
        /// Lists every field of the order that the vendor can't fulfil.
        /// </summary>
        private static List<Error> Check(ServiceRequest order)
        {
            var errors = new List<Error>();
            void Require(bool valid, string property, string message)
            {
                if (!valid)
                    errors.Add(new Error { Property = property, Errors = new List<string> { message } });
            }

            Require(!string.IsNullOrEmpty(order.PONumber), "PONumber", "Required.");
            Require(order.Type == "PhysicalShipment" || order.Type == "DigitalDelivery", "Type", "Must be PhysicalShipment or DigitalDelivery.");
            Require(order.LineItems?.Count > 0, "LineItems", "At least one line item is required.");
            for (int i = 0; i < (order.LineItems?.Count ?? 0); i++)
            {
                var line = order.LineItems[i];
                string at = $"LineItems[{i}].";
                Require(!string.IsNullOrEmpty(line.ProductId), at + "ProductId", "Required.");
                Require(line.Value > 0, at + "Value", "Must be above 0.");
                Require(line.Quantity > 0, at + "Quantity", "Must be above 0.");
                if (order.Type == "PhysicalShipment")
                {
                    var address = line.PhysicalDeliveryAddress ?? new PhysicalDeliveryAddress();
                    foreach (var (value, name) in new[] { (address.Name, "Name"), (address.AddressLine1, "AddressLine1"), (address.City, "City"),
                        (address.State, "State"), (address.Zip, "Zip"), (address.Country, "Country") })
                    {
                        Require(!string.IsNullOrEmpty(value), at + "PhysicalDeliveryAddress." + name, "Required.");
                    }
                    Require(ShippingMethods.Contains(address.ShippingMethodId), at + "PhysicalDeliveryAddress.ShippingMethodId", "Unknown shipping method.");
                }
                else if (order.Type == "DigitalDelivery")
                {
                    Require(!string.IsNullOrEmpty(line.DigitalDeliveryAddress?.Email), at + "DigitalDeliveryAddress.Email", "Required.");
                    Require(!string.IsNullOrEmpty(line.BrandingId), at + "BrandingId", "Required.");
                }
            }
            return errors;
        }

        private static ServiceResponse Refusal(string property, string message)
        {
            return new ServiceResponse { Errors = new List<Error> { new Error { Property = property, Errors = new List<string> { message } } } };
        }

        private static void Reply(HttpListenerContext context, int statusCode, object body)
        {
            byte[] json = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore }));
            context.Response.StatusCode = statusCode;
            context.Response.ContentType = "application/json";
            context.Response.ContentLength64 = json.Length;
            context.Response.OutputStream.Write(json, 0, json.Length);
            context.Response.Close();
        }
    }
}
