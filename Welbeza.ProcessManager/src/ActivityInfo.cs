#region Using
using System;
#endregion

namespace Welbeza.ProcessManager
{
    /// <summary>
    /// An activity of a process on one level of the timeline walk: its ID, the level it was
    /// reached on and, where known, its start date. Two entries are equal when ID and level match.
    /// </summary>
    public class ActivityInfo
    {
        #region Declarations
        public string ActivityID;
        public string LevelID;
        public DateTime StartDate;
        #endregion

        #region Constructors
        public ActivityInfo(string ActivityID, string LevelID)
        {
            this.ActivityID = ActivityID;
            this.LevelID = LevelID;
        }

        public ActivityInfo(string ActivityID, string LevelID, DateTime StartDate)
            : this(ActivityID, LevelID)
        {
            this.StartDate = StartDate;
        }

        public ActivityInfo(ActivityInfo Source)
            : this(Source.ActivityID, Source.LevelID, Source.StartDate)
        {
        }
        #endregion

        #region Equality
        public override bool Equals(object obj)
        {
            ActivityInfo objOther = obj as ActivityInfo;
            return objOther != null && objOther.ActivityID == ActivityID && objOther.LevelID == LevelID;
        }

        public override int GetHashCode()
        {
            return (ActivityID + "|" + LevelID).GetHashCode();
        }
        #endregion
    }
}
