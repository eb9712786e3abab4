/*
 * Checks the premium gate and the subscription plans with the fake Google Play billing: a free
 * user's purchases fail, a purchase given beforehand is restored and opens premium content, and
 * quitting disconnects the billing manager. A given purchase is shared state, so it is cleared in
 * a finally block.
 */
using System.Linq;
using System.Threading;
using MilaVan;
using Xamarin.Forms;
using Xamarin.InAppBilling;
using Xunit;

public class SubscriptionTests
{
    /// <summary>
    /// Signs up a new user and opens premium content, which shows the gate alert.
    /// </summary>
    static Person FreeUserAtPremiumContent()
    {
        var person = new Person();
        person.SignUp(Person.NewEmail());
        person.Tap("menu-premium.png");
        person.Tap("> Mountain Passes");
        return person;
    }

    [Fact]
    public void FreeUserGetsThePlansAndEveryPurchaseIsUnpaid()
    {
        var person = FreeUserAtPremiumContent();
        Assert.Contains("ALERT Premium Content", person.Screen);
        // Cancel on the gate closes it without opening the plans.
        Assert.DoesNotContain("Subscription Plans", person.Do("cancel"));
        person.Do("back");
        person.Tap("menu-firstaid.png");
        person.Tap("> Injuries");
        person.Tap("> Burns");
        person.Tap("link Mountain Passes");
        person.Do("ok");
        Assert.Contains("[$2.99 per Month]", person.Screen);
        Assert.Contains("[$24.99 Annually]", person.Screen);
        Assert.Contains("and be charged to your Google Play Account.", person.Screen);
        foreach (var plan in new[] { "per Month", "Annually" })
        {
            Assert.Contains("Purchase Attempt Unsuccessful!", person.Tap(plan));
            // After each failed purchase and ok, no plan button is left disabled.
            Assert.DoesNotContain("(disabled)", person.Do("ok"));
        }
        Assert.False(MilaVan.MilaVan.MiDb.GetItems().Single().premiumSubscription);
        // Failed purchases leave both the stored user and the service without premium.
        Assert.False(milaVanService.DefaultService.IsPremiumSubscription());
        Assert.Contains("Would open: http://company.example/terms-of-use.html", person.Tap("[Terms of Use]"));
        Assert.Contains("Would open: http://company.example/privacy-statement.html", person.Tap("[Privacy Policy]"));
    }

    [Fact]
    public void PastPurchaseIsRestoredAndOpensPremiumContent()
    {
        // Google Play starts this test with a past annual purchase, which the plans page finds and
        // restores.
        GooglePlay.GivePurchase("com.milavan.app.subs.annual");
        try
        {
            var person = FreeUserAtPremiumContent();
            // The restore also marks the stored user as premium.
            Assert.Contains("You already purchased!", person.Do("ok"));
            Assert.True(MilaVan.MilaVan.MiDb.GetItems().Single().premiumSubscription);
            person.Do("ok");
            // The plans page closes itself a second after the alert; a busy machine may take longer.
            for (var tries = 0; tries < 100 && person.Look().Contains("Subscription Plans"); tries++)
            {
                Thread.Sleep(100);
                person.Phone.Run(() => { });
            }
            Assert.DoesNotContain("Subscription Plans", person.Screen);

            // A new content page reads the premium status: no gate, and @IAP links load the item.
            person.Do("back");
            person.Tap("menu-premium.png");
            Assert.Contains("Low gears downhill", person.Tap("> Mountain Passes"));
            person.Do("back");
            person.Tap("menu-firstaid.png");
            person.Tap("> Injuries");
            person.Tap("> Burns");
            Assert.Contains("Low gears downhill", person.Tap("link Mountain Passes"));

            // The service kept the subscription: signing in again answers it.
            var email = MilaVan.MilaVan.MiDb.GetItems().Single().userId;
            person.Do("back");
            person.Tap("[Logout]");
            // Clearing the purchases before signing in again shows that premium status now comes
            // from the service.
            GooglePlay.ClearPurchases();
            person.Type("Email", email);
            person.Type("Password", "secret123");
            person.Tap("[Sign In]");
            Assert.True(milaVanService.DefaultService.IsPremiumSubscription());
        }
        finally
        {
            GooglePlay.ClearPurchases();
        }
    }

    [Fact]
    public void DestroyDisconnectsTheBillingManager()
    {
        var person = new Person();
        var manager = DependencyService.Get<IInAppPurchaseManager>();
        Assert.True(manager.CanMakePayments());
        person.Do("quit");
        // Quitting disconnects the billing manager, so it can no longer take payments.
        Assert.False(manager.CanMakePayments());
    }
}
