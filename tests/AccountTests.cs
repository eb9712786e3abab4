/*
 * Drives the sign-in, sign-up, logout and skip flows through a Person that reads the phone's
 * screen, checking each alert the app shows and what ends up in the local store, the client and
 * the console log. Each test starts a fresh phone with its own storage folder. A returning or
 * logged-out user is checked by building a second Person on the first one's Storage. Social
 * sign-in is reached by calling the login page's tap handlers inside Phone.Run and then re-reading
 * the screen with Look.
 */
using System;
using System.Linq;
using MilaVan;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

public class AccountTests
{
    [Fact]
    public void LaunchShowsTheLoginPageAndBackEndsTheApp()
    {
        var person = new Person();
        Assert.Contains("Login To Your Account", person.Screen);
        Assert.Contains("App Version: 1.0", person.Screen);
        // Type returns the phone's reply, which echoes the field with its new value.
        Assert.Contains("Email: ann@example.com", person.Type("Email", "ann@example.com"));
        // Back on the first page closes the app rather than leaving a page.
        person.Do("back");
        Assert.True(person.Phone.Closed);
    }

    [Fact]
    public void SignInAnswersEachMistakeThenOpensTheMenu()
    {
        var person = new Person();
        var email = Person.NewEmail();
        person.SignUp(email);
        person.Tap("[Logout]");

        // With every field empty the first check to fail is the empty-fields one.
        Assert.Contains("Please enter all fields", person.Tap("[Sign In]"));
        person.Do("ok");
        person.Type("Email", "bea@example");
        person.Type("Password", "wrong-password");
        // A malformed email is reported even though the password is also wrong, so the email is
        // checked before any sign-in attempt.
        Assert.Contains("Please enter a valid email address.", person.Tap("[Sign In]"));
        person.Do("ok");
        person.Type("Email", email);
        // A well-formed email with the wrong password reaches the sign-in and fails there, and the
        // failure is written to the console, which Person redirects into Log.
        Assert.Contains("Authentication Unsuccessful", person.Tap("[Sign In]"));
        Assert.Contains("User Login Failed :: User=" + email, person.Log.ToString());
        person.Do("ok");
        person.Type("Password", "secret123");
        Assert.Contains("milaVan Main Menu", person.Tap("[Sign In]"));
        Assert.Contains("User Login Success :: User=" + email, person.Log.ToString());
        // After a successful sign-in the store holds exactly one item, keyed by the email used.
        Assert.Equal(email, MilaVan.MilaVan.MiDb.GetItems().Single().userId);
    }

    [Fact]
    public void ReturningUserGoesPastTheLoginPage()
    {
        var person = new Person();
        person.SignUp(Person.NewEmail());
        person.Do("quit");
        // A new Person on the same Storage acts as a relaunch with the data left by the first.
        Assert.Contains("milaVan Main Menu", new Person(person.Storage).Screen);
    }

    [Fact]
    public void LogoutForgetsTheStoredUser()
    {
        var person = new Person();
        person.SignUp(Person.NewEmail());
        Assert.Contains("Login To Your Account", person.Tap("[Logout]"));
        Assert.Empty(MilaVan.MilaVan.MiDb.GetItems());
        Assert.Null(MilaVan.MilaVan.Client.CurrentUser);
        person.Do("quit");
        Assert.Contains("Login To Your Account", new Person(person.Storage).Screen);
    }

    [Fact]
    public void SignUpAnswersEachMistakeThenSignsIn()
    {
        var person = new Person();
        var email = Person.NewEmail();
        person.Tap("[Sign Up]");
        // The mistakes are made one at a time in the order the page checks them: empty fields,
        // mismatched passwords, length, then email format. Each alert is dismissed with ok before
        // the next try.
        Assert.Contains("Please enter all fields", person.Tap("[Register]"));
        person.Do("ok");
        person.Type("First Name", "Ann");
        person.Type("Last Name", "Lee");
        person.Type("Email", "ann@example");
        person.Type("Password", "secret123");
        person.Type("Confirm Password", "secret124");
        Assert.Contains("Passwords must match", person.Tap("[Register]"));
        person.Do("ok");
        person.Type("Password", "short");
        person.Type("Confirm Password", "short");
        Assert.Contains("minimum of 8 characters", person.Tap("[Register]"));
        person.Do("ok");
        person.Type("Password", "secret123");
        person.Type("Confirm Password", "secret123");
        Assert.Contains("Please enter a valid email address.", person.Tap("[Register]"));
        person.Do("ok");
        person.Type("Email", email);
        Assert.Contains("milaVan Main Menu", person.Tap("[Register]"));
        Assert.Contains("User Registration Success :: User=" + email, person.Log.ToString());

        person.Tap("[Logout]");
        // The same address in upper case is refused, so registration treats emails without regard
        // to case.
        person.SignUp(email.ToUpperInvariant());
        // A failed registration leaves the alert over the sign-up page, so Go Back is still there
        // after ok.
        Assert.Contains("Registration Unsuccessful", person.Screen);
        person.Do("ok");
        Assert.Contains("Login To Your Account", person.Tap("[Go Back]"));
    }

    [Fact]
    public void SkipNeedHelpAndForgotPassword()
    {
        var person = new Person();
        // The phone only reports the link it would open.
        Assert.Contains("Would open: mailto:support@milavan.example", person.Tap("[Need Help?]"));
        Assert.Contains("Would open: http://www.talentportal.example/Home/ForgotPassword", person.Tap("[Forgot Password?]"));
        Assert.Contains("milaVan Main Menu", person.Tap("[Skip Authentication]"));
        // Skipping signs nobody in, so nothing is stored.
        Assert.Empty(MilaVan.MilaVan.MiDb.GetItems());
    }

    [Fact]
    public void SocialSignInStoresTheProvidersUser()
    {
        var person = new Person();
        // Reads the page on top of the navigation stack each time, because each sign-in and logout
        // replaces it.
        LoginPage Login() => (LoginPage)Platform.Top((NavigationPage)Application.Current.MainPage);

        person.Phone.Run(() => Login().OnFacebookLoginTap(null, EventArgs.Empty));
        // Phone.Run does not update Person.Screen, so Look reads it again.
        Assert.Contains("milaVan Main Menu", person.Look());
        // The stored user id is the provider's user prefixed with the provider name.
        Assert.Equal("Facebook:mila.novak@facebook.example", MilaVan.MilaVan.MiDb.GetItems().Single().userId);
        person.Tap("[Logout]");

        person.Phone.Run(() => Login().OnTwitterLoginTap(null, EventArgs.Empty));
        Assert.Contains("milaVan Main Menu", person.Look());
        Assert.Equal("Twitter:milanovak", MilaVan.MilaVan.MiDb.GetItems().Single().userId);
        person.Tap("[Logout]");

        person.Phone.Run(() => Login().OnGoogleLoginTap(null, EventArgs.Empty));
        Assert.Contains("milaVan Main Menu", person.Look());
    }
}
