/*
 * Central table of relative cloud API paths shared by the API wrapper classes. Each path starts
 * with a slash and has no trailing slash, so callers join it directly after the cloud endpoint and
 * then add their own "/", record id and query string. Several resources come in pairs, such as
 * WASH_CARD and TERMINAL_WASH_CARD: in the wrapper shown, the plain path is called with an auth
 * token and the terminal path is called without one, passing day_pass in the query instead.
 */
namespace WelsaTro.Api
{
    public static class Endpoints
    {
        public const string SERVER_TEST = "/server-test";
        public const string AUTH = "/auth/login";
        public const string CAR_WASH = "/car-wash";
        public const string TERMINAL = "/terminal";
        public const string TERMINAL_CHECK = "/terminal-check";
        public const string TERMINAL_DEAL_CHECK = "/terminal-deal-check";
        public const string TERMINAL_DEAL = "/terminal-deal";
        public const string PUBLIC_ACTIVE_DEAL = "/deal/public-active";
        public const string WASH_CARD_AUTH_DEALS = "/wash-card-auth/deals";
        public const string SERVICE = "/service";
        public const string SERVICE_CATEGORY = "/service-category";
        public const string PROVISION = "/provision";
        public const string WASH_CARD = "/wash-card";
        /// <summary>
        /// Used with from_id and to_id query parameters; the request body is an empty JSON object.
        /// </summary>
        public const string WASHCARD_TRANSFER = "/wash-card-transfer";
        /// <summary>
        /// Tokenless wash card path: update takes the real card id, while lookup by card number
        /// passes id 0 with card_number and day_pass in the query.
        /// </summary>
        public const string TERMINAL_WASH_CARD = "/terminal-wash-card";
        /// <summary>Public lock/unlock by card id (day_pass + card_id). POST to lock, DELETE to unlock.</summary>
        public const string TERMINAL_WASH_CARD_LOCK = "/terminal-wash-card-lock";
        public const string ONE_TIME_PURCHASE = "/one-time-purchase";
        public const string PURCHASE = "/purchase";
        public const string TERMINAL_PURCHASE = "/terminal-purchase";
        public const string TERMINAL_LINE_ITEM = "/terminal-line-item";
        public const string PAYMENT = "/payment";
        public const string RAW_RECEIPT = "/raw-receipt";
        public const string TERMINAL_RAW_RECEIPT = "/terminal-raw-receipt";
        public const string TERMINAL_PAYMENT = "/terminal-payment";
        public const string RETAIL_PRODUCT = "/retail-product";
        public const string BARCODE_INDEX = "/barcode-index";
        public const string TERMINAL_BARCODE_INDEX = "/terminal-barcode-index";
        public const string CASH_RECONCILIATION = "/cash-reconciliation";
        public const string CASH_DRAWER = "/cash-drawer";
        public const string FLEET_ORG = "/fleet-org";
        public const string FLEET_DRIVER = "/fleet-driver";
        public const string FLEET_AUTH = "/fleet-auth";
        public const string TERMINAL_FLEET_DRIVER = "/terminal-fleet-driver";
        public const string FLEET_PURCHASE = "/fleet-purchase";
        public const string TERMINAL_FLEET_PURCHASE = "/terminal-fleet-purchase";
        public const string SPECIAL_PACKAGE = "/special-package";
        public const string PROGRAM_ERROR = "/program-error";
        public const string TERMINAL_PROGRAM_ERROR = "/terminal-program-error";
        public const string EMAIL_RECEIPT = "/email-receipt";
        public const string COIL_LOG = "/coil-log";
        public const string ACTIVATION_LOG = "/activation-log";
        public const string FIND_UNPAID_PURCHASES = "/find-unpaid-purchases";
        public const string TERMINAL_FIND_UNPAID_PURCHASES = "/terminal-find-unpaid-purchases";
    }
}
