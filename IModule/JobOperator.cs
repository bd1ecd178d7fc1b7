using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using IModule.JobCommandExceptions;
using IModule.JobCommandEvents;
using IModule.JobOperatorEvents;
using System.ComponentModel;
using System.Diagnostics;

namespace IModule
{
    /**JobOperator**/
    /**
     * ジョブの取り出し、コマンドオブジェクトの生成、実行後の削除などを
     * 行うオペレータクラス
     */
    /// 
    /// <summary>JobOperator クラス</summary>
    /// 
    public class JobOperator : IJobOperator
    {
        #region オペレータイベント

        public event JobOperatorEvents.JobStartEventHandler Start;
        public event JobOperatorEvents.JobDoneEventHandler Done;
        public event JobOperatorEvents.JobHibernatedEventHandler Hibernated;
        public event JobOperatorEvents.JobErroredEventHandler Errored;
        public event JobOperatorEvents.JobAbortedEventHandler Aborted;

        protected virtual void OnStart(JobOperatorEvents.JobStartEventArgs e)
        {
            if (Start != null)
                Start(this, e);
        }

        protected virtual void OnDone(JobOperatorEvents.JobDoneEventArgs e)
        {
            if (Done != null)
                Done(this, e);
        }

        protected virtual void OnHibernated(JobOperatorEvents.JobHibernatedEventArgs e)
        {
            if (Hibernated != null)
                Hibernated(this, e);
        }

        protected virtual void OnErrored(JobOperatorEvents.JobErroredEventArgs e)
        {
            if (Errored != null)
                Errored(this, e);
        }

        protected virtual void OnAborted(JobOperatorEvents.JobAbortedEventArgs e)
        {
            if (Aborted != null)
                Aborted(this, e);
        }

        #endregion

        #region オペレータ ステータス
        #region オペレータ ステータス classes
        //Operatorのステート
        public enum STATUSCODE
        {
            ACTIVE = 0,
            WAIT,
            ERROR,
            COMPLETE,
            CANCEL
        }
        #endregion

        object syncobj = new Object();
        /// 
        /// <summary>Status プロパティ</summary>
        /// 
        public STATUSCODE Status
        {
            get
            {
                lock (syncobj) { return status; }
            }
            set { lock (syncobj) { status = value; } }

        }
        #endregion

        public int opId;
        public readonly string JobBase = Path.Combine(StaticStrings.ExecPath, StaticStrings.ActiveJob);
        public static TimeSpan JobTTL = new TimeSpan(1, 0, 0, 0);
        Dictionary<string, PluginInfo<JobCommand>> comInfo;
        JobSpooler spool;
        JobQueueItem jobitem;
        volatile STATUSCODE status;

        public string currentJobDirectory;
        public int targetHost;
     
        
        #region ***** コンストラクタ　******
        /// <summary>
        /// JobOperatorのコンストラクタ
        /// </summary>
        /// <param name="path">コマンドクラスのロードディレクトリ</param>
        public JobOperator(int id, string path, JobSpooler spooler)
        {
            this.comInfo = PluginInfo<JobCommand>.Find(path);
            this.spool = spooler;
            this.status = STATUSCODE.WAIT;
            this.opId = id;
        }
        #endregion

        #region public function　******
        public void Do2(object workjob)
        {
            this.Do((JobQueueItem)workjob);
        }

