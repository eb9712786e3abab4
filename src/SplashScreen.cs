/*
 * Shows the logo, a spinner and a Skip button over a stretched background, and on each appearance
 * initializes and syncs the shared milaVanService store before pushing MainMenuPage. The skipped
 * flag links the two paths: pressing Skip during the sync pushes the menu at once and keeps
 * OnAppearing from pushing it again when the sync ends. Sync errors are only written to the
 * console, after which navigation goes ahead.
 */
using System;
using System.Net.Http;
using Xamarin.Forms;



namespace MilaVan
{
	public class SplashScreen : ContentPage
	{
		ActivityIndicator indicator;
		/// <summary>
		/// Set by Skip; reset at the start of each appearance.
		/// </summary>
		bool skipped;

		public SplashScreen()
		{
			NavigationPage.SetHasNavigationBar(this, false);

			// central content
			var loadingWrapper = new StackLayout
			{
				Padding = 10
			};

			var loadingPanel = new StackLayout
			{
				Spacing = 20,
				VerticalOptions = LayoutOptions.CenterAndExpand,
			};

			var logoImage = new Image
			{
				Source = "miSS_Logo_Medium.png"
			};

			// Same sizing as the sign-up logo: 35% of the larger screen dimension held in MilaVan.
			int imageWidth = 0;
			if (MilaVan.ScreenWidth > MilaVan.ScreenHeight)
			{
				imageWidth = Convert.ToInt32(MilaVan.ScreenWidth * 0.35);
			}
			else
			{
				imageWidth = Convert.ToInt32(MilaVan.ScreenHeight * 0.35);
			}

			logoImage.WidthRequest = imageWidth;


			loadingPanel.Children.Add(logoImage);

			indicator = new ActivityIndicator
			{
				IsRunning = true,
				Color = Color.White
			};

			var label = new Label
			{
				Text = "Loading Content...",
				HorizontalOptions = LayoutOptions.Center,
				TextColor = Color.White
			};

			loadingPanel.Children.Add(indicator);
			loadingPanel.Children.Add(label);

			loadingWrapper.Children.Add(loadingPanel);


			Image backImage = new Image
			{
				Source = ImageSource.FromFile("miSS_Background.png"),
				Aspect = Aspect.Fill
			};

			RelativeLayout relativeLayout = new RelativeLayout
			{

			};

			var skipButton = new Button
			{
				Text = "Skip",
				TextColor = Color.White,
				HorizontalOptions = LayoutOptions.End,
				BackgroundColor = Color.Transparent,
			};

			loadingWrapper.Children.Add(skipButton);

			skipButton.Clicked +=  (sender, e) =>
			{
				skipped = true;
				NavigateToMainMenu();
			};

			// Background and content both fill the parent from the origin; the later child is
			// drawn over the image.
			relativeLayout.Children.Add(
				backImage,
				Constraint.Constant(0),
				Constraint.Constant(0),
				Constraint.RelativeToParent((parent) => {
					return parent.Width;
				}),
				Constraint.RelativeToParent((parent) => {
					return parent.Height;
				})
			);

			relativeLayout.Children.Add(
				loadingWrapper,
				Constraint.Constant(0),
				Constraint.Constant(0),
				Constraint.RelativeToParent((parent) => {
					return parent.Width;
				}),
				Constraint.RelativeToParent((parent) => {
					return parent.Height;
				})
			);

			Content = relativeLayout;

		}

		/// <summary>
		/// Store initialization completes before SyncAsync starts; an exception from either step
		/// skips the rest of the try.
		/// </summary>
		protected async override void OnAppearing()
		{
			skipped = false;
			try
			{

				milaVanService.DefaultService.InitializeStoreAsync().Wait();
				await milaVanService.DefaultService.SyncAsync();

			}
			catch (Exception ex)
			{
				System.Console.WriteLine("Error : " + ex.Message + ex.StackTrace);
			}
			// Navigation is left out if the user already pressed Skip during the sync.
			if (!skipped)
			{
				// Navigation to main menu page is shared with the Skip button clicked handler.
				NavigateToMainMenu();
			}


		}

		/// <summary>
		/// Called without awaiting by both the Skip handler and OnAppearing, so the push finishes
		/// on its own.
		/// </summary>
		public async void NavigateToMainMenu()
		{
			await Navigation.PushAsync(new MainMenuPage() { Title = "milaVan Main Menu" });
		}

	}
}
