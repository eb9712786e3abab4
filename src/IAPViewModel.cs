/*
 * Drives purchases of two subscriptions, monthly and annual, through a platform purchase manager
 * resolved from DependencyService. LoadingPrice first tries to restore past purchases. If one is
 * found, it disables buying, marks the user subscribed, alerts and pops the page. Otherwise it
 * fetches both products and fills in their price texts. Both purchase commands disable buying,
 * purchase, and let ShowAlertAfterPurchase read the enabled flag to decide success. The hosting
 * page sets Navigation and DisplayAlert.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using Xamarin.Forms;

namespace MilaVan
{
	public class IAPViewModel : BaseViewModel
	{
		IInAppPurchaseManager _appPurchaseManager;

		const string monthSubProductID = "com.milavan.app.subs.monthly";
		const string annuallySubProductID = "com.milavan.app.subs.annual";
		bool _purchaseButtonEnable = true;
		public IAPViewModel()
		{
			_appPurchaseManager = DependencyService.Get<IInAppPurchaseManager>();

			// Buying starts enabled only if the platform reports that payments can be made.
			PurchaseButtonEnable = _appPurchaseManager.CanMakePayments();

			MonthSubText = "Loading";
			AnnuallySubText = "Loading";
			if (Device.Idiom == TargetIdiom.Phone)
			{
				ButtonWidth = 125;
			}
			else
			{
				ButtonWidth = 300;
			}
		}


		public async Task LoadingPrice(CancellationToken ct)
		{
			var retrievedPurchase = await _appPurchaseManager.RestorePastPurchases();
			// Cancellation is checked only after an await completes, and a cancelled token makes
			// the task throw OperationCanceledException instead of updating the page.
			ct.ThrowIfCancellationRequested();
			if (retrievedPurchase)
			{
				PurchaseButtonEnable = false;
				await milaVanService.DefaultService.ChangeUserSubscription(true, null, null);
				DisplayAlert?.Invoke("Thank you for your payment", "You already purchased!");
				await Task.Delay(1000);
				await Navigation?.PopAsync();
			}
			else
			{
				var products = await _appPurchaseManager.RequestProductData(new List<string>() { monthSubProductID, annuallySubProductID });
				ct.ThrowIfCancellationRequested();
				if (products.Count > 0)
				{
					// Takes the first matching product's price. A missing product gives null,
					// which leaves the "Loading" text in place.
					var monthSubItem = products.Where(o => o.ProductIdentifier == monthSubProductID).Select(o => o.Price).FirstOrDefault();
					if (!string.IsNullOrEmpty(monthSubItem))
					{
						MonthSubText = string.Format("{0} per Month", monthSubItem);
						// These auto-properties raise no notification themselves, hence the
						// explicit call.
						RaisePropertyOnChanged("MonthSubText");
					}

					var annualSubItem = products.Where(o => o.ProductIdentifier == annuallySubProductID).Select(o => o.Price).FirstOrDefault();
					if (!string.IsNullOrEmpty(annualSubItem))
					{
						AnnuallySubText = string.Format("{0} Annually", annualSubItem);
						RaisePropertyOnChanged("AnnuallySubText");
					}
				}
			}

		}

		public bool PurchaseButtonEnable
		{
			get
			{
				return _purchaseButtonEnable;
			}

			set
			{
				_purchaseButtonEnable = value;
				RaisePropertyOnChanged("PurchaseButtonEnable");
			}
		}

		public Command MonthSubCommand
		{
			get
			{
				// Each read builds a new Command whose CanExecute reads the current enabled flag.
				return new Command(async obj =>
				{
					PurchaseButtonEnable = false;
					try
					{
						bool success = await _appPurchaseManager.PurchaseProduct(monthSubProductID);
						// A successful purchase leaves buying disabled, which
						// ShowAlertAfterPurchase reads as success.
						PurchaseButtonEnable = !success;
						await ShowAlertAfterPurchase();
					}
					catch (Exception ex)
					{
						DisplayAlert?.Invoke("Purchase Attempt Unsuccessful (Monthly)", ex.Message);
						PurchaseButtonEnable = true;
					}
				}, _ => _purchaseButtonEnable);

			}
		}

		public string MonthSubText
		{
			get;
			set;
		}

		public string AnnuallySubText
		{
			get;
			set;
		}

		public double ButtonWidth
		{
			get;
			set;
		}

		public Command AnnuallySubCommand
		{
			get
			{
				return new Command(async obj =>
				{
					PurchaseButtonEnable = false;
					try
					{
						bool success = await _appPurchaseManager.PurchaseProduct(annuallySubProductID);
						PurchaseButtonEnable = !success;

						await ShowAlertAfterPurchase();
					}
					catch (Exception ex)
					{
						DisplayAlert?.Invoke("Purchase Attempt Unsuccessful (Annual)", ex.Message);
						PurchaseButtonEnable = true;
					}
				}, _ => _purchaseButtonEnable);
			}
		}


		/// <summary>
		/// Decides the outcome from PurchaseButtonEnable. If it is disabled, the purchase
		/// succeeded, so it alerts, records the subscription with the store receipt, waits one
		/// second and closes the page.
		/// </summary>
		async Task ShowAlertAfterPurchase()
		{
			if (!PurchaseButtonEnable)
			{
				DisplayAlert?.Invoke("Success!", "Thank you for your payment.");
				await milaVanService.DefaultService.ChangeUserSubscription(true, null, _appPurchaseManager.GetReceipt());
				await Task.Delay(1000);
				await Navigation?.PopAsync();
			}
			else
			{
				DisplayAlert?.Invoke("Purchase Attempt Unsuccessful!", "Please try again.");
			}
		}

		public Action<string, string> DisplayAlert
		{
			get;
			set;
		}


		public INavigation Navigation { get; set; }
	}
}
