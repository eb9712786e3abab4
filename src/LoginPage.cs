/*
 * Builds a login screen that signs a user in by email and password, or through a Facebook, Twitter
 * or Active Directory login, and then leaves it for a SplashScreen. The constructor creates the
 * email and password entries. When the local DBHandler already holds a user, it restores the first
 * one as the current user and moves on at once. The visible layout is not built in the
 * constructor: OnSizeAllocated rebuilds it through GetLayout whenever the page size changes, and
 * each rebuild reuses the same entries and activity indicator. While a sign-in runs,
 * ShowActivityIndicator and HideActivityIndicator swap the login frame for the spinner, and the
 * email sign-in reports each outcome as a HockeyApp event.
 */
using System;
using Microsoft.WindowsAzure.MobileServices;
using Xamarin.Forms;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using MilaVan.Utility;
using System.Diagnostics;
using MilaVan.Models;

namespace MilaVan
{
    public class LoginPage : ContentPage
    {
        /// <summary>
        /// Set by the Facebook, Twitter and directory login handlers to the result of LoginAsync;
        /// its token is logged, and for Facebook and Twitter it is also saved with the user
        /// details.
        /// </summary>
        private MobileServiceUser user;
        /// <summary>
        /// Last size seen by OnSizeAllocated. Both start at 0, so the first allocation with a
        /// nonzero size builds the layout.
        /// </summary>
        double _width;
        double _height;
        /// <summary>
        /// Created once in the constructor and added to every rebuilt layout, so text typed before
        /// a rotation is still there when the Sign In handler reads it.
        /// </summary>
        Entry username;
        Entry password;
        ActivityIndicator activityIndicator;
        /// <summary>
        /// Replaced by each layout rebuild; ShowActivityIndicator and HideActivityIndicator act on
        /// the most recently built frame.
        /// </summary>
        Frame frameLogin;
        /// <summary>
        /// Shared height for the two entries and the Sign In and Sign Up buttons.
        /// </summary>
        const double EntriesHeight = 50;
        StackLayout stackFrameActivity;
        /// <summary>
        /// Local store of saved users. The constructor reads it, and the Facebook and Twitter
        /// handlers add to it.
        /// </summary>
        DBHandler MiDb { get { return MilaVan.MiDb; } }


        public LoginPage()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            this.BackgroundImage = "miSS_Background.png";
            #region OptionPage
            username = new Entry
            {
                Placeholder = "Email",
                HeightRequest = EntriesHeight,
                Keyboard = Keyboard.Email
            };
            password = new Entry
            {
                Placeholder = "Password",
                IsPassword = true,
                HeightRequest = EntriesHeight,
            };

            // Starts hidden but already spinning, so ShowActivityIndicator only has to make it
            // visible.
            activityIndicator = new ActivityIndicator { IsRunning = true, Color = Color.White, IsVisible = false };

            if (MiDb.GetItems().Count >= 1) //A stored user exists, so go straight to the next page.
            {
                // Only the first stored item is restored, even when several are saved.
                // SplashScreen is pushed on top, so this page stays on the stack beneath it.
                milaVanService.DefaultService.UpdateCurrentUser(MiDb.GetItems()[0]);
                PresentNextViewToLogin();
            }

