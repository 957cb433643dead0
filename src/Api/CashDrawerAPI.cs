/*
 * Token-authenticated get, list, create and update calls for cash drawers, each converting JSON
 * around a Generic helper. None of them throws on a failed response. Single-record calls return a
 * new CashDrawer and the list returns an empty array, so callers see a failure only as default
 * field values.
 */
using WelsaTro.Types;
using Newtonsoft.Json;

namespace WelsaTro.Api
{
    public static class CashDrawerAPI
    {

        public static CashDrawer GetOne(string cloud_ep, int id, string token)
        {


            NetResponse response = Generic.Get(cloud_ep + "/cash-drawer/" + id.ToString(), token);

            if (response.success)
                return JsonConvert.DeserializeObject<CashDrawer>(response.content);
            else
                return new CashDrawer();

        }



        public static CashDrawer[] Get(string cloud_ep, string token)
        {


            NetResponse response = Generic.Get(cloud_ep + "/cash-drawer", token);

            if (response.success)
                return JsonConvert.DeserializeObject<CashDrawer[]>(response.content);
            else
                return new CashDrawer[] { };

        }


        public static CashDrawer Create(string cloud_ep, CashDrawer NewCashDrawer, string AuthToken)
        {

            var JsonCashDrawer = JsonConvert.SerializeObject(NewCashDrawer);


            // Create posts to the collection path with a trailing slash and returns the drawer
            // deserialized from the response, not the argument.
            NetResponse response = Generic.Create(cloud_ep + "/cash-drawer/", JsonCashDrawer, AuthToken);
            if (response.success)
            {

                CashDrawer CashDrawer = JsonConvert.DeserializeObject<CashDrawer>(response.content);
                return CashDrawer;

                
            }
            else

                return new CashDrawer();

        }

        public static CashDrawer Update(string cloud_ep, CashDrawer UpdateCashDrawer, string AuthToken)
        {


            var JsonCashDrawer = JsonConvert.SerializeObject(UpdateCashDrawer);


            // The path comes from UpdateCashDrawer.id. For example, an unset id of 0 produces
            // /cash-drawer/0/?.
            NetResponse response = Generic.Update(cloud_ep + "/cash-drawer/" + UpdateCashDrawer.id + "/?", JsonCashDrawer, AuthToken);
            if (response.success)
            {

                CashDrawer CashDrawer = JsonConvert.DeserializeObject<CashDrawer>(response.content);
                return CashDrawer;


            }
            else

                return new CashDrawer();

        }
    }
}