        public void Do(JobQueueItem workjob)
        {
            OnStart(new JobOperatorEvents.JobStartEventArgs("", workjob));

            jobitem = workjob;
            targetHost = jobitem.targetid;
            this.currentJobDirectory = Path.Combine(this.JobBase, workjob.GetJobFolderName());
   
            // job　directoryの作成
            if (workjob.hibernate)
            {
                if (!Directory.Exists(this.currentJobDirectory))
                {
                    Directory.CreateDirectory(this.currentJobDirectory);
                }
                workjob.hibernate = false;
            }
            else
            {
                if (!Directory.Exists(this.currentJobDirectory))
                {
                    Directory.CreateDirectory(this.currentJobDirectory);
                }
                workjob.Save(Path.Combine(currentJobDirectory, "job_initial.xml"));
            }

            //待機状態のファイルを削除する。
            spool.DeleteWaitJobFile(workjob.waitFileName);
            foreach (CommandQueueItem c in workjob.GetCommands())
            {
                workjob.currentCommand = c;
                if (c.status != CommandStatus.Done)
                {
                    PluginInfo<JobCommand> cif;
                    if (!comInfo.TryGetValue(c.className, out cif))
                    {
                        Logger.Write(this, EventLevel.Error, 1310,
                            jobitem.familyId, jobitem.id, jobitem.name, jobitem.templateid, jobitem.targetid, c.className,
                            null, null, null, null);
                        workjob.Status = JobStatus.Done;
                        OnAborted(new JobOperatorEvents.JobAbortedEventArgs("", workjob));
                        return;
                    }

                    JobCommand comm = cif.CreateInstance();
                    if (comm == null)
                    {
                        Logger.Write(this, EventLevel.Error, 1311,
                            jobitem.familyId, jobitem.id, jobitem.name, jobitem.templateid, jobitem.targetid, c.className,
                            null, null, null, null);
                        workjob.Status = JobStatus.Done;
                        OnAborted(new JobOperatorEvents.JobAbortedEventArgs("", workjob));
                        return;
                    }
                    c.command = comm;
                    comm.RaiseEvent += new JobCommandEvents.JobCommandEventHandler(command_Event);

                    comm.Initialize(Path.Combine(currentJobDirectory, c.directory), workjob.context);
                    try
                    {
                        if (c.status == CommandStatus.Wait)
                        {
                            Directory.CreateDirectory(Path.Combine(currentJobDirectory, c.directory));
                            comm.InitialState();
                            comm.Suspend();
                            MyConsole.WriteLine("op[" + opId + "]:  Start" + c.name + " - " + comm.Name);
                        }
                        else if (c.status == CommandStatus.Active)
                        {
                            comm.Resume();
                            MyConsole.WriteLine("op[" + opId + "]:  Resumed " + c.name + " - " + comm.Name);
                        }
                        // コマンドの引数で使用できるように、JobOperatorのポインタをセット
                        comm.Operator = this;

                        c.status = CommandStatus.Active;
                        workjob.Save(Path.Combine(currentJobDirectory, "job_progress.xml"));
                        comm.Proceed();
                    }
                    catch (JobCommandException e)
                    {
                        try
                        {
                            MyConsole.WriteLine2("op[" + opId + "]: エラー処理始め ");
                            Logger.Write(comm, EventLevel.Error, (uint)ComponentId.CommandMessage,
                                jobitem.familyId, jobitem.id, jobitem.name, jobitem.templateid, jobitem.targetid,
                                e.Message, e.details, EventMessage.GetMessage(e.messageId, comm), null, e.invisible);

                            workjob.lastError = e.extype;
                            ExceptionCatch ex = workjob.GetCatch(e);
                            if (ex == null)
                            {
                                workjob.Status = JobStatus.Done;
                                DeleteDirectory(currentJobDirectory);
                                MyConsole.WriteLine2("op[" + opId + "]: エラー処理なし");
                                OnAborted(new JobOperatorEvents.JobAbortedEventArgs("エラー処理終わり", workjob));
                                return;
                            }
                            else
                            {
                                bool hib = false;
                                if (!ex.ignore)
                                {
                                    //ロールバックすべきコマンドのRoleback()を呼ぶ
                                    foreach (String name in ex.rollbackName)
                                    {
                                        JobCommand rb = workjob.GetCommand(name);
                                        if (rb != null)
                                        {
                                            rb.Roleback();
                                        }
                                    }

                                    if (ex.timeSpan != 0)
                                    {
                                        c.status = CommandStatus.Abort;

                                        TimeSpan ts = new TimeSpan(ex.timeSpan * TimeSpan.TicksPerMillisecond);
                                        DateTime dt = DateTime.Now;
                                        dt += ts;
                                        if ((dt - workjob.createTime) < JobTTL)
                                        {
                                            // リトライする場合は、待機ファイルを作る
                                            HibernateJob hjob = new HibernateJob();
                                            hjob.utime = new ScheduleTime(dt.Year, dt.Month, dt.Day,
                                                -1, dt.Hour, dt.Minute);
                                            hjob.targetid = workjob.targetid;
                                            hjob.templateid = workjob.templateid;

                                            string sav = Path.Combine(StaticStrings.ExecPath,
                                                Path.Combine("hib", workjob.GetJobFolderName()));

                                            for (int i = 0; i < 5; i++)
                                            {
                                                try
                                                {
                                                    // 移動が済んでいれば残りの書き込みだけをやり直す
                                                    Directory.CreateDirectory(Path.GetDirectoryName(sav));
                                                    if (Directory.Exists(currentJobDirectory))
                                                        Directory.Move(currentJobDirectory, sav);
                                                    hjob.jobxml = Path.Combine(sav, "job_progress.xml");
                                                    hjob.jobfolder = sav;
                                                    File.WriteAllText(Path.Combine(sav, "test.txt"), "test");
                                                    hjob.Save(sav + "hid.xml");
                                                    hib = true;
                                                    break;
                                                }
                                                catch (Exception)
                                                {
                                                    Thread.Sleep(1000);
                                                }
                                            }

                                            // 保存できなかったジョブは再試行を待たずに中止する
                                            if (hib)
                                            {
                                                HibernateJob.Add(workjob.targetid, workjob.templateid, workjob.familyId);

                                                MyConsole.WriteLine("再スケジュール " + ts.ToString() + "後に実行");
                                                Logger.Write(this, EventLevel.Warning, (uint)ComponentId.Operator,
                                                    jobitem.familyId, jobitem.id, jobitem.name, jobitem.templateid, jobitem.targetid,
                                                    EventMessage.GetMessage(200, this), ts.ToString(),
                                                    null, null, null, null);
                                            }
                                        }
                                        else
                                        {
                                            hib = false;
                                            MyConsole.WriteLine("再スケジュールしない");
                                            Logger.Write(this, EventLevel.Warning, (uint)ComponentId.Operator,
                                                jobitem.familyId, jobitem.id, jobitem.name, jobitem.templateid, jobitem.targetid,
                                                EventMessage.GetMessage(210, this),
                                                null, null, null, null);
                                        }
                                    }

                                    foreach (CommandQueueItem ci in ex.commands)
                                    {
                                        ci.command = comInfo[ci.className].CreateInstance();
                                        JobCommand cc = ci.command;
                                        cc.Initialize(Path.Combine(currentJobDirectory, ci.directory), ex.context);
                                        Directory.CreateDirectory(Path.Combine(currentJobDirectory, ci.directory));
                                        cc.InitialState();
                                        MyConsole.WriteLine("op[" + opId + "]:  ExceptionCommand Start" + ci.name + " - " + cc.Name);
                                        cc.Operator = this;
                                        cc.Proceed();
                                    }
                                    workjob.Status = JobStatus.Done;
                                    DeleteDirectory(currentJobDirectory);
                                }
                                MyConsole.WriteLine2("op[" + opId + "]: エラー処理終わり ");

                                if (hib)
                                {
                                    OnHibernated(
                                        new JobOperatorEvents.JobHibernatedEventArgs("エラー処理終わり", workjob));
                                }
                                else
                                {
                                    OnAborted(new JobOperatorEvents.JobAbortedEventArgs("エラー処理終わり", workjob));
                                }
                                return;
                            }
                        }
                        catch(Exception ex2)
                        {
                            workjob.Status = JobStatus.Abort;
                            MyConsole.WriteLine2("op[" + opId + "]: エラー処理エラー ");
                            Logger.Write(comm, EventLevel.Error, 1330,
                                jobitem.familyId, jobitem.id, jobitem.name, jobitem.templateid, jobitem.targetid,
                                ex2.Message, ex2.StackTrace,
                                null, null, null);
                            OnAborted(new JobOperatorEvents.JobAbortedEventArgs("エラー処理エラー", workjob));
                            return;
                        }
                    }
                    catch (Exception e2)
                    {
                        workjob.Status = JobStatus.Done;
                        MyConsole.WriteLine2("op[" + opId + "]: エラー ");
                        Logger.Write(comm, EventLevel.Error, 1331,
                            jobitem.familyId, jobitem.id, jobitem.name, jobitem.templateid, jobitem.targetid,
                            e2.Message, e2.StackTrace,
                            null, null, null);
                        DeleteDirectory(currentJobDirectory);
                        OnAborted(new JobOperatorEvents.JobAbortedEventArgs("エラー処理エラー", workjob));
                        return;
                    }
                    c.status = CommandStatus.Done;
                    workjob.Save(Path.Combine(currentJobDirectory, "job_progress.xml"));
                    DeleteDirectory(comm.Jobdirectory);

                    MyConsole.WriteLine("op[" + opId + "]:  End" + c.name + " - " + comm.Name);
                }
            }

            workjob.Status = JobStatus.Done;
            workjob.Save(Path.Combine(currentJobDirectory, "job_finish.xml"));
            DeleteDirectory(currentJobDirectory);
            OnDone(new JobOperatorEvents.JobDoneEventArgs("おわり", workjob));
        }

