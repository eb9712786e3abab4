/*
 * Builds a registration form whose entry fields and spinner are created once in the constructor,
 * while getRegisterLayout rebuilds the surrounding layout whenever the page's size changes, so
 * typed text survives a rotation. Pressing Register runs VerifyFields, then asks the shared
 * milaVanService to register the user and, on success, to log in with the same email and password.
 * A successful login places a SplashScreen beneath this page and pops, so the user lands on the
 * splash page. Other outcomes show an alert or return to the previous page, and each outcome is
 * reported as an analytics event.
 */
using System;
using System.Net.Http;
using Xamarin.Forms;

namespace MilaVan
{
	public class SignUpPage : ContentPage
	{
		/// <summary>
		/// Last allocated size; both start at 0 so the first nonzero allocation builds the layout.
		/// </summary>
		double _width = 0, _height = 0;
		/// <summary>
		/// Shared height for every entry and both buttons.
		/// </summary>
		const double EntriesHeight = 50;

		/// <summary>
		/// Created once and added to each rebuilt panel, so their Text persists across size
		/// changes.
		/// </summary>
		Entry firstnameRegister, lastnameRegister, emailRegister, password1Register, password2Register;
		ActivityIndicator activityIndicator;
		/// <summary>
		/// frame and stackLayout are replaced on every rebuild; the spinner methods toggle
		/// whichever frame was built last.
		/// </summary>
		Frame frame;

		StackLayout stackLayout;

		public SignUpPage()
		{
			BackgroundImage = "miSS_Background.png";
			NavigationPage.SetHasNavigationBar(this,false);

			firstnameRegister = new Entry() { Placeholder = "First Name", HeightRequest = EntriesHeight };
			lastnameRegister = new Entry() { Placeholder = "Last Name", HeightRequest = EntriesHeight };
			emailRegister = new Entry() { Placeholder = "Email", HeightRequest = EntriesHeight, Keyboard = Keyboard.Email };
			password1Register = new Entry() { Placeholder = "Password", IsPassword = true, HeightRequest = EntriesHeight };
			password2Register = new Entry() { Placeholder = "Confirm Password", IsPassword = true, HeightRequest = EntriesHeight };

			// Loading indicator
			activityIndicator = new ActivityIndicator()
			{
				IsRunning = true,
				Color = Color.White,
				IsVisible = false
			};




		}

