/*
 * Counts outstanding show requests and keeps the spinner object active while the count is above
 * zero; each show request is meant to be matched by a hide, and ResetDelayVisualization clears
 * them all.
 */
using Belvatix.Global;
using UnityEngine;

namespace Belvatix
{
    /// <summary>The wait spinner: shown while any request waits for the server's answer.</summary>
    class SpServerResponseWaiter : SpScriptGlob<SpServerResponseWaiter>
    {
        [SerializeField] private GameObject _spinner;

        private int _requestsCount;

        public bool isShown
        {
            get { return _requestsCount > 0; }
        }

        protected override void DoLoad()
        {
            UpdateVisualization();
        }

        public void RequestShowDelayVisualization()
        {
            _requestsCount++;
            UpdateVisualization();
        }

        public void RequestHideDelayVisualization()
        {
            // The count never drops below zero, so an extra hide only refreshes the spinner.
            if (_requestsCount > 0)
            {
                _requestsCount--;
            }
            UpdateVisualization();
        }

        public void ResetDelayVisualization()
        {
            _requestsCount = 0;
            UpdateVisualization();
        }

        private void UpdateVisualization()
        {
            if (_spinner != null)
            {
                _spinner.SetActive(isShown);
            }
        }
    }
}
