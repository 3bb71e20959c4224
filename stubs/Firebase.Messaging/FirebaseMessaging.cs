// Stand-in for the Firebase Messaging / Play Services / Java.Lang types that the app's push-token call
// (FirebaseTokenService.android.cs) uses. There is no push service here: it hands out a token of its own,
// one per device (process).
namespace Java.Lang
{
    public class Object
    {
    }

    public sealed class String : Object
    {
        private readonly string value;

        public String(string value) => this.value = value;

        public override string ToString() => value;
    }
}

namespace Android.Gms.Tasks
{
    /// <summary>A finished task holding its result.</summary>
    public class Task
    {
        internal Task(Java.Lang.Object result) => Result = result;

        public Java.Lang.Object Result { get; }
    }
}

namespace Android.Gms.Extensions
{
    public static class TasksExtensions
    {
        public static System.Threading.Tasks.Task<T> AsAsync<T>(this Android.Gms.Tasks.Task task) where T : Java.Lang.Object
            => System.Threading.Tasks.Task.FromResult((T)task.Result);
    }
}

namespace Firebase.Messaging
{
    public sealed class FirebaseMessaging
    {
        public static FirebaseMessaging Instance { get; } = new();

        private readonly string token = "device-" + Guid.NewGuid().ToString("N");

        public Android.Gms.Tasks.Task GetToken() => new(new Java.Lang.String(token));
    }
}
