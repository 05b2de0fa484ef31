// Stand-ins for the analytics SDKs (Google Analytics v4, Facebook, Adjust): nothing is sent to a
// service; each call is recorded and printed.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>The calls the analytics stand-ins received, newest last.</summary>
public static class AnalyticsRecord
{
    public static readonly List<string> calls = new List<string>();

    internal static void Add(string call)
    {
        lock (calls) calls.Add(call);
        Debug.Log("[analytics] " + call);
    }
}

public class GoogleAnalyticsV4 : MonoBehaviour
{
    public string bundleVersion;

    public void StartSession() { AnalyticsRecord.Add("ga session start"); }

    public void LogEvent(EventHitBuilder builder) { AnalyticsRecord.Add("ga event " + builder); }

    /// <summary>
    /// Affiliation, tax and shipping go unrecorded here, though the Google Analytics plugin sends
    /// them with the transaction.
    /// </summary>
    public void LogTransaction(string transID, string affiliation, double revenue, double tax, double shipping, string currencyCode)
    {
        AnalyticsRecord.Add("ga transaction " + transID + " " + revenue + " " + currencyCode);
    }
}

public class EventHitBuilder
{
    string _category;
    string _action;
    string _label;
    long _value;
    readonly SortedDictionary<int, string> _dimensions = new SortedDictionary<int, string>();

    public EventHitBuilder SetEventCategory(string category) { _category = category; return this; }
    public EventHitBuilder SetEventAction(string action) { _action = action; return this; }
    public EventHitBuilder SetEventLabel(string label) { _label = label; return this; }
    public EventHitBuilder SetEventValue(long value) { _value = value; return this; }
    public EventHitBuilder SetCustomDimension(int index, string value) { _dimensions[index] = value; return this; }

    public override string ToString()
    {
        List<string> dims = new List<string>();
        foreach (var d in _dimensions) dims.Add("cd" + d.Key + "=" + d.Value);
        return _category + "/" + _action + "/" + _label + "/" + _value + (dims.Count > 0 ? " " + string.Join(" ", dims) : "");
    }
}

namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public static class FB
    {
        public static bool IsInitialized { get; private set; }

        /// <summary>
        /// Calls the callback at once, before returning; the Facebook SDK initializes
        /// asynchronously and calls it later.
        /// </summary>
        public static void Init(InitDelegate onInitComplete)
        {
            IsInitialized = true;
            AnalyticsRecord.Add("fb init");
            if (onInitComplete != null) onInitComplete();
        }

        public static void ActivateApp() { AnalyticsRecord.Add("fb activate app"); }

        public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
        {
            List<string> ps = new List<string>();
            if (parameters != null) foreach (var p in parameters) ps.Add(p.Key + "=" + p.Value);
            AnalyticsRecord.Add("fb event " + logEvent + (valueToSum.HasValue ? " " + valueToSum.Value : "") + " " + string.Join(" ", ps));
        }
    }
}

namespace com.adjust.sdk
{
    public enum AdjustEnvironment { Sandbox, Production }

    public class Adjust : MonoBehaviour
    {
        public string appToken = "{Your App Token}";

        public static void start(AdjustConfig config) { AnalyticsRecord.Add("adjust start " + config.appToken + " " + config.environment); }

        public static void trackEvent(AdjustEvent adjustEvent) { AnalyticsRecord.Add("adjust event " + adjustEvent); }
    }

    public class AdjustConfig
    {
        internal readonly string appToken;
        internal readonly AdjustEnvironment environment;
        Action<string> _log;

        public AdjustConfig(string appToken, AdjustEnvironment environment)
        {
            this.appToken = appToken;
            this.environment = environment;
        }

        /// <summary>
        /// The delegate is stored but never called here; the Adjust SDK passes its log messages to
        /// it.
        /// </summary>
        public void setLogDelegate(Action<string> logDelegate) { _log = logDelegate; }
    }

    public class AdjustEvent
    {
        readonly string _token;
        double? _revenue;
        string _currency;

        public AdjustEvent(string eventToken) { _token = eventToken; }

        public void setRevenue(double amount, string currency)
        {
            _revenue = amount;
            _currency = currency;
        }

        public override string ToString() { return _token + (_revenue.HasValue ? " " + _revenue + " " + _currency : ""); }
    }
}