		#region EventHandler　*****
		/// <summary>
		///コマンドからの通知イベント
		/// </summary>
		/// <param name="sender">通知を発行したコマンド</param>
		/// <param name="e">イベント情報</param>
		private void command_Event(Object sender, JobCommandEvents.JobCommandEventArgs e)
		{
	        if (e.special)
	        {
		        Logger.Write(sender, e.level, e.messageId,
			        jobitem.familyId, jobitem.id, jobitem.name, jobitem.templateid, jobitem.targetid,
			        e.Message1, e.Message2, e.Message3, e.Message4, e.Message5);
	        }
	        else
	        {
		        Logger.Write(sender, e.level, e.messageId,
			        jobitem.familyId, jobitem.id, jobitem.name, jobitem.templateid, jobitem.targetid,
			        e.Message1, e.Message2, EventMessage.GetMessage(e.eventID, sender), e.Message4, e.Message5);
	        }
        }

		public void AppendJob(JobQueueItem item)
		{
			item.familyId = jobitem.familyId;
			item.catches = jobitem.catches;

			spool.AppendJob(item);
		}

		public bool AppendBackupJob(JobQueueItem item)
		{
			item.familyId = jobitem.familyId;
			item.catches = jobitem.catches;

			return spool.AppendJobLimited(item);
		}

