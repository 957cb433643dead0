namespace WelsaTro.Api
{
    /// <summary>
    /// Receipt sending reports only success or failure; the response body is ignored.
    /// </summary>
    public static class EmailReceiptAPI
    {
        // Send a receipt email to the client
        public static bool PublicSend(string cloud_ep, int purchase_id, string email, string day_pass)
        {
            // The email address and day pass are escaped for the query string, and the POST body
            // is empty.
            NetResponse response = Generic.Post(cloud_ep + "/email-receipt/?day_pass=" + System.Uri.EscapeDataString(day_pass ?? "") + "&purchase_id=" + purchase_id.ToString() + "&email=" + System.Uri.EscapeDataString(email ?? ""), "");
            if (response.success)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
