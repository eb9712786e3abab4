using System.Collections.Generic;
using MilaVan.Models;
using Xamarin.Forms;

namespace MilaVan
{
    /// <summary>
    /// A menu's categories in the master list, and the chosen category's content in the detail.
    /// </summary>
    public class MasterDetailMenu : MasterDetailPage
    {
        public MasterDetailMenu(List<Category> categories)
        {
            var list = new ListView
            {
                ItemTemplate = new DataTemplate(typeof(MenuCell)),
                ItemsSource = categories
            };

            // A category with children lists them in its place; one without shows its content.
            list.ItemTapped += (sender, e) =>
            {
                var category = (Category)e.Item;
                var children = milaVanService.DefaultService.Categories.FindAll(c => c.Parent_Category_ID == category.MI_Category_ID);
                if (children.Count > 0)
                {
                    CustomGrid.SetListImages(children);
                    list.ItemsSource = children;
                }
                else
                {
                    Detail.BindingContext = milaVanService.DefaultService.Content.Find(c => c.MI_Category_ID == category.MI_Category_ID) ?? new ContentHTML();
                    IsPresented = false;
                }
            };

            Master = new ContentPage { Title = "Categories", Content = list };
            Detail = new NavigationPage(new DetailContentPage());
        }
    }
}
