/*
 * Data shapes that Valleto serializes with Json.NET as request bodies and builds back from the
 * server's replies. Every reply type derives from Response, whose code the payment processor
 * compares with "OK" to decide success, and whose message and client_message go into the errors
 * shown to the cashier. A PrecheckRequest carries an order's positions out, and a PrecheckResponse
 * brings back a server-side id, bonus totals and per-item bonuses.
 */
using System.Collections.Generic;

namespace Resto.Front.Api.CalraLix
{
    public class AuthorizeResponse : Response
    {
        /// <summary>
        /// Session id returned by Authorize; the other calls send a session id inside a client
        /// object of the Client shape.
        /// </summary>
        public string session_id { get; set; }
    }

    public class Entity
    {
        public string id { get; set; }
    }
    public class Client
    {
        public string session_id { get; set; }
    }
    public class Item
    {
        public string id { get; set; }
        public string art { get; set; }
        public string name { get; set; }
        public string size { get; set; }
        public int price { get; set; }
        public int discountedPrice { get; set; }
        /// <summary>
        /// Decimal so that fractional quantities, such as weighed goods, survive serialization.
        /// </summary>
        public decimal quantity { get; set; }
        /// <summary>
        /// Nested positions of the same shape, so modifiers can carry their own modifiers.
        /// </summary>
        public List<Item> modifiers { get; set; }
    }
    public class BonusItem
    {
        public string id { get; set; }
        public int bonuses { get; set; }
    }

    public class PrecheckRequest
    {
        public string id { get; set; }
        public Entity workplace { get; set; }
        public Entity cashier { get; set; }
        public Client client { get; set; }
        public List<Item> items { get; set; }
    }

    public class Response
    {
        /// <summary>
        /// Success is signalled only by the exact value "OK"; any other value, or a missing one,
        /// counts as failure.
        /// </summary>
        public string code { get; set; }
        public string message { get; set; }
        public string client_message { get; set; }
        public List<Row> receipt_rows { get; set; }
    }

    public class Row
    {
        public string type { get; set; }
        public string text { get; set; }
        public string font { get; set; }
        public string left { get; set; }
        public string right { get; set; }
    }

    public class PrecheckResponse : Response
    {
        /// <summary>
        /// The processor sends the stored response's id to BonusPay and to the refund call.
        /// </summary>
        public string id { get; set; }
        public Client client { get; set; }
        public Bonuses bonuses { get; set; }
        public List<BonusItem> items { get; set; }
    }

    public class Bonuses
    {
        public int total { get; set; }
        /// <summary>
        /// OnPaymentAdded divides charge by 100 to get the payment amount, so 350 becomes 3.50.
        /// </summary>
        public int charge { get; set; }
        public int accrual { get; set; }
    }
}
