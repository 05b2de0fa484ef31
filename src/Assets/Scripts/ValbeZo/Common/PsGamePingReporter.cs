/*
 * Sorts ping samples into configured latency ranges and reports the share of samples per range at
 * intervals. Configure must run first, because it fills the range bounds and sizes the hit array.
 * BeginHandle clears the hits and starts the report timer. Then, every _rangeReportInterval
 * seconds, DoUpdate broadcasts on_need_send_ping_info with the percentages and clears the hits
 * again. Samples arrive as on_ping_val_got notifications in seconds; they are counted whether or
 * not handling is on.
 */
namespace ValbeZo {
    using Belvatix;
    using Belvatix.Debug;
    using Belvatix.Global;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;

    internal class PsGamePingReporter : SpScriptGlob<PsGamePingReporter> {
        int _pingInterval;
        int _rangeReportInterval;
        int[] _rangeBounds;
        int[] _rangeHits;
        bool _isInit;
        bool _isHandling;
        float _lastReportTime;

        public PsGamePingReporter() {
        }

        public float pingInterval { get { return _pingInterval; } }

        public void Configure(SpDataModel dm) {
            _pingInterval = dm.Get<int>("iPingInterval");
            _rangeReportInterval = dm.Get<int>("iRangeReportInterval");

            IList<SpDataModel> rangesModels = dm.GetList("RangeSet");
            int rangesCount = rangesModels.Count;
            _rangeBounds = new int[rangesCount];
            _rangeHits = new int[rangesCount];
            foreach (SpDataModel rangeInfo in rangesModels) {
                int order = rangeInfo.Get<int>("iOrder");
                int time = rangeInfo.Get<int>("iTime");
                // iOrder is 1-based and must cover 1..count exactly once. A time of -1 becomes an
                // open upper bound. Example: orders 1, 2, 3 with times 100, 300, -1 give bounds
                // [100, 300, int.MaxValue].
                _rangeBounds[order - 1] = time == -1 ? int.MaxValue : time;
            }

            _isInit = true;
        }

        public void BeginHandle() {
            Debug.Log("begin handle");
            // Configure must have run first, because the arrays are created there.
            SpDebug.Assert(_isInit, "cannot begin handle pings without init");

            _isHandling = true;
            _lastReportTime = Time.realtimeSinceStartup;
            ResetVariables();
        }

        public void StopHandle() {
            Debug.Log("stop handle");
            SpDebug.Assert(_isInit, "cannot begin handle pings without init");
            _isHandling = false;
        }

        protected override void DoUpdate() {
            if (_isHandling) {
                // The interval is whole seconds compared against real time, so time scaling does
                // not delay reports.
                if (Time.realtimeSinceStartup - _lastReportTime >= _rangeReportInterval) {
                    ReportPingInfo();
                    _lastReportTime = Time.realtimeSinceStartup;
                }
            }
        }

        protected override void DoPostLoad() {
            SpEventDispatcher.sharedInstance.Subscribe("on_ping_val_got", OnPingValGot);
        }

        void OnPingValGot(SpEventParam param) {
            float val = param.GetValue<float>("ping_val");
            // The cast truncates, so 0.1239 s becomes 123 ms.
            int valMs = (int)(val * 1000);
            StoreRangeHit(valMs);
        }

        void ReportPingInfo() {
            float[] pingInfo = GenerateReportInfo();
            SpEventDispatcher.sharedInstance.Send("on_need_send_ping_info", "ping_info_percents", pingInfo);

            ResetVariables();
            _lastReportTime = Time.realtimeSinceStartup;
        }

        /// <summary>
        /// Sums the hits, then converts each bucket to a percentage of the total.
        /// </summary>
        float[] GenerateReportInfo() {
            int totalHits = 0;
            for (int i = 0; i < _rangeHits.Length; ++i) {
                totalHits += _rangeHits[i];
            }

            float[] percentArray = new float[_rangeHits.Length];
            // With no hits, every entry stays 0 and no division by zero happens. Example: hits [1,
            // 3, 0] give [25, 75, 0].
            if (totalHits > 0) {
                for (int i = 0; i < _rangeHits.Length; ++i) {
                    percentArray[i] = _rangeHits[i] / (float)totalHits * 100f;
                }
            }

            return percentArray;
        }

        /// <summary>
        /// Finds the first bound that is greater than or equal to the ping. Example: 150 ms with
        /// bounds [100, 300, max] lands in bucket 1, and exactly 100 ms lands in bucket 0. Only an
        /// int.MaxValue last bound keeps the index below Length for every sample.
        /// </summary>
        void StoreRangeHit(int pingMs) {
            int index = 0;
            while (index < _rangeHits.Length && pingMs > _rangeBounds[index]) ++index;

            ++_rangeHits[index];
        }

        void ResetVariables() {
            for (int i = 0; i < _rangeHits.Length; ++i) {
                _rangeHits[i] = 0;
            }
        }
    }
}
