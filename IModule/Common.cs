using System;
using System.Diagnostics;
using System.IO;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;

using Microsoft.Win32;

using System.DirectoryServices.ActiveDirectory;

namespace IModule {
	public static class StaticStrings
	{
		public const string Host = "host";
		public const string Target = "target";
		public const string TargetList = "targetlist";
		public const string NotTarget = "NotTarget";
		public const string Extract = "Extract";	//adminごとに削除しない対象

		public const string FileCount = "FileCount";			//AFS上(hardlinkしていない)ファイル数
		public const string TotalFileCount = "TotalFileCount";	//バックアップファイル総数
		public const string JobCount = "JobCount";				//ジョブ予定数
		public const string BackupedFileCount = "BackupedFileCount";	//バックアップしたファイル数
		public const string HardlinkFileCount = "HardlinkFileCount";	//hardlinkしたファイル数
		public const string ExistFileCount = "ExistFileCount";			//重複しているファイル数
		public const string IsRetry = "IsRetry";

		public const string Repository = "Repository";
		public const string Now = "NowDate";		//バックアップ開始時間
		public const string Prev = "PrevDate";		//前回バックアップ開始日
		public const string FirstTime = "FirstTime";	//初回バックアップ日時
		public const string PrevTime = "PrevTime";		//前回バックアップ日時
		public const string PresentTime = "PresentTime";	//バックアップ日時

		public const string TargetId = "TargetId";
		public const string TemplateId = "TemplateId";
		public const string FamilyId = "FamilyId";
		public const string Result = "Result";

		public const string MailSetting = "MailSetting";
		public const string MailFrom = "MailFrom";
		public const string MailTo = "MailTo";
		public const string MailCc = "MailCc";
		public const string MailBcc = "MailBcc";
		public const string MailSubject = "MailSubject";
		public const string MailMessage = "MailMessage";
		public const string EntryType = "EntryType";

		public const string preHardLink = "preHardLink";

		public const string PrevExFileCount = "PrevExFileCount";		//前回の重複ファイル数
		public const string ExFileCount = "ExFileCount";		//新たに重複したファイル数

		public const string TimeFormat = "yyyy年MM月dd日";
		public const string TimeFormat2 = "*年*月*日";
		public const string TimeFormat3 = "yyyy_MMdd-HHmmss_";
		
		public const string _NGSuffix = "_NG";

		public const string folder_lic	= "lic";
		public const string folder_hib	= "hib";
		public const string folder_jobs = "jobs";
		public const string folder_jobs_new	= "jobs_new";
		public const string folder_wait = "wait";
		public const string folder_log	= "log";

		public const string file_colony			= "colony.xml";
		public const string file_sign			= "sign.txt";
		public const string file_lic			= "license.xml";

		public const string file_mail = "mail.xml";
		public const string file_hid = "hid.xml";
		public const string file_job_initial	= "job_initial.xml";
		public const string file_job_progress	= "job_progress.xml";
		public const string file_job_finish		= "job_finish.xml";

		public static string belnoria = "so-ten";
		public static readonly string ExecPath = new System.IO.FileInfo(Environment.GetCommandLineArgs()[0]).DirectoryName;
		public static string Attachment = "Attachment";
		public static string Attachments = "Attachments";
		public static string EventTerm = "EventTerm";
		public static string TTL = "TTL";
		public static string FreeSpace = "FreeSpace";
		public static string ActiveJob = "active";
		public static string folder_time = "time";
		public static string mail_attach = "attach";
	}
#region ユーザ情報

	public class JobInfo
	{
		public bool hibernate;
		public int templateid;
		public int targetid;
		public string _override;
		public string name;

		[XmlAttribute]
		public int id;
		public int familyId;
		public DateTime createTime;

		public JobStatus Status;

