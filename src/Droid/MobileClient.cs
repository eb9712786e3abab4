/*
 * Signs in on Android by handing the Azure client the Forms context for the provider's sign-in
 * screen, and signs out by clearing the client and the service's current user.
 */
using System.Threading.Tasks;
using Microsoft.WindowsAzure.MobileServices;
using Xamarin.Forms;

[assembly: Dependency(typeof(MilaVan.Droid.MobileClient))]
namespace MilaVan.Droid
{
    public class MobileClient : IMobileClient
    {
        public Task<MobileServiceUser> LoginAsync(MobileServiceAuthenticationProvider provider)
        {
            return MilaVan.Client.LoginAsync(Forms.Context, provider);
        }

        public void Logout()
        {
            MilaVan.Client.LogoutAsync();
            milaVanService.DefaultService.UpdateCurrentUser(null);
        }
    }
}
