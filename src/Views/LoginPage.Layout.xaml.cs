/*
 * Builds the whole login screen in code: page styles, a LoginViewModel as binding context, and one
 * panel per login step, each visible only while the view model's Mode equals that step's value.
 * Its buttons are wired to the class's click handlers.
 */
namespace ObsaLia.Views;

using CommunityToolkit.Maui.Converters;
using CommunityToolkit.Maui.Views;
using Firebase.Messaging;
using ObsaLia.Models;
using ObsaLia.Utility;
using ObsaLia.ViewModels;
using Microsoft.Maui.Controls.Shapes;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;

public partial class LoginPage : ContentPage
{
    /// <summary>
    /// Placed in the lower grid row with ZIndex -1, so it is drawn behind the links there.
    /// </summary>
    private AbsoluteLayout ClockLayout;
    private VerticalStackLayout LoadingLayout;
    private Button OneTimeCodeButton;
    private Button CredentialsButton;
    private Button SubmitCompanyButton;
    private VerticalStackLayout CredentialsLayout;
    private Entry usernameEntry;
    private Entry passwordEntry;
    private Button loginButton;
    private Button SubmitOtpEmployeeDetailsButton;
    private Button SubmitOtcTokenButton;
    private Button CompanyBackButton;
    private Button ChangeCompanyButton;
    private Button OneTimeCodeBackButton;

    public LoginPage()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Reads an application-level resource with a direct cast, so a key holding another type fails
    /// at runtime.
    /// </summary>
    private static T AppResource<T>(string key) => (T)Application.Current.Resources[key];

    private void InitializeComponent()
    {
        BackgroundColor = AppResource<Color>("Secondary");
        SetValue(FlyoutItem.IsVisibleProperty, false);
        Shell.SetNavBarIsVisible(this, false);
        Shell.SetFlyoutBehavior(this, FlyoutBehavior.Disabled);

        var enumToBoolConverter = new EnumToBoolConverter();
        Resources.Add("enumToBoolConverter", enumToBoolConverter);

        var loginEntryBorder = new Style(typeof(Border))
        {
            Setters =
            {
                new Setter { Property = View.MarginProperty, Value = new Thickness(0, 0, 0, 8) },
                new Setter { Property = Border.PaddingProperty, Value = new Thickness(8, 0) },
                new Setter { Property = Border.StrokeProperty, Value = AppResource<object>("Gray600") },
                new Setter { Property = Border.StrokeShapeProperty, Value = new RoundRectangle { CornerRadius = new CornerRadius(10) } },
                new Setter
                {
                    Property = VisualElement.BackgroundProperty,
                    Value = new LinearGradientBrush
                    {
                        GradientStops =
                        {
                            new GradientStop(Colors.AliceBlue, 0f),
                            new GradientStop(Colors.White, 0.2f),
                            new GradientStop(Colors.White, 0.8f),
                            new GradientStop(Colors.AliceBlue, 1f)
                        }
                    }
                }
            }
        };
        Resources.Add("loginEntryBorder", loginEntryBorder);

        var loginEntry = new Style(typeof(Entry))
        {
            Setters =
            {
                new Setter { Property = Entry.TextColorProperty, Value = AppResource<object>("Gray900") },
                new Setter { Property = Entry.PlaceholderColorProperty, Value = AppResource<object>("Gray600") },
                new Setter { Property = Entry.FontSizeProperty, Value = Device.GetNamedSize(NamedSize.Medium, typeof(Entry)) }
            }
        };
        Resources.Add("loginEntry", loginEntry);

        var loginLabel = new Style(typeof(Label))
        {
            Setters =
            {
                new Setter { Property = Label.TextColorProperty, Value = AppResource<object>("Gray600") }
            }
        };
        Resources.Add("loginLabel", loginLabel);

        var loginEntryLabel = new Style(typeof(Label))
        {
            Setters =
            {
                new Setter { Property = Label.TextColorProperty, Value = AppResource<object>("Gray600") },
                new Setter { Property = View.MarginProperty, Value = new Thickness(8, 4, 0, 4) }
            }
        };
        Resources.Add("loginEntryLabel", loginEntryLabel);

        var loginButtonStyle = new Style(typeof(Button))
        {
            Setters =
            {
                new Setter
                {
                    Property = VisualElement.BackgroundProperty,
                    Value = new LinearGradientBrush
                    {
                        GradientStops =
                        {
                            new GradientStop(Color.FromArgb("#0C65BB"), 0.1f),
                            new GradientStop(Color.FromArgb("#063067"), 0.9f)
                        }
                    }
                }
            }
        };
        Resources.Add("loginButton", loginButtonStyle);

        var loginLinkButton = new Style(typeof(Button))
        {
            Setters =
            {
                new Setter { Property = Button.TextColorProperty, Value = AppResource<object>("Gray600") },
                new Setter { Property = VisualElement.BackgroundColorProperty, Value = AppResource<object>("Secondary") },
                new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.Center },
                new Setter { Property = View.MarginProperty, Value = new Thickness(8) }
            }
        };
        Resources.Add("loginLinkButton", loginLinkButton);

