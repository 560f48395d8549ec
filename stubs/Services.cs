// Stand-ins for services that can't be had here: the ad service (UnityEngine.Advertisements), the
// Umeng analytics SDK, and SmartLocalization, which only a using names.
using System;

namespace UnityEngine.Advertisements {

    public enum ShowResult { Failed, Skipped, Finished }

    public class ShowOptions {
        public Action<ShowResult> resultCallback;
    }

    /// <summary>Supported, ready once initialised, and every ad shown is watched to the end.</summary>
    public static class Advertisement {
        static bool initialized;

        public static bool isSupported => true;

        public static void Initialize(string appId, bool testMode) {
            initialized = true;
        }

        public static bool IsReady() {
            return initialized;
        }

        public static void Show(string zoneId, ShowOptions options) {
            options.resultCallback(ShowResult.Finished);
        }
    }
}

namespace Umeng {

    public static class Analytics {
        public static void Event(string eventId) {
            UnityEngine.Debug.Log("Umeng event " + eventId);
        }
    }
}

namespace SmartLocalization {
    // Only here so that the namespace exists.
    class Placeholder { }
}
