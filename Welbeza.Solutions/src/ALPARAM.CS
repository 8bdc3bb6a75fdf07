namespace Welbeza.Solutions
{
    /// <summary> 
    /// This class is used to Hold the parameters that must be passed from Solutions Layer
    /// to BAL
    /// </summary>
    public class ALParam
     {
        private string m_UserID = "";
        /// <summary>
        /// UserID
        /// </summary> 
        public string UserID
        {
            get
            {
                return m_UserID;
            }
            set
            {
                if ((value!=null))
                    this.m_UserID  = value;
            }
        }
        private string m_SessionID = "";
        /// <summary>
        /// SessionID
        /// </summary> 
        public string SessionID
        {
            get
            {
                return m_SessionID;
            }
            set
            {
                if ((value!=null))
                    this.m_SessionID = value; 
            }
        }
        private string m_TenantName = "";
        /// <summary>
        /// TenantName
        /// </summary> 
        public string TenantName
        {
            get
            {
                return m_TenantName;
            }
            set
            {
                if ((value!=null))
                    this.m_TenantName = value;
            }
        }
         private string m_Language = "";
        /// <summary>
        /// Language
        /// </summary> 
        public string Language
        {
            get
            {
                return m_Language;
            }
            set
            {
                if ((value!=null))
                    this.m_Language = value;
            }
        }
        private string m_SolutionName = (""); 
        /// <summary>
        /// SolutionName
        /// </summary> 
        public string SolutionName
        {
            get
            {
                return m_SolutionName;
            }
            set
            {
                if ((value!=null))
                    this.m_SolutionName = value;
            }
        }
        public ALParam Copy()
        {
            return (ALParam) MemberwiseClone(); 
        } 
    }
}
