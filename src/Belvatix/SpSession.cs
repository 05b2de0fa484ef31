/*
 * Abstract session lifecycle around a communicator that subclasses assign to _communicator. Start
 * subscribes to server events, starts connecting, and then calls DoStart. Update pumps the
 * communicator and then DoUpdate. End unsubscribes, finishes and drops the communicator, and then
 * calls DoEnd. Pause disconnects temporarily so the communicator keeps its connection, and Unpause
 * reconnects with it.
 */
using Belvatix.Debug;

namespace Belvatix.Network
{
    abstract class SpSession
    {
        /// <summary>
        /// Must be assigned before Start. Connect, Disconnect, End, Pause and Unpause use it
        /// without a null check, while isConnected, isFailed and Update tolerate null.
        /// </summary>
        protected SpServerCommunicator _communicator;

        protected SpSession()
        {
            //empty
        }

        public virtual bool isConnected
        {
            get
            {
                bool result = false;
                if (_communicator != null)
                {
                    result = _communicator.isConnected;
                }
                return result;
            }
        }

        public virtual bool isFailed
        {
            get
            {
                bool result = false;
                if (_communicator != null)
                {
                    result = _communicator.isFailed;
                }
                return result;
            }
        }

        public void Start()
        {
            SubscribeServerEvents();

            // Connecting is asynchronous, so DoStart runs before the connection is established.
            Connect();

            DoStart();
        }

        public void Update()
        {
            if(_communicator != null)
            {
                _communicator.Update();
            }

            DoUpdate();
        }

        public void Connect(bool isReconnect = false)
        {
            _communicator.Connect(isReconnect: isReconnect);
        }

        public void Disconnect(bool isTemporary = false)
        {
            _communicator.Disconnect(isTemporary);
        }

        public void End()
        {
            UnsubscribeServerEvents();
            _communicator.Finish();
            // After End, Update and the status properties still work. Connect, Pause and the other
            // methods need a new communicator.
            _communicator = null;

            DoEnd();
        }

        public void Pause()
        {
            // A temporary disconnect keeps the connection object, which the reconnect in Unpause
            // requires to pass the communicator's assert.
            Disconnect(true);
            DoPause();
        }

        public void Unpause()
        {
            Connect(true);
            DoUnpause();
        }

        protected virtual void DoStart()
        {
            //empty
        }

        protected virtual void DoUpdate()
        {
            //empty
        }

        protected virtual void DoEnd()
        {
            //empty
        }

        protected virtual void SubscribeServerEvents()
        {
            //empty
        }

        protected virtual void UnsubscribeServerEvents()
        {
            //empty
        }

        protected virtual void DoPause()
        {
            //empty
        }

        protected virtual void DoUnpause()
        {
            //empty
        }
    }
}
