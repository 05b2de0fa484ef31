/*
 * Buffers PsUpdateGameZoneInfo objects by tick number and hands them out in tick order, recycling
 * spare ones through a free list. InfoForTickNumber finds or creates the info for a tick and can
 * take it out of the buffer, which advances the last returned tick. UpdatesListForTickNumber
 * drains all buffered ticks below a given number. SetParserUpdateViewPort must be called before
 * any info is served, because each served info copies its view scale from the parser.
 */
using System.Collections.Generic;
using System.Text;
using Belvatix.Debug;

namespace ValbeZo
{
    class PsGameFieldUpdateInfoManager
    {
        private PsDelayCounter _delayCounter;
        private bool _isNeedBlendUpdate;
        private PsUpdateGameZoneInfo _lastReturnedInfo;
        private PsCaParserUpdateViewPort _parserUpdateViewPort;

        int _precreatedIfoCount = 100;

        Belvatix.SpDictionary<int, PsUpdateGameZoneInfo> _infoBuffer = new Belvatix.SpDictionary<int, PsUpdateGameZoneInfo>();
        private List<PsUpdateGameZoneInfo> _notUsedInfos = new List<PsUpdateGameZoneInfo>();
        private int _lastRequestedForRemoveTickNumber = -1;
        private int _lastReturnedTickNumber = -1;
        private int _lastStoredTickNumber = -1;
        private int _theNewestTickNumber = -1;
        private int _latestBeforeLastRequestedTickNumber = -1;
        List<PsUpdateGameZoneInfo> _infoReturnList = new List<PsUpdateGameZoneInfo>();

        public PsGameFieldUpdateInfoManager()
        {
            // Prefills the free list with 100 new infos. Passing false forces a fresh allocation
            // each time.
            for (int i = 0; i < _precreatedIfoCount; ++i)
            {
                var info = GetNotUsedInfo(false);
                ReleaseUpdateInfo(info);
            }
        }

        public int      storedInfoCount             { get { return _infoBuffer.count; } }
        public int      lastReturnedUpdateTickNumber { get { return _lastReturnedTickNumber; } }
        public int      lastStoredTickNumber        { get { return _lastStoredTickNumber; } }
        public int      theNewestTickNumber         { get { return _theNewestTickNumber; } }

        /// <summary>
        /// Returns and removes every buffered info from the last returned tick up to number - 1, in
        /// tick order. For example, a last returned tick of 5 and a number of 8 checks ticks 5, 6
        /// and 7. The returned list is shared and cleared on every call. Removed infos go back to
        /// the free list only through ReleaseUpdateInfo.
        /// </summary>
        public List<PsUpdateGameZoneInfo> UpdatesListForTickNumber(int number)
        {
            _infoReturnList.Clear();
            if (number > _lastReturnedTickNumber)
            {
                // Each removal raises _lastReturnedTickNumber to i, which still lets the next,
                // higher i pass the check in InfoForTickNumber.
                for (int i = _lastReturnedTickNumber; i < number; ++i)
                {
                    var info = InfoForTickNumber(i, false, false);
                    if (info != null)
                    {
                        _infoReturnList.Add(info);
                    }
                }
            }
            return _infoReturnList;
        }

        public PsUpdateGameZoneInfo InfoForTickNumber(int number, bool isNeedLeaveUpdateInfo = true, bool isNeedCreateIfNotExist = true)
        {
            PsUpdateGameZoneInfo result = null;

            // A tick older than the last returned one gets null.
            if (number >= _lastReturnedTickNumber)
            {
                if (_infoBuffer.ContainsKey(number))
                {
                    result = _infoBuffer[number];
                }
                else if (isNeedCreateIfNotExist)
                {
                    // A newly created tick becomes the last stored one, and also the newest if it
                    // is beyond every earlier tick.
                    result = GetNotUsedInfo();
                    result.tickNumber = number;
                    _infoBuffer.Add(number, result);
                    _lastStoredTickNumber = number;
                    if (number > _theNewestTickNumber)
                    {
                        _theNewestTickNumber = number;
                    }
                }

                if (result != null)
                {
                    result.viewScale = _parserUpdateViewPort.lastViewPortScale;
                    // Taking the info out of the buffer marks its tick as returned, so later
                    // requests for older ticks get nothing.
                    if (!isNeedLeaveUpdateInfo)
                    {
                        _infoBuffer.Remove(number);
                        _lastReturnedTickNumber = number;
                    }
                }
            }

            // When number is below _lastRequestedForRemoveTickNumber, the gap is passed to the
            // delay counter, so SetDelayInfoCounter must have been called by then.
            int diff = _lastRequestedForRemoveTickNumber - number;
            if (diff > 0)
            {
                _delayCounter.TryAddDiffToBuffer(diff);
            }

            return result;
        }

        public void ReleaseUpdateInfo(PsUpdateGameZoneInfo info)
        {
            info.Reset();
            _notUsedInfos.Add(info);
        }

        public void MarkNextUpdateNeedBlend()
        {
            _isNeedBlendUpdate = true;
        }

        private PsUpdateGameZoneInfo GetNotUsedInfo(bool isNeedTryReuse = true)
        {
            PsUpdateGameZoneInfo result = null;
            if (isNeedTryReuse && _notUsedInfos.Count > 0)
            {
                // Reuses the oldest entry from the front of the free list.
                result = _notUsedInfos[0];
                _notUsedInfos.RemoveAt(0);
            }
            else
            {
                result = new PsUpdateGameZoneInfo();
            }

            return result;
        }

        public void SetParserUpdateViewPort(PsCaParserUpdateViewPort parserUpdateViewPort)
        {
            _parserUpdateViewPort = parserUpdateViewPort;
        }
        public void SetDelayInfoCounter(PsDelayCounter counter)
        {
            _delayCounter = counter;
        }

        public void DumpStoredUpdateTickNumbers()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("Stored tick numbers: ");
            foreach (var num in _infoBuffer.keys)
            {
                sb.AppendFormat("{0};", num);
            }

            SpDebug.Log(sb.ToString());
        }
    }
}
