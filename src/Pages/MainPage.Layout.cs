/*
 * Builds the whole main page in code: a category picker, three lists bound by property name to the
 * page's binding context, a statistics grid and a footer. The picker, master list, service taps
 * and website button are wired to handlers of this partial class. The statistic and visitor labels
 * are kept in fields so other code can set their text later.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Dalvozo.Models;

namespace Dalvozo.Pages
{
    public partial class MainPage : ContentPage
    {
        private Picker KategoriPicker;
        private CollectionView UstalarList;
        private CollectionView ServicesView;
        private CollectionView CommentsView;
        private Label TotalUstaLabel;
        private Label TotalServiceLabel;
        private Label TotalCommentLabel;
        /// <summary>
        /// Each of these value labels is filled only through its field; none has a binding.
        /// </summary>
        private Label RequestsLabel;
        private Label ActiveUsersLabel;
        private Label SatisfactionLabel;
        private Label VisitorCountLabel;

        /// <summary>
        /// Every listed field is assigned below, which lets the constructor treat them as non-null;
        /// this must run before the loads start.
        /// </summary>
        [MemberNotNull(nameof(KategoriPicker), nameof(UstalarList), nameof(ServicesView), nameof(CommentsView),
            nameof(TotalUstaLabel), nameof(TotalServiceLabel), nameof(TotalCommentLabel), nameof(RequestsLabel),
            nameof(ActiveUsersLabel), nameof(SatisfactionLabel), nameof(VisitorCountLabel))]
        private void InitializeComponent()
        {
            SetValue(BackgroundColorProperty, GetResource("BackgroundColor"));

            var root = new StackLayout { Padding = new Thickness(15), Spacing = 20 };

            var kategoriTitle = new Label { Text = "Kategori Seç", FontAttributes = FontAttributes.Bold, FontSize = 20 };
            kategoriTitle.SetValue(Label.TextColorProperty, GetResource("PrimaryTextColor"));
            root.Children.Add(kategoriTitle);

            KategoriPicker = new Picker { Title = "Bir kategori seçin" };
            KategoriPicker.SelectedIndexChanged += OnKategoriChanged;
            KategoriPicker.SetBinding(Picker.ItemsSourceProperty, "Kategoriler");
            root.Children.Add(KategoriPicker);

            var ustalarTitle = new Label { Text = "Ustalar", FontAttributes = FontAttributes.Bold, FontSize = 20 };
            ustalarTitle.SetValue(Label.TextColorProperty, GetResource("PrimaryTextColor"));
            root.Children.Add(ustalarTitle);

            UstalarList = new CollectionView { SelectionMode = SelectionMode.Single };
            UstalarList.SelectionChanged += OnUstaSelected;
            UstalarList.SetBinding(ItemsView.ItemsSourceProperty, "Ustalar");
            UstalarList.ItemTemplate = new DataTemplate(() =>
            {
                var ad = new Span();
                ad.SetBinding(Span.TextProperty, "Ad");
                var soyad = new Span();
                soyad.SetBinding(Span.TextProperty, "Soyad");
                return new Label { FontSize = 16, FormattedText = new FormattedString { Spans = { ad, new Span { Text = " " }, soyad } } };
            });
            root.Children.Add(UstalarList);

            root.Children.Add(new Label
            {
                Text = "Popüler Hizmetler",
                FontAttributes = FontAttributes.Bold,
                FontSize = 20,
                TextColor = Color.FromArgb("#263238"),
                Margin = new Thickness(0, 10, 0, 0)
            });

            ServicesView = new CollectionView
            {
                HeightRequest = 320,
                SelectionMode = SelectionMode.None
            };
            ServicesView.SetBinding(ItemsView.ItemsSourceProperty, "Services");
            ServicesView.ItemsLayout = new GridItemsLayout(ItemsLayoutOrientation.Vertical) { Span = 2 };
            ServicesView.ItemTemplate = new DataTemplate(() =>
            {
                var name = new Label { FontSize = 16, Padding = new Thickness(5) };
                name.SetBinding(Label.TextProperty, "Name");
                // Dokunma OnServiceTapped'e gider; hizmet etiketin BindingContext'inden okunur
                var tap = new TapGestureRecognizer();
                tap.Tapped += OnServiceTapped;
                name.GestureRecognizers.Add(tap);
                return name;
            });
            root.Children.Add(ServicesView);

            var commentsTitle = new Label { Text = "Müşteri Yorumları", FontAttributes = FontAttributes.Bold, FontSize = 20 };
            commentsTitle.SetValue(Label.TextColorProperty, GetResource("PrimaryTextColor"));
            root.Children.Add(commentsTitle);

            CommentsView = new CollectionView { HeightRequest = 400 };
            CommentsView.SetBinding(ItemsView.ItemsSourceProperty, "Comments");
            CommentsView.ItemTemplate = new DataTemplate(() =>
            {
                var cell = new VerticalStackLayout { Padding = new Thickness(5) };
                var yazar = new Label { FontAttributes = FontAttributes.Bold };
                yazar.SetBinding(Label.TextProperty, "YorumcuAd");
                var yildiz = new Label { TextColor = Colors.Orange };
                yildiz.SetBinding(Label.TextProperty, "PuanStars");
                var metin = new Label();
                metin.SetBinding(Label.TextProperty, "Icerik");
                cell.Children.Add(yazar);
                cell.Children.Add(yildiz);
                cell.Children.Add(metin);
                return cell;
            });
            root.Children.Add(CommentsView);

            root.Children.Add(new Label
            {
                Text = "Platform İstatistikleri",
                FontAttributes = FontAttributes.Bold,
                FontSize = 20,
                TextColor = Color.FromArgb("#263238"),
                Margin = new Thickness(0, 0, 0, 10)
            });

            var statsGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Star)
                },
                RowDefinitions =
                {
                    new RowDefinition(GridLength.Auto),
                    new RowDefinition(GridLength.Auto),
                    new RowDefinition(GridLength.Auto),
                    new RowDefinition(GridLength.Auto)
                },
                ColumnSpacing = 20,
                RowSpacing = 15
            };

            TotalUstaLabel = new Label();
            statsGrid.Children.Add(CreateStatCell("Toplam Usta", TotalUstaLabel, 0, 0));
            TotalServiceLabel = new Label();
            statsGrid.Children.Add(CreateStatCell("Toplam Hizmet", TotalServiceLabel, 0, 1));
            TotalCommentLabel = new Label();
            statsGrid.Children.Add(CreateStatCell("Toplam Yorum", TotalCommentLabel, 1, 0));
            RequestsLabel = new Label();
            statsGrid.Children.Add(CreateStatCell("Talep Sayısı", RequestsLabel, 1, 1));
            ActiveUsersLabel = new Label();
            statsGrid.Children.Add(CreateStatCell("Aktif Kullanıcılar", ActiveUsersLabel, 2, 0));
            SatisfactionLabel = new Label();
            statsGrid.Children.Add(CreateStatCell("Memnuniyet Oranı", SatisfactionLabel, 2, 1));

            var infoGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Star)
                },
                Padding = new Thickness(10),
                ColumnSpacing = 15
            };
            Grid.SetRow(infoGrid, 3);
            Grid.SetColumnSpan(infoGrid, 2);

            var hoursStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(hoursStack, 0);
            hoursStack.Children.Add(new Label
            {
                Text = "Çalışma Saatlerimiz",
                FontSize = 14,
                TextColor = Color.FromArgb("#607D8B"),
                HorizontalOptions = LayoutOptions.Center
            });
            hoursStack.Children.Add(new Label
            {
                Text = "Her gün: 08:00 - 22:00",
                FontSize = 16,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.FromArgb("#00BCD4"),
                HorizontalOptions = LayoutOptions.Center
            });
            infoGrid.Children.Add(hoursStack);

            var websiteButton = new Button
            {
                Text = "🌐 Web Sitemizi Ziyaret Et",
                BackgroundColor = Color.FromArgb("#2196F3"),
                TextColor = Colors.White,
                CornerRadius = 12,
                FontAttributes = FontAttributes.Bold,
                HeightRequest = 50,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(websiteButton, 1);
            websiteButton.Clicked += OnWebsiteClicked;
            infoGrid.Children.Add(websiteButton);

            statsGrid.Children.Add(infoGrid);
            root.Children.Add(statsGrid);

            var footer = new StackLayout
            {
                Padding = new Thickness(10),
                Spacing = 5,
                HorizontalOptions = LayoutOptions.Center
            };

            VisitorCountLabel = new Label { FontSize = 14 };
            VisitorCountLabel.SetValue(Label.TextColorProperty, GetResource("AccentColor"));
            VisitorCountLabel.HorizontalOptions = LayoutOptions.Center;
            footer.Children.Add(VisitorCountLabel);

            footer.Children.Add(new Label
            {
                Text = "© 2026 Dalvozo. Tüm hakları saklıdır.",
                FontSize = 12,
                TextColor = Color.FromArgb("#78909C"),
                HorizontalOptions = LayoutOptions.Center
            });
            footer.Children.Add(new Label
            {
                Text = "Belgeli ustalar, gerçek yorumlar, güvenilir hizmet.",
                FontSize = 12,
                TextColor = Color.FromArgb("#78909C"),
                HorizontalOptions = LayoutOptions.Center
            });
            root.Children.Add(footer);

            Content = new ScrollView { Content = root };
        }

        /// <summary>
        /// Puts a title over the caller's label in one grid cell. Rows 0 to 2 take these cells; row
        /// 3 holds the hours and website row.
        /// </summary>
        private static StackLayout CreateStatCell(string title, Label valueLabel, int row, int column)
        {
            var cell = new StackLayout();
            Grid.SetRow(cell, row);
            Grid.SetColumn(cell, column);
            cell.Children.Add(new Label
            {
                Text = title,
                FontSize = 14,
                TextColor = Color.FromArgb("#607D8B")
            });
            // Styles the caller's own label instance, so the field it came from keeps working.
            valueLabel.FontSize = 16;
            valueLabel.FontAttributes = FontAttributes.Bold;
            valueLabel.TextColor = Color.FromArgb("#00BCD4");
            cell.Children.Add(valueLabel);
            return cell;
        }

        private static object GetResource(string key)
        {
            // Needs a running application. Each key used on this page must already exist in its
            // resources.
            return Application.Current!.Resources[key];
        }
    }
}