		/// <summary>
		/// This can fire repeatedly with the same size; rebuilding only on a real change keeps the
		/// current layout otherwise.
		/// </summary>
		protected override void OnSizeAllocated(double width, double height)
		{
			base.OnSizeAllocated(width, height);

			if (width != _width || height != _height)
			{
				_width = width;
				_height = height;

				Content = getRegisterLayout(width, height);

			}
		}
		/// <summary>
		/// Logo width is 35% of the larger screen side, so it is the same in either orientation:
		/// 375x667 gives 667 * 0.35 = 233.45, converted to 233.
		/// </summary>
		ScrollView getRegisterLayout(double deviceWidth, double deviceHeight)
		{

			// Create page elements
			int imageWidth = 0;
			if (deviceWidth > deviceHeight)
			{
				imageWidth = Convert.ToInt32(deviceWidth * 0.35);
			}
			else
			{
				imageWidth = Convert.ToInt32(deviceHeight * 0.35);
			}

			Image logoImage = new Image
			{
				Source = "miSS_Logo_Medium.png",
				WidthRequest = imageWidth
			};



			//Panel for title
			StackLayout panelTitle = new StackLayout
			{
				Children = { logoImage }, 
				Padding = new Thickness(0, 0, 0, 0)
			};


			// Panel for login
			double widthOfRegisterText = 0;
			// Form width depends on orientation and idiom, and the white panel adds 100: a
			// portrait phone gets 200 + 100 = 300, a landscape non-phone 600 + 100 = 700.
			if (deviceHeight > deviceWidth)
			{
				widthOfRegisterText = Device.Idiom == TargetIdiom.Phone ? 200 : 300;
			}
			else
			{
				widthOfRegisterText = Device.Idiom == TargetIdiom.Phone ? 350 : 600;
			}

			StackLayout panelRegister = new StackLayout
			{
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				BackgroundColor = Color.White,
				Spacing = Device.Idiom == TargetIdiom.Phone ? 10 : 20,
				WidthRequest = widthOfRegisterText + 100
			};

			// The frame holds the whole form, so hiding it while the spinner shows also takes
			// Register off screen during a request.
			frame = new Frame
			{
				Content = panelRegister,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				IsClippedToBounds = true

			};






			// The spinner sits beside the frame, not inside it, so it stays visible when
			// ShowActivityIndicator hides the frame.
			stackLayout = new StackLayout
			{
				Padding = new Thickness(20, 10, 20, 20),
				Children = { frame, activityIndicator }
			};




			//Form Panel - Login and Signup
			StackLayout panelContainer = new StackLayout
			{
				VerticalOptions = LayoutOptions.Start,
				Padding = new Thickness(0, 40, 0, 0),
				Spacing = 10,
				Children = { panelTitle, stackLayout }

			};


			// Buttons
			Button registerButton = new Button
			{
				Text = "Register",
				HeightRequest = EntriesHeight,
				BackgroundColor = Color.FromHex("F38F1F"),
				TextColor = Color.White,
				FontAttributes = FontAttributes.Bold
			};

			Button backButton = new Button
			{
				Text = "Go Back",
				HeightRequest = EntriesHeight,
				BackgroundColor = Color.FromHex("4383b1"),
				TextColor = Color.White,
				FontAttributes = FontAttributes.Bold
			};



			// Page events
			registerButton.Clicked += async (senderRegister, eRegister) =>
			{
				// VerifyFields shows its own alert on failure, so nothing else happens here.
				if (VerifyFields())
				{
					// Both service calls run inside the try; any exception lands in the catch,
					// which restores the form.
					try
					{
						// turning on the activity spinner
						ShowActivityIndicator();

						// Register new user
						var registerResult = await milaVanService.DefaultService.RegisterUser(emailRegister.Text, password1Register.Text, firstnameRegister.Text, lastnameRegister.Text);

						// turning off the activity spinner
						HideActivityIndicator();

						// If successful, proceed. If not, notify user
						if (registerResult)
						{
							// registration successful

							// attempt to login
							var loginResult = await milaVanService.DefaultService.CheckLogin(emailRegister.Text, password1Register.Text);

							// if successful, proceed to main screen. If not, return to login screen
							if (loginResult)
							{
								// Collecting analytics
								string trackedEvent = "User Registration Success" + " :: User=" + emailRegister.Text + "  :: App Ver=" + MilaVan.versionNumber + " :: ScreenWidth=" + MilaVan.ScreenWidth + "; ScreenHeight=" + MilaVan.ScreenHeight + " :: DateTimeUTC=" + System.DateTime.UtcNow.ToString() + " ";
								// Sent only when login succeeds; a failed login after a successful
								// registration pops back without an event.
								HockeyApp.MetricsManager.TrackEvent(trackedEvent);

								// Redirecting to Welcome Page

								this.Navigation.InsertPageBefore(new SplashScreen(), this);

								// Inserting the splash page below this one and then popping
								// removes the sign-up page from the stack, so the splash page
								// appears and goes on to sync and open the main menu.
								await this.Navigation.PopAsync();


							}
							else
							{
								// back to login page
								await this.Navigation.PopAsync();

							}






						}
						else
						{

							// Collecting analytics
							string trackedEvent = "User Registration Failed" + " :: User=" + emailRegister.Text + "  :: App Ver=" + MilaVan.versionNumber + " :: ScreenWidth=" + MilaVan.ScreenWidth + "; ScreenHeight=" + MilaVan.ScreenHeight + " :: DateTimeUTC=" + System.DateTime.UtcNow.ToString() + " ";
							// Registration refused by the service, as opposed to an exception,
							// which the catch handles.
							HockeyApp.MetricsManager.TrackEvent(trackedEvent);

							// Show user invalid password message
							await DisplayAlert("Registration Unsuccessful", "Please try again.  Use \"Forgot Password\" feature if you've already registered.", "OK");

						}
					}
					catch (Exception exRegister)
					{
						// Collecting analytics
						String exMessage = "Exception: User Registration" + " :: User=" + emailRegister.Text + "  :: Error=" + exRegister.Message + "  :: App Ver=" + MilaVan.versionNumber + " :: ScreenWidth=" + MilaVan.ScreenWidth + "; ScreenHeight=" + MilaVan.ScreenHeight + " :: DateTimeUTC=" + System.DateTime.UtcNow.ToString() + " ";
						// The event is sent first, then the spinner is hidden, since RegisterUser
						// may have thrown while the spinner was still shown.
						HockeyApp.MetricsManager.TrackEvent(exMessage);

						// turning off the activity spinner
						HideActivityIndicator();
						System.Console.WriteLine(exMessage + ":::" + exRegister.Message);
						await DisplayAlert("Registration Unsuccessful", "Something went wrong. Please try again.", "OK");
					}

				}

			};


			// Back Button
			backButton.Clicked += (senderBackButton, eBackButton) =>
			{
				// Pops without animation, unlike the awaited pops after registration.
				Navigation.PopAsync(false);
			};





			// Title label
			Label labelRegister = new Label
			{
				Text = "Register New Account"
			};





			// Assemble form
			panelContainer.Children.Add(panelTitle);
			// Children are added in display order: title, the five entries, then Register and Go
			// Back.
			panelRegister.Children.Add(labelRegister);
			panelRegister.Children.Add(firstnameRegister);
			panelRegister.Children.Add(lastnameRegister);
			panelRegister.Children.Add(emailRegister);
			panelRegister.Children.Add(password1Register);
			panelRegister.Children.Add(password2Register);
			panelRegister.Children.Add(registerButton);
			panelRegister.Children.Add(backButton);



			// Assembling page container
			ScrollView scrolledContent = new ScrollView { Content = panelContainer };

			// The ScrollView lets the form scroll when it is taller than the page.
			return scrolledContent;
		}

