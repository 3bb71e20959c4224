/*
 * Builds the home page's whole visual tree in code rather than XAML. The tree is a pull-to-refresh
 * view around a scrolling stack of bordered cards: employee details, three notices, a schedule
 * preview, clock in/out buttons and an hours chart. Every binding resolves against the
 * HomeViewModel set as BindingContext. Every card except the employee details starts hidden. Small
 * static helpers build the shared card border, icon-and-value labels, notice bodies and
 * theme-aware clock buttons.
 */
namespace ObsaLia.Views;
using ObsaLia.ViewModels;
using ObsaLia.Utility;
using ObsaLia.Views.Behaviors;
using ObsaLia.Views.Drawables;
using CommunityToolkit.Maui.Converters;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Controls.Xaml.Internals;
using Microsoft.Maui.Layouts;

public partial class HomePage : ContentPage
{
    /// <summary>
    /// Every field below is assigned once in InitializeComponent, before the page content is set.
    /// </summary>
    private ToolbarItem RefreshToolbarItem;
    private RefreshView HomeRefreshView;
    private Image UserImage;
    private Border TerminatedBorder;
    private Border NotificationPreferenceBorder;
    private Border EnableNotificationsBorder;
    private Border SchedulePreviewBorder;
    private CollectionView SchedulePreviewCollectionView;
    private Border ClockInOutBorder;
    private Button ClockInButton;
    private Button ClockOutButton;
    private Border TimecardSummaryBorder;
    private GraphicsView HoursGraphicsView;

