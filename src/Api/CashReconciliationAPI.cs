/*
 * Token-authenticated get, list, create and update calls for cash reconciliations, each converting
 * JSON around a Generic helper. A failed response never throws. Single-record calls return a new
 * CashReconciliation and the list returns an empty array, so failure shows up only as default
 * field values.
 */
using WelsaTro.Types;
using Newtonsoft.Json;

namespace WelsaTro.Api
{
    public static class CashReconciliationAPI
    {
        public static CashReconciliation GetOne(string cloud_ep, int id, string token)
        {


            NetResponse response = Generic.Get(cloud_ep + "/cash-reconciliation/" + id.ToString(), token);

            if (response.success)
                return JsonConvert.DeserializeObject<CashReconciliation>(response.content);
            else
                return new CashReconciliation();

        }



        public static CashReconciliation[] Get(string cloud_ep, string token)
        {


            // The list path has no trailing slash, while Create uses one.
            NetResponse response = Generic.Get(cloud_ep + "/cash-reconciliation", token);

            if (response.success)
                return JsonConvert.DeserializeObject<CashReconciliation[]>(response.content);
            else
                return new CashReconciliation[] { };

        }


        public static CashReconciliation Create(string cloud_ep, CashReconciliation NewCashReconciliation, string AuthToken)
        {

            var JsonCashReconciliation = JsonConvert.SerializeObject(NewCashReconciliation);


            // Returns the reconciliation deserialized from the response, not the object that was
            // passed in.
            NetResponse response = Generic.Create(cloud_ep + "/cash-reconciliation/", JsonCashReconciliation, AuthToken);
            if (response.success)
            {

                CashReconciliation CashReconciliation = JsonConvert.DeserializeObject<CashReconciliation>(response.content);
                return CashReconciliation;


            }
            else

                return new CashReconciliation();

        }

        public static CashReconciliation Update(string cloud_ep, CashReconciliation UpdateCashReconciliation, string AuthToken)
        {


            var JsonCashReconciliation = JsonConvert.SerializeObject(UpdateCashReconciliation);


            // The record is chosen by UpdateCashReconciliation.id, so an id of 0 would produce
            // /cash-reconciliation/0/?.
            NetResponse response = Generic.Update(cloud_ep + "/cash-reconciliation/" + UpdateCashReconciliation.id + "/?", JsonCashReconciliation, AuthToken);
            if (response.success)
            {

                CashReconciliation CashReconciliation = JsonConvert.DeserializeObject<CashReconciliation>(response.content);
                return CashReconciliation;


            }
            else

                return new CashReconciliation();

        }

      
    }
}