		public JobInfo(JobQueueItem item)
		{
			hibernate = item.hibernate;
			templateid = item.templateid;
			targetid = item.targetid;
			_override = item._override;
			name = item.name;

			id = item.id;
			familyId = item.familyId;
			createTime = item.createTime;

			Status = item.Status;
		}
    }
	#endregion ユーザ情報
}

    #region WindowsEvent構造体

    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://schemas.microsoft.com/win/2004/08/events/event")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://schemas.microsoft.com/win/2004/08/events/event", IsNullable = false)]
    public class Events
    {

        private Event[] eventField;

        public Event[] Event
        {
            get
            {
                return this.eventField;
            }
            set
            {
                this.eventField = value;
            }
        }
    }

    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://schemas.microsoft.com/win/2004/08/events/event")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://schemas.microsoft.com/win/2004/08/events/event", IsNullable = false)]
	public class Event
	{

        private EventSystem systemField;
        
        private EventEventData eventdataField;

        public Event()
        {
        }

        public Event(string channel, System.Diagnostics.EventLogEntry logEntry) {
            System = new EventSystem();
            System.Channel = channel;
            System.Computer = logEntry.MachineName;

            System.EventID = new EventSystemEventID();

            Int64 qualifiers = 0;
            Int32 level = 0;
            switch (logEntry.EntryType) {
                case global::System.Diagnostics.EventLogEntryType.Information:
                    qualifiers = 0x4000;
                    level = 0x04;
                    break;
                case global::System.Diagnostics.EventLogEntryType.Warning:
                    qualifiers = 0x8000;
                    level = 0x03;
                    break;
                case global::System.Diagnostics.EventLogEntryType.Error:
                    qualifiers = 0xC000;
                    level = 0x02;
                    break;
            }
            System.EventID.Qualifiers = qualifiers;
            System.EventID.Value = (Int32)(logEntry.InstanceId & 0x3FFFFFFF);

            System.EventRecordID = logEntry.Index;
            System.Keywords = "0x80000000000000";
            System.Level = level;
            System.Provider = new EventSystemProvider();
            System.Provider.Name = logEntry.Source;
            System.Security = new EventSystemSecurity();
            System.Task = logEntry.CategoryNumber;

            System.TimeCreated = new EventSystemTimeCreated();
            System.TimeCreated.SystemTime = logEntry.TimeGenerated.ToUniversalTime();

            EventData = new EventEventData();
            EventData.Data = logEntry.ReplacementStrings;
        }

        public EventSystem System {
            get {
                return this.systemField;
            }
            set {
                this.systemField = value;
            }
        }

        public EventEventData EventData {
            get {
                return this.eventdataField;
            }
            set {
                this.eventdataField = value;
            }
        }

        #region メソッド
        public string ToXMLString() {
            StringBuilder builder = new StringBuilder();

            builder.AppendFormat("<Event>");
            builder.AppendLine();
            builder.AppendFormat("  <System>");
            builder.AppendLine();
            builder.AppendFormat("    <Provider Name=\"{0}\" />", this.System.Provider.Name);
            builder.AppendLine();
            builder.AppendFormat("    <EventID>{0}</EventID>", this.System.EventID.Value);
            builder.AppendLine();
            builder.AppendFormat("    <Version>0</Version>");
            builder.AppendLine();
            builder.AppendFormat("    <Level>{0}</Level>", this.System.Level);
            builder.AppendLine();
            builder.AppendFormat("    <Task>{0}</Task>", this.System.Task);
            builder.AppendLine();
            builder.AppendFormat("    <Opcode />");
            builder.AppendLine();
            builder.AppendFormat("    <Keywords>{0}</Keywords>", this.System.Keywords);
            builder.AppendLine();
            builder.AppendFormat("    <TimeCreated SystemTime=\"{0}\" />", this.System.TimeCreated.SystemTime.ToString("yyyy-MM-ddTHH:mm:ssZ"));
            builder.AppendLine();
            builder.AppendFormat("    <EventRecordID>{0}</EventRecordID>", this.System.EventRecordID);
            builder.AppendLine();
            builder.AppendFormat("    <Correlation />");
            builder.AppendLine();
            builder.AppendFormat("    <Execution />");
            builder.AppendLine();
            builder.AppendFormat("    <Channel>{0}</Channel>", this.System.Channel);
            builder.AppendLine();
            builder.AppendFormat("    <Computer>{0}</Computer>", this.System.Computer);
            builder.AppendLine();
            builder.AppendFormat("    <Security />");
            builder.AppendLine();
            builder.AppendFormat("  </System>");
            builder.AppendLine();
            builder.AppendFormat("  <UserData>");
            builder.AppendLine();
            builder.AppendFormat("    <PBACKEvent>");
            builder.AppendLine();
            for (int i = 0; i < EventData.Data.Length - 1; i++) {
                string instring = EventData.Data[i];
                builder.AppendFormat("      <{1}>{0}</{1}>", SecurityElement.Escape(instring), DataName(i));
                builder.AppendLine();
            }
            builder.AppendFormat("      <{0} />", DataName(9));
            builder.AppendLine();
            builder.AppendFormat("    </PBACKEvent>");
            builder.AppendLine();
            builder.AppendFormat("  </UserData>");
            builder.AppendLine();
            builder.AppendFormat("</Event>");
            builder.AppendLine();

            return builder.ToString();
        }

        string DataName(int data) {
            switch (data) {
                case 0:
                    return "ParentID";
                case 1:
                    return "JobID";
                case 2:
                    return "Name";
                case 3:
                    return "TemplateID";
                case 4:
                    return "HostID";
                case 5:
                    return "Message1";
                case 6:
                    return "Message2";
                case 7:
                    return "Message3";
                case 8:
                    return "Message4";
                case 9:
                    return "Message5";
            }
            return "";
        }

        #endregion
    }

    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://schemas.microsoft.com/win/2004/08/events/event")]
    public class EventSystem
    {

        private int levelField;

        private int taskField;

        private string keywordsField;

        private long eventRecordIDField;

        private string channelField;

        private string computerField;

        private EventSystemSecurity securityField;

        private EventSystemProvider providerField;

        private EventSystemEventID eventIDField;

        private EventSystemTimeCreated timeCreatedField;

        public int Level {
            get {
                return this.levelField;
            }
            set {
                this.levelField = value;
            }
        }

        public int Task {
            get {
                return this.taskField;
            }
            set {
                this.taskField = value;
            }
        }

        public string Keywords {
            get {
                return this.keywordsField;
            }
            set {
                this.keywordsField = value;
            }
        }

        public long EventRecordID {
            get {
                return this.eventRecordIDField;
            }
            set {
                this.eventRecordIDField = value;
            }
        }

        public string Channel {
            get {
                return this.channelField;
            }
            set {
                this.channelField = value;
            }
        }

        public string Computer {
            get {
                return this.computerField;
            }
            set {
                this.computerField = value;
            }
        }

        public EventSystemSecurity Security {
            get {
                return this.securityField;
            }
            set {
                this.securityField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("Provider")]
        public EventSystemProvider Provider {
            get {
                return this.providerField;
            }
            set {
                this.providerField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("EventID", IsNullable = true)]
        public EventSystemEventID EventID {
            get {
                return this.eventIDField;
            }
            set {
                this.eventIDField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("TimeCreated")]
        public EventSystemTimeCreated TimeCreated {
            get {
                return this.timeCreatedField;
            }
            set {
                this.timeCreatedField = value;
            }
        }
    }

    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://schemas.microsoft.com/win/2004/08/events/event")]
    public class EventSystemSecurity
    {

        private string useridField;

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string UserID
        {
            get
            {
                return this.useridField;
            }
            set
            {
                this.useridField = value;
            }
        }
    }

    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://schemas.microsoft.com/win/2004/08/events/event")]
    public class EventSystemTimeCreated
    {

        private System.DateTime systemTimeField;

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public System.DateTime SystemTime
        {
            get
            {
                return this.systemTimeField;
            }
            set
            {
                this.systemTimeField = value;
            }
        }
    }


    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://schemas.microsoft.com/win/2004/08/events/event")]
    public class EventSystemProvider
    {

        private string nameField;

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name
        {
            get
            {
                return this.nameField;
            }
            set
            {
                this.nameField = value;
            }
        }
    }

    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://schemas.microsoft.com/win/2004/08/events/event")]
    public class EventSystemEventID
    {

        private long qualifiersField;

        private int valueField;

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public long Qualifiers
        {
            get
            {
                return this.qualifiersField;
            }
            set
            {
                this.qualifiersField = value;
            }
        }

        [System.Xml.Serialization.XmlTextAttribute()]
        public int Value
        {
            get
            {
                return this.valueField;
            }
            set
            {
                this.valueField = value;
            }
        }
    }

    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://schemas.microsoft.com/win/2004/08/events/event")]
    public class EventEventData
    {

        private string[] dataField;

        [System.Xml.Serialization.XmlElementAttribute("Data")]
        public string[] Data
        {
            get
            {
                return this.dataField;
            }
            set
            {
                this.dataField = value;
            }
        }
    }

    #endregion
