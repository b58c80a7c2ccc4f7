// Stand-in for Unity Analytics (UnityEngine.Analytics; service not available here): every call is
// logged with the "[Analytics]" tag.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok }
    public enum Gender { Male, Female, Unknown }

    public static class Analytics
    {
        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData) =>
            Report(customEventName + " {" + string.Join(", ", (eventData ?? new Dictionary<string, object>()).Select(kv => kv.Key + "=" + kv.Value)) + "}");
        public static AnalyticsResult SetUserId(string userId) => Report("SetUserId " + userId);
        public static AnalyticsResult SetUserGender(Gender gender) => Report("SetUserGender " + gender);
        public static AnalyticsResult SetUserBirthYear(int birthYear) => Report("SetUserBirthYear " + birthYear);

        /// <summary>
        /// Every call only logs and returns Ok; Unity Analytics sends the data and can also return
        /// failure results.
        /// </summary>
        static AnalyticsResult Report(string what)
        {
            Debug.Log("[Analytics] " + what);
            return AnalyticsResult.Ok;
        }
    }
}
