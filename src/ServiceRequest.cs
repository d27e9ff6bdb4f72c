/*
 * Plain order-request shape with type, purchase order number, line items, note and webhook
 * settings, and no behavior.
 */
using System.Collections.Generic;

namespace SVS
{
    public class ServiceRequest
    {
        public string Type { get; set; }
        public string PONumber { get; set; }
        public List<LineItems> LineItems { get; set; }
        public string Note { get; set; }
        public WebhookSettings WebhookSettings { get; set; }
    }
}