    public HomePage()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Converters are registered in Resources first because the no-timecard label later reads
    /// "invertedBoolConverter" from that dictionary while the tree is still being built.
    /// </summary>
    private void InitializeComponent()
    {
        Title = "Home";
        this.SetAppThemeColor(VisualElement.BackgroundColorProperty, (Color)GetAppResource("Gray050"), (Color)GetAppResource("Black"));
        BindingContext = new HomeViewModel();

        Resources.Add("invertedBoolConverter", new InvertedBoolConverter());
        Resources.Add("IsNullConverter", new IsNullConverter());
        Resources.Add("IsNotNullConverter", new IsNotNullConverter());
        Resources.Add("hoursChartDrawable", new HoursChartDrawable());

        RefreshToolbarItem = new ToolbarItem
        {
            Text = "Refresh",
            IconImageSource = new FontImageSource { Glyph = FontAwesomeSolid.ArrowsRotate, FontFamily = "FontAwesomeSolid", Color = Colors.White }
        };
        RefreshToolbarItem.Clicked += RefreshToolbarItem_Clicked;
        ToolbarItems.Add(RefreshToolbarItem);

        HomeRefreshView = new RefreshView();
        HomeRefreshView.SetBinding(RefreshView.IsRefreshingProperty, "IsRefreshing");

        var contentView = new ContentView();
        var scrollView = new ScrollView { HorizontalOptions = LayoutOptions.Center };
        var pageStack = new VerticalStackLayout { Padding = new Thickness(5), Spacing = 5 };

        // Employee details
        var employeeDetailsBorder = CreateCardBorder();
        var employeeDetailsTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
        employeeDetailsTap.Tapped += EmployeeDetailsBorder_Tapped;
        employeeDetailsBorder.GestureRecognizers.Add(employeeDetailsTap);

        var employeeDetailsLayout = new FlexLayout { Direction = FlexDirection.Row, HeightRequest = 100 };
        var userImageStack = new VerticalStackLayout();
        FlexLayout.SetGrow(userImageStack, 2f);
        UserImage = new Image
        {
            HeightRequest = 100,
            WidthRequest = 100,
            Aspect = Aspect.AspectFit,
            Source = ImageSource.FromFile("user_default.png")
        };
        userImageStack.Children.Add(UserImage);
        employeeDetailsLayout.Children.Add(userImageStack);

        var employeeInfoStack = new VerticalStackLayout { VerticalOptions = LayoutOptions.Center };
        FlexLayout.SetGrow(employeeInfoStack, 3f);
        employeeInfoStack.Children.Add(CreateEmployeeDetailLabel("\uF007", " Name: ", "EmployeeData.Name"));
        employeeInfoStack.Children.Add(CreateEmployeeDetailLabel("\uF8CC", " Oid: ", "EmployeeData.Oid"));
        employeeInfoStack.Children.Add(CreateEmployeeDetailLabel("\uF2C1", " Badge Number: ", "EmployeeData.BadgeNumber"));
        employeeInfoStack.Children.Add(CreateEmployeeDetailLabel("\uF017", " Clock Number: ", "EmployeeData.ClockNumber"));
        employeeDetailsLayout.Children.Add(employeeInfoStack);
        employeeDetailsBorder.Content = employeeDetailsLayout;
        pageStack.Children.Add(employeeDetailsBorder);

        // Terminated notice
        TerminatedBorder = CreateCardBorder();
        TerminatedBorder.SetAppThemeColor(VisualElement.BackgroundColorProperty, Colors.LightSalmon, Colors.DarkRed);
        TerminatedBorder.Stroke = Brush.DarkRed;
        TerminatedBorder.IsVisible = false;
        TerminatedBorder.Content = CreateNoticeContent(
            "\uF506",
            "You Are Terminated",
            "The employee on record is terminated. Be aware you only have read-only access to your profile until one (1) year after termination.");
        pageStack.Children.Add(TerminatedBorder);

        // Notification preference notice
        NotificationPreferenceBorder = CreateCardBorder();
        NotificationPreferenceBorder.SetAppThemeColor(VisualElement.BackgroundColorProperty, Colors.Khaki, Colors.DarkKhaki);
        NotificationPreferenceBorder.IsVisible = false;
        var notificationPreferenceTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
        notificationPreferenceTap.Tapped += NotificationPreferenceBorder_Tapped;
        NotificationPreferenceBorder.GestureRecognizers.Add(notificationPreferenceTap);
        NotificationPreferenceBorder.Content = CreateNoticeContent(
            "\uF3CE",
            "Set Notification Preference",
            "Your account's notification preference is not set to mobile. Tap here to change your preference.");
        pageStack.Children.Add(NotificationPreferenceBorder);

        // Enable notifications notice
        EnableNotificationsBorder = CreateCardBorder();
        EnableNotificationsBorder.SetAppThemeColor(VisualElement.BackgroundColorProperty, Colors.Khaki, Colors.DarkKhaki);
        EnableNotificationsBorder.IsVisible = false;
        var enableNotificationsTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
        enableNotificationsTap.Tapped += EnableNotificationsBorder_Tapped;
        EnableNotificationsBorder.GestureRecognizers.Add(enableNotificationsTap);
        EnableNotificationsBorder.Content = CreateNoticeContent(
            "\uF0F3",
            "Get Notified",
            "Enable notifications for this app to keep on top of shift openings and incoming messages.");
        pageStack.Children.Add(EnableNotificationsBorder);

        // Schedule preview
        SchedulePreviewBorder = CreateCardBorder();
        SchedulePreviewBorder.IsVisible = false;
        var scheduleStack = new VerticalStackLayout();
        scheduleStack.Children.Add(new Label { Text = "Schedule", FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)) });
        SchedulePreviewCollectionView = new CollectionView
        {
            SelectionMode = SelectionMode.Single,
            ItemsLayout = new GridItemsLayout(ItemsLayoutOrientation.Vertical) { Span = 7 }
        };
        SchedulePreviewCollectionView.SetBinding(ItemsView.ItemsSourceProperty, "SchedulePreviewEvents");
        SchedulePreviewCollectionView.SelectionChanged += SchedulePreviewCollectionView_SelectionChanged;
        var schedulePreviewTemplate = new DataTemplate();
        var schedulePreviewTemplateLoader = new SchedulePreviewTemplateLoader
        {
            parentValues = new object[]
            {
                schedulePreviewTemplate, SchedulePreviewCollectionView, scheduleStack, SchedulePreviewBorder,
                pageStack, scrollView, contentView, HomeRefreshView, this
            },
            root = this
        };
        schedulePreviewTemplate.LoadTemplate = schedulePreviewTemplateLoader.LoadDataTemplate;
        SchedulePreviewCollectionView.ItemTemplate = schedulePreviewTemplate;
        SchedulePreviewCollectionView.Behaviors.Add(new IosCollectionViewFixSizingBehavior());
        scheduleStack.Children.Add(SchedulePreviewCollectionView);
        SchedulePreviewBorder.Content = scheduleStack;
        pageStack.Children.Add(SchedulePreviewBorder);

        // Clock in/out
        ClockInOutBorder = CreateCardBorder();
        ClockInOutBorder.IsVisible = false;
        var clockStack = new VerticalStackLayout();
        clockStack.Children.Add(new Label { Text = "Clock In/Out", FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)) });
        var clockGrid = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star)
            },
            ColumnSpacing = 10,
            Padding = new Thickness(5)
        };
        ClockInButton = CreateClockButton("IN", 0, "clock_in_small_light.png", "clock_in_small_dark.png", "DarkGreen", "LightGreen");
        ClockInButton.Clicked += ClockInButton_Clicked;
        clockGrid.Children.Add(ClockInButton);
        ClockOutButton = CreateClockButton("OUT", 1, "clock_out_small_light.png", "clock_out_small_dark.png", "DarkRed", "LightSalmon");
        ClockOutButton.Clicked += ClockOutButton_Clicked;
        clockGrid.Children.Add(ClockOutButton);
        clockStack.Children.Add(clockGrid);
        ClockInOutBorder.Content = clockStack;
        pageStack.Children.Add(ClockInOutBorder);

        // Timecard summary
        TimecardSummaryBorder = CreateCardBorder();
        TimecardSummaryBorder.IsVisible = false;
        var hoursBorderTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
        hoursBorderTap.Tapped += HoursBorder_Tapped;
        TimecardSummaryBorder.GestureRecognizers.Add(hoursBorderTap);
        var timecardStack = new VerticalStackLayout();
        timecardStack.Children.Add(new Label { Text = "Hours", FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)) });
        var noTimecardLabel = new Label { Text = "No Timecard Data Found" };
        noTimecardLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowTimecardGraph", converter: (IValueConverter)Resources["invertedBoolConverter"]));
        timecardStack.Children.Add(noTimecardLabel);

        var timecardGraphStack = new VerticalStackLayout();
        timecardGraphStack.SetBinding(VisualElement.IsVisibleProperty, "ShowTimecardGraph");
        var periodText = new FormattedString();
        periodText.Spans.Add(new Span { Text = "Period: " });
        var periodStartSpan = new Span();
        periodStartSpan.SetBinding(Span.TextProperty, new Binding("TimecardStartDate", stringFormat: "{0:d}"));
        periodText.Spans.Add(periodStartSpan);
        periodText.Spans.Add(new Span { Text = " - " });
        var periodEndSpan = new Span();
        periodEndSpan.SetBinding(Span.TextProperty, new Binding("TimecardEndDate", stringFormat: "{0:d}"));
        periodText.Spans.Add(periodEndSpan);
        timecardGraphStack.Children.Add(new Label { FormattedText = periodText });

        HoursGraphicsView = new GraphicsView
        {
            HeightRequest = 300,
            WidthRequest = 400,
            Drawable = new HoursChartDrawable()
        };
        var hoursGraphTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
        hoursGraphTap.Tapped += HoursBorder_Tapped;
        HoursGraphicsView.GestureRecognizers.Add(hoursGraphTap);
        timecardGraphStack.Children.Add(HoursGraphicsView);
        timecardStack.Children.Add(timecardGraphStack);
        TimecardSummaryBorder.Content = timecardStack;
        pageStack.Children.Add(TimecardSummaryBorder);

        scrollView.Content = pageStack;
        contentView.Content = scrollView;
        HomeRefreshView.Content = contentView;
        Content = HomeRefreshView;
    }

    private static object GetAppResource(string key)
    {
        // Reads the application-wide dictionary, so keys such as Gray050 or Primary must be
        // defined there; callers cast the result to Color where needed.
        return Application.Current.Resources[key];
    }

    private static Border CreateCardBorder()
    {
        return new Border
        {
            Padding = new Thickness(5),
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(2) }
        };
    }

    /// <summary>
    /// Builds a label from three spans: the icon in the FontAwesomeSolid font, a bold caption, and
    /// a span bound to path through the inherited BindingContext, such as "EmployeeData.Name".
    /// </summary>
    private static Label CreateEmployeeDetailLabel(string glyph, string caption, string path)
    {
        var text = new FormattedString();
        text.Spans.Add(new Span { Text = glyph, FontFamily = "FontAwesomeSolid" });
        text.Spans.Add(new Span { Text = caption, FontAttributes = FontAttributes.Bold });
        var valueSpan = new Span();
        valueSpan.SetBinding(Span.TextProperty, path);
        text.Spans.Add(valueSpan);
        return new Label { FormattedText = text };
    }

    private static VerticalStackLayout CreateNoticeContent(string glyph, string title, string message)
    {
        var content = new VerticalStackLayout();
        // The icon is drawn as a font glyph tinted with the app's Primary color, 50 units wide.
        content.Children.Add(new Image
        {
            WidthRequest = 50,
            HorizontalOptions = LayoutOptions.Center,
            Source = new FontImageSource
            {
                Glyph = glyph,
                FontFamily = "FontAwesomeSolid",
                Color = (Color)GetAppResource("Primary")
            }
        });
        content.Children.Add(new Label
        {
            Text = title,
            FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
            HorizontalOptions = LayoutOptions.Center
        });
        content.Children.Add(new Label
        {
            Text = message,
            HorizontalOptions = LayoutOptions.Center,
            HorizontalTextAlignment = TextAlignment.Center
        });
        return content;
    }

    private static Button CreateClockButton(string text, int column, string lightImage, string darkImage, string lightBackground, string darkBackground)
    {
        var button = new Button
        {
            Text = text,
            FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Button)),
            FontAttributes = FontAttributes.Bold,
            IsEnabled = true
        };
        // Places the button in one of clockGrid's two star columns: 0 for IN, 1 for OUT.
        Grid.SetColumn(button, column);

        var image = new FileImageSource();
        image.SetAppTheme(FileImageSource.FileProperty, lightImage, darkImage);
        button.ImageSource = image;

        var style = new Style(typeof(Button));
        // Binds to the button's own IsEnabled, so when it is false the trigger grays the
        // background and text and takes precedence over the theme setters added below.
        var disabledTrigger = new DataTrigger(typeof(Button))
        {
            Binding = new Binding(nameof(Button.IsEnabled), source: button),
            Value = "False"
        };
        disabledTrigger.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Colors.Gray });
        disabledTrigger.Setters.Add(new Setter { Property = Button.TextColorProperty, Value = GetAppResource("Gray200") });
        style.Triggers.Add(disabledTrigger);

        var backgroundSetter = new Setter { Property = VisualElement.BackgroundColorProperty };
        // The setter itself is passed as the binding's target so the theme value resolves against
        // it; for IN, this gives DarkGreen in light theme and LightGreen in dark theme.
        backgroundSetter.Value = CreateThemeSetterBinding(backgroundSetter, lightBackground, darkBackground);
        style.Setters.Add(backgroundSetter);

        var textColorSetter = new Setter { Property = Button.TextColorProperty };
        textColorSetter.Value = CreateThemeSetterBinding(textColorSetter, "White", "Black");
        style.Setters.Add(textColorSetter);

        button.Style = style;
        return button;
    }

    /// <summary>
    /// Reproduces a XAML AppThemeBinding in code: the service provider reports the setter as the
    /// target object, and ProvideValue then returns the binding that switches between light and
    /// dark when the theme changes.
    /// </summary>
    private static BindingBase CreateThemeSetterBinding(Setter setter, object light, object dark)
    {
        var serviceProvider = new XamlServiceProvider();
        serviceProvider.Add(typeof(IProvideValueTarget), new SimpleValueTargetProvider(new object[] { setter }, null, null));
        var themeBinding = new AppThemeBindingExtension { Light = light, Dark = dark };
        return ((IMarkupExtension<BindingBase>)themeBinding).ProvideValue(serviceProvider);
    }
}
