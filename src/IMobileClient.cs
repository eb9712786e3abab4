using System.Threading.Tasks;
using Microsoft.WindowsAzure.MobileServices;

namespace MilaVan
{
    /// <summary>Sign-in with a social provider, which each platform does its own way.</summary>
    public interface IMobileClient
    {
        Task<MobileServiceUser> LoginAsync(MobileServiceAuthenticationProvider provider);
        void Logout();
    }
}