		/// <summary>
		/// 再試行するか判定する
		/// </summary>
		/// <returns></returns>
		public bool CanRetry()
		{
			ExceptionCatch ex = jobitem.GetCatchDefault();
			if (ex == null)
			{
				return false;
			}

			TimeSpan ts = new TimeSpan(ex.timeSpan * TimeSpan.TicksPerMillisecond);
			DateTime dt = DateTime.Now;
			dt += ts;
			if ((dt - jobitem.createTime) < JobTTL)
			{
				// 再試行する
				return true;
			}
			return false;
		}

		/// <summary>
		/// ディレクトリを削除する。
		/// ファイルがロックされて削除できない場合があるので、
		/// 削除できるまでリトライする。５回失敗したら
		/// あきらめて、削除できていない状態で抜ける。
		/// </summary>
		/// <param name="directory"></param>
		public void DeleteDirectory(String directory)
		{
			if (Directory.Exists(directory))
			{
				for (int i = 0; i < 5; i++)
				{
					try
					{
						Directory.Delete(directory, true);
					}
					catch
					{
						Thread.Sleep(1000);
						continue;
					}
					break;
				}
			}
		}

		#endregion

		/// <summary>
		///Operator に停止指示を出す。
		/// </summary>
		public void Hibernate()
		{
			JobOperatorEvents.JobHibernatedEventArgs e = new JobOperatorEvents.JobHibernatedEventArgs();
			OnHibernated(e);
		}

        public void Abort()
        {
            JobOperatorEvents.JobAbortedEventArgs e = new JobOperatorEvents.JobAbortedEventArgs();
            OnAborted(e);
        }

		#endregion

		#region No_use為定義
		public void addJobOperatorListener(JobOperatorListener listener)
		{
		}

		#endregion

		#region プロパティ　為定義

		/// <summary>
		/// JobIdプロパティ　Operatorが実行中のJobのjobIDを得る。
		/// </summary>
		/// <value>ジョブID</value>
		public int JobId
		{
			get
			{
				return jobitem.id;
			}
		}
		/// <summary>
		/// JobFamilyIdプロパティ　OperatorのJobのFamilyJobのjobIDを得る。
		/// </summary>
		/// <value>ジョブID</value>
		public int JobFamilyId
		{
			get
			{
				return jobitem.familyId;
			}
		}
        #endregion
	}

