/*
 * Reads and writes purchases on the server, both through token-authenticated /purchase routes and
 * through /terminal-purchase routes that carry a day_pass. List reads accept two body shapes: a
 * bare JSON array, or a paged object with count, next, previous and results, which
 * PurchasePageResponse mirrors. Get returns just the rows by way of ParsePurchases, while GetPage
 * keeps the paging fields. Failures return empty objects, empty arrays or 0 rather than throwing
 * here.
 */
using WelsaTro.Types;
using Newtonsoft.Json;
using System;

namespace WelsaTro.Api
{
    /// <summary>
    /// Mirrors the paged list body; because it is a struct it can never be null, so callers only
    /// have to guard results.
    /// </summary>
    public struct PurchasePageResponse
    {
        public int count { get; set; }
        public string next { get; set; }
        public string previous { get; set; }
        public Purchase[] results { get; set; }
    }

    public class PurchaseAPI
    {
        /// <summary>
        /// Picks the parser by the first non-blank character: for example "[{...}]" is read as an
        /// array, while {"count":1,"results":[...]} yields its results. Blank content gives an
        /// empty array.
        /// </summary>
        private static Purchase[] ParsePurchases(string content)
        {
            if (string.IsNullOrWhiteSpace(content))
                return new Purchase[] { };

            // Trimming only decides the shape; the untrimmed content is what gets deserialized,
            // since JSON allows leading whitespace.
            string trimmed = content.TrimStart();
            if (trimmed.StartsWith("["))
                return JsonConvert.DeserializeObject<Purchase[]>(content) ?? new Purchase[] { };

            var paged = JsonConvert.DeserializeObject<PurchasePageResponse>(content);
            return paged.results ?? new Purchase[] { };
        }

		public static Purchase GetOne(string cloud_ep, int id, string token)
		{
			NetResponse response = Generic.Get(cloud_ep + "/purchase/" + id, token);
			if (response.success)
			{
				var obj = JsonConvert.DeserializeObject<Purchase>(response.content);
				return obj;
			}
			else
			{
				return new Purchase() { };
			}
		}

		public static Purchase[] Get(string cloud_ep, string token, string request_param = "")
		{
			// request_param is placed after "/purchase/?" as given, so "page=2" gives
			// .../purchase/?page=2 and the default "" leaves a bare "?".
			NetResponse response = Generic.Get(cloud_ep + "/purchase/?" + request_param, token);
			if (response.success)
            {
                var obj = ParsePurchases(response.content);
				return obj;
			}
			else
			{
				return new Purchase[] { };
			}
		}

		public static PurchasePageResponse GetPage(string cloud_ep, string token, string request_param = "")
		{
			NetResponse response = Generic.Get(cloud_ep + "/purchase/?" + request_param, token);
			if (!response.success)
			{
				return new PurchasePageResponse { count = 0, results = new Purchase[] { } };
			}

			if (string.IsNullOrWhiteSpace(response.content))
			{
				return new PurchasePageResponse { count = 0, results = new Purchase[] { } };
			}

			// Repeats the shape check from ParsePurchases so that the paging fields can be kept
			// here.
			string content = response.content.TrimStart();
			if (content.StartsWith("["))
			{
				// A bare array has no paging data, so count is set to its length and next and
				// previous to null, which reads as a single complete page.
				var legacyRows = JsonConvert.DeserializeObject<Purchase[]>(response.content) ?? new Purchase[] { };
				return new PurchasePageResponse
				{
					count = legacyRows.Length,
					next = null,
					previous = null,
					results = legacyRows
				};
			}

			var page = JsonConvert.DeserializeObject<PurchasePageResponse>(response.content);
			if (page.results == null)
				page.results = new Purchase[] { };
			return page;
		}

		public static Purchase Create(string cloud_ep, Purchase NewPurchase, string AuthToken)
		{
			string payload = JsonConvert.SerializeObject(NewPurchase);
			NetResponse response = Generic.Create(cloud_ep + "/purchase/", payload, AuthToken);
			if (response.success)
			{
				var obj = JsonConvert.DeserializeObject<Purchase>(response.content);
				return obj;
			}
			else
			{
				return new Purchase() { };
			}
		}

        public static Purchase CreatePublic(string cloud_ep, Purchase NewPurchase, string day_pass)
        {
            string payload = JsonConvert.SerializeObject(NewPurchase);
            NetResponse response = Generic.PublicCreate(cloud_ep + "/terminal-purchase/?day_pass=" + day_pass, payload);
            if (response.success)
            {
                var obj = JsonConvert.DeserializeObject<Purchase>(response.content);
                return obj;
            }
            else
            {
                return new Purchase() { };
            }
        }

		public static Purchase Update(string cloud_ep, Purchase UpdatePurchase, string AuthToken)
		{
			string payload = JsonConvert.SerializeObject(UpdatePurchase);
			// The path ends in "/?" with nothing after it, giving an empty query string.
			NetResponse response = Generic.Update(cloud_ep + "/purchase/" + UpdatePurchase.id.ToString() + "/?", payload, AuthToken);
			if (response.success)
			{
				var obj = JsonConvert.DeserializeObject<Purchase>(response.content);
				return obj;
			}
			else
			{
				return new Purchase() { };
			}
		}

        public static Purchase PublicUpdate(string cloud_ep, Purchase UpdatePurchase, string day_pass)
        {
            string payload = JsonConvert.SerializeObject(UpdatePurchase);
            NetResponse response = Generic.PublicUpdate(cloud_ep + "/terminal-purchase/" + UpdatePurchase.id.ToString() + "/?day_pass=" + day_pass, payload);
            if (response.success)
            {
                var obj = JsonConvert.DeserializeObject<Purchase>(response.content);
                return obj;
            }
            else
            {
                return new Purchase() { };
            }
        }

		public static int Delete(string cloud_ep, int id, string AuthToken)
		{
			NetResponse response = Generic.Delete(cloud_ep + "/purchase/" + id, AuthToken);
			if (response.success)
			{
				var obj = JsonConvert.DeserializeObject<Purchase>(response.content);
				return obj.id;
			}
			else
			{
				return 0;
			}
		}

        public static int PublicDelete(string cloud_ep, int id, string day_pass)
        {
            // Routes by id plus day_pass, then returns the id read from the server's reply, or 0
            // when the request fails.
            NetResponse response = Generic.PublicDelete(cloud_ep + "/terminal-purchase/" + id + "/?day_pass=" + day_pass);
            if (response.success)
            {
                var obj = JsonConvert.DeserializeObject<Purchase>(response.content);
                return obj.id;
            }
            else
            {
                return 0;
            }
        }
    }
}
