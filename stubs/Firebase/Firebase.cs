// Stand-in for the Firebase SDK (app dependency check and analytics): no service is reached;
// events are printed to standard error and kept in LoggedEvents.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Firebase
{
    public enum DependencyStatus { Available, UnavailableOther }

    public class FirebaseApp
    {
        public static Task<DependencyStatus> CheckAndFixDependenciesAsync() => Task.FromResult(DependencyStatus.Available);
    }
}

namespace Firebase.Analytics
{
    public class Parameter
    {
        public readonly string name;
        public readonly object value;
        public Parameter(string name, string value) { this.name = name; this.value = value; }
        public Parameter(string name, long value) { this.name = name; this.value = value; }
        public Parameter(string name, double value) { this.name = name; this.value = value; }
        public override string ToString() => name + "=" + value;
    }

    public static class FirebaseAnalytics
    {
        /// <summary>Every event logged, with its parameters (stand-in only).</summary>
        public static readonly List<string> LoggedEvents = new List<string>();
        public static string UserId { get; private set; }

        public static void LogEvent(string name) => LogEvent(name, new Parameter[0]);

        public static void LogEvent(string name, params Parameter[] parameters)
        {
            string line = name + (parameters.Length > 0 ? " " + string.Join(", ", (object[])parameters) : "");
            LoggedEvents.Add(line);
            System.Console.Error.WriteLine("Firebase event: " + line);
        }

        public static void SetUserId(string id) => UserId = id;
    }
}
