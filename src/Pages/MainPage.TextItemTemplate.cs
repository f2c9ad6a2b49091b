/*
 * Builds a list item template for MainPage that shows each string item as a small label with a
 * fixed text colour.
 */
namespace Dalvozo.Pages;

using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

public partial class MainPage : ContentPage
{
    private static DataTemplate CreateTextItemTemplate()
    {
        return new DataTemplate(() =>
        {
            var label = new Label
            {
                FontSize = 12,
                TextColor = Color.FromArgb("#78909C")
            };
            // Binds the label's text to the item itself, so each string is shown as it is.
            label.SetBinding(Label.TextProperty, static (string item) => item);
            return label;
        });
    }
}