        BindingContext = new LoginViewModel();

        Binding ModeBinding(LoginViewModel.ViewMode mode) =>
            new Binding("Mode", converter: enumToBoolConverter, converterParameter: mode);

        Shadow EntryShadow() => new Shadow
        {
            Brush = AppResource<Brush>("BlackBrush"),
            Offset = new Point(5, 5),
            Radius = 40f,
            Opacity = 0.6f
        };

        var rootGrid = new Grid
        {
            RowDefinitions =
            {
                new RowDefinition(new GridLength(3, GridUnitType.Star)),
                new RowDefinition(new GridLength(2, GridUnitType.Star))
            },
            HorizontalOptions = LayoutOptions.Fill,
            VerticalOptions = LayoutOptions.Fill
        };

        ClockLayout = new AbsoluteLayout { ZIndex = -1 };
        Grid.SetRow(ClockLayout, 1);
        rootGrid.Children.Add(ClockLayout);

        var mainLayout = new VerticalStackLayout
        {
            VerticalOptions = LayoutOptions.Center,
            ZIndex = 100
        };
        FlexLayout.SetGrow(mainLayout, 3f);
        Grid.SetRow(mainLayout, 0);

        mainLayout.Children.Add(new Image
        {
            Source = ImageSource.FromFile("privevio_logo_large.png"),
            MaximumWidthRequest = 300,
            MaximumHeightRequest = 200,
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center
        });

        // Loading
        LoadingLayout = new VerticalStackLayout();
        LoadingLayout.SetBinding(VisualElement.IsVisibleProperty, ModeBinding(LoginViewModel.ViewMode.Loading));
        LoadingLayout.Children.Add(new ActivityIndicator
        {
            IsRunning = true,
            Color = AppResource<Color>("LogoRed")
        });
        LoadingLayout.Children.Add(new Label
        {
            Text = "Loading...",
            Style = loginLabel,
            HorizontalOptions = LayoutOptions.Center
        });
        mainLayout.Children.Add(LoadingLayout);

        // Welcome
        var welcomeLayout = new VerticalStackLayout { Padding = new Thickness(24, 0) };
        welcomeLayout.SetBinding(VisualElement.IsVisibleProperty, ModeBinding(LoginViewModel.ViewMode.Welcome));
        OneTimeCodeButton = new Button
        {
            Text = "Login with One-Time Code",
            Style = loginButtonStyle,
            Margin = new Thickness(0, 8)
        };
        OneTimeCodeButton.Clicked += OneTimeCodeButton_Clicked;
        welcomeLayout.Children.Add(OneTimeCodeButton);
        welcomeLayout.Children.Add(new Label
        {
            Text = "OR",
            TextColor = Colors.Black,
            FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
            HorizontalTextAlignment = TextAlignment.Center
        });
        CredentialsButton = new Button
        {
            Text = "Login with Credentials",
            Style = loginButtonStyle,
            Margin = new Thickness(0, 8)
        };
        CredentialsButton.Clicked += CredentialsButton_Clicked;
        welcomeLayout.Children.Add(CredentialsButton);
        mainLayout.Children.Add(welcomeLayout);

