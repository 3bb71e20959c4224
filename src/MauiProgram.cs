#if ANDROID
using Android.App;
using Android.Content;
using Android.OS;
#endif
using CommunityToolkit.Maui;
using ObsaLia.Services;
using ObsaLia.Services.Partials;
using ObsaLia.Utility;
using ObsaLia.Views;
using Microsoft.AspNetCore.Components.WebView.Maui;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.LifecycleEvents;
using Microsoft.Maui.Platform;


namespace ObsaLia;

public static class MauiProgram
{
	public static MauiApp CreateMauiApp()
	{
		var builder = MauiApp.CreateBuilder()
			.UseMauiApp<App>()
            .UseMauiCommunityToolkit()
			.ConfigureFonts(fonts =>
			{
				fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
				fonts.AddFont("OpenSans-Semibold.ttf", "OpenSansSemibold");
				fonts.AddFont("Font Awesome 6 Free-Regular-400.otf", "FontAwesomeRegular");
                fonts.AddFont("Font Awesome 6 Free-Solid-900.otf", "FontAwesomeSolid");
			});

		builder.Services.AddSingleton<HttpClient>();
        builder.Services.AddSingleton<FirebaseTokenService>();
        builder.Services.AddSingleton<AuthenticationService>();
        builder.Services.AddSingleton<EmployeeProfileService>();
        builder.Services.AddSingleton<EmployeeImageService>();
        builder.Services.AddSingleton<ScheduleService>();
        builder.Services.AddSingleton<MessageService>();
        builder.Services.AddSingleton<OpenShiftsService>();
        builder.Services.AddSingleton<PayStubService>();
        builder.Services.AddSingleton<TimecardService>();
        builder.Services.AddSingleton<W2Service>();
        builder.Services.AddSingleton<WorkflowService>();
        builder.Services.AddSingleton<BenefitsService>();
        builder.Services.AddSingleton<AlertService>();
        builder.Services.AddSingleton<ConsentService>();

        var pages = new Type[]
        {
            typeof(ObsaLia.Views.BalancesPage),
            typeof(ObsaLia.Views.BenefitsHistoryPage),
            typeof(ObsaLia.Views.BenefitsRequestPage),
            typeof(ObsaLia.Views.BenefitsRequestSchedulePage),
            typeof(ObsaLia.Views.ConsentPage),
			typeof(ObsaLia.Views.HomePage),
			typeof(ObsaLia.Views.LoginPage),
			typeof(ObsaLia.Views.OpenShiftPage),
			typeof(ObsaLia.Views.MessengerTopicsPage),
			typeof(ObsaLia.Views.MessengerConversationPage),
			typeof(ObsaLia.Views.OpenShiftDetailsPage),
			typeof(ObsaLia.Views.PayStubPage),
            typeof(ObsaLia.Views.PdfViewerPage),
			typeof(ObsaLia.Views.ProfileBankingPage),
			typeof(ObsaLia.Views.ProfileBankingEditorPage),
			typeof(ObsaLia.Views.ProfileCertificationsPage),
			typeof(ObsaLia.Views.ProfileCertificationsEditorPage),
			typeof(ObsaLia.Views.ProfileDetailsPage),
			typeof(ObsaLia.Views.ProfileDetailsEditorPage),
			typeof(ObsaLia.Views.ProfileDetailsPhotoPage),
			typeof(ObsaLia.Views.ProfileEmergencyContactPage),
			typeof(ObsaLia.Views.ProfileEmergencyContactEditorPage),
			typeof(ObsaLia.Views.PunchCostingSelectPage),
			typeof(ObsaLia.Views.PunchCostingSelectCenterPage),
			typeof(ObsaLia.Views.SchedulePage),
			typeof(ObsaLia.Views.TimecardPage),
			typeof(ObsaLia.Views.W2Page),
			typeof(ObsaLia.Views.WorkflowChangePage),
			typeof(ObsaLia.Views.WorkflowChangeDetailPage),
			typeof(ObsaLia.Views.WorkflowTaskPage),
			typeof(ObsaLia.Views.WorkflowTaskReviewPage)
        };
        foreach (var page in  pages) {
            builder.Services.AddTransient(page);
        }

        #if ANDROID
        builder.ConfigureLifecycleEvents(events => {
            events.AddAndroid(android => android.OnActivityResult((activity, requestCode, resultCode, data) => {
                System.Console.WriteLine("WEW OnActivityResult");
            }).OnCreate((activity, bundle) => {
                if (activity.Intent != null) {
                    System.Console.WriteLine("HTMAUI " + activity.Intent.Action + " " + activity.Intent.DataString);
                    var data = ExtractIntentData(activity.Intent);
                    if (data != null) {
                        Common.SetNextRoute(Common.GetRouteFromNotificationData(data));
                    } else {
                        System.Console.WriteLine("HTMAUI No data found in intent");
                    }
                }
            })
            .OnNewIntent(async (activity, intent) => {
                if (intent?.Extras == null) {
                    System.Console.WriteLine("No intent found");
                    return;
                }

                var data = ExtractIntentData(intent);
                if (data != null) {
                    await Common.HandleNotificationNavigation(data);
                }
            });

        });
        #endif

		builder.Services.AddMauiBlazorWebView();


		return builder.Build();
	}

#if ANDROID
    #pragma warning disable CA1416 // Validate platform compatibility
    internal static Dictionary<string, string>? ExtractIntentData(Intent intent) {
        ICollection<string>? keys = intent?.Extras?.KeySet();
        if (intent?.Extras == null || keys == null) {
            return null;
        }
        Dictionary<string, string> data = new();
        foreach (var key in keys) {
            if (key != null) {
                if (!data.ContainsKey(key)) {
                    data.Add(key, intent.Extras.GetString(key) ?? "");
                }
            }
        }

        return data;
    }
#endif
}