    [Serializable]
    [XmlType(AnonymousType = true)]
    [XmlRoot(Namespace = "", IsNullable = false)]
    [GeneratedCode("xsd", "2.0.50727.42")]
    [DebuggerStepThrough()]
    [DesignerCategory("code")]
    public class MailSettings
    {
        private string usernameField;
        private string passwordField;
        private string hostField;
        private int portField;
        private int timeoutField;
        private bool enableSSLField;
        private MailSettingsFrom[] fromField;
        private MailSettingsTO[] toField;

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Username
        {
            get { return this.usernameField; }
            set { this.usernameField = value; }
        }
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Password
        {
            get { return this.passwordField; }
            set { this.passwordField = value; }
        }
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Host
        {
            get { return this.hostField; }
            set { this.hostField = value; }
        }
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public int Port
        {
            get { return this.portField; }
            set { this.portField = value; }
        }
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public int Timeout
        {
            get { return this.timeoutField; }
            set { this.timeoutField = value; }
        }
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public bool EnableSSL
        {
            get { return this.enableSSLField; }
            set { this.enableSSLField = value; }
        }
        [XmlElement("From", Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = true)]
        public MailSettingsFrom[] From
        {
            get { return this.fromField; }
            set { this.fromField = value; }
        }
        [XmlElement("To", Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = true)]
        public MailSettingsTO[] To
        {
            get { return this.toField; }
            set { this.toField = value; }
        }

        [XmlIgnore]
        public string DecryptPass
        {
            get { return Crypt.decrypt(passwordField); }
            set { passwordField = Crypt.encrypt(value); }
        }

    }

    [Serializable()]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true)]
    [DebuggerStepThrough()]
    [GeneratedCode("xsd", "2.0.50727.42")]
    public class MailSettingsFrom
    {
        private string nameField;

        private string valueField;

        /// <remarks/>
        [XmlAttribute()]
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

        /// <remarks/>
        [XmlText()]
        public string Value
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


    [Serializable()]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true)]
    [DebuggerStepThrough()]
    [GeneratedCode("xsd", "2.0.50727.42")]
    public class MailSettingsTO
    {
        private string nameField;

        private string valueField;

        /// <remarks/>
        [XmlAttribute()]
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

        /// <remarks/>
        [XmlText()]
        public string Value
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

    [Serializable()]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true)]
    [DebuggerStepThrough()]
    [XmlRoot(Namespace = "", IsNullable = false)]
    [GeneratedCode("xsd", "2.0.50727.42")]
    public class MailSettingDataSet
    {
        /// <remarks/>
        [XmlElement("MailSettings")]
        public MailSettings[] Items { get; set; }
    }
}

[System.Serializable]
[System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
public class LOGSETTINGS {
    
    private LOGSETTINGSLOGLEVEL[] itemsField;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute("LOGLEVEL", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public LOGSETTINGSLOGLEVEL[] Items {
        get {
            return this.itemsField;
        }
        set {
            this.itemsField = value;
        }
    }
}

/// <remarks/>
[System.Serializable]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
public class LOGSETTINGSLOGLEVEL {
    
    private LOGSETTINGSLOGLEVELOUTPUT[] oUTPUTField;
    
    private string levelField;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute("OUTPUT", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public LOGSETTINGSLOGLEVELOUTPUT[] OUTPUT {
        get {
            return this.oUTPUTField;
        }
        set {
            this.oUTPUTField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string level {
        get {
            return this.levelField;
        }
        set {
            this.levelField = value;
        }
    }
}

/// <remarks/>
[System.Serializable]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
public class LOGSETTINGSLOGLEVELOUTPUT {
    
    private LOGSETTINGSLOGLEVELOUTPUTCLASS[] cLASSField;
    
    private string typeField;
    
    private int orderField;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute("CLASS", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public LOGSETTINGSLOGLEVELOUTPUTCLASS[] CLASS {
        get {
            return this.cLASSField;
        }
        set {
            this.cLASSField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string type {
        get {
            return this.typeField;
        }
        set {
            this.typeField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public int order {
        get {
            return this.orderField;
        }
        set {
            this.orderField = value;
        }
    }
}

/// <remarks/>
[System.Serializable]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
public class LOGSETTINGSLOGLEVELOUTPUTCLASS {
    
    private LOGSETTINGSLOGLEVELOUTPUTCLASSEVENT[] eVENTField;
    
    private string nameField;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute("EVENT", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public LOGSETTINGSLOGLEVELOUTPUTCLASSEVENT[] EVENT {
        get {
            return this.eVENTField;
        }
        set {
            this.eVENTField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string name {
        get {
            return this.nameField;
        }
        set {
            this.nameField = value;
        }
    }
}

/// <remarks/>
[System.Serializable]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
public class LOGSETTINGSLOGLEVELOUTPUTCLASSEVENT {
    
    private string idField;
    
    private string levelField;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string id {
        get {
            return this.idField;
        }
        set {
            this.idField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string level {
        get {
            return this.levelField;
        }
        set {
            this.levelField = value;
        }
    }
}