        // Company
        var companyLayout = new VerticalStackLayout { Padding = new Thickness(24, 0) };
        companyLayout.SetBinding(VisualElement.IsVisibleProperty, ModeBinding(LoginViewModel.ViewMode.CredentialsCompany));
        companyLayout.Children.Add(new Label { Text = "Company Name or ID", Style = loginEntryLabel });
        var companyGrid = new Grid
        {
            ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(new GridLength(100)) },
            ColumnSpacing = 10
        };
        var companyEntry = new Entry { Style = loginEntry, Keyboard = Keyboard.Text };
        companyEntry.SetBinding(Entry.TextProperty, "CompanyName", BindingMode.TwoWay);
        var companyBorder = new Border { Style = loginEntryBorder, Content = companyEntry };
        Grid.SetColumn(companyBorder, 0);
        companyGrid.Children.Add(companyBorder);
        SubmitCompanyButton = new Button { Text = "Next", Style = loginButtonStyle };
        SubmitCompanyButton.Clicked += SubmitCompanyButton_Clicked;
        Grid.SetColumn(SubmitCompanyButton, 1);
        companyGrid.Children.Add(SubmitCompanyButton);
        companyLayout.Children.Add(companyGrid);
        mainLayout.Children.Add(companyLayout);

        // Username and password
        CredentialsLayout = new VerticalStackLayout { Padding = new Thickness(24, 0) };
        CredentialsLayout.SetBinding(VisualElement.IsVisibleProperty, ModeBinding(LoginViewModel.ViewMode.CredentialsUsernamePassword));
        CredentialsLayout.Children.Add(new Label { Text = "Employee ID or Clock Number", Style = loginEntryLabel });
        usernameEntry = new Entry { Style = loginEntry, Keyboard = Keyboard.Numeric };
        usernameEntry.SetBinding(Entry.TextProperty, "Username", BindingMode.TwoWay);
        CredentialsLayout.Children.Add(new Border
        {
            Style = loginEntryBorder,
            Shadow = EntryShadow(),
            Content = usernameEntry
        });
        CredentialsLayout.Children.Add(new Label { Text = "Password or PIN", Style = loginEntryLabel });
        var passwordGrid = new Grid
        {
            ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(new GridLength(100)) },
            ColumnSpacing = 10
        };
        passwordEntry = new Entry { IsPassword = true, Style = loginEntry };
        passwordEntry.SetBinding(Entry.TextProperty, "Password", BindingMode.TwoWay);
        var passwordBorder = new Border
        {
            Style = loginEntryBorder,
            Shadow = EntryShadow(),
            Content = passwordEntry
        };
        Grid.SetColumn(passwordBorder, 0);
        passwordGrid.Children.Add(passwordBorder);
        loginButton = new Button { Text = "Login", Style = loginButtonStyle };
        loginButton.Clicked += LoginButton_Clicked;
        Grid.SetColumn(loginButton, 1);
        passwordGrid.Children.Add(loginButton);
        CredentialsLayout.Children.Add(passwordGrid);
        mainLayout.Children.Add(CredentialsLayout);

        // One-time code: employee details
        var employeeDetailsLayout = new VerticalStackLayout { Padding = new Thickness(24, 0) };
        employeeDetailsLayout.SetBinding(VisualElement.IsVisibleProperty, ModeBinding(LoginViewModel.ViewMode.OneTimeCodeEmployeeDetails));
        employeeDetailsLayout.Children.Add(new Label { Text = "Date of Birth", Style = loginEntryLabel });
        var dateOfBirthPicker = new DatePicker { Style = loginEntry };
        dateOfBirthPicker.SetBinding(DatePicker.DateProperty, "DateOfBirth", BindingMode.TwoWay);
        employeeDetailsLayout.Children.Add(new Border { Style = loginEntryBorder, Content = dateOfBirthPicker });
        employeeDetailsLayout.Children.Add(new Label { Text = "Last 4 Digits of SSN", Style = loginEntryLabel });
        var ssnGrid = new Grid
        {
            ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(new GridLength(100)) },
            ColumnSpacing = 10
        };
        var ssnEntry = new Entry { Style = loginEntry, Keyboard = Keyboard.Numeric };
        ssnEntry.SetBinding(Entry.TextProperty, "LastDigitsOfSsn", BindingMode.TwoWay);
        var ssnBorder = new Border { Style = loginEntryBorder, Content = ssnEntry };
        Grid.SetColumn(ssnBorder, 0);
        ssnGrid.Children.Add(ssnBorder);
        SubmitOtpEmployeeDetailsButton = new Button { Text = "Submit", Style = loginButtonStyle };
        SubmitOtpEmployeeDetailsButton.Clicked += SubmitOtcEmployeeDetailsButton_Clicked;
        Grid.SetColumn(SubmitOtpEmployeeDetailsButton, 1);
        ssnGrid.Children.Add(SubmitOtpEmployeeDetailsButton);
        employeeDetailsLayout.Children.Add(ssnGrid);
        mainLayout.Children.Add(employeeDetailsLayout);

        // One-time code: facilities
        var facilitiesLayout = new VerticalStackLayout { Padding = new Thickness(24, 0) };
        facilitiesLayout.SetBinding(VisualElement.IsVisibleProperty, ModeBinding(LoginViewModel.ViewMode.OneTimeCodeFacilities));
        facilitiesLayout.Children.Add(new Label
        {
            Text = "Select a Facility",
            FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
            HorizontalOptions = LayoutOptions.Center,
            Style = loginLabel,
            Margin = new Thickness(0, 8)
        });
        var facilitiesView = new CollectionView
        {
            SelectionMode = SelectionMode.Single,
            BackgroundColor = Colors.Transparent,
            ItemsLayout = new LinearItemsLayout(ItemsLayoutOrientation.Vertical) { ItemSpacing = 4 },
            ItemTemplate = new DataTemplate(LoadDataTemplate)
        };
        facilitiesView.SetBinding(ItemsView.ItemsSourceProperty, "Options");
        facilitiesView.SelectionChanged += CollectionView_SelectionChanged;
        facilitiesLayout.Children.Add(facilitiesView);
        mainLayout.Children.Add(facilitiesLayout);

        // One-time code: token
        var tokenLayout = new VerticalStackLayout { Padding = new Thickness(24, 0) };
        tokenLayout.SetBinding(VisualElement.IsVisibleProperty, ModeBinding(LoginViewModel.ViewMode.OneTimeCodeToken));
        tokenLayout.Children.Add(new Label
        {
            Text = "We have sent a one-time login code to:",
            Style = loginLabel,
            HorizontalOptions = LayoutOptions.Center
        });
        var phoneLabel = new Label
        {
            Style = loginLabel,
            HorizontalOptions = LayoutOptions.Center,
            FontAttributes = FontAttributes.Bold,
            FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
        };
        phoneLabel.SetBinding(Label.TextProperty, "CurrentOption.Phone");
        tokenLayout.Children.Add(phoneLabel);
        tokenLayout.Children.Add(new Label { Text = "One-Time Code", Style = loginEntryLabel });
        var tokenGrid = new Grid
        {
            ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(new GridLength(100)) },
            ColumnSpacing = 10
        };
        var tokenEntry = new Entry { Style = loginEntry, Keyboard = Keyboard.Numeric };
        tokenEntry.SetBinding(Entry.TextProperty, "OneTimeCode", BindingMode.TwoWay);
        var tokenBorder = new Border { Style = loginEntryBorder, Content = tokenEntry };
        Grid.SetColumn(tokenBorder, 0);
        tokenGrid.Children.Add(tokenBorder);
        SubmitOtcTokenButton = new Button { Text = "Login", Style = loginButtonStyle };
        SubmitOtcTokenButton.Clicked += SubmitOtcTokenButton_Clicked;
        Grid.SetColumn(SubmitOtcTokenButton, 1);
        tokenGrid.Children.Add(SubmitOtcTokenButton);
        tokenLayout.Children.Add(tokenGrid);
        mainLayout.Children.Add(tokenLayout);

        rootGrid.Children.Add(mainLayout);

        // Navigation links
        var linksLayout = new VerticalStackLayout
        {
            VerticalOptions = LayoutOptions.End,
            ZIndex = 100
        };
        FlexLayout.SetGrow(linksLayout, 2f);
        FlexLayout.SetShrink(linksLayout, 0f);
        Grid.SetRow(linksLayout, 1);

        var companyLinks = new HorizontalStackLayout { HorizontalOptions = LayoutOptions.Center, Spacing = 10 };
        companyLinks.SetBinding(VisualElement.IsVisibleProperty, ModeBinding(LoginViewModel.ViewMode.CredentialsCompany));
        CompanyBackButton = new Button { Text = "Choose Login Method", Style = loginLinkButton };
        CompanyBackButton.Clicked += BackButton_Clicked;
        companyLinks.Children.Add(CompanyBackButton);
        linksLayout.Children.Add(companyLinks);

        var credentialsLinks = new VerticalStackLayout { HorizontalOptions = LayoutOptions.Center, Spacing = 10 };
        credentialsLinks.SetBinding(VisualElement.IsVisibleProperty, ModeBinding(LoginViewModel.ViewMode.CredentialsUsernamePassword));
        ChangeCompanyButton = new Button { Text = "Change Company", Style = loginLinkButton };
        ChangeCompanyButton.Clicked += ChangeCompanyButton_Clicked;
        credentialsLinks.Children.Add(ChangeCompanyButton);
        linksLayout.Children.Add(credentialsLinks);

        var oneTimeCodeLinks = new HorizontalStackLayout { HorizontalOptions = LayoutOptions.Center, Spacing = 10 };
        oneTimeCodeLinks.SetBinding(VisualElement.IsVisibleProperty, ModeBinding(LoginViewModel.ViewMode.OneTimeCodeEmployeeDetails));
        OneTimeCodeBackButton = new Button { Text = "Choose Login Method", Style = loginLinkButton };
        OneTimeCodeBackButton.Clicked += BackButton_Clicked;
        oneTimeCodeLinks.Children.Add(OneTimeCodeBackButton);
        linksLayout.Children.Add(oneTimeCodeLinks);

        rootGrid.Children.Add(linksLayout);

        Content = rootGrid;
    }
}
