/*
 * Builds a grid of menu tiles from a list of MainMenu entries, placing them left to right and row
 * by row with a fixed number of columns, each tile an image above a caption. A tile's image comes
 * from an app-bundled file when the IBundledImages dependency reports the trimmed file name,
 * otherwise from a URL built on MilaVan.webURL_miSS. Every image shares one tap recognizer whose
 * handler branches on the tapped image's StyleId. SYNC pops the current page and ABOUT pushes
 * AboutPage. Any other value is read as a main menu id, whose top-level categories are decorated
 * by SetListImages and shown in a MasterDetailMenu.
 */
using MilaVan.Models;
using System.Collections.Generic;
using Xamarin.Forms;

namespace MilaVan
{
    public class CustomGrid : Grid
    {
        /// <summary>
        /// Counts the tiles placed so far and is not reset between rows, so it walks mainMenu in
        /// order across the nested loops.
        /// </summary>
        int index;
        public CustomGrid(int columns, List<MainMenu> mainMenu)
        {
            // A single recognizer serves every tile, and its handler is attached after the loops,
            // before any tap can occur.
            TapGestureRecognizer tap = new TapGestureRecognizer();
            // Rows is the ceiling of Count / columns: 7 entries in 3 columns give 7/3 = 2, plus 1
            // for the remainder, so 3 rows; columns must be nonzero or the division throws.
            Rows = mainMenu.Count / columns;
            Rows = (mainMenu.Count % columns != 0) ? Rows + 1 : Rows;
            //Creating RowColumn Structure
            for (int i = 0; i < Rows; i++)
            {
                // Each row gets its own Auto-height definition, sized to its tallest tile and
                // added only after its cells are filled.
                rowdefinition = new RowDefinition() { Height = GridLength.Auto };
                for (int j = 0; j < columns; j++)
                {
                    // This guard lets the last row be partial: with 7 entries and 3 columns, the
                    // third row holds only column 0.
                    if (index < mainMenu.Count)
                    {
                        // Strips the path prefix and hyphens to get the bundled file name, e.g.
                        // "/App/Images/MainMenu/my-icon.png" becomes "myicon.png".
                        string url = mainMenu[index].MenuIconURL.Replace("/App/Images/MainMenu/", string.Empty);
                        url = url.Replace("-", string.Empty);
                        if (DependencyService.Get<IBundledImages>().Contains(url))
                        {
                            itemImage = new Image
                            {
                                Source = ImageSource.FromFile(url),
                                StyleId = mainMenu[index].MI_MainMenu_ID.ToString(),
                                HeightRequest = Device.Idiom == TargetIdiom.Tablet ? 153 : 80,
                                WidthRequest = Device.Idiom == TargetIdiom.Tablet ? 126 : 80,
                            };
                        }
                        else
                        {
                            // Remote icons drop "~" from the stored path and prepend the web base
                            // URL, and use different tablet dimensions from bundled ones.
                            itemImage = new Image
                            {
                                Source = string.Format("{0}{1}", MilaVan.webURL_miSS, mainMenu[index].MenuIconURL.Replace("~", string.Empty)),
                                StyleId = mainMenu[index].MI_MainMenu_ID.ToString(),
                                HeightRequest = Device.Idiom == TargetIdiom.Tablet ? 190 : 80,
                                WidthRequest = Device.Idiom == TargetIdiom.Tablet ? 120 : 80,
                            };
                        }
                        // StyleId carries the tap action: normally the menu id, but SYNC and ABOUT
                        // entries store their keyword instead.
                        if (mainMenu[index].Free_Or_InApp == "SYNC" || mainMenu[index].Free_Or_InApp == "ABOUT")
                        {
                            itemImage.StyleId = mainMenu[index].Free_Or_InApp;
                        }
                        itemImage.GestureRecognizers.Add(tap);
                        if (mainMenu.Count != 0)
                        {
                            parentlayout = new StackLayout
                            {
                                Spacing = 0,
                                Children =
                            {
                                new StackLayout
                                {
                                    Padding=new Thickness(10,10,10,0),
                                    Children =
                                    {
                                       itemImage,
                                    }
                                },
                                new Label
                                {
                                    TextColor=Color.Black,
                                    Text=mainMenu[index].MenuDesc,
                                    HorizontalTextAlignment= TextAlignment.Center,
                                    HorizontalOptions=LayoutOptions.CenterAndExpand,
                                    FontSize= Device.Idiom == TargetIdiom.Tablet ? 18: 12,
                                },
                            }
                            };
                            // Places the tile at column j, row i.
                            Children.Add(parentlayout, j, i);
                            // Advances only when a tile is placed, keeping index and grid position
                            // in step.
                            index = index + 1;
                        }
                    }
                }
                RowDefinitions.Add(rowdefinition);
            }
            tap.Tapped += (sender, e) =>
            {
                // The sender is the Image that owns the recognizer, because only tile images have
                // it attached.
                var img = sender as Image;
                if(img.StyleId == "SYNC")
                {
                    Xamarin.Forms.Application.Current.MainPage.Navigation.PopAsync();
                }
                else if( img.StyleId=="ABOUT")
                {
                    Xamarin.Forms.Application.Current.MainPage.Navigation.PushModalAsync(new AboutPage());
                }
                else
                {
                    // StyleId here holds MI_MainMenu_ID as text, and Parent_Category_ID 0 selects
                    // top-level categories under that menu.
                    List<Category> categoryList = milaVanService.DefaultService.Categories.FindAll(s => s.MI_MainMenu_ID == System.Convert.ToInt32(img.StyleId)
                                                                                                        && s.Parent_Category_ID == 0
                                                                                                        );
                    // Sets the category images before the page is built, so its list can show
                    // them.
                    SetListImages(categoryList);
                    MasterDetailMenu mypage = new MasterDetailMenu(categoryList);
                    Xamarin.Forms.Application.Current.MainPage.Navigation.PushModalAsync(mypage, false);
                    // Opens the master pane immediately so the category list is visible on
                    // arrival.
                    mypage.IsPresented = true;
                    mypage.Detail.BindingContext = new ContentHTML(); // For removing the ContentHTML in the back
                }
            };
        }

        /// <summary>
        /// Sets the icon and the right-hand image that MenuCell shows for each category: an arrow
        /// for one with children, a hollow star for one without.
        /// </summary>
        public static void SetListImages(List<Category> categoryList)
        {
            foreach (Category category in categoryList)
            {
                // Every category starts with the hollow star and switches to the arrow if any
                // category names it as parent.
                category.rightImage = ImageSource.FromFile("icoStarHollow.png");
                // Scans the full category list once per category to find children.
                List<Category> childCategoryList = milaVanService.DefaultService.Categories.FindAll(s => s.Parent_Category_ID == category.MI_Category_ID);
                if (childCategoryList.Count > 0)
                {
                    category.rightImage = ImageSource.FromFile("icoRightArrowGray.png");
                }
                // Builds the icon URL the same way as remote menu icons.
                category.image = string.Format("{0}{1}", MilaVan.webURL_miSS, category.Category_Icon_URL.Replace("~", string.Empty));
            }
        }

        /// <summary>
        /// Set by the constructor to the number of rows it created.
        /// </summary>
        public int Rows { get; set; }
        /// <summary>
        /// These three fields act as scratch values, reassigned for each row or tile in the
        /// constructor.
        /// </summary>
        RowDefinition rowdefinition;
        StackLayout parentlayout;
        Image itemImage;
    }
}