		/// <summary>
		/// Swaps the form for the spinner; the spinner was created already running, so only
		/// visibility changes.
		/// </summary>
		void ShowActivityIndicator()
		{
			frame.IsVisible = false;
			activityIndicator.IsVisible = true;
		}

		void HideActivityIndicator()
		{
			frame.IsVisible = true;
			activityIndicator.IsVisible = false;
		}

		/// <summary>
		/// Checks run in order and stop at the first failure, which gets a single alert: all five
		/// fields non-empty, passwords equal, at least 8 characters, then the service's email
		/// format check. For example, 1234567 typed in both password fields passes the match check
		/// but fails on length.
		/// </summary>
		private bool VerifyFields()
		{

			if (!string.IsNullOrEmpty(firstnameRegister.Text) && !string.IsNullOrEmpty(lastnameRegister.Text) && !string.IsNullOrEmpty(emailRegister.Text) && !string.IsNullOrEmpty(password1Register.Text) && !string.IsNullOrEmpty(password2Register.Text))
			{
				if (password1Register.Text != password2Register.Text)
				{
					DisplayAlert("Validation Error", "Passwords must match", "OK");
					return false;
				}
				else
				{
					// check password length
					if (password1Register.Text.Length < 8)
					{
						DisplayAlert("Validation Error", "Please enter a minimum of 8 characters for your password.", "OK");
						return false;
					}
					// check if email valid format
					if (!milaVanService.DefaultService.CheckEmail(emailRegister.Text))
					{
						DisplayAlert("Validation Error", "Please enter a valid email address.", "OK");
						return false;
					}
					// Reached only when every check passed.
					return true;
				}




			}
			else
			{
				DisplayAlert("Validation Error", "Please enter all fields", "OK");
				return false;
			}

		}
	}
}