            #endregion
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height); //Must Call
            // Rebuilds only when the size really changes, so repeated calls with the same size
            // keep the current controls. For example, rotating from 375x667 to 667x375 builds a
            // new landscape layout.
            if (width != _width || height != _height)
            {
                _width = width;
                _height = height;
                Content = GetLayout(width, height);
            }
        }

        /// <summary>
        /// Pushes SplashScreen over this page instead of replacing it, unlike the sign-in paths,
        /// which put it underneath and pop.
        /// </summary>
        void PresentNextViewToLogin()
        {
            Navigation.PushAsync(new SplashScreen());
        }

        /// <summary>
        /// Public entry point for the layout; it only delegates to GetContentLayout.
        /// </summary>
        public ScrollView GetLayout(double deviceWidth, double deviceHeight)
        {
            return GetContentLayout(deviceWidth, deviceHeight);
        }


        ScrollView GetContentLayout(double deviceWidth, double deviceHeight)
        {
            //Adjust width of content panel for landscape or portrait
            int sizeLogo = 0;
            // Both branches size the logo from the longer side. A 1024x768 landscape screen gives
            // Convert.ToInt32(358.4) = 358, and a 375x667 portrait screen gives 233. A square
            // screen takes the portrait branch.
            if (deviceWidth > deviceHeight)
            {
                //Landscape
                sizeLogo = Convert.ToInt32(deviceWidth * 0.35);
            }
            else
            {
                //Portrait
                sizeLogo = Convert.ToInt32(deviceHeight * 0.35);
            }

            Image miLogo = new Image();
            miLogo.Source = "miSS_Logo_Medium.png";
            miLogo.WidthRequest = sizeLogo;


            StackLayout stackLogo = new StackLayout
            {
                Padding = new Thickness(0, 0, 0, 0),
                Children =
                {
                    miLogo
                }
            };

            double widthOfLoginText= 0.0;
            // This test runs the other way from the logo test, so a square screen counts as
            // landscape here. The login stack is this width plus 100: 300 on a portrait phone, 700
            // on a landscape tablet.
            if (deviceHeight>deviceWidth)
            {
                //Portrait
                 widthOfLoginText = (Device.Idiom == TargetIdiom.Phone ? 200 : 300);
            }
            else
            {
                // Landscape
                 widthOfLoginText = (Device.Idiom == TargetIdiom.Phone ? 350 : 600);
            }


            Button help = new Button
            {
                Text = "Need Help?",
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Color.Transparent,
            };

            help.Clicked += (sender, e) =>
            {
                try
                {
                    // Opens a mailto link to the support address. If opening the URI throws, the
                    // same address is shown in an alert instead, and that alert is not awaited.
                    Device.OpenUri(new Uri(string.Format("mailto:{0}",MilaVan.supportEmailAddress)));
                }
                catch (Exception)
                {
                    DisplayAlert("Need Help?", string.Format("We're sorry you're having trouble.\n\nPlease email us at {0}.",MilaVan.supportEmailAddress), "Ok");
                }
            };



            Button forget = new Button
            {
                Text = "Forgot Password?",
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Color.Transparent,
            };

            forget.Clicked += (sender, e) =>
            {
                try
                {
                    // Opens the password reset web page. If that throws, the fallback alert gives
                    // the support address, not the page.
                    Device.OpenUri(new Uri("http://www.talentportal.example/Home/ForgotPassword"));
                }
                catch (Exception)
                {
                    DisplayAlert("Forgot Password?",string.Format("We're sorry you're having trouble.\n\nPlease email us at {0}.",MilaVan.supportEmailAddress), "Ok");
                }
            };

            var label = new Label
            {
                Text = string.Format("App Version: {0}",MilaVan.versionNumber),
                TextColor = Color.Gray,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.Center
            };

            // Spacing grows from 10 to 20 off phones. The Frame wraps this stack, and
            // stackFrameActivity pairs that frame with the spinner so that one can stand in for
            // the other.
            StackLayout stackLogin = new StackLayout
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.Center,
                Spacing = Device.Idiom == TargetIdiom.Phone ? 10 : 20,
                WidthRequest = widthOfLoginText + 100,
            };

            frameLogin = new Frame
            {
                Content = stackLogin,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.Center,
                IsClippedToBounds = true
            };

            stackFrameActivity = new StackLayout
            {
                Padding = new Thickness(20, 10, 20, 20),
                Children =
                {
                    frameLogin,activityIndicator
                }
            };

            // Page order from the top: logo, the frame with the spinner below it, the help button,
            // then the version label.
            StackLayout stack = new StackLayout
            {
                VerticalOptions = LayoutOptions.Start,
                Padding = new Thickness(0, 40, 0, 0),
                Spacing = 10,
                Children =
                {
                    stackLogo,
                    stackFrameActivity,
                    help,
                    label
                }
            };

            // Children of stackLogin show in the order added: heading, email, password, then
            // Sign In, Sign Up, Skip Authentication and Forgot Password at the end of the method.
            stackLogin.Children.Add(new Label { Text = "Login To Your Account" });
            // email entry                          
            stackLogin.Children.Add(username);
            stackLogin.Children.Add(password);
            
            Button signIn = new Button
            {
                Text = "Sign In",
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Color.FromHex("A5BF56"),
                HeightRequest = EntriesHeight,
            };

            // Nothing happens unless VerifyFields passes; it shows its own alert when it fails.
            // The frame is hidden while CheckLogin runs. Every outcome, whether success, rejection
            // or exception, logs a HockeyApp event and brings the frame back.
            signIn.Clicked += async (sender, e) =>
            {
                if (VerifyFields())
                {
                    try
                    {
                        ShowActivityIndicator();

                        var authenticationStatus = await milaVanService.DefaultService.CheckLogin(username.Text, password.Text);

                        if (authenticationStatus)
                        {
                            // Putting SplashScreen beneath this page and then popping leaves
                            // SplashScreen where the login was, so Back cannot return to the login
                            // form.
                            Navigation.InsertPageBefore(new SplashScreen(), this);
                            await Navigation.PopAsync();

                            string trackedEvent = "User Login Success" + string.Format(" :: User={0} ",username.Text) + string.Format(" :: App Ver={0}",MilaVan.versionNumber) + string.Format(" :: ScreenWidth={0}; ScreenHeight={1}",MilaVan.ScreenWidth,MilaVan.ScreenHeight) + string.Format(" :: DateTimeUTC={0} ",DateTime.UtcNow.ToString());
                            HockeyApp.MetricsManager.TrackEvent(trackedEvent);

                            HideActivityIndicator();
                        }
                        else
                        {
                            string trackedEvent = "User Login Failed" + string.Format(" :: User={0} ",username.Text) + string.Format(" :: App Ver={0}",MilaVan.versionNumber) + string.Format(" :: ScreenWidth={0}; ScreenHeight={1}",MilaVan.ScreenWidth,MilaVan.ScreenHeight) + string.Format(" :: DateTimeUTC={0} ",DateTime.UtcNow.ToString());
                            HockeyApp.MetricsManager.TrackEvent(trackedEvent);
                            HideActivityIndicator();
                            // The spinner is hidden before the alert is awaited, so the form is
                            // usable again when the alert closes.
                            await DisplayAlert("Authentication Unsuccessful", "Authentication unsuccessful.  Please check your email and password.", "OK");
                        }
                    }
                    catch (Exception er)
                    {
                        // Unlike the other two events, this one carries the exception message. The
                        // console line appends that message a second time.
                        string trackedEvent = "Exception: User Login" + string.Format(" :: User={0} ", username.Text) + string.Format(" :: Error={0} ", er.Message) + string.Format(" :: App Ver={0}", MilaVan.versionNumber) + string.Format(" :: ScreenWidth={0}; ScreenHeight={1}", MilaVan.ScreenWidth, MilaVan.ScreenHeight) + string.Format(" :: DateTimeUTC={0} ", DateTime.UtcNow.ToString());

                        HockeyApp.MetricsManager.TrackEvent(trackedEvent);
                        HideActivityIndicator();
                        Console.WriteLine(trackedEvent + ":::" + er.Message);
                        await DisplayAlert("Authentication Unsuccessful", "Something went wrong. Please try again.", "OK");
                    }
                }
            };
            if (Device.Idiom == TargetIdiom.Phone)
            {
                if (stackLogo.IsVisible == false)
                    stackLogo.IsVisible = true;
            }

            Button signUp = new Button
            {
                Text = "Sign Up",
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Color.FromHex("F38F1F"),
                HeightRequest = EntriesHeight,
            };

            signUp.Clicked += (sender, e) =>
            {
                Navigation.PushAsync(new SignUpPage(), false);
            };

            Button skipAuthenticate = new Button
            {
                Text = "Skip Authentication",
                BackgroundColor = Color.Transparent,
            };

            // Leaves the login the same way a successful sign-in does, but with no credential
            // check; the pop is not awaited.
            skipAuthenticate.Clicked += (sender, e) =>
            {
                Navigation.InsertPageBefore(new SplashScreen(), this);
                Navigation.PopAsync();
            };
            
            stackLogin.Children.Add(signIn);
            stackLogin.Children.Add(signUp);

            stackLogin.Children.Add(skipAuthenticate);
            stackLogin.Children.Add(forget);

            return new ScrollView { Content = stack };
        }

        /// <summary>
        /// A thin horizontal rule, 0.5 high, with its width left to the parent layout.
        /// </summary>
        BoxView GetHorizontalSeparator()
        {
            return new BoxView
            {
                HeightRequest = 0.5,
                Color = Color.FromHex("4383b1")
            
            };
        }

        /// <summary>
        /// Same colour as the horizontal rule. It is 0.5 wide and centred with expansion, so in a
        /// horizontal stack it takes up the free space between its neighbours.
        /// </summary>
        BoxView GetVerticalSeparator()
        {
            return new BoxView
            {
                WidthRequest = 0.5,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Color = Color.FromHex("4383b1")
            };
        }

        /// <summary>
        /// Hides the whole login frame rather than disabling it, so no button in it can be tapped
        /// again while a request is pending.
        /// </summary>
        void ShowActivityIndicator()
        {
            frameLogin.IsVisible = false;
            activityIndicator.IsVisible = true;
        }

        void HideActivityIndicator()
        {
            frameLogin.IsVisible = true;
            activityIndicator.IsVisible = false;
        }

        public async void OnFacebookLoginTap(object sender, EventArgs e)
        {
            // With a current client user already set, no login is attempted. The splash page goes
            // in beneath this page and this page is popped, as after a login.
            if (MilaVan.Client.CurrentUser == null)
                try
                {
                    // The spinner appears only after LoginAsync returns, so it never covers the
                    // provider's own login screen. A failure in any step below lands in the catch,
                    // which hides the spinner and only logs to the console.
                    user = await DependencyService.Get<IMobileClient>().LoginAsync(MobileServiceAuthenticationProvider.Facebook);

                    ShowActivityIndicator();

                    Console.WriteLine("user " + user.MobileServiceAuthenticationToken);

                    // After login, getuserdetails is called through the shared client, and the
                    // name and email fields are read from its result with SelectToken.
                    dynamic data = await MilaVan.Client.InvokeApiAsync("getuserdetails", HttpMethod.Get, null);
                    Console.WriteLine("Facebook : " + data);
                    string firstName = Convert.ToString(data.SelectToken("first_name"));
                    string lastName = Convert.ToString(data.SelectToken("last_name"));

                    string emailAddress = Convert.ToString(data.SelectToken("email"));
                    string token = user.MobileServiceAuthenticationToken;

                    milaVanService.DefaultService.SendFbOrTwitterDetailsToServer(emailAddress, token, firstName, lastName);

                    UserDetails item = new UserDetails();

                    // The stored id is the provider name followed by the email value; an email
                    // value X is stored as Facebook:X.
                    item.userId = "Facebook:"+data.SelectToken("email");
                    item.mobileServiceAuthenticationToken = user.MobileServiceAuthenticationToken;

                    // Saving here lets the constructor find this user on the next launch and skip
                    // the form.
                    MiDb.addUserDetailsToDb(item);
                    milaVanService.DefaultService.UpdateCurrentUser(item);

                    Navigation.InsertPageBefore(new SplashScreen(), this);
                    await Navigation.PopAsync();

                    HideActivityIndicator();
                }
                catch (Exception ex)
                {
                    HideActivityIndicator();
                    Console.WriteLine(ex.Message + ex.StackTrace);
                }
            else
            {
                Navigation.InsertPageBefore(new SplashScreen(), this);
                await Navigation.PopAsync();
            }
        }

        public async void OnTwitterLoginTap(object sender, EventArgs e)
        {
            if (MilaVan.Client.CurrentUser == null)
                try
                {
                    user = await DependencyService.Get<IMobileClient>().LoginAsync(MobileServiceAuthenticationProvider.Twitter);

                    ShowActivityIndicator();

                    Console.WriteLine("user " + user.MobileServiceAuthenticationToken);

                    dynamic data = await MilaVan.Client.InvokeApiAsync("getuserdetails", HttpMethod.Get, null);
                    Console.WriteLine("Twitter : " + data);
                    // The display name is split on single spaces. A three-word name gives the
                    // first two words as first and last name and drops the third. A one-word name
                    // leaves lastName empty.
                    string fullName = Convert.ToString(data.SelectToken("name"));
                    string[] name = fullName.Split(' ');
                    string firstName = name.Length > 0 ? name[0] : string.Empty;
                    string lastName = name.Length >= 2 ? name[1] : string.Empty;

                    // The screen name is passed where the Facebook handler passes an email, and it
                    // forms the stored id after Twitter:.
                    string emailAddress = Convert.ToString(data.SelectToken("screen_name"));
                    string token = user.MobileServiceAuthenticationToken;

                    milaVanService.DefaultService.SendFbOrTwitterDetailsToServer(emailAddress, token, firstName, lastName);

                    UserDetails item = new UserDetails();

                    item.userId = "Twitter:" + data.SelectToken("screen_name");
                    item.mobileServiceAuthenticationToken = user.MobileServiceAuthenticationToken;

                    MiDb.addUserDetailsToDb(item);
                    milaVanService.DefaultService.UpdateCurrentUser(item);

                    Navigation.InsertPageBefore(new SplashScreen(), this);
                    await Navigation.PopAsync();

                    HideActivityIndicator();
                }
                catch (Exception ex)
                {
                    HideActivityIndicator();
                    Console.WriteLine(ex.Message + ex.StackTrace);
                }
            else
            {
                Navigation.InsertPageBefore(new SplashScreen(), this);
                await Navigation.PopAsync();
            }
        }

        public async void OnGoogleLoginTap(object sender, EventArgs e)
        {
            if (MilaVan.Client.CurrentUser == null)
                try
                {
                    // Uses the Active Directory provider. Unlike the other two handlers, it shows
                    // no spinner, fetches no user details and saves nothing to MiDb, so the
                    // constructor will not restore this login on the next launch.
                    user = await DependencyService.Get<IMobileClient>().LoginAsync(MobileServiceAuthenticationProvider.WindowsAzureActiveDirectory);

                    Console.WriteLine("user " + user.MobileServiceAuthenticationToken);

                    Navigation.InsertPageBefore(new SplashScreen(), this);
                    await Navigation.PopAsync();
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message + ex.StackTrace);
                }
            else
            {
                Navigation.InsertPageBefore(new SplashScreen(), this);
                await Navigation.PopAsync();
            }
        }

        /// <summary>
        /// Checks that both fields are filled first, then checks the email format through
        /// CheckEmail; text made only of spaces counts as filled and is left to CheckEmail. The
        /// alerts are not awaited, so false is returned while the alert is still showing.
        /// </summary>
        bool VerifyFields()
        {
            if (!String.IsNullOrEmpty(username.Text) && !String.IsNullOrEmpty(password.Text))
            {
                if (!milaVanService.DefaultService.CheckEmail(username.Text))
                {
                    DisplayAlert("Validation Error", "Please enter a valid email address.", "OK");
                    return false;
                }

                return true;
            }
            else
            {
                DisplayAlert("Validation Error", "Please enter all fields", "OK");
                return false;
            }
        }

    }
}
