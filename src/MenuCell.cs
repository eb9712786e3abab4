/*
 * Renders one list row as a horizontal strip: an icon, a category description, and a half-scaled
 * image pushed to the right end. All three take their values through bindings on the cell's
 * BindingContext.
 */
using Xamarin.Forms;

namespace MilaVan
{
    public class MenuCell : ViewCell
    {
        public MenuCell()
        {
            var view = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Start,
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = Color.FromHex("f7f7f7"),
                Padding = new Thickness(20, 0, 0, 0)
            };

            var title = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.Black
            };
            // The bound object needs properties named CategoryDesc, image and rightImage, with
            // exactly that casing.
            title.SetBinding(Label.TextProperty, "CategoryDesc");

            Image icon = new Image
            {
                WidthRequest = 20,
                VerticalOptions = LayoutOptions.Center
            };
            icon.SetBinding(Image.SourceProperty, "image");

            // EndAndExpand makes this image take the remaining row width, so it sits at the far
            // right after the icon and title.
            Image rightImage = new Image
            {
                Scale = 0.5,
                HorizontalOptions = LayoutOptions.EndAndExpand,
            };
            rightImage.SetBinding(Image.SourceProperty, "rightImage");

            view.Children.Add(icon);
            view.Children.Add(title);
            view.Children.Add(rightImage);

            View = view;
        }
    }
}
