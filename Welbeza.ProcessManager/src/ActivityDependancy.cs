/*
 * Links a dependant activity to the source activity it relies on, as an Activity that also carries
 * both IDs.
 */
using System;
namespace Welbeza.ProcessManager
{
	internal class ActivityDependancy:Activity
	{
		private string m_DependantActivityID;
		private string m_SourceActivityID;
		public ActivityDependancy()
		{
		}

		/// <summary>
		/// The dependant ID is stored here and also passed on as the base's first argument, and
		/// both base dates are today's date.
		/// </summary>
		public ActivityDependancy(string DependantActivityID,string SourceActivityID,string ActivityInfoID,string Duration,string  Status
				) : base (DependantActivityID,DateTime.Today,DateTime.Today,ActivityInfoID,Duration,Status)
		{
			m_SourceActivityID=SourceActivityID;
			m_DependantActivityID=DependantActivityID;
		}

		public string SourceActivityID
		{
			get{return m_SourceActivityID;}
			set{m_SourceActivityID=value;}
		}

		public string DependantActivityID
		{
			get{return m_DependantActivityID;}
			set{m_DependantActivityID=value;}
		}
	}
}
