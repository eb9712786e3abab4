/*
 * Hosts the subscription purchase screen. The constructor binds an IAPViewModel, gives it this
 * page's navigation and an alert callback, and wires two buttons that open policy pages in the
 * browser. Each appearance starts a price load with the page's cancellation token, and
 * disappearing cancels that token.
 */
using System;
using System.Threading;

using Xamarin.Forms;

namespace MilaVan
{
	public partial class IAPPage : ContentPage
	{
		IAPViewModel viewModel;
		CancellationTokenSource cancelToken;

		public IAPPage()
		{
			cancelToken = new System.Threading.CancellationTokenSource();
			InitializeComponent();
			this.BindingContext = viewModel = new IAPViewModel();
			viewModel.Navigation = Navigation;
			// Wraps the three-argument DisplayAlert so the view model can raise an alert with only
			// a title and message, always with an OK button.
			viewModel.DisplayAlert = (title, message) => DisplayAlert(title, message, "OK");

			btnTermsOfUse.Clicked += (sender, e) =>
			{
				try
				{
					Device.OpenUri(new Uri("http://company.example/terms-of-use.html"));
				}
				catch (Exception ex){
					DisplayAlert("Terms Of Use", string.Format("Trouble opening Terms Of Use.\n\nPlease email us at {0}.", MilaVan.supportEmailAddress), "Ok");
				}
			};

			btnPrivacyPolicy.Clicked += (sender, e) =>
			{
				try
				{
					Device.OpenUri(new Uri("http://company.example/privacy-statement.html"));
				}
				catch (Exception ex){
					DisplayAlert("Privacy Policy", string.Format("Trouble opening Privacy Policy.\n\nPlease email us at {0}.", MilaVan.supportEmailAddress), "Ok");
				}
			};

			lblAutoRenewText.Text += "and be charged to your Google Play Account.";
			
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			viewModel.LoadingPrice(cancelToken.Token);
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			cancelToken.Cancel();
		}
	}
}
