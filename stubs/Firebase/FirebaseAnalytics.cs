// Stand-in for the Firebase Analytics SDK (Firebase.Analytics): every call is written as one line
// to analytics.log in the data folder and to Debug.Log.
using System.IO;
using System.Linq;
using UnityEngine;

namespace Firebase.Analytics
{
    public class Parameter
    {
        private readonly string text;

        public Parameter(string parameterName, string parameterValue) { text = parameterName + "=" + parameterValue; }

        public Parameter(string parameterName, long parameterValue) { text = parameterName + "=" + parameterValue; }

        public Parameter(string parameterName, double parameterValue)
        {
            text = parameterName + "=" + parameterValue.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        public override string ToString() { return text; }
    }

    public static class FirebaseAnalytics
    {
        public static void SetUserId(string id) { Write("SetUserId " + id); }

        public static void SetUserProperty(string name, string property) { Write("SetUserProperty " + name + "=" + property); }

        public static void LogEvent(string name) { Write("LogEvent " + name); }

        public static void LogEvent(string name, params Parameter[] parameters)
        {
            Write("LogEvent " + name + " {" + string.Join(", ", parameters.Select(p => p.ToString())) + "}");
        }

        private static void Write(string line)
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.AppendAllText(Path.Combine(Application.persistentDataPath, "analytics.log"), line + "\n");
            Debug.Log("Firebase " + line);
        }
    }
}
