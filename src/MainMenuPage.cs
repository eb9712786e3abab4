/*
 * Builds the app's main menu screen: a blue bar with a search box and logout button above a
 * scrollable CustomGrid of menu items drawn over a background image. OnSizeAllocated rebuilds the
 * whole page whenever the size changes, choosing the background and grid argument by orientation.
 * The search handler filters the menu items held by milaVanService.DefaultService. It then swaps a
 * new grid into the scroll view that OnSizeAllocated stored in the page's fields.
 */
using Helpers;
using MilaVan.Models;
using Plugin.Settings;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace MilaVan
{
    public class MainMenuPage : ContentPage
    {
        /// <summary>
        /// Last allocated size; both start at 0, so the first nonzero allocation always passes the
        /// change check.
        /// </summary>
        double _width;
        double _height;
        AbsoluteLayout currentNavBar;
        CustomGrid grid;
        ScrollView scroll;
        StackLayout layout;
        Image background;
        AbsoluteLayout parentLayout;

        public MainMenuPage()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            parentLayout = new AbsoluteLayout();
            background = new Image { Aspect = Aspect.Fill };
        }

        /// <summary>
        /// The width and height passed in are captured by the search handler, so filtered grids use
        /// the orientation from when this bar was built; OnSizeAllocated rebuilds the bar on every
        /// size change.
        /// </summary>
        AbsoluteLayout getNavigationBar(double width, double height)
		{
			var search = new SearchBar
			{
				Placeholder = "Search Content",
				TextColor = Color.Black,
				WidthRequest = 250,
				HorizontalOptions = LayoutOptions.Start,
				BackgroundColor = Color.FromHex ("4383b1"),
				FontSize = 14,
				CancelButtonColor = Color.White,
			};
			// The handler reads layout and scroll when it runs, not when it is attached, so it
			// relies on OnSizeAllocated having assigned them after this method returns.
			search.TextChanged += (object sender, TextChangedEventArgs e) => {
                Settings.SearchText = e.NewTextValue;
				List<MainMenu> filteredMenu;
				// Empty or whitespace text restores the full, unfiltered item list.
				if(string.IsNullOrWhiteSpace(e.NewTextValue))
				{
					filteredMenu = milaVanService.DefaultService.Items;
				} else {
					// Matching runs upward through three levels, all case-insensitive: content
					// HTML containing the text, then categories whose description matches or that
					// own matching content, then menu items whose description matches or that own
					// a matched category.
					List<ContentHTML> filteredContent = 
						milaVanService.DefaultService.Content.FindAll ((ContentHTML c) => {
							return c.Content_HTML.IndexOf (e.NewTextValue, StringComparison.OrdinalIgnoreCase) >= 0;
						});

					List<Category> categories = milaVanService.DefaultService.Categories.FindAll((Category x) => {
						return x.CategoryDesc.IndexOf (e.NewTextValue, StringComparison.OrdinalIgnoreCase) >= 0
							|| filteredContent.Exists((ContentHTML y) => y.MI_Category_ID == x.MI_Category_ID);
					});

					filteredMenu = milaVanService.DefaultService.Items.Where((MainMenu x) => 
							x.MenuDesc.ToLower().Contains(e.NewTextValue.ToLower()) || 
						categories.Exists((Category z) =>  z.MI_MainMenu_ID == x.MI_MainMenu_ID)
					).ToList();
				}
				
				// Removing and re-adding the scroll view keeps it as the last child below the nav
				// bar.
				layout.Children.Remove (scroll);

                if (width > height)
                    grid = new CustomGrid(4, filteredMenu);
                else
                    grid = new CustomGrid(3, filteredMenu);
                scroll.Content = grid;
                layout.Children.Add (scroll);

            };

            Button titleLabel = new Button {
                Text = Title,
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 200,
                BackgroundColor = Color.Transparent
            };

            Button logout = new Button {
                Text = "Logout",
                TextColor = Color.White,
                WidthRequest = 80,
                BackgroundColor = Color.Transparent
            };
            // Inserting the login page beneath this one and then popping leaves login as the
            // visible page, with the menu removed from the navigation stack.
            logout.Clicked += async (sender, e) => {
                DependencyService.Get<IMobileClient>().Logout();

                MilaVan.MiDb.deleteUserDetailsOnLogout();

                Navigation.InsertPageBefore(new LoginPage(), this);
                await Navigation.PopAsync();
            };

            AbsoluteLayout navBar = new AbsoluteLayout {
                BackgroundColor = Color.FromHex("#4383b1")
            };

            // Controls sit 20 units down by default. Tablets in landscape use offset 0 and a
            // 44-high bar. Tablets in portrait get a 64-high bar with the 20 offset.
            var extraHeight = 20;
            if (Device.Idiom == TargetIdiom.Tablet)
            {
                if (width > height)
                {
                    extraHeight = 0;
                    navBar.HeightRequest = 44;
                }
                else
                    navBar.HeightRequest = 64;
            }

            navBar.Children.Add(search, new Point(10, extraHeight));
            if (Device.Idiom == TargetIdiom.Desktop)
                navBar.Children.Add(titleLabel, new Point((width / 2) - 100, extraHeight));
            // Subtracting 80, the button's WidthRequest, pins it to the right edge.
            navBar.Children.Add(logout, new Point(width - 80, extraHeight));

            return navBar;
		}

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            //Rebuild the page only when the size actually changes
            if (width != _width || height != _height)
            {
                _width = width;
                _height = height;

                // With no items loaded nothing is built and Content is not set, but the stored
                // size is already updated. A later allocation of the same size will therefore not
                // retry.
                if (milaVanService.DefaultService.Items != null)
                {
                    currentNavBar = getNavigationBar(_width, _height);
                    if (width > height)
                    {
                        background.Source = "menuBackground.png";
                        grid = new CustomGrid(4, milaVanService.DefaultService.Items);
                    }
                    else
                    {
                        background.Source = "menuBackgroundPortrait.png";
                        grid = new CustomGrid(3, milaVanService.DefaultService.Items);
                    }
                    
                    layout = new StackLayout
                    {
                        Children = { currentNavBar}
                    };

                    scroll = new ScrollView();
                    scroll.Content = grid;
                    layout.Children.Add(scroll);

                    parentLayout = new AbsoluteLayout();
                    // The background is stretched to the full page rectangle behind the stack
                    // layout, which is placed at the origin.
                    parentLayout.Children.Add(background, Rectangle.FromLTRB(0, 0, width, height));
                    parentLayout.Children.Add(layout, new Point(0, 0));
                    Content = parentLayout;
                }
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

    }
}
