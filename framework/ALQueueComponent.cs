namespace Welbeza
{
    /// <summary>
    /// Base of the queue components: the queue listener receives each message from its queue and
    /// hands the message body to ProcessMessage of the component named in its configuration.
    /// </summary>
    public abstract class ALQueueComponent
    {
        #region Variable declaration
        private bool m_IntitializationRequired = true;
        #endregion

        #region Properties
        /// <summary>True until the component has processed a message completely.</summary>
        public bool IntitializationRequired
        {
            get { return m_IntitializationRequired; }
            set { m_IntitializationRequired = value; }
        }
        #endregion

        #region Public Methods
        /// <summary>Processes the body of one message received from the queue.</summary>
        public abstract void ProcessMessage(string MessageBody);
        #endregion
    }
}
